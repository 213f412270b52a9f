/*
 * Adapts the AppLovin SDK to both the interstitial and the rewarded-video interfaces. Outside the
 * editor, Initialize creates the callback receiver object, routes its events into CallbackHandler,
 * sets consent and the key, and preloads a rewarded video. Show stores the placement and
 * completion callback for each ad type. CallbackHandler logs each SDK event and settles the
 * matching callback once; it reloads videos after they are hidden and interstitials as soon as one
 * is displayed.
 */
using System;
using UnityEngine;

namespace BRIBEVEL.Modules.AdsModule
{
    public class AppLovinProvider : IInterstitial, IVideo
    {
        /// <summary>
        /// One pending callback per ad type. Each is set by Show and cleared after its first call.
        /// </summary>
        Action<bool> videoCompleted, interstitialCompleted;
        string videoLastPlacement, interstitialLastPlacement;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void Register()
        {
            Ads.RegisterProvider(new AppLovinProvider());
        }

        public string Id
        {
            get
            {
                return "applovin";
            }
        }

        public void Initialize()
        {
            // In the editor nothing is created or subscribed, and both IsReady checks return
            // false.
            if (Application.isEditor) return;

            new GameObject().AddComponent<AppLovinCallbackReceiver>();
            AppLovinCallbackReceiver.EventReceived += CallbackHandler;

            const bool hasUserConsent = true; //its a value to define if the users accepted sharing their data
            // The bool is sent as text: true.ToString() gives "True", which is lowered to "true".
            AppLovin.SetHasUserConsent(hasUserConsent.ToString().ToLower());

            // Trim removes surrounding whitespace from the configured key before it reaches the
            // SDK.
            AppLovin.SetSdkKey(AppLovinData.Config.AppKey.Trim());
            AppLovin.InitializeSdk();
            // Only a rewarded video is preloaded here. Interstitials load when Cache is called and
            // after each display.
            CacheVideo();
        }

        void IInterstitial.Show(string placement, Action<bool> completed)
        {
            interstitialLastPlacement = placement;
            interstitialCompleted = completed;
            // Start is logged when the show is requested, before the SDK reports anything.
            AdsAnalytics.LogAdEvent(AdsAnalytics.InterstitialEvent.Start, Id, placement);
            AppLovin.ShowInterstitial();
        }

        bool IInterstitial.IsReady()
        {
            return IsInterstialReady();
        }

        void IInterstitial.Cache()
        {
            CacheInterstitial();
        }

        void IVideo.Show(string placement, Action<bool> completed)
        {
            videoCompleted = completed;
            videoLastPlacement = placement;
            AdsAnalytics.LogAdEvent(AdsAnalytics.VideoEvent.Start, Id, videoLastPlacement);
            AppLovin.ShowRewardedInterstitial();
        }

        bool IVideo.IsReady()
        {
            return IsVideoReady();
        }

        void CallbackHandler(AppLovinCallbackReceiver.AppLovinEventId eventId)
        {
            // Event ids not listed here are ignored.
            switch (eventId)
            {
                case AppLovinCallbackReceiver.AppLovinEventId.LOADREWARDEDFAILED:
                    AdsAnalytics.LogAdEvent(AdsAnalytics.VideoEvent.Fail, Id);
                    break;
                case AppLovinCallbackReceiver.AppLovinEventId.HIDDENREWARDED:
                    AdsAnalytics.LogAdEvent(AdsAnalytics.VideoEvent.Close, Id, videoLastPlacement);
                    CacheVideo();
                    break;
                case AppLovinCallbackReceiver.AppLovinEventId.LOADEDREWARDED:
                    AdsAnalytics.LogAdEvent(AdsAnalytics.VideoEvent.Cache, Id);
                    break;
                case AppLovinCallbackReceiver.AppLovinEventId.DISPLAYEDREWARDED:
                    AdsAnalytics.LogAdEvent(AdsAnalytics.VideoEvent.Start, Id, videoLastPlacement);
                    break;
                case AppLovinCallbackReceiver.AppLovinEventId.REWARDREJECTED:
                    AdsAnalytics.LogAdEvent(AdsAnalytics.VideoEvent.NotView, Id);
                    // Rejected and approved rewards settle the video callback with false and true
                    // respectively. A hidden event only logs and reloads, so settling the callback
                    // depends on one of the two reward events.
                    VideoCompleted(false);
                    break;
                case AppLovinCallbackReceiver.AppLovinEventId.REWARDAPPROVED:
                    AdsAnalytics.LogAdEvent(AdsAnalytics.VideoEvent.View, Id, videoLastPlacement);
                    VideoCompleted(true);
                    break;
                case AppLovinCallbackReceiver.AppLovinEventId.LOADEDINTER:
                    AdsAnalytics.LogAdEvent(AdsAnalytics.InterstitialEvent.Cache, Id);
                    break;
                case AppLovinCallbackReceiver.AppLovinEventId.HIDDENINTER:
                    AdsAnalytics.LogAdEvent(AdsAnalytics.InterstitialEvent.Close, Id, interstitialLastPlacement);
                    // Closing settles an interstitial as shown and a load failure settles it as
                    // false. With no pending Show, the call does nothing because the callback is
                    // null.
                    InterstitialCompleted(true);
                    break;
                case AppLovinCallbackReceiver.AppLovinEventId.LOADINTERFAILED:
                    AdsAnalytics.LogAdEvent(AdsAnalytics.InterstitialEvent.Fail, Id);
                    InterstitialCompleted(false);
                    break;
                case AppLovinCallbackReceiver.AppLovinEventId.DISPLAYEDINTER:
                    AdsAnalytics.LogAdEvent(AdsAnalytics.InterstitialEvent.View, Id, interstitialLastPlacement);
                    // The next interstitial is requested while the current one is still on screen.
                    CacheInterstitial();
                    break;
            }
        }

        bool IsInterstialReady()
        {
            return Application.isEditor ? false : AppLovin.HasPreloadedInterstitial(null);
        }

        void CacheInterstitial()
        {
            // Skips the request when an ad is already loaded, so repeated Cache calls issue no
            // duplicate loads or Request events.
            if (IsInterstialReady()) return;
            AdsAnalytics.LogAdEvent(AdsAnalytics.InterstitialEvent.Request, Id);
            AppLovin.PreloadInterstitial(null);
        }

        void InterstitialCompleted(bool success)
        {
            if (interstitialCompleted == null) return;
            interstitialCompleted(success);
            interstitialCompleted = null;
        }

        bool IsVideoReady()
        {
            return Application.isEditor ? false : AppLovin.IsIncentInterstitialReady();
        }

        void CacheVideo()
        {
            if (IsVideoReady()) return;
            AdsAnalytics.LogAdEvent(AdsAnalytics.VideoEvent.Request, Id);
            AppLovin.LoadRewardedInterstitial();
        }

        void VideoCompleted(bool success)
        {
            if (videoCompleted == null) return;
            videoCompleted(success);
            videoCompleted = null;
        }
    }
}
