/*
 * Connects the ironSource demand-only SDK to the Ads system as a rewarded video and interstitial
 * provider. Register builds the single instance after scene load and hands it to Ads, which later
 * calls Initialize to attach SDK callbacks, set consent and segment, and start the SDK. Show and
 * Cache calls store the AttributedProvider and analytics location under the placement string. SDK
 * callbacks arrive with an instance id, which is used as the key to find those records, and the
 * matching start, click, reward, error, cache and close results are forwarded to Ads. One reward
 * flag is shared by the rewarded and closed video callbacks.
 */
namespace BRIBEVEL.Modules
{
    using System.Collections.Generic;
    using System;
    using UnityEngine;
    using BRIBEVEL.Modules.AdsModule;

    public class IronSource : IVideo, IInterstitial, IProvider
    {
        /// <summary>
        /// Assigned only in Register; holds the object that Ads receives.
        /// </summary>
        static IronSource thisInstance;

        /// <summary>
        /// Set by the rewarded callback, then read and cleared by the closed callback, so the close
        /// reports reward or no reward. There is one flag for all video placements, not one per
        /// placement.
        /// </summary>
        private bool didReceiveReward;
        /// <summary>
        /// Keyed by placement. Callbacks look entries up by instance id, so an entry is found only
        /// when that id equals the placement string given to the SDK. Entries are overwritten on
        /// each Show or Cache and never removed.
        /// </summary>
        private Dictionary<string, AttributedProvider> interstitialAttrProvider = new Dictionary<string, AttributedProvider>();
        private Dictionary<string, AttributedProvider> videoAttrProvider = new Dictionary<string, AttributedProvider>();
        /// <summary>
        /// Analytics location from the most recent Show for each placement. A later callback for
        /// the same placement reuses it.
        /// </summary>
        private Dictionary<string, string> interstitialAnalyticsLocation = new Dictionary<string, string>();
        private Dictionary<string, string> videoAnalyticsLocation = new Dictionary<string, string>();


        /// <summary>
        /// Unity calls this automatically once the first scene has loaded, so the provider
        /// registers without any scene object.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        public static void Register()
        {
            thisInstance = new IronSource();
            Ads.RegisterProvider(thisInstance);
        }

        public string Id
        {
            // Same key that IronSourceData passes when reading the remote appId and segmentId
            // overrides.
            get { return "ironsource"; }
        }

        public bool Initialized { get; set; }

        void IProvider.Initialize(Dictionary<string, List<string>> allPlacements)
        {
            // Each call creates another GameObject with IronSourceEvents and adds another set of
            // handlers with +=. A second call would therefore deliver every callback twice.
            new GameObject().AddComponent<IronSourceEvents>();

            IronSourceEvents.onRewardedVideoAdOpenedDemandOnlyEvent += RewardedVideoAdOpenedDemandOnlyEvent;
            IronSourceEvents.onRewardedVideoAdClosedDemandOnlyEvent += RewardedVideoAdClosedDemandOnlyEvent;
            IronSourceEvents.onRewardedVideoAvailabilityChangedDemandOnlyEvent += RewardedVideoAvailabilityChangedDemandOnlyEvent;
            IronSourceEvents.onRewardedVideoAdRewardedDemandOnlyEvent += RewardedVideoAdRewardedDemandOnlyEvent;
            IronSourceEvents.onRewardedVideoAdShowFailedDemandOnlyEvent += RewardedVideoAdShowFailedDemandOnlyEvent;
            IronSourceEvents.onRewardedVideoAdClickedDemandOnlyEvent += RewardedVideoAdClickedDemandOnlyEvent;
            IronSourceEvents.onInterstitialAdReadyDemandOnlyEvent += InterstitialAdReadyDemandOnlyEvent;
            IronSourceEvents.onInterstitialAdLoadFailedDemandOnlyEvent += InterstitialAdLoadFailedDemandOnlyEvent;
            IronSourceEvents.onInterstitialAdShowSucceededDemandOnlyEvent += InterstitialAdShowSucceededDemandOnlyEvent;
            IronSourceEvents.onInterstitialAdShowFailedDemandOnlyEvent += InterstitialAdShowFailedDemandOnlyEvent;
            IronSourceEvents.onInterstitialAdClickedDemandOnlyEvent += InterstitialAdClickedDemandOnlyEvent;
            IronSourceEvents.onInterstitialAdClosedDemandOnlyEvent += InterstitialAdClosedDemandOnlyEvent;

            GDPRHelper.GDPRConsentStatus consentStatus = GDPRHelper.GetCurrentConsentStatus();
            // Only an explicit ConsentNotGranted gives false. Every other status, including an
            // unknown one, is sent as consent granted.
            bool consentValue = consentStatus != GDPRHelper.GDPRConsentStatus.ConsentNotGranted; //Update consent based on current GDPR value
            global::IronSource.Agent.setConsent(consentValue); //Agent handles primary user consent

            IronSourceSegment userSegment = new IronSourceSegment();
            // Each read of Config reapplies the remote overrides, so SegmentId and AppId below
            // come from two separate reads.
            userSegment.segmentName = IronSourceData.Config.SegmentId;
            global::IronSource.Agent.setSegment(userSegment);

            string appId = IronSourceData.Config.AppId;
            // Demand-only mode starts just these two ad units. Placements are later addressed one
            // at a time by their instance id.
            global::IronSource.Agent.initISDemandOnly(appId, IronSourceAdUnits.REWARDED_VIDEO, IronSourceAdUnits.INTERSTITIAL);
            AdsLogger.Log("Initialize validation:");
            global::IronSource.Agent.validateIntegration();

            // Set once these calls return. No result from initISDemandOnly or validateIntegration
            // is checked first.
            Initialized = true;
        }

