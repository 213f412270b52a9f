/*
 * Connects the InMobi SDK to the module's rewarded video, interstitial and banner provider
 * interfaces, and registers one instance with Ads before the first scene loads. For each
 * placement, the cache methods create an SDK ad object once, route its load, display, click,
 * dismiss and reward events to the matching Ads callbacks, store it in a static dictionary and
 * call LoadAd. The show methods record the caller's analytics location and then show the stored
 * ad, and the event handlers later look that location up by AttributedProvider. In the Unity
 * editor, the initialize, cache, show and availability methods do nothing or report false.
 */
namespace BRIBEVEL.Modules
{
    using System.Collections.Generic;
    using BRIBEVEL.Modules.AdsModule;

    using UnityEngine;
    using InMobiAds.Api;
    public class InMobi : IInterstitial, IVideo, IBanner, IProvider
    {
        // this stores the available videos keeping track of which placement is which.
        static Dictionary<string, RewardedVideoAd> _videosAvailable = new Dictionary<string, RewardedVideoAd>();
        /// <summary>
        /// Interstitials are keyed by placement string, in the same way as the video dictionary
        /// above.
        /// </summary>
        static Dictionary<string, InterstitialAd> _interstitialsAvailable = new Dictionary<string, InterstitialAd>();
        /// <summary>
        /// Only one banner exists at a time, because each banner Show destroys the previous one
        /// before creating a new one.
        /// </summary>
        static InMobiAds.Api.BannerAd _bannerAvailable;
        /// <summary>
        /// Analytics locations are keyed by the whole AttributedProvider, not by placement. Show
        /// writes them and the event handlers read them, and entries are only ever overwritten, so
        /// the most recent location stays.
        /// </summary>
        static Dictionary<AttributedProvider, string> _videoAnalyticsLocations = new Dictionary<AttributedProvider, string>();
        static Dictionary<AttributedProvider, string> _interstitialAnalyticsLocations = new Dictionary<AttributedProvider, string>();
        static Dictionary<AttributedProvider, string> _bannerAnalyticsLocations = new Dictionary<AttributedProvider, string>();

        public string Id
        {
            get { return "inmobi"; }
        }

        public bool Initialized { get; set; }

        /// <summary>
        /// Unity calls this before the first scene loads, so the provider is registered without any
        /// scene object having to call it.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        public static void Register()
        {
            BRIBEVEL.Modules.Ads.RegisterProvider(new InMobi());
        }


        void IProvider.Initialize(Dictionary<string, List<string>> allPlacements)
        {
            if (Application.isEditor)
            {
                return;
            }
            // The account id comes from InMobiData.Config, which picks the iOS or Android settings
            // and may apply an "inmobi"/"accountId" override. Initialized is set as soon as the
            // plugin object is constructed, not from an SDK callback.
            InMobiPlugin inmobi = new InMobiPlugin(InMobiData.Config.AccountId);
            inmobi.SetLogLevel("Debug");
            Initialized = true;
        }

        //
        // IVideo
        //

        void IVideo.Show(AttributedProvider attrProvider, string analyticsLocation)
        {
            if (Application.isEditor)
            {
                return;
            }
            // The location is stored before Show so that the display, click and dismiss handlers
            // can find it when the SDK fires them.
            _videoAnalyticsLocations[attrProvider] = analyticsLocation;
            // CacheVideo must already have stored an ad for this placement, because the dictionary
            // indexer throws if it has not. Readiness is not checked here.
            _videosAvailable[attrProvider.Placement].Show();
        }

        bool IVideo.HasVideoAvailable(AttributedProvider attrProvider)
        {
            if (Application.isEditor)
            {
                return false;
            }
            // ContainsKey is evaluated first, so an uncached placement returns false instead of
            // throwing.
            return _videosAvailable.ContainsKey(attrProvider.Placement) && _videosAvailable[attrProvider.Placement].isReady();
        }

