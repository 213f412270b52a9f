/*
 * Connects the AppLovin SDK to the game's Ads module as a provider of interstitial and rewarded
 * video ads. One instance is created and registered with Ads after the first scene loads.
 * Initialize then creates a callback receiver object, subscribes CallbackHandler, sets consent and
 * the SDK key, and starts the SDK. Each Show or Cache call stores its AttributedProvider and
 * analytics location for its ad type. CallbackHandler later reads those fields to turn SDK event
 * ids into Ads notifications, so no events are handled until Initialize has hooked the handler.
 */
using System.Collections.Generic;
using BRIBEVEL.Modules.AdsModule;
using UnityEngine;

namespace BRIBEVEL.Modules
{
    public class AppLovinProvider : IInterstitial, IVideo, IProvider
    {
        /// <summary>
        /// Holds the instance passed to Ads.RegisterProvider.
        /// </summary>
        private static AppLovinProvider thisInstance;

        private AttributedProvider interstitialProvider;
        private AttributedProvider videoProvider;

        private string interstitialAnalyticsLocation;
        private string videoAnalyticsLocation;

        /// <summary>
        /// Used only by the CLICKED event, which carries no ad type. The most recent Show of either
        /// kind overwrites it, so a click is credited to whichever ad was shown last.
        /// </summary>
        private AttributedProvider lastProviderUsed;
        private string lastAnalyticsLocation;

        /// <summary>
        /// Unity calls this after the first scene loads, so the provider joins the Ads registry
        /// without being placed in any scene.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Register()
        {
            thisInstance = new AppLovinProvider();
            Ads.RegisterProvider(thisInstance);
        }
        public string Id { get { return "applovin"; } }
        public bool Initialized { get; set; }

        void IProvider.Initialize(Dictionary<string, List<string>> allPlacements)
        {

            // In the editor this returns before Initialized is set, so the provider stays
            // uninitialized and no SDK calls are made.
            if (Application.isEditor)
            {
                return;
            }
            new GameObject().AddComponent<AppLovinCallbackReceiver>();

            // The event is static, so clearing it before subscribing keeps a second Initialize
            // from adding the handler twice and reporting every event twice.
            AppLovinCallbackReceiver.EventReceived = null; //reset in case we refresh code
            AppLovinCallbackReceiver.EventReceived += CallbackHandler;

            AppLovin.SetHasUserConsent("true"); //setea user consent

            // Trim strips surrounding whitespace from the configured key before it reaches the
            // SDK.
            string appKey = AppLovinData.Config.AppKey.Trim();
            AppLovin.SetSdkKey(appKey); //seteamos key

            AppLovin.InitializeSdk();
            AppLovin.SetVerboseLoggingOn("true"); //logs mas detallados

            // This is reached only after every SDK setup call above has returned.
            Initialized = true;
        }

        void IInterstitial.Show(AttributedProvider attrProvider, string analyticsLocation)
        {
            var placement = attrProvider.Placement;
            // This replaces the provider stored by CacheInterstitial, so display and close events
            // report the placement actually shown.
            interstitialProvider = attrProvider;
            interstitialAnalyticsLocation = analyticsLocation;
            lastAnalyticsLocation = analyticsLocation;

            lastProviderUsed = attrProvider;

            AdsLogger.Log("[AppLovin] Showing interstitial with placement: " + placement);
            AppLovin.ShowInterstitialForZoneId(placement);
        }
        bool IInterstitial.HasInterstitialAvailable(AttributedProvider attrProvider)
        {
            if (Application.isEditor)
            {
                return false;
            }
            return AppLovin.HasPreloadedInterstitial(attrProvider.Placement);
        }
        void IInterstitial.CacheInterstitial(AttributedProvider attrProvider)
        {
            // This is stored so that the LOADEDINTER and LOADINTERFAILED events can name the
            // placement being loaded. A second cache call before the first finishes replaces it.
            interstitialProvider = attrProvider;
            AppLovin.PreloadInterstitial(attrProvider.Placement);
        }