        /// <summary>
        /// The records are stored before the show call, so the opened, rewarded and closed
        /// callbacks can find this provider and location.
        /// </summary>
        void IVideo.Show(AttributedProvider attrProvider, string analyticsLocation)
        {
            string placement = attrProvider.Placement;
            videoAttrProvider[placement] = attrProvider;
            videoAnalyticsLocation[placement] = analyticsLocation;
            AdsLogger.Log("IronSource show video placement: " + placement);
            global::IronSource.Agent.showISDemandOnlyRewardedVideo(placement); // will call through event below
        }

        bool IVideo.HasVideoAvailable(AttributedProvider attrProvider)
        {
            return global::IronSource.Agent.isISDemandOnlyRewardedVideoAvailable(attrProvider.Placement);
        }

        /// <summary>
        /// Only records the provider. No load request is sent, unlike CacheInterstitial.
        /// </summary>
        void IVideo.CacheVideo(AttributedProvider attrProvider)
        {
            videoAttrProvider[attrProvider.Placement] = attrProvider; // cache video provider
        }

        void RewardedVideoAdOpenedDemandOnlyEvent(string instanceId)
        {
            // If nothing was stored for this id, null and an empty string are passed to Ads
            // unchanged.
            AttributedProvider attrProvider = GetVideoAttrProvider(instanceId);
            string analyticsLocation = GetVideoAnalyticsLocation(instanceId);
            Ads.DidViewStart(Ads.Ad.Video, attrProvider, analyticsLocation);
        }

        void RewardedVideoAdClosedDemandOnlyEvent(string instanceId)
        {
            AdsLogger.Log("RewardedVideoAdClosedDemandOnlyEvent instanceId: " + instanceId);
            AttributedProvider attrProvider = GetVideoAttrProvider(instanceId);
            string analyticsLocation = GetVideoAnalyticsLocation(instanceId);
            // The reward depends only on whether a rewarded callback arrived at some point since
            // the last close.
            if (didReceiveReward)
            {
                Ads.DidViewReward(Ads.Ad.Video, attrProvider, analyticsLocation);
            }
            else
            {
                Ads.DidViewNoReward(Ads.Ad.Video, attrProvider, analyticsLocation);
            }

            // Cleared before DidViewClose, so the next video starts with no reward carried over.
            didReceiveReward = false;
            Ads.DidViewClose(Ads.Ad.Video, attrProvider, analyticsLocation);
        }

        void RewardedVideoAvailabilityChangedDemandOnlyEvent(string instanceId, bool canShowAd)
        {
            // Availability is only logged and not forwarded to Ads. HasVideoAvailable asks the SDK
            // directly.
            AdsLogger.LogFormat("RewardedVideoAvailabilityChangedDemandOnlyEvent instanceId: {0} canShowAd: {1}", instanceId, canShowAd);
        }