        void IVideo.CacheVideo(AttributedProvider attrProvider)
        {
            if (Application.isEditor)
            {
                return;
            }
            // An ad that is already loaded and ready needs no second LoadAd.
            if (((IVideo)this).HasVideoAvailable(attrProvider))
            {
                return;
            }
            // The ad object is created and its handlers attached only once per placement. Later
            // calls reuse it and only call LoadAd again, so handlers are never attached twice.
            if (!_videosAvailable.ContainsKey(attrProvider.Placement) || _videosAvailable[attrProvider.Placement] == null)
            {
                RewardedVideoAd video = new RewardedVideoAd(attrProvider.Placement);
                // This flag is captured by every handler of this one video object and shared
                // across all of its shows. The reward event sets it, and the dismiss handler reads
                // it and then clears it.
                bool rewarded = false;

                // All of these handlers capture the attrProvider from the call that created the
                // ad. A later call with a different AttributedProvider for the same placement
                // still reports under the first one.
                video.OnAdLoadSucceeded += (a, b) =>
                {
                    Ads.DidCacheSuccess(Ads.Ad.Video, attrProvider);
                };

                video.OnAdLoadFailed += (a, b) =>
                {
                    Ads.DidCacheFail(Ads.Ad.Video, attrProvider);
                }; 

                video.OnUserLeftApplication += (a, b) =>
                {
                    string analyticsLocation = GetVideoAnalyticsLocation(attrProvider);
                    Ads.DidViewClick(Ads.Ad.Video, attrProvider, analyticsLocation);
                };                

                video.OnAdDisplayed += (a, b) =>
                {   
                    string analyticsLocation = GetVideoAnalyticsLocation(attrProvider);
                    Ads.DidViewStart(Ads.Ad.Video, attrProvider, analyticsLocation);
                }; 

                video.OnAdDisplayFailed += (a, b) =>
                {
                    string analyticsLocation = GetVideoAnalyticsLocation(attrProvider);
                    Ads.DidViewError(Ads.Ad.Video, attrProvider, analyticsLocation);
                };                

                // Example: if the reward completes before dismissal, the sequence is DidViewReward
                // and then DidViewClose. A dismissal without a reward gives DidViewNoReward and
                // then DidViewClose. The flag is reset so the next show starts unrewarded.
                video.OnAdDismissed += (a, b) =>
                {
                    string analyticsLocation = GetVideoAnalyticsLocation(attrProvider);
                    // A video closed before its reward reports no reward.
                    if (!rewarded)
                    {
                        Ads.DidViewNoReward(Ads.Ad.Video, attrProvider, analyticsLocation);
                    }
                    rewarded = false;
                    Ads.DidViewClose(Ads.Ad.Video, attrProvider, analyticsLocation);
                }; 


                // This is a second OnAdDisplayFailed subscriber. Events invoke subscribers in the
                // order they were added, so a failed display reports DidViewError first and then
                // DidViewNoReward.
                video.OnAdDisplayFailed += (a, b) =>
                {
                    string analyticsLocation = GetVideoAnalyticsLocation(attrProvider);
                    Ads.DidViewNoReward(Ads.Ad.Video, attrProvider, analyticsLocation);
                };
           
                video.OnAdRewardActionCompleted += (a, b) =>
                {
                    rewarded = true;
                    string analyticsLocation = GetVideoAnalyticsLocation(attrProvider);
                    Ads.DidViewReward(Ads.Ad.Video, attrProvider, analyticsLocation);
                };

                // The ad is stored before LoadAd, so the availability check and Show can find it
                // while it loads.
                _videosAvailable[attrProvider.Placement] = video;
            }

            // This runs for both new and reused ad objects, so it also reloads a placement after a
            // show or a failed load.
            _videosAvailable[attrProvider.Placement].LoadAd();
        }

        /// <summary>
        /// If no Show has recorded a location for this provider, a warning is logged and an empty
        /// string is returned, so event reporting still goes ahead.
        /// </summary>
        private string GetVideoAnalyticsLocation(AttributedProvider attrProvider)
        {
            if (_videoAnalyticsLocations.ContainsKey(attrProvider))
            {
                return _videoAnalyticsLocations[attrProvider];
            }
            else
            {
                AdsLogger.LogWarningFormat("[inmobi] Could not find analytics location for {0}", attrProvider);
                return System.String.Empty;
            }
        }

        //
        // IInterstitial
        //

        void IInterstitial.Show(AttributedProvider attrProvider, string analyticsLocation)
        {
            if (Application.isEditor)
            {
                return;
            }
            // Unlike the video Show, this returns quietly if the placement was never cached or is
            // not ready. In that case no location is recorded.
            if (!_interstitialsAvailable.ContainsKey(attrProvider.Placement) || _interstitialsAvailable[attrProvider.Placement] == null || !((IInterstitial)this).HasInterstitialAvailable(attrProvider))
            {
                return;
            }
            _interstitialAnalyticsLocations[attrProvider] = analyticsLocation;
            _interstitialsAvailable[attrProvider.Placement].Show();
        }

        bool IInterstitial.HasInterstitialAvailable(AttributedProvider attrProvider)
        {
            if (Application.isEditor)
            {
                return false;
            }
            return _interstitialsAvailable.ContainsKey(attrProvider.Placement) && _interstitialsAvailable[attrProvider.Placement].isReady();
        }

