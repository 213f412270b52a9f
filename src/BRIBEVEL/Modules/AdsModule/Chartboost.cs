/*
 * Adapts the Chartboost SDK to the interstitial and rewarded-video interfaces, binding each ad
 * type to one named SDK location. It also serves as a base class whose locations and analytics id
 * a subclass can replace. SDK callbacks are attached once per process, guarded by a static flag,
 * and each callback re-raises its event on the static interstitialEvent or videoEvent with an
 * event type and placement. Every registered instance subscribes its AdEventHandler to those
 * static events and reacts only to its own location, logging the event and settling the callback
 * stored by its last Show.
 */
using System;
using UnityEngine;
using ChartboostSDK;

namespace BRIBEVEL.Modules.AdsModule
{
    public class Chartboost : IInterstitial, IVideo
    {
        /// <summary>
        /// Because the flag is static, only the first Initialize among all instances attaches SDK
        /// callbacks. Later instances receive those callbacks through the static events.
        /// </summary>
        static bool _initialized = false;

        private string lastInterstitialPlacementShown;
        private Action<bool> lastInterstitialAction;

        private string m_lastVideoPlacementShown;
        private Action<bool> lastVideoAction;

        public string Id
        {
            get
            {
                return "chartboost";
            }
        }

        /// <summary>
        /// Virtual so a subclass can point the same code at another SDK location. Each access
        /// builds a location from the name.
        /// </summary>
        protected virtual CBLocation _interstitialLocation
        {
            get
            {
                return CBLocation.locationFromName("interstitial");
            }
        }

        protected virtual CBLocation _videoLocation
        {
            get
            {
                return CBLocation.locationFromName("video");
            }
        }