        void RewardedVideoAdRewardedDemandOnlyEvent(string instanceId, IronSourcePlacement ssp)
        {
            AdsLogger.LogFormat("RewardedVideoAdRewardedDemandOnlyEvent instanceId: {0} ssp: {1}", instanceId, ssp.ToString());
            // Only sets the flag. The reward itself is reported later, when the ad closes.
            didReceiveReward = true;
        }

        void RewardedVideoAdShowFailedDemandOnlyEvent(string instanceId, IronSourceError error)
        {
            AdsLogger.LogFormat("RewardedVideoAdShowFailedDemandOnlyEvent instanceId: {0} error: {1}", instanceId, error.getDescription());
            AttributedProvider attrProvider = GetVideoAttrProvider(instanceId);
            string analyticsLocation = GetVideoAnalyticsLocation(instanceId);
            // A failed show reports an error but leaves didReceiveReward as it is and does not
            // send DidViewClose.
            Ads.DidViewError(Ads.Ad.Video, attrProvider, analyticsLocation);
        }

        void RewardedVideoAdClickedDemandOnlyEvent(string instanceId, IronSourcePlacement ssp)
        {
            AdsLogger.LogFormat("RewardedVideoAdClickedDemandOnlyEvent instanceId: {0} ssp: {1}", instanceId, ssp.ToString());
            AttributedProvider attrProvider = GetVideoAttrProvider(instanceId);
            string analyticsLocation = GetVideoAnalyticsLocation(instanceId);
            // Click is reported to Ads with the same provider and location that the open callback
            // used.
            Ads.DidViewClick(Ads.Ad.Video, attrProvider, analyticsLocation);
        }

        void IInterstitial.Show(AttributedProvider attrProvider, string analyticsLocation)
        {
            string placement = attrProvider.Placement;
            // Stored before showing so the show, click and close callbacks can find this location.
            interstitialAnalyticsLocation[placement] = analyticsLocation;
            interstitialAttrProvider[placement] = attrProvider;
            AdsLogger.LogFormat("IronSource show interstitial placement: {0}", placement);
            global::IronSource.Agent.showISDemandOnlyInterstitial(placement); // will call through event below
        }

        bool IInterstitial.HasInterstitialAvailable(AttributedProvider attrProvider)
        {
            return global::IronSource.Agent.isISDemandOnlyInterstitialReady(attrProvider.Placement);
        }

        void IInterstitial.CacheInterstitial(AttributedProvider attrProvider)
        {
            // Recorded even when no load is started below, so later callbacks still resolve the
            // provider.
            interstitialAttrProvider[attrProvider.Placement] = attrProvider; // cache interstitial provider

            // When the SDK already has an ad ready, the method returns without loading.
            // DidCacheSuccess is then not raised by this call.
            if (((IInterstitial)this).HasInterstitialAvailable(attrProvider))
            {
                AdsLogger.Log("[IronSource] Interstitial ad is already loaded");
                return;
            }

            // The result comes back through either the ready callback or the load-failed callback
            // below.
            global::IronSource.Agent.loadISDemandOnlyInterstitial(attrProvider.Placement); // will call through event below
        }

        void InterstitialAdReadyDemandOnlyEvent(string instanceId)
        {
            AdsLogger.Log("InterstitialAdReadyDemandOnlyEvent instanceId: " + instanceId);
            AttributedProvider attrProvider = GetInterstitialAttrProvider(instanceId);
            // Uses the provider stored by CacheInterstitial or Show for this placement.
            Ads.DidCacheSuccess(Ads.Ad.Interstitial, attrProvider);
        }

        void InterstitialAdLoadFailedDemandOnlyEvent(string instanceId, IronSourceError error)
        {
            AdsLogger.Log("InterstitialAdLoadFailedDemandOnlyEvent instanceId: " + instanceId + " error: " + error.getDescription());
            AttributedProvider attrProvider = GetInterstitialAttrProvider(instanceId);
            // Reports a cache failure; the error description is only written to the log.
            Ads.DidCacheFail(Ads.Ad.Interstitial, attrProvider);
        }