        void IVideo.Show(AttributedProvider attrProvider, string analyticsLocation)
        {
            var placement = attrProvider.Placement;
            AdsLogger.Log("[AppLovin] Showing video with placement: " + placement);
            // This replaces the provider stored by CacheVideo, so the later display, reward and
            // close events refer to this placement.
            videoProvider = attrProvider;
            videoAnalyticsLocation = analyticsLocation;
            lastAnalyticsLocation = analyticsLocation;

            lastProviderUsed = attrProvider;

            AppLovin.ShowRewardedInterstitialForZoneId(placement);
        }
        bool IVideo.HasVideoAvailable(AttributedProvider attrProvider)
        {
            if (Application.isEditor)
            {
                return false;
            }
            return AppLovin.IsIncentInterstitialReady(attrProvider.Placement);
        }
        void IVideo.CacheVideo(AttributedProvider attrProvider)
        {
            // Load results for rewarded video are reported against this provider in
            // CallbackHandler.
            videoProvider = attrProvider;
            AppLovin.LoadRewardedInterstitial(attrProvider.Placement);
        }

        //event received
        private void CallbackHandler(AppLovinCallbackReceiver.AppLovinEventId eventId)
        {
            // Each event id is matched to one Ads notification, and ids not listed are ignored.
            // Only video has reward outcomes: REWARDAPPROVED leads to DidViewReward and
            // REWARDREJECTED leads to DidViewNoReward.
            switch (eventId)
            {
                case AppLovinCallbackReceiver.AppLovinEventId.LOADEDREWARDED:
                    Ads.DidCacheSuccess(Ads.Ad.Video, videoProvider);
                    break;
                case AppLovinCallbackReceiver.AppLovinEventId.LOADREWARDEDFAILED:
                    Ads.DidCacheFail(Ads.Ad.Video, videoProvider);
                    break;
                case AppLovinCallbackReceiver.AppLovinEventId.DISPLAYEDREWARDED:
                    Ads.DidViewStart(Ads.Ad.Video, videoProvider, videoAnalyticsLocation);
                    break;
                case AppLovinCallbackReceiver.AppLovinEventId.REWARDAPPROVED:
                    Ads.DidViewReward(Ads.Ad.Video, videoProvider, videoAnalyticsLocation);
                    break;
                case AppLovinCallbackReceiver.AppLovinEventId.REWARDREJECTED:
                    Ads.DidViewNoReward(Ads.Ad.Video, videoProvider, videoAnalyticsLocation);
                    break;
                case AppLovinCallbackReceiver.AppLovinEventId.HIDDENREWARDED:
                    Ads.DidViewClose(Ads.Ad.Video, videoProvider, videoAnalyticsLocation);
                    break;
                case AppLovinCallbackReceiver.AppLovinEventId.LOADEDINTER:
                    Ads.DidCacheSuccess(Ads.Ad.Interstitial, interstitialProvider);
                    break;
                case AppLovinCallbackReceiver.AppLovinEventId.LOADINTERFAILED:
                    Ads.DidCacheFail(Ads.Ad.Interstitial, interstitialProvider);
                    break;
                case AppLovinCallbackReceiver.AppLovinEventId.DISPLAYEDINTER:
                    Ads.DidViewStart(Ads.Ad.Interstitial, interstitialProvider, interstitialAnalyticsLocation);
                    break;
                case AppLovinCallbackReceiver.AppLovinEventId.HIDDENINTER:
                    Ads.DidViewClose(Ads.Ad.Interstitial, interstitialProvider, interstitialAnalyticsLocation);
                    break;
                case AppLovinCallbackReceiver.AppLovinEventId.CLICKED:
                    // The ad type comes from the last shown provider's info, so a click requires
                    // an earlier Show call to have set lastProviderUsed.
                    Ads.Ad adType = lastProviderUsed.ProviderInfo.AdType;
                    Ads.DidViewClick(adType, lastProviderUsed, lastAnalyticsLocation);
                    break;
            }
        }
    } 
}
