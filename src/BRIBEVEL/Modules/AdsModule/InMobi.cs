/*
 * Adapts the InMobi SDK to the interstitial and rewarded-video interfaces, using one long-lived ad
 * object per type. Outside the editor, Initialize starts the plugin with the account id and loads
 * the first video; the interstitial object is created lazily on the first Cache. Each ad object
 * gets its event handlers only once, when it is created. Those handlers log analytics, settle the
 * callback stored by the last Show and reload the ad after it is dismissed.
 */
using System;
using InMobiAds.Api;
using UnityEngine;

namespace BRIBEVEL.Modules.AdsModule
{
    public class InMobi : IInterstitial, IVideo
    {
        InterstitialAd interstitial;
        RewardedVideoAd video;
        string lastVideoPlacement, lastInterstitialPlacement;
        /// <summary>
        /// Completion callbacks for the last video Show and the last interstitial Show. A later
        /// Show replaces one that has not been settled.
        /// </summary>
        Action<bool> lastVideoCallback, interstitialAction;

        public string Id
        {
            get
            {
                return "inmobi";
            }
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        public static void Register()
        {
            Ads.RegisterProvider(new InMobi());
        }

        public void Initialize()
        {
            // In the editor no plugin is created and no video is requested, so video stays null
            // and Show reports failure at once.
            if (Application.isEditor) return;
            InMobiPlugin instance = new InMobiPlugin(InMobiData.Config.AccountId);
            RequestVideoAd();
        }

        void IVideo.Show(string placement, Action<bool> completed)
        {
            // With no video object, the callback gets false immediately instead of waiting for an
            // SDK event.
            if (video == null)
            {
                if (completed != null) completed(false);
                return;
            }

            lastVideoPlacement = placement;
            lastVideoCallback = completed;
            video.Show();
        }

        bool IVideo.IsReady()
        {
            if (Application.isEditor) return false;
            // Ready only when a video object exists and the SDK reports it loaded. Always false in
            // the editor.
            return video != null && video.isReady();
        }

        void RequestVideoAd()
        {
            // Handlers are attached only when the object is created, so reloads reuse it without
            // subscribing twice.
            if (video == null)
            {
                var videoId = InMobiData.Config.VideoId;
                video = new RewardedVideoAd(videoId);
                video.OnAdLoadSucceeded += delegate (object sender, EventArgs e)
                {
                    AdsAnalytics.LogAdEvent(AdsAnalytics.VideoEvent.Cache, Id);
                };
                video.OnAdLoadFailed += delegate (object sender, AdLoadFailedEventArgs e)
                {
                    AdsAnalytics.LogAdEvent(AdsAnalytics.VideoEvent.Fail, Id);
                };

                video.OnAdWillDisplay += delegate (object sender, EventArgs e)
                {
                    AdsAnalytics.LogAdEvent(AdsAnalytics.VideoEvent.Start, Id);
                };
                video.OnUserLeftApplication += delegate (object sender, EventArgs e)
                {
                    AdsAnalytics.LogAdEvent(AdsAnalytics.VideoEvent.Click, Id, lastVideoPlacement);
                };
                video.OnAdDisplayed += delegate (object sender, EventArgs e)
                {
                    AdsAnalytics.LogAdEvent(AdsAnalytics.VideoEvent.View, Id, lastVideoPlacement);
                };
                video.OnAdDismissed += delegate (object sender, EventArgs e)
                {
                    AdsAnalytics.LogAdEvent(AdsAnalytics.VideoEvent.Close, Id, lastVideoPlacement);
                    // A video closed before its reward settles the callback as not watched.
                    if (lastVideoCallback != null) lastVideoCallback(false);
                    lastVideoCallback = null;
                    RequestVideoAd();
                };
                video.OnAdDisplayFailed += delegate (object sender, EventArgs e)
                {
                    AdsAnalytics.LogAdEvent(AdsAnalytics.VideoEvent.NotView, Id);
                    // The video callback is never cleared here, so later events from the same
                    // object can call it again.
                    if (lastVideoCallback != null) lastVideoCallback(false);
                };
                video.OnAdRewardActionCompleted += delegate (object sender, AdRewardActionCompletedEventArgs e)
                {
                    // If the reward arrives before dismissal, the callback gets true and is
                    // cleared, so the dismiss handler's false call is skipped. In the opposite
                    // order the result is false.
                    if (lastVideoCallback != null) lastVideoCallback(true);
                    lastVideoCallback = null;
                };
            }

            // Runs on every call, including reloads from the dismiss handler, and logs Request
            // after asking for the load.
            video.LoadAd();
            AdsAnalytics.LogAdEvent(AdsAnalytics.VideoEvent.Request, Id);
        }

        void IInterstitial.Show(string placement, Action<bool> completed)
        {
            // Before the first Cache there is no interstitial object, and Show returns without
            // storing or calling completed.
            if (interstitial == null) return;
            interstitialAction = completed;
            lastInterstitialPlacement = placement;
            AdsAnalytics.LogAdEvent(AdsAnalytics.InterstitialEvent.Start, Id, placement);
            interstitial.Show();
        }

        bool IInterstitial.IsReady()
        {
            return interstitial != null && interstitial.isReady();
        }

        void IInterstitial.Cache()
        {
            CacheInterstitial();
        }

        void InterstitialAction(bool success)
        {
            // Clears the callback after one call, so a dismissal following a display failure does
            // not report a second result.
            if (interstitialAction == null) return;
            interstitialAction(success);
            interstitialAction = null;
        }

        void CacheInterstitial()
        {
            if (interstitial == null)
            {
                interstitial = new InterstitialAd(InMobiData.Config.InterstitialId);
                interstitial.OnAdLoadFailed += delegate (object sender, AdLoadFailedEventArgs e)
                {
                    AdsAnalytics.LogAdEvent(AdsAnalytics.InterstitialEvent.Fail, Id);
                };
                interstitial.OnAdLoadSucceeded += delegate (object sender, EventArgs args)
                {
                    AdsAnalytics.LogAdEvent(AdsAnalytics.InterstitialEvent.Cache, Id);
                };
                interstitial.OnUserLeftApplication += delegate (object sender, EventArgs e)
                {
                    AdsAnalytics.LogAdEvent(AdsAnalytics.InterstitialEvent.Click, Id, lastInterstitialPlacement);
                };
                interstitial.OnAdDisplayed += delegate (object sender, EventArgs e)
                {
                    AdsAnalytics.LogAdEvent(AdsAnalytics.InterstitialEvent.View, Id, lastInterstitialPlacement);
                };
                interstitial.OnAdDisplayFailed += delegate (object sender, EventArgs e)
                {
                    AdsAnalytics.LogAdEvent(AdsAnalytics.InterstitialEvent.NotView, Id);
                    InterstitialAction(false);
                };
                interstitial.OnAdDismissed += delegate (object sender, EventArgs e)
                {
                    AdsAnalytics.LogAdEvent(AdsAnalytics.InterstitialEvent.Close, Id, lastInterstitialPlacement);
                    InterstitialAction(true);
                    // Requests the next interstitial right after one is dismissed.
                    CacheInterstitial();
                };
            }

            // A loaded interstitial is not reloaded, so repeated Cache calls add no Request
            // events.
            if (interstitial.isReady()) return;
            interstitial.LoadAd();
            AdsAnalytics.LogAdEvent(AdsAnalytics.InterstitialEvent.Request, Id);
        }
    }
}