        void InterstitialAdShowSucceededDemandOnlyEvent(string instanceId)
        {
            AdsLogger.Log("InterstitialAdShowSucceededDemandOnlyEvent instanceId: " + instanceId);
            AttributedProvider attrProvider = GetInterstitialAttrProvider(instanceId);
            string analyticsLocation = GetInterstitialAnalyticsLocation(instanceId);
            // For interstitials, view start is reported on show-succeeded, while video reports it
            // on opened.
            Ads.DidViewStart(Ads.Ad.Interstitial, attrProvider, analyticsLocation);
        }

        void InterstitialAdShowFailedDemandOnlyEvent(string instanceId, IronSourceError error)
        {
            AdsLogger.LogFormat("InterstitialAdShowFailedDemandOnlyEvent instanceId: {0} error: {1}", instanceId, error.getDescription());
            AttributedProvider attrProvider = GetInterstitialAttrProvider(instanceId);
            string analyticsLocation = GetInterstitialAnalyticsLocation(instanceId);
            // Reports a show error and sends no close.
            Ads.DidViewError(Ads.Ad.Interstitial, attrProvider, analyticsLocation);
        }

        void InterstitialAdClickedDemandOnlyEvent(string instanceId)
        {
            AdsLogger.LogFormat("InterstitialAdClickedDemandOnlyEvent instanceId: {0}", instanceId);
            AttributedProvider attrProvider = GetInterstitialAttrProvider(instanceId);
            string analyticsLocation = GetInterstitialAnalyticsLocation(instanceId);
            // Location is an empty string if Show was never called for this placement.
            Ads.DidViewClick(Ads.Ad.Interstitial, attrProvider, analyticsLocation);
        }

        void InterstitialAdClosedDemandOnlyEvent(string instanceId)
        {
            AdsLogger.LogFormat("InterstitialAdClosedDemandOnlyEvent instanceId: {0}", instanceId);
            AttributedProvider attrProvider = GetInterstitialAttrProvider(instanceId);
            string analyticsLocation = GetInterstitialAnalyticsLocation(instanceId);
            // Close carries no reward result; reward handling exists only for video.
            Ads.DidViewClose(Ads.Ad.Interstitial, attrProvider, analyticsLocation);
        }

        /// <summary>
        /// Returns the stored location, or logs and returns an empty string when Show was never
        /// called for this placement.
        /// </summary>
        string GetInterstitialAnalyticsLocation(string placement)
        {
            if (interstitialAnalyticsLocation.ContainsKey(placement))
            {
                return interstitialAnalyticsLocation[placement];
            }

            AdsLogger.LogFormat("Could not find interstitial analytics location for placement {0}", placement);
            return string.Empty;
        }

        /// <summary>
        /// Same lookup as the interstitial version, but on the video table filled by IVideo.Show.
        /// </summary>
        string GetVideoAnalyticsLocation(string placement)
        {
            if (videoAnalyticsLocation.ContainsKey(placement))
            {
                return videoAnalyticsLocation[placement];
            }

            AdsLogger.LogFormat("Could not find video analytics location for placement {0}", placement);
            return string.Empty;
        }

        /// <summary>
        /// Returns null when nothing was stored, and callers pass that null on to Ads.
        /// </summary>
        AttributedProvider GetInterstitialAttrProvider(string placement)
        {
            if (interstitialAttrProvider.ContainsKey(placement))
            {
                return interstitialAttrProvider[placement];
            }

            AdsLogger.LogFormat("Could not find interstitial attr provider for placement {0}", placement);
            return null;
        }

        /// <summary>
        /// Filled by both IVideo.Show and CacheVideo, so a cached but never shown placement still
        /// resolves.
        /// </summary>
        AttributedProvider GetVideoAttrProvider(string placement)
        {
            if (videoAttrProvider.ContainsKey(placement))
            {
                return videoAttrProvider[placement];
            }

            AdsLogger.LogFormat("Could not find video attr provider for placement {0}", placement);
            return null;
        }

        void TriggerAction(Action<bool> action, bool param)
        {
            // Triggers the action if it is not a null cast 
            if (action != null)
            {
                // Invoked only when a delegate was supplied; the value is passed through
                // unchanged.
                action(param);
            }
        }
    }
}
