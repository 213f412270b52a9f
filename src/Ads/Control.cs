/*
 * Wraps the BRIBEVEL ads module in a MonoBehaviour. Each show call first logs an ad opportunity
 * and then requests the ad. Video reward settings are fetched from a remote config wrapper, which
 * is given a static default instance.
 */
using System;
using BRIBEVEL.Modules;
using UnityEngine;

namespace Ads
{
    public class Control : MonoBehaviour
    {
        private const string AD_LOCATION_DEFAULT = "Default";

        private float _lastInterstitialShowTime;
        private DateTime _incentivizedBucketStartTime;

        protected class VideoRewardsConfig
        {
            public static readonly VideoRewardsConfig Default = new VideoRewardsConfig();

            public int MissionsInterval = 3;
            public float PercentageBonus = 0.1f;
        }

        public int MissionsInterval => GetConfigVideos().MissionsInterval;
        /// <summary>
        /// A remote bonus outside the 0 to 1 range is pinned, so 1.5 becomes 1 and -0.2 becomes 0.
        /// </summary>
        public float VideoBonusPercentage => Mathf.Clamp(GetConfigVideos().PercentageBonus, 0f, 1f);

        private VideoRewardsConfig GetConfigVideos()
        {
            return RemoteConfigWrapper.GetVideoRewardsConfig(VideoRewardsConfig.Default);
        }

        public void ShowInterstitial(string location = "")
        {
            BRIBEVEL.Modules.Ads.LogAdOpportunityEvent(BRIBEVEL.Modules.Ads.Ad.Interstitial, location);
            // The null callback means the caller gets no completion notice for interstitials.
            BRIBEVEL.Modules.Ads.Show(BRIBEVEL.Modules.Ads.Ad.Interstitial, location, null);
        }

        public void ShowVideo(Action<bool> onVideoCompleted = null)
        {
            BRIBEVEL.Modules.Ads.LogAdOpportunityEvent(BRIBEVEL.Modules.Ads.Ad.Video, AD_LOCATION_DEFAULT);
            // Video ads use the fixed "Default" location in both calls, so the logged opportunity
            // and the shown ad always match.
            BRIBEVEL.Modules.Ads.Show(BRIBEVEL.Modules.Ads.Ad.Video, AD_LOCATION_DEFAULT, onVideoCompleted);
        }
    }
}