        void IInterstitial.CacheInterstitial(AttributedProvider attrProvider)
        {
            if (Application.isEditor)
            {
                return;
            }
            if (((IInterstitial)this).HasInterstitialAvailable(attrProvider))
            {
                return;
            }
            if (!_interstitialsAvailable.ContainsKey(attrProvider.Placement) || _interstitialsAvailable[attrProvider.Placement] == null)
            {
                // Interstitials have no reward tracking, so only load, click, display, display
                // failure and dismissal are reported.
                InterstitialAd interstitial = new InterstitialAd( attrProvider.Placement );

                interstitial.OnAdLoadFailed += (a, b) =>
                {
                    Ads.DidCacheFail(Ads.Ad.Interstitial, attrProvider);
                };
                interstitial.OnAdLoadSucceeded += (a, b) =>
                {
                    Ads.DidCacheSuccess(Ads.Ad.Interstitial, attrProvider);
                };
                interstitial.OnUserLeftApplication += (a, b) =>
                {
                    string analyticsLocation = GetInterstitialAnalyticsLocation(attrProvider);
                    Ads.DidViewClick(Ads.Ad.Interstitial, attrProvider, analyticsLocation);
                };
                interstitial.OnAdDisplayed += (a, b) =>
                {   
                    string analyticsLocation = GetInterstitialAnalyticsLocation(attrProvider);
                    Ads.DidViewStart(Ads.Ad.Interstitial, attrProvider, analyticsLocation);

                }; 
                interstitial.OnAdDisplayFailed += (a, b) =>
                {
                    string analyticsLocation = GetInterstitialAnalyticsLocation(attrProvider);
                    Ads.DidViewError(Ads.Ad.Interstitial, attrProvider, analyticsLocation);

                };
                interstitial.OnAdDismissed += (a, b) =>
                {
                    string analyticsLocation = GetInterstitialAnalyticsLocation(attrProvider);
                    Ads.DidViewClose(Ads.Ad.Interstitial, attrProvider, analyticsLocation);
                };

                _interstitialsAvailable[attrProvider.Placement] = interstitial;
            }

            _interstitialsAvailable[attrProvider.Placement].LoadAd();
        }



        private string GetInterstitialAnalyticsLocation(AttributedProvider attrProvider)
        {
            if (_interstitialAnalyticsLocations.ContainsKey(attrProvider))
            {
                return _interstitialAnalyticsLocations[attrProvider];
            }
            else
            {
                AdsLogger.LogWarningFormat("[inmobi] Could not find analytics location for {0}", attrProvider);
                return System.String.Empty;
            }
        }


        //
        // IBanner
        //
        void IBanner.Show(AttributedProvider attrProvider, string analyticsLocation, Ads.BannerAdPosition position, int width, int height)
        {
            if (Application.isEditor)
            {
                return;
            }

            //Close the ad if it was already showing 
            if (_bannerAvailable != null)
            {
                // The previous banner is destroyed so that only one is ever live. Its handlers
                // keep the location they captured.
                _bannerAvailable.DestroyAd();
            }

             // The position enum is passed to the SDK as its integer value, and width and height
             // are passed through unchanged.
             _bannerAvailable = new BannerAd(attrProvider.Placement, width, height, (int)position);
        
             // Banner handlers use the analyticsLocation parameter directly rather than the
             // dictionary. A successful load counts as the view start and a failed load as a view
             // error.
             _bannerAvailable.OnAdLoadFailed += (a, b) =>
             {
                 Ads.DidViewError(Ads.Ad.Banner, attrProvider, analyticsLocation);
             };

             _bannerAvailable.OnAdLoadSucceeded += (a, b) =>
             {
                 Ads.DidViewStart(Ads.Ad.Banner, attrProvider, analyticsLocation);
             };
             _bannerAvailable.OnUserLeftApplication += (a, b) =>
             {
                 Ads.DidViewClick(Ads.Ad.Banner, attrProvider, analyticsLocation);
             };

            _bannerAnalyticsLocations[attrProvider] = analyticsLocation;

            _bannerAvailable.LoadAd();
        }

        void IBanner.Close(AttributedProvider attrProvider)
        {
            // If no banner was ever shown, there is nothing to destroy.
            if (_bannerAvailable == null)
            { 
                return;
            }
            string analyticsLocation = GetBannerAnalyticsLocation(attrProvider);
            // attrProvider is not used to choose which banner to close; whichever banner is
            // current is destroyed.
            _bannerAvailable.DestroyAd();
        }

        /// <summary>
        /// This behaves like the video and interstitial lookups: a missing entry logs a warning and
        /// returns an empty string.
        /// </summary>
        private string GetBannerAnalyticsLocation(AttributedProvider attrProvider)
        {
            if (_bannerAnalyticsLocations.ContainsKey(attrProvider))
            {
                return _bannerAnalyticsLocations[attrProvider];
            }
            else
            {
                AdsLogger.LogWarningFormat("[inmobi] Could not find analytics location for {0}", attrProvider);
                return System.String.Empty;
            }
        }



    }


}