        /// <summary>
        /// The provider name passed to AdsAnalytics. The base uses Id, so "chartboost" becomes the
        /// code "cb".
        /// </summary>
        protected virtual string _analyticsId
        {
            get
            {
                return Id;
            }
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        public static void Register()
        {
            var provider = new Chartboost();
            // Both events are static and shared by every instance, so each provider adds its own
            // handlers and filters by location.
            interstitialEvent += provider.AdEventHandler;
            videoEvent += provider.AdEventHandler;
            Ads.RegisterProvider(provider);
        }

        public void Initialize()
        {
            if (!_initialized)
            {
                ChartboostData.Initialize();

                // An SDK component already in the scene is reused; otherwise one is created on a
                // new GameObject named "Chartboost".
                var chartboostSDK = UnityEngine.Object.FindObjectOfType<ChartboostSDK.Chartboost>();
                if (chartboostSDK == null)
                {
                    chartboostSDK = new GameObject("Chartboost").AddComponent<ChartboostSDK.Chartboost>();
                }

                ChartboostSDK.Chartboost.didDismissInterstitial += OnDidDismissInterstitialEvent;
                ChartboostSDK.Chartboost.didFailToLoadInterstitial += OnDidFailToLoadInterstitialEvent;
                ChartboostSDK.Chartboost.didCloseInterstitial += OnDidCloseInterstitialEvent;
                ChartboostSDK.Chartboost.didClickInterstitial += OnDidClickInterstitialEvent;
                ChartboostSDK.Chartboost.didDisplayInterstitial += OnDidShowInterstitialEvent;
                ChartboostSDK.Chartboost.didCacheInterstitial += OnCacheInterstitial;

                ChartboostSDK.Chartboost.didCompleteRewardedVideo += OnCompleteRewardedVideo;
                ChartboostSDK.Chartboost.willDisplayVideo += OnWillDisplayVideo;
                ChartboostSDK.Chartboost.didCloseRewardedVideo += OnCloseRewardedVideo;
                ChartboostSDK.Chartboost.didClickRewardedVideo += OnClickRewardedVideo;
                ChartboostSDK.Chartboost.didFailToLoadRewardedVideo += OnFailToLoadRewardedVideo;

                _initialized = true;
            }

            // Runs on every Initialize, outside the flag, so each instance requests a video for
            // its own location.
            RequestVideoCache(_videoLocation);
        }

        //video event handlers

        void OnFailToLoadRewardedVideo(CBLocation location, CBImpressionError error)
        {
            videoEvent(location, AdsAnalytics.VideoEvent.Fail, null);
        }

        void OnClickRewardedVideo(CBLocation location)
        {
            videoEvent(location, AdsAnalytics.VideoEvent.Click, null);
        }

        void OnCloseRewardedVideo(CBLocation location)
        {
            videoEvent(location, AdsAnalytics.VideoEvent.Close, null);
        }

        /// <summary>
        /// Placement is passed only for start and completion. Fail, click and close events are
        /// logged without one.
        /// </summary>
        void OnWillDisplayVideo(CBLocation location)
        {
            videoEvent(location, AdsAnalytics.VideoEvent.Start, m_lastVideoPlacementShown);
        }

        void OnCompleteRewardedVideo(CBLocation location, int reward)
        {
            videoEvent(location, AdsAnalytics.VideoEvent.View, m_lastVideoPlacementShown);
            // A completed video triggers a request for the next one at the same location. A video
            // closed without completion does not.
            RequestVideoCache(location);
        }

        //interstitial event handlers

        void OnCacheInterstitial(CBLocation location)
        {
            interstitialEvent(location, AdsAnalytics.InterstitialEvent.Cache, null);
        }

        void OnDidDismissInterstitialEvent(CBLocation location)
        {
            // Dismissal only re-caches and raises no analytics event. Close is reported separately
            // by OnDidCloseInterstitialEvent.
            RequestInterstitialCache(location);
        }

        void OnDidFailToLoadInterstitialEvent(CBLocation location, CBImpressionError error)
        {
            interstitialEvent(location, AdsAnalytics.InterstitialEvent.Fail, null);
        }

        void OnDidCloseInterstitialEvent(CBLocation location)
        {
            interstitialEvent(location, AdsAnalytics.InterstitialEvent.Close, lastInterstitialPlacementShown);
        }

        void OnDidClickInterstitialEvent(CBLocation location)
        {
            interstitialEvent(location, AdsAnalytics.InterstitialEvent.Click, lastInterstitialPlacementShown);
        }

        void OnDidShowInterstitialEvent(CBLocation location)
        {
            interstitialEvent(location, AdsAnalytics.InterstitialEvent.View, lastInterstitialPlacementShown);
        }

        //events

        protected static event Action<CBLocation, AdsAnalytics.InterstitialEvent, string> interstitialEvent;
        protected static event Action<CBLocation, AdsAnalytics.VideoEvent, string> videoEvent;

        protected void AdEventHandler(CBLocation location, AdsAnalytics.VideoEvent adEvent, string placement)
        {
            // Events for other locations are dropped, so a provider bound to one location ignores
            // events for the other.
            if (location.Equals(_videoLocation))
            {
                AdsAnalytics.LogAdEvent(adEvent, _analyticsId, placement);
                // View or Click settles the video callback with true, and NotView or Close with
                // false. The callback is cleared on first use, so a Close after a View leaves the
                // result true.
                switch (adEvent)
                {
                    case AdsAnalytics.VideoEvent.View:
                    case AdsAnalytics.VideoEvent.Click:
                        VideoAction(true);
                        break;
                    case AdsAnalytics.VideoEvent.NotView:
                    case AdsAnalytics.VideoEvent.Close:
                        VideoAction(false);
                        break;
                }
            }
        }

        protected virtual void AdEventHandler(CBLocation location, AdsAnalytics.InterstitialEvent adEvent, string placement)
        {
            if (location.Equals(_interstitialLocation))
            {
                AdsAnalytics.LogAdEvent(adEvent, _analyticsId, placement);
                switch (adEvent)
                {
                    // View, Click or Close settles the interstitial as shown. Fail and Cache only
                    // log and leave the callback pending.
                    case AdsAnalytics.InterstitialEvent.View:
                    case AdsAnalytics.InterstitialEvent.Click:
                    case AdsAnalytics.InterstitialEvent.Close:
                        InterstitialAction(true);
                        break;
                    case AdsAnalytics.InterstitialEvent.NotView:
                        InterstitialAction(false);
                        break;
                }
            }
        }

        void RequestVideoCache(CBLocation location)
        {
            // Requests a load only when nothing is cached, so repeated calls do not stack loads.
            if (!ChartboostSDK.Chartboost.hasRewardedVideo(location))
            {
                ChartboostSDK.Chartboost.cacheRewardedVideo(location);
            }
        }

        void IVideo.Show(string placement, Action<bool> completed)
        {
            m_lastVideoPlacementShown = placement;
            lastVideoAction = completed;
            ChartboostSDK.Chartboost.showRewardedVideo(_videoLocation);
        }

        bool IVideo.IsReady()
        {
            return ChartboostSDK.Chartboost.hasRewardedVideo(_videoLocation);
        }

        void VideoAction(bool success)
        {
            if (lastVideoAction != null)
            {
                lastVideoAction(success);
                lastVideoAction = null;
            }
        }

        bool IInterstitial.IsReady()
        {
            return ChartboostSDK.Chartboost.hasInterstitial(_interstitialLocation);
        }

        void IInterstitial.Cache()
        {
            RequestInterstitialCache(_interstitialLocation);
        }

        void IInterstitial.Show(string placement, Action<bool> completed)
        {
            lastInterstitialPlacementShown = placement;
            lastInterstitialAction = completed;
            // Start is logged when the show is requested, ahead of the SDK's display callback.
            AdsAnalytics.LogAdEvent(AdsAnalytics.InterstitialEvent.Start, _analyticsId, placement);
            ChartboostSDK.Chartboost.showInterstitial(_interstitialLocation);
        }

        void RequestInterstitialCache(CBLocation location)
        {
            if (!ChartboostSDK.Chartboost.hasInterstitial(location))
            {
                ChartboostSDK.Chartboost.cacheInterstitial(location);
                // Request is reported only when a load is actually issued. It goes through the
                // shared event, so it passes the same location filter and uses the same analytics
                // id.
                interstitialEvent(location, AdsAnalytics.InterstitialEvent.Request, null);
            }
        }

        void InterstitialAction(bool success)
        {
            if (lastInterstitialAction != null)
            {
                lastInterstitialAction(success);
                lastInterstitialAction = null;
            }
        }
    }
}
