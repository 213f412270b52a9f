/*
 * Turns ad lifecycle moments into analytics events. Each Log method takes the ad type from the
 * attributed provider's ProviderInfo, adds its own timing value, and passes everything to
 * LogEvent. LogViewOpportunity is the exception, since it runs before any provider is chosen.
 * LogEvent adds the provider code, placement, in-game location, ad type code and country, then
 * sends the event under a name prefixed with "ads:". Unknown provider IDs or ad types throw, so an
 * analytics call can raise an exception into the code that reported the event.
 */
using System;
using System.Collections.Generic;

namespace BRIBEVEL.Modules
{
    public class AdsAnalytics
    {
        /// <summary>
        /// The twelve lifecycle events; EventCode gives each its event name.
        /// </summary>
        private enum AdEvent
        {
            CacheRequest,
            CacheSuccess,
            CacheFail,
            Timeout,
            ViewOpportunity,
            ViewRequest,
            ViewError,
            ViewStart,
            ViewClick,
            ViewClose,
            ViewReward,
            ViewNoReward
        }

        /// <summary>
        /// Cache events pass no in-game location, so LogEvent leaves out in_game_location for them.
        /// </summary>
        internal static void LogCacheRequest(AttributedProvider attrProvider)
        {
            Ads.Ad ad = attrProvider.ProviderInfo.AdType;
            LogEvent(AdEvent.CacheRequest, ad, attrProvider, null); 
        }

        /// <summary>
        /// The duration is stored unchanged under requestDuration; the caller decides its unit.
        /// </summary>
        internal static void LogCacheSuccess(AttributedProvider attrProvider, long requestDuration)
        {
            Ads.Ad ad = attrProvider.ProviderInfo.AdType;
            var customParams = new Dictionary<string, object>(); 
            customParams.Add("requestDuration", requestDuration);
            LogEvent(AdEvent.CacheSuccess, ad, attrProvider, null, customParams); 
        }

        internal static void LogCacheFail(AttributedProvider attrProvider, long requestDuration)
        {
            Ads.Ad ad = attrProvider.ProviderInfo.AdType;
            var customParams = new Dictionary<string, object>(); 
            customParams.Add("requestDuration", requestDuration);
            LogEvent(AdEvent.CacheFail, ad, attrProvider, null, customParams); 
        }

        /// <summary>
        /// Records the configured timeout, not a measured time; BannerController passes its banner
        /// cache timeout cast to long.
        /// </summary>
        internal static void LogTimeout(AttributedProvider attrProvider, long configuredTimeout)
        {
            Ads.Ad ad = attrProvider.ProviderInfo.AdType;
            var customParams = new Dictionary<string, object>(); 
            customParams.Add("configuredTimeout", configuredTimeout);
            LogEvent(AdEvent.Timeout, ad, attrProvider, null, customParams); 
        }

        /// <summary>
        /// No provider exists yet, so the event carries only type, country and, if non-empty,
        /// in_game_location.
        /// </summary>
        internal static void LogViewOpportunity(Ads.Ad adType, string analyticsLocation)
        {
            LogEvent(AdEvent.ViewOpportunity, adType, null, analyticsLocation); 
        }

        internal static void LogViewRequest(AttributedProvider attrProvider, string analyticsLocation)
        {
            Ads.Ad ad = attrProvider.ProviderInfo.AdType;
            LogEvent(AdEvent.ViewRequest, ad, attrProvider, analyticsLocation); 
        }

        /// <summary>
        /// The elapsed time goes under the requestDuration key, as in the cache events, while
        /// LogViewClose uses viewDuration.
        /// </summary>
        internal static void LogViewError(AttributedProvider attrProvider, string analyticsLocation, long viewDuration)
        {
            Ads.Ad ad = attrProvider.ProviderInfo.AdType;
            var customParams = new Dictionary<string, object>(); 
            customParams.Add("requestDuration", viewDuration);
            LogEvent(AdEvent.ViewError, ad, attrProvider, analyticsLocation, customParams); 
        }

        internal static void LogViewStart(AttributedProvider attrProvider, string analyticsLocation, long viewDuration)
        {
            Ads.Ad ad = attrProvider.ProviderInfo.AdType;
            var customParams = new Dictionary<string, object>(); 
            customParams.Add("requestDuration", viewDuration);
            LogEvent(AdEvent.ViewStart, ad, attrProvider, analyticsLocation, customParams); 
        }

        internal static void LogViewClick(AttributedProvider attrProvider, string analyticsLocation)
        {
            Ads.Ad ad = attrProvider.ProviderInfo.AdType;
            LogEvent(AdEvent.ViewClick, ad, attrProvider, analyticsLocation); 
        }

