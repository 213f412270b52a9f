/*
 * Adapts the AdColony SDK to the game's video-ad interface. A single instance registers itself
 * with Ads after the first scene loads, Initialize configures the SDK with the regular-video zone
 * ids, and CacheVideo asks the SDK for an interstitial per placement. SDK callbacks carry only a
 * zone id and are routed back to Ads through three dictionaries keyed by that same string, so each
 * placement name must equal its AdColony zone id. Delivered ads wait in videoAvailable until
 * shown. The analytics location recorded by Show is attached to every later event for that zone.
 */
using System.Collections.Generic;
using AdColony;
using UnityEngine;
using BRIBEVEL.Modules.AdsModule;

namespace BRIBEVEL.Modules
{
    public class AdColony : IVideo, IProvider
    {
        /// <summary>
        /// Analytics location per placement, written by Show and read by the open, close, click and
        /// reward callbacks; a zone never shown yields an empty string.
        /// </summary>
        Dictionary<string, string> videoAnalyticsLocation = new Dictionary<string, string>();
        /// <summary>
        /// Last ad the SDK delivered for each zone; an entry is replaced on each successful request
        /// and never removed, so availability is decided by its Expired flag.
        /// </summary>
        Dictionary<string, InterstitialAd> videoAvailable = new Dictionary<string, InterstitialAd>();
        /// <summary>
        /// The attributed provider that requested each zone, filled by CacheVideo so callbacks that
        /// only carry a zone id can report back to Ads.
        /// </summary>
        Dictionary<string, AttributedProvider> providerPerPlacement = new Dictionary<string, AttributedProvider>();
        string[] _zoneIds;
        static AdColony thisInstance;

        public string Id
        {
            get { return "adcolony"; }
        }

        public bool Initialized { get; set; }

        /// <summary>
        /// Built fresh on each read: ads may play in any orientation and SDK logging is off.
        /// </summary>
        AppOptions options
        {
            get
            {
                return new AppOptions
                {
                    AdOrientation = AdOrientationType.AdColonyOrientationAll,
                    DisableLogging = true
                };
            }
        }

        /// <summary>
        /// Unity calls this once after the first scene has loaded, so the provider is registered
        /// with Ads without any scene object.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Register()
        {
            thisInstance = new AdColony();
            Ads.RegisterProvider(thisInstance);
        }

        public void Initialize(Dictionary<string, List<string>> allPlacements)
        {
            // The map must hold the regular-videos key, because the Dictionary indexer throws when
            // it is missing; the list is copied to an array for the SDK.
            _zoneIds = allPlacements[Ads.RegularVideosKey].ToArray();
            string appId = AdColonyData.Config.AppId;
            // With no app id or no zones the SDK is not configured and Initialized stays false.
            if (string.IsNullOrEmpty(appId) || _zoneIds.Length == 0)
            {
                AdsLogger.LogWarningFormat("AdColony Error: AppId or zone ids not defined, please verify your AdColonyData config and/or remote config");
                return;
            }

            // Handlers are attached before Configure, so events raised during or right after
            // configuration already reach this instance.
            AddCallbacks();
            global::AdColony.Ads.Configure(appId, options, _zoneIds);
            Initialized = true;
        }

        void AddCallbacks()
        {
           
                // Each handler is removed before it is added, so a repeated Initialize leaves one
                // subscription per event instead of duplicates that would report every event
                // twice; removing a handler that was never added does nothing.
                global::AdColony.Ads.OnRewardGranted -= OnRewardGranted;
                global::AdColony.Ads.OnClosed -= OnClosed;
                global::AdColony.Ads.OnOpened -= OnOpened;
                global::AdColony.Ads.OnRequestInterstitialFailedWithZone -= OnRequestInterstitialFailedWithZone;
                global::AdColony.Ads.OnRequestInterstitial -= OnRequestInterstitial;
                global::AdColony.Ads.OnClicked -= OnClick;
            
                global::AdColony.Ads.OnRewardGranted += OnRewardGranted;
                global::AdColony.Ads.OnClosed += OnClosed;
                global::AdColony.Ads.OnOpened += OnOpened;
                global::AdColony.Ads.OnRequestInterstitialFailedWithZone += OnRequestInterstitialFailedWithZone;
                global::AdColony.Ads.OnRequestInterstitial += OnRequestInterstitial;
                global::AdColony.Ads.OnClicked += OnClick;
        }
        void IVideo.Show(AttributedProvider attrProvider, string analyticsLocation)
        {
            string placement = attrProvider.Placement;
            // Stored before the ad is shown so the OnOpened callback can find the location.
            videoAnalyticsLocation[attrProvider.Placement] = analyticsLocation;
            var interstitial = GetInterstitialAd(placement);
            // Nothing is shown when no ad has been delivered for this placement, and the caller
            // gets no result in that case.
            if (interstitial != null)
            {
                AdsLogger.Log("[AdColony] Showing video with placement=" + interstitial.ZoneId);
                global::AdColony.Ads.ShowAd(interstitial);
            }
        }

