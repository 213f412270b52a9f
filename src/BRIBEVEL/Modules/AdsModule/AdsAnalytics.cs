/*
 * Turns ad events from every provider into analytics events named "ads:" plus a short code. Each
 * event is tagged with a provider code, the current Region.Id and whether the ad is an
 * interstitial or a rewarded video. The two enums list the same events with different numeric
 * values, so each enum has its own code mapping, and both overloads of LogAdEvent meet in
 * LogEvent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BRIBEVEL.Modules.AdsModule
{
    public class AdsAnalytics
    {
        public enum InterstitialEvent
        {
            Request = 0,
            Start = 1,
            View = 2,
            Fail = 3,
            Click = 4,
            Close = 5,
            Cache = 6,
            NotView = 7,
            TryShow = 8
        }

        /// <summary>
        /// These values differ from InterstitialEvent for the same names, so the two enums must not
        /// be cast to each other. Matching names still map to the same code string.
        /// </summary>
        public enum VideoEvent
        {
            Request = 0,
            Cache = 1,
            Fail = 2,
            Start = 3,
            View = 4,
            NotView = 5,
            Click = 6,
            Close = 7,
            TryShow = 8
        }

        static Dictionary<string, int> adk;

        public static void LogAdEvent(InterstitialEvent adEvent, string provider, string placement = null)
        {
            LogEvent(EventCode(adEvent), "interstitial", provider, placement);
        }

        public static void LogAdEvent(VideoEvent adEvent, string provider, string placement = null)
        {
            LogEvent(EventCode(adEvent), "rewardedVideo", provider, placement);
        }

        /// <summary>
        /// Example: VideoEvent.View for "AdColony" at placement "shop" logs "ads:cview" with
        /// provider "ac", country Region.Id, type "rewardedVideo" and placement "shop".
        /// </summary>
        static void LogEvent(string eventId, string type, string provider, string placement = null)
        {
            var eventParams = new Dictionary<string, object>();
            var providerCode = ProviderCode(provider);
            eventParams.Add("provider", providerCode);
            eventParams.Add("country", Region.Id);
            eventParams.Add("type", type);

            // When placement is null or "", it is omitted rather than sent empty. This is the case
            // for load, cache and fail events, which carry no placement.
            if (!string.IsNullOrEmpty(placement)) eventParams.Add("placement", placement);

            Analytics.LogEvent("ads:" + eventId, eventParams, false);
        }

        static string EventCode(InterstitialEvent adEvent)
        {
            switch (adEvent)
            {
                case InterstitialEvent.Request: return "req";
                case InterstitialEvent.View: return "cview";
                case InterstitialEvent.Fail: return "fail";
                case InterstitialEvent.Click: return "click";
                case InterstitialEvent.Close: return "close";
                case InterstitialEvent.Cache: return "cache";
                case InterstitialEvent.NotView: return "nview";
                case InterstitialEvent.TryShow: return "tview";
                case InterstitialEvent.Start: return "start";
                // Unmapped values become "u" rather than throwing.
                default: return "u";
            }
        }

        static string EventCode(VideoEvent adEvent)
        {
            switch (adEvent)
            {
                case VideoEvent.Request: return "req";
                case VideoEvent.Start: return "start";
                case VideoEvent.View: return "cview";
                case VideoEvent.Cache: return "cache";
                case VideoEvent.Fail: return "fail";
                case VideoEvent.Click: return "click";
                case VideoEvent.Close: return "close";
                case VideoEvent.NotView: return "nview";
                case VideoEvent.TryShow: return "tview";
                default: return "u";
            }
        }

        static string ProviderCode(string provider)
        {
            // Matching is case-insensitive through ToLower, so "AppLovin" and "applovin" both give
            // "al". A name not listed gives "any", and a null provider throws at ToLower.
            switch (provider.ToLower())
            {
                case "ironsource": return "ss";
                case "chartboost": return "cb";
                case "flurry": return "fl";
                case "heyzap": return "hz";
                case "admob": return "am";
                case "toppromo": return "tp";
                case "adcolony": return "ac";
                case "applovin": return "al";
                case "vungle": return "vu";
                case "unityads": return "un";
                case "inmobi": return "im";
                case "facebook": return "fb";
                case "leadbolt": return "lb";
                case "mopub": return "mp";
                case "startapp": return "sa";
                case "xp": return "xp";
                case "adspot": return "tfgadnet";
                default: return "any";
            }
        }
    }
}
