/*
 * Wraps the AdColony SDK as a rewarded-video provider that is registered with Ads before the first
 * scene loads. Initialize wires the SDK callbacks and then configures the SDK, and the
 * configuration callback starts the first ad request. After that, each close, expiry or unrewarded
 * view requests a replacement, so the cached ad in video is cleared and refilled in a loop. Show
 * stores the placement and the completion callback, and the reward callback later settles that
 * callback once with the SDK's success flag.
 */
using System;
using UnityEngine;

namespace BRIBEVEL.Modules.AdsModule
{
    public class AdColony : IVideo
    {
        /// <summary>
        /// Holds the last ad delivered by OnRequestInterstitial. It is null before the first
        /// delivery and while a request is in flight, which makes IsReady report false.
        /// </summary>
        private global::AdColony.InterstitialAd video;
        private Action<bool> videoCompleted;
        private string _videoPlacement;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void Register()
        {
            Ads.RegisterProvider(new AdColony());
        }

        public string Id
        {
            get
            {
                return "adcolony";
            }
        }

        /// <summary>
        /// Read from config on every access, so the check in Initialize and each later request use
        /// the current ZoneId.
        /// </summary>
        private string zoneId
        {
            get
            {
                return AdColonyData.Config.ZoneId;
            }
        }

        global::AdColony.AppOptions options
        {
            get
            {
                return new global::AdColony.AppOptions()
                {
                    AdOrientation = global::AdColony.AdOrientationType.AdColonyOrientationAll,
                    DisableLogging = true
                };
            }
        }

        public void Initialize()
        {
            var appId = AdColonyData.Config.AppId;

            // Both values are required. When either is null or empty, no handlers are attached and
            // Configure is never called, so no ad is ever requested.
            if (string.IsNullOrEmpty(appId) || string.IsNullOrEmpty(zoneId))
            {
                Debug.LogError("AdColony Error: AppId or ZoneId not defined, please verify your AdColonyData config");
                return;
            }

            var zoneIds = new string[] { zoneId };

            // Handlers are attached before Configure so that callbacks raised during or after
            // configuration, including OnConfigurationCompleted, reach this instance.
            global::AdColony.Ads.OnRewardGranted += OnRewardGranted;

            global::AdColony.Ads.OnClosed += OnClosed;
            global::AdColony.Ads.OnExpiring += OnExpiring;
            global::AdColony.Ads.OnOpened += OnOpened;
            global::AdColony.Ads.OnRequestInterstitialFailed += OnRequestInterstitialFailed;
            global::AdColony.Ads.OnRequestInterstitial += OnRequestInterstitial;
            global::AdColony.Ads.OnConfigurationCompleted += OnConfigurationCompleted;

            global::AdColony.Ads.Configure(appId, options, zoneIds);
        }

        void IVideo.Show(string placement, Action<bool> completed)
        {
            // Only one pending callback is kept, so a second Show before the reward callback
            // replaces the first.
            videoCompleted = completed;
            _videoPlacement = placement;
            global::AdColony.Ads.ShowAd(video);
        }

        bool IVideo.IsReady()
        {
            // Returns false in the editor and when nothing is cached; otherwise it returns true
            // until the SDK marks the ad expired.
            if (Application.isEditor || video == null) return false;
            return !video.Expired;
        }

        void OnRequestInterstitial(global::AdColony.InterstitialAd interstitialAd)
        {
            AdsAnalytics.LogAdEvent(AdsAnalytics.VideoEvent.Cache, "adcolony");
            video = interstitialAd;
        }

        void OnRequestInterstitialFailed()
        {
            AdsAnalytics.LogAdEvent(AdsAnalytics.VideoEvent.Fail, "adcolony");
        }

        void OnOpened(global::AdColony.InterstitialAd interstitialAd)
        {
            AdsAnalytics.LogAdEvent(AdsAnalytics.VideoEvent.Start, "adcolony", _videoPlacement);
        }

        void OnConfigurationCompleted(System.Collections.Generic.List<global::AdColony.Zone> zones)
        {
            CacheVideo();
        }

        void OnExpiring(global::AdColony.InterstitialAd interstitialAd)
        {
            CacheVideo();
        }

        void OnClosed(global::AdColony.InterstitialAd interstitialAd)
        {
            AdsAnalytics.LogAdEvent(AdsAnalytics.VideoEvent.Close, Id);
            CacheVideo();
        }

        /// <summary>
        /// A granted reward logs View. A denied one logs NotView and requests a new ad right away.
        /// Either way the pending callback receives success.
        /// </summary>
        void OnRewardGranted(string zoneId, bool success, string name, int amount)
        {
            if (success)
            {
                AdsAnalytics.LogAdEvent(AdsAnalytics.VideoEvent.View, Id, _videoPlacement);
            }
            else
            {
                AdsAnalytics.LogAdEvent(AdsAnalytics.VideoEvent.NotView, Id, _videoPlacement);
                CacheVideo();
            }

            VideoCompleted(success);
        }

        void CacheVideo()
        {
            // In the editor no SDK request is made and video keeps its current value.
            if (Application.isEditor) return;
            video = null;
            AdsAnalytics.LogAdEvent(AdsAnalytics.VideoEvent.Request, Id);
            global::AdColony.Ads.RequestInterstitialAd(zoneId);
        }

        void VideoCompleted(bool success)
        {
            // The callback is cleared after its single call, so a later reward event with no new
            // Show does nothing.
            if (Application.isEditor || videoCompleted == null) return;
            videoCompleted(success);
            videoCompleted = null;
        }
    }
}