        /// <summary>
        /// BannerController passes the value it gets from ads.GetViewStartElapsedTime for this
        /// attributed provider.
        /// </summary>
        internal static void LogViewClose(AttributedProvider attrProvider, string analyticsLocation, long viewDuration)
        {
            Ads.Ad ad = attrProvider.ProviderInfo.AdType;
            var customParams = new Dictionary<string, object>(); 
            customParams.Add("viewDuration", viewDuration);
            LogEvent(AdEvent.ViewClose, ad, attrProvider, analyticsLocation, customParams); 
        }

        internal static void LogViewReward(AttributedProvider attrProvider, string analyticsLocation)
        {
            Ads.Ad ad = attrProvider.ProviderInfo.AdType;
            LogEvent(AdEvent.ViewReward, ad, attrProvider, analyticsLocation); 
        }

        internal static void LogViewNoReward(AttributedProvider attrProvider, string analyticsLocation)
        {
            Ads.Ad ad = attrProvider.ProviderInfo.AdType;
            LogEvent(AdEvent.ViewNoReward, ad, attrProvider, analyticsLocation); 
        }

        /// <summary>
        /// Fills the caller's dictionary in place rather than copying it. Keys are added with
        /// Dictionary.Add, so a passed customParams must not already hold provider,
        /// provider_placement, in_game_location, type or country, or Add throws. Example:
        /// LogViewClose with a provider and location "shop" sends ads:view-close with viewDuration,
        /// provider, provider_placement, in_game_location, type and country.
        /// </summary>
        private static void LogEvent(AdEvent adEvent, Ads.Ad adType, AttributedProvider attrProvider, string analyticsLocation, Dictionary<string, object> customParams = null)
        {
            if (customParams == null) {
                customParams = new Dictionary<string, object>(); 
            }
            if (attrProvider != null) {
                string attrProviderStr = ProviderCode(attrProvider.Provider.Id);
                customParams.Add("provider", attrProviderStr); 
                customParams.Add("provider_placement", attrProvider.Placement); 
            }
            // Null and empty locations are both dropped rather than sent as empty values.
            if (!String.IsNullOrEmpty(analyticsLocation)) {
                customParams.Add("in_game_location", analyticsLocation); 
            }
            customParams.Add("type", AdTypeCode(adType)); 
            customParams.Add("country", Region.Id);
            Analytics.LogEvent("ads:" + EventCode(adEvent), customParams, false); 
        }

        private static string EventCode(AdEvent adEvent)
        {
            switch (adEvent)
            {
                case AdEvent.CacheRequest:      return "cache-request";
                case AdEvent.CacheSuccess:      return "cache-success";
                case AdEvent.CacheFail:         return "cache-fail";
                case AdEvent.Timeout:           return "timeout";
                case AdEvent.ViewOpportunity:   return "view-opportunity";
                case AdEvent.ViewRequest:       return "view-request";
                case AdEvent.ViewError:         return "view-error";
                case AdEvent.ViewStart:         return "view-start";
                case AdEvent.ViewClick:         return "view-click";
                case AdEvent.ViewClose:         return "view-close";
                case AdEvent.ViewReward:        return "view-reward";
                case AdEvent.ViewNoReward:      return "view-no-reward";
            }
            // Reached only for a value outside the declared members, such as an integer cast to
            // AdEvent.
            return "u";
        }

        /// <summary>
        /// Matches on the lowercased provider Id, so casing does not matter: an Id of "XP" yields
        /// "xp". A null Id fails at ToLower, and an Id not listed throws, which aborts the whole
        /// LogEvent call.
        /// </summary>
        private static string ProviderCode(string provider)
        {
            switch (provider.ToLower()) {
                case "ironsource":      return "ss";
                case "chartboost":      return "cb";
                case "admob":           return "am";
				case "adcolony":        return "ac";
				case "applovin":        return "al";
				case "vungle":          return "vu";
				case "unityads":        return "un";
				case "inmobi":          return "im";
				case "facebook":        return "fb";
				case "mopub":           return "mp";
				case "xp":  	        return "xp";
				case "adspot":          return "tfgadnet";
            }
            throw new Exception("Provider not found");
        }

        /// <summary>
        /// Crosspromo variants share the code of their regular type, so the type key cannot tell
        /// them apart; any other Ads.Ad value throws.
        /// </summary>
        private static string AdTypeCode(Ads.Ad adType) 
        {
            switch (adType) {
                case Ads.Ad.Banner:                     return "banner";
                case Ads.Ad.Interstitial:               return "interstitial";
                case Ads.Ad.InterstitialCrosspromo:     return "interstitial";
                case Ads.Ad.Video:                      return "rewardedVideo";
                case Ads.Ad.VideoCrosspromo:            return "rewardedVideo";
            }
            throw new Exception("Ad type not found");
        }
    }
}