        bool IVideo.HasVideoAvailable(AttributedProvider attrProvider)
        {
            string placement = attrProvider.Placement;
            var interstitial = GetInterstitialAd(placement);
            // The editor never reports a video, since CacheVideo never requests one there.
            if (Application.isEditor || interstitial == null)
            {
                return false;
            }

            // A delivered ad counts only while the SDK has not marked it expired.
            return !interstitial.Expired;
        }

        void IVideo.CacheVideo(AttributedProvider attrProvider)
        {
            if (Application.isEditor)
            {
                return;
            }

            string placement = attrProvider.Placement;
            providerPerPlacement[placement] = attrProvider;
            // The placement is passed as the zone id; the result arrives through
            // OnRequestInterstitial or OnRequestInterstitialFailedWithZone.
            global::AdColony.Ads.RequestInterstitialAd(placement, null);
        }

        void OnRequestInterstitial(InterstitialAd interstitialAd)
        {
            // If the zone was never cached through CacheVideo, this is null and Ads receives a
            // null provider.
            AttributedProvider attrProvider = GetAttrProvider(interstitialAd.ZoneId);
            Ads.DidCacheSuccess(Ads.Ad.Video, attrProvider);
            videoAvailable[interstitialAd.ZoneId] = interstitialAd;
        }

        void OnRequestInterstitialFailedWithZone(string zoneId)
        {
            AttributedProvider attrProvider = GetAttrProvider(zoneId);
            Ads.DidCacheFail(Ads.Ad.Video, attrProvider);
        }

        void OnOpened(InterstitialAd interstitialAd)
        {
            string analyticsLocation = GetAnalyticsLocation(interstitialAd.ZoneId);
            AttributedProvider attrProvider = GetAttrProvider(interstitialAd.ZoneId);
            Ads.DidViewStart(Ads.Ad.Video, attrProvider, analyticsLocation);
        }

        void OnClosed(InterstitialAd interstitialAd)
        {
            string analyticsLocation = GetAnalyticsLocation(interstitialAd.ZoneId);
            AttributedProvider attrProvider = GetAttrProvider(interstitialAd.ZoneId);
            Ads.DidViewClose(Ads.Ad.Video, attrProvider, analyticsLocation);
        }

        /// <summary>
        /// The success flag decides between a rewarded and an unrewarded view report; the reward
        /// name and amount are not used.
        /// </summary>
        void OnRewardGranted(string zoneId, bool success, string name, int amount)
        {
            string analyticsLocation = GetAnalyticsLocation(zoneId);
            AttributedProvider attrProvider = GetAttrProvider(zoneId);
            if (success)
            {
                Ads.DidViewReward(Ads.Ad.Video, attrProvider, analyticsLocation);
            }
            else
            {
                Ads.DidViewNoReward(Ads.Ad.Video, attrProvider, analyticsLocation);
            }
        }

        void OnClick(InterstitialAd interstitialAd)
        {
            string analyticsLocation = GetAnalyticsLocation(interstitialAd.ZoneId);
            AttributedProvider attrProvider = GetAttrProvider(interstitialAd.ZoneId);
            Ads.DidViewClick(Ads.Ad.Video, attrProvider, analyticsLocation);
        }

        /// <summary>
        /// Returns null until the SDK has delivered an ad for the placement.
        /// </summary>
        InterstitialAd GetInterstitialAd(string placement)
        {
            if (videoAvailable.ContainsKey(placement))
            {
                return videoAvailable[placement];
            }
            return null;
        }

        string GetAnalyticsLocation(string placement)
        {
            if (videoAnalyticsLocation.ContainsKey(placement))
            {
                return videoAnalyticsLocation[placement];
            }
            return string.Empty;
        }

        AttributedProvider GetAttrProvider(string placement)
        {
            if (providerPerPlacement.ContainsKey(placement))
            {
                return providerPerPlacement[placement];
            }
            AdsLogger.LogWarningFormat("[AdColony] could not find provider for {0}", placement);
            return null;
        }
    }
}
