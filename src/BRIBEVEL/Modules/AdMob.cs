/*
 * Connects the Google Mobile Ads SDK to the Ads module as one provider that serves interstitial,
 * rewarded video and banner ads. A single instance is built and registered with Ads before the
 * first scene loads, and Initialize starts the SDK with the app id from AdMobData. Cache calls
 * create SDK ad objects keyed by AttributedProvider and record which AttributedProvider owns each
 * placement string. The SDK event handlers get only the ad object, so they use its Placement to
 * find the provider and report cache, view, click and close results to Ads. Show stores the
 * caller's analytics location per placement for those reports. Banners share one BannerView field,
 * so showing a banner destroys the one before it.
 */
using System.Collections.Generic;
using GoogleMobileAds.Api;
using System;
using BRIBEVEL.Modules.AdsModule;
using UnityEngine;

namespace BRIBEVEL.Modules
{
    /// <summary>
    /// The interface members are implemented explicitly, so Show, the cache calls and Initialize
    /// can only be reached through an IInterstitial, IVideo, IBanner or IProvider reference.
    /// </summary>
    public class AdMob : IInterstitial, IVideo, IBanner
    {
        /// <summary>
        /// Set by Register and handed to Ads.RegisterProvider.
        /// </summary>
        static AdMob thisInstance;

        /// <summary>
        /// Map a placement string to the AttributedProvider last cached or shown for it. The SDK
        /// handlers use these to turn an ad object's Placement back into the provider Ads expects.
        /// A later call for the same placement replaces the entry.
        /// </summary>
        private Dictionary<string, AttributedProvider> interstitialPerPlacement;
        private Dictionary<string, AttributedProvider> videoPerPlacement;
        private Dictionary<string, AttributedProvider> bannerPerPlacement;

        /// <summary>
        /// Hold the live SDK ad for each AttributedProvider. Closing an ad removes its entry, and
        /// that is what turns the availability checks false again.
        /// </summary>
        private Dictionary<AttributedProvider, InterstitialAd> interstitialAttrProvider;
        private Dictionary<AttributedProvider, RewardedAd> videoAttrProvider;

        /// <summary>
        /// Analytics location recorded by each Show, per placement, and read back by the event
        /// handlers. A placement with no entry yields an empty string.
        /// </summary>
        private Dictionary<string, string> interstitialAnalyticsLocation;
        private Dictionary<string, string> videoAnalyticsLocation;
        private Dictionary<string, string> bannerAnalyticsLocation;

        /// <summary>
        /// The one banner for all placements. Each banner Show replaces it.
        /// </summary>
        private BannerView _bannerAvailable;

        /// <summary>
        /// Translates the module's banner positions to SDK positions. A position missing from this
        /// table makes the lookup in IBanner.Show throw KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<Ads.BannerAdPosition, AdPosition> PositionDict = new Dictionary<Ads.BannerAdPosition, AdPosition>
        {
            { Ads.BannerAdPosition.TopLeft, AdPosition.TopLeft },
            { Ads.BannerAdPosition.TopCenter, AdPosition.Top },
            { Ads.BannerAdPosition.TopRight, AdPosition.TopRight },
            { Ads.BannerAdPosition.Centered, AdPosition.Center },
            { Ads.BannerAdPosition.BottomLeft, AdPosition.BottomLeft },
            { Ads.BannerAdPosition.BottomCenter, AdPosition.Bottom },
            { Ads.BannerAdPosition.BottomRight, AdPosition.BottomRight }
        };

        public AdMob()
        {
            interstitialPerPlacement = new Dictionary<string, AttributedProvider>();
            videoPerPlacement = new Dictionary<string, AttributedProvider>();
            bannerPerPlacement = new Dictionary<string, AttributedProvider>();
            interstitialAttrProvider = new Dictionary<AttributedProvider, InterstitialAd>();
            videoAttrProvider = new Dictionary<AttributedProvider, RewardedAd>();
            interstitialAnalyticsLocation = new Dictionary<string, string>();
            videoAnalyticsLocation = new Dictionary<string, string>();
            bannerAnalyticsLocation = new Dictionary<string, string>();
        }

        /// <summary>
        /// Unity runs this once before the first scene loads, so the provider is registered with
        /// Ads before scene objects start asking for ads.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        public static void Register()
        {
            thisInstance = new AdMob();
            Ads.RegisterProvider(thisInstance);
        }

        /// <summary>
        /// The same name that AdMobData passes to LoadProviderConfig when it reads the app id.
        /// </summary>
        public string Id => "admob";
        public bool Initialized { get; set; }
        /// <summary>
        /// One flag for all rewarded ads. HandleUserEarnedReward sets it, and
        /// HandleRewardedAdClosed reads it and then resets it. It therefore holds only while one
        /// rewarded ad shows at a time.
        /// </summary>
        bool didReceiveReward = false;

        /// <summary>
        /// allPlacements is ignored, because ads are created on demand in the cache and show calls.
        /// Initialized is set as soon as MobileAds.Initialize returns, with no SDK completion
        /// callback awaited.
        /// </summary>
        void IProvider.Initialize(Dictionary<string, List<string>> allPlacements)
        {
            var appId = AdMobData.Config.AppId;
            // Initialize the Google Mobile Ads SDK.
            MobileAds.Initialize(appId);
            Initialized = true;
        }

        #region Video

        /// <summary>
        /// Every request built in this class gets these same three test device ids, whether it is
        /// for video, interstitial or banner.
        /// </summary>
        void AddTestDevices(AdRequest.Builder builder)
        {
            builder.AddTestDevice("993EC1315662E4471BB0CD57513A0F1B");
            builder.AddTestDevice("7b445501968313e9ffd24c4c1fdc9006");
            builder.AddTestDevice("7000eab59868ef333d35eace261a09d9");
        }

        /// <summary>
        /// The location is recorded before Show so the opening, failure and close handlers can
        /// report it. The indexer throws KeyNotFoundException if no ad was cached for attrProvider
        /// or its entry was removed on close.
        /// </summary>
        void IVideo.Show(AttributedProvider attrProvider, string analyticsLocation)
        {
            videoAnalyticsLocation[attrProvider.Placement] = analyticsLocation;
            videoAttrProvider[attrProvider].Show();
        }

        /// <summary>
        /// True only when an ad object exists for attrProvider and the SDK reports it loaded. A
        /// request that is still loading, or one that failed, gives false.
        /// </summary>
        bool IVideo.HasVideoAvailable(AttributedProvider attrProvider)
        {
            return videoAttrProvider.ContainsKey(attrProvider) &&
                   videoAttrProvider[attrProvider] != null &&
                   videoAttrProvider[attrProvider].IsLoaded();
        }

        /// <summary>
        /// Returns early when a loaded ad already exists. Otherwise it starts a new load even if an
        /// earlier request for the same provider is still in flight, and the newer ad replaces the
        /// older one in the map.
        /// </summary>
        void IVideo.CacheVideo(AttributedProvider attrProvider)
        {
            if (((IVideo)this).HasVideoAvailable(attrProvider))
            {
                return;
            }
            var placement = attrProvider.Placement;
            // The placement string goes to the RewardedAd constructor, and every handler reads it
            // back through the sender's Placement property.
            var rewardedAd = new RewardedAd(placement);

            // Called when an ad request has successfully loaded.
            rewardedAd.OnAdLoaded += HandleRewardedAdLoaded;
            // Called when an ad request failed to load.
            rewardedAd.OnAdFailedToLoad += HandleRewardedAdFailedToLoad;
            // Called when an ad is shown.
            rewardedAd.OnAdOpening += HandleRewardedAdOpening;
            // Called when an ad request failed to show.
            rewardedAd.OnAdFailedToShow += HandleRewardedAdFailedToShow;
            // Called when the user should be rewarded for interacting with the ad.
            rewardedAd.OnUserEarnedReward += HandleUserEarnedReward;
            // Called when the ad is closed.
            rewardedAd.OnAdClosed += HandleRewardedAdClosed;
            // Create an empty ad request.
            AdRequest.Builder builder = new AdRequest.Builder();
            AddTestDevices(builder);

            // Load the rewarded ad with the request.
            rewardedAd.LoadAd(builder.Build());

            // Both maps are written after LoadAd is called. The handlers find the provider through
            // videoPerPlacement, and any event whose placement has no entry there is ignored by
            // their null checks.
            videoAttrProvider[attrProvider] = rewardedAd;
            videoPerPlacement[attrProvider.Placement] = attrProvider;
        }

        /// <summary>
        /// Like every handler below, this casts the sender back to its SDK ad type and looks up the
        /// provider by Placement. It reports nothing when the lookup returns null.
        /// </summary>
        void HandleRewardedAdLoaded(object sender, EventArgs args)
        {
            AdsLogger.Log("HandleRewardedAdLoaded event received");
            var rewardedAd = (RewardedAd)sender;
            var placement = rewardedAd.Placement;
            var attrProvider = GetVideoAttrProviderByPlacement(placement);
            if (attrProvider != null)
            {
                Ads.DidCacheSuccess(Ads.Ad.Video, attrProvider);
            }
        }

        void HandleRewardedAdFailedToLoad(object sender, AdErrorEventArgs args)
        {
            AdsLogger.Log("HandleRewardedAdFailedToLoad event received with message: " + args.Message);
            var rewardedAd = (RewardedAd)sender;
            var placement = rewardedAd.Placement;
            var attrProvider = GetVideoAttrProviderByPlacement(placement);
            if (attrProvider != null)
            {
                Ads.DidCacheFail(Ads.Ad.Video, attrProvider);
            }
        }

        /// <summary>
        /// Reports the view start with the location from the last IVideo.Show for this placement.
        /// </summary>
        void HandleRewardedAdOpening(object sender, EventArgs args)
        {
            AdsLogger.Log("HandleRewardedAdOpening event received");
            var rewardedAd = (RewardedAd)sender;
            var placement = rewardedAd.Placement;
            var attrProvider = GetVideoAttrProviderByPlacement(placement);
            var analyticsLocation = GetVideoAnalyticsLocation(placement);
            if (attrProvider != null)
            {
                Ads.DidViewStart(Ads.Ad.Video, attrProvider, analyticsLocation);
            }
        }

        /// <summary>
        /// A show failure is reported as a view error. The ad's entry in videoAttrProvider is left
        /// in place.
        /// </summary>
        void HandleRewardedAdFailedToShow(object sender, AdErrorEventArgs args)
        {
            AdsLogger.Log("HandleRewardedAdFailedToShow event received with message: " + args.Message);
            var rewardedAd = (RewardedAd)sender;
            var placement = rewardedAd.Placement;
            var attrProvider = GetVideoAttrProviderByPlacement(placement);
            var analyticsLocation = GetVideoAnalyticsLocation(placement);
            if (attrProvider != null)
            {
                Ads.DidViewError(Ads.Ad.Video, attrProvider, analyticsLocation);
            }
        }

        /// <summary>
        /// A reward event before the close gives DidViewReward, and no reward gives
        /// DidViewNoReward. The flag is then reset for the next ad. DidViewClose is sent last,
        /// after the map entry is handled.
        /// </summary>
        void HandleRewardedAdClosed(object sender, EventArgs args)
        {
            AdsLogger.Log("HandleRewardedAdClosed event received");
            var rewardedAd = (RewardedAd)sender;
            var placement = rewardedAd.Placement;
            var attrProvider = GetVideoAttrProviderByPlacement(placement);
            var analyticsLocation = GetVideoAnalyticsLocation(placement);
            if (attrProvider != null)
            {
                if (didReceiveReward)
                {                                                            
                    Ads.DidViewReward(Ads.Ad.Video, attrProvider, analyticsLocation);
                }
                else
                {                                        
                    Ads.DidViewNoReward(Ads.Ad.Video, attrProvider, analyticsLocation);
                }
                didReceiveReward = false;
                // Removing the entry makes HasVideoAvailable false, so the next CacheVideo
                // requests a fresh ad. An ad cached again while this one showed keeps its entry.
                if (videoAttrProvider.ContainsKey(attrProvider) && videoAttrProvider[attrProvider] == rewardedAd)
                {
                    videoAttrProvider[attrProvider] = null;
                    videoAttrProvider.Remove(attrProvider);
                }
                Ads.DidViewClose(Ads.Ad.Video, attrProvider, analyticsLocation);
            }
        }

        /// <summary>
        /// Only sets the flag. The reward reaches Ads through HandleRewardedAdClosed, not here.
        /// </summary>
        void HandleUserEarnedReward(object sender, Reward args)
        {
            AdsLogger.Log($"HandleRewardedAdRewarded event received for {args.Amount} {args.Type}");
            didReceiveReward = true;
        }

        #endregion

        #region Interstitial

        /// <summary>
        /// Records the location first, then shows. It throws KeyNotFoundException when nothing is
        /// cached for attrProvider.
        /// </summary>
        void IInterstitial.Show(AttributedProvider attrProvider, string analyticsLocation)
        {
            interstitialAnalyticsLocation[attrProvider.Placement] = analyticsLocation;
            interstitialAttrProvider[attrProvider].Show();
        }

        bool IInterstitial.HasInterstitialAvailable(AttributedProvider attrProvider)
        {
            return interstitialAttrProvider.ContainsKey(attrProvider) &&
                   interstitialAttrProvider[attrProvider] != null &&
                   interstitialAttrProvider[attrProvider].IsLoaded();
        }

        /// <summary>
        /// Unlike CacheVideo, this has no check for an ad that is already loaded. Each call creates
        /// and loads a new InterstitialAd and replaces the map entry for attrProvider.
        /// </summary>
        void IInterstitial.CacheInterstitial(AttributedProvider attrProvider)
        {
            var placement = attrProvider.Placement;

            var interstitial = new InterstitialAd(placement);
            interstitial.OnAdLoaded += new EventHandler<EventArgs>(HandleOnAdLoaded);
            // Interstitial load failures arrive as AdFailedToLoadEventArgs, while rewarded ads use
            // AdErrorEventArgs. Both carry only a Message.
            interstitial.OnAdFailedToLoad += new EventHandler<AdFailedToLoadEventArgs>(HandleOnAdFailedToLoad);
            interstitial.OnAdOpening += new EventHandler<EventArgs>(HandleOnAdOpened);
            interstitial.OnAdClosed += new EventHandler<EventArgs>(HandleOnAdClosed);
            interstitial.OnAdLeavingApplication += new EventHandler<EventArgs>(HandleOnAdLeavingApplication);

            AdRequest.Builder builder = new AdRequest.Builder();
            AddTestDevices(builder);

            interstitial.LoadAd(builder.Build());

            interstitialAttrProvider[attrProvider] = interstitial;
            interstitialPerPlacement[attrProvider.Placement] = attrProvider;
        }

        void HandleOnAdLoaded(object sender, EventArgs args)
        {
            AdsLogger.Log("HandleAdLoaded event received");
            var interstitial = (InterstitialAd)sender;
            var placement = interstitial.Placement;
            var attrProvider = GetInterstitialAttrProviderByPlacement(placement);
            if (attrProvider != null)
            {
                Ads.DidCacheSuccess(Ads.Ad.Interstitial, attrProvider);
            }
        }

        /// <summary>
        /// Reports a cache failure. The failed ad stays in the map, and HasInterstitialAvailable
        /// stays false because the ad never loads.
        /// </summary>
        void HandleOnAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
        {
            AdsLogger.Log("HandleFailedToReceiveAd event received with message: " + args.Message);
            var interstitial = (InterstitialAd)sender;
            var placement = interstitial.Placement;
            var attrProvider = GetInterstitialAttrProviderByPlacement(placement);
            if (attrProvider != null)
            {
                Ads.DidCacheFail(Ads.Ad.Interstitial, attrProvider);
            }
        }

        void HandleOnAdOpened(object sender, EventArgs args)
        {
            var interstitial = (InterstitialAd)sender;
            var placement = interstitial.Placement;
            var attrProvider = GetInterstitialAttrProviderByPlacement(placement);
            var analyticsLocation = GetInterstitialAnalyticsLocation(placement);
            AdsLogger.Log("HandleAdOpened event received placement: " + placement);
            if (attrProvider != null)
            {
                Ads.DidViewStart(Ads.Ad.Interstitial, attrProvider, analyticsLocation);
            }
        }

        /// <summary>
        /// The closed interstitial is destroyed before anything is reported. It cannot be shown
        /// again, so a later IInterstitial.Show needs a new CacheInterstitial first.
        /// </summary>
        void HandleOnAdClosed(object sender, EventArgs args)
        {
            var interstitial = (InterstitialAd)sender;
            var placement = interstitial.Placement;
            var attrProvider = GetInterstitialAttrProviderByPlacement(placement);
            var analyticsLocation = GetInterstitialAnalyticsLocation(placement);
            interstitial.Destroy();
            AdsLogger.Log("HandleAdClosed event received placement: " + placement);
            if (attrProvider != null)
            {
                // The entry is removed before DidViewClose, so a re-cache made from inside that
                // call keeps its new entry; so does one made while this ad showed.
                if (interstitialAttrProvider.ContainsKey(attrProvider) && interstitialAttrProvider[attrProvider] == interstitial)
                {
                    interstitialAttrProvider[attrProvider] = null;
                    interstitialAttrProvider.Remove(attrProvider);
                }
                Ads.DidViewClose(Ads.Ad.Interstitial, attrProvider, analyticsLocation);
            }
        }

        /// <summary>
        /// Leaving the app from an interstitial is reported to Ads as a click.
        /// </summary>
        void HandleOnAdLeavingApplication(object sender, EventArgs args)
        {
            var interstitial = (InterstitialAd)sender;
            var placement = interstitial.Placement;
            var attrProvider = GetInterstitialAttrProviderByPlacement(placement);
            var analyticsLocation = GetInterstitialAnalyticsLocation(placement);
            AdsLogger.Log("HandleAdLeavingApplication event received placement: " + placement);
            if (attrProvider != null)
            {
                Ads.DidViewClick(Ads.Ad.Interstitial, attrProvider, analyticsLocation);
            }
        }

        #endregion

        #region Banner

        /// <summary>
        /// Each call loads a new banner right away instead of showing a cached one. It records the
        /// placement mapping and location, destroys any existing BannerView, and builds a new one
        /// with the given size and mapped position. Ads hears of the view only when the load
        /// finishes.
        /// </summary>
        void IBanner.Show(AttributedProvider attrProvider, string analyticsLocation, Ads.BannerAdPosition position, int width, int height)
        {
            bannerPerPlacement[attrProvider.Placement] = attrProvider;

            var placement = attrProvider.Placement;
            bannerAnalyticsLocation[placement] = analyticsLocation;

            AdsLogger.LogFormat("[Admob] Loading banner with placement: {0} and size {1}, {2}", placement, width, height);

            // width and height go straight into AdSize. For example, 320 and 50 request a 320 by
            // 50 banner.
            var adSize = new AdSize(width, height);

            if (_bannerAvailable != null)
            {
                _bannerAvailable.Destroy();
            }
            // If the position is not in PositionDict, this throws after the previous banner has
            // already been destroyed.
            _bannerAvailable = new BannerView(placement, adSize, PositionDict[position]);

            AdRequest.Builder builder = new AdRequest.Builder();
            AddTestDevices(builder);

            // The handlers are attached before LoadAd so the load result is not missed.
            _bannerAvailable.OnAdLoaded += HandleOnBannerLoaded;
            _bannerAvailable.OnAdFailedToLoad += HandleOnBannerFailedToLoad;
            _bannerAvailable.OnAdLeavingApplication += HandleOnBannerLeavingApplication;
            _bannerAvailable.LoadAd(builder.Build());
        }

        /// <summary>
        /// Destroys the current banner whatever placement is passed. attrProvider is used only for
        /// the log line.
        /// </summary>
        void IBanner.Close(AttributedProvider attrProvider)
        {
            var placement = attrProvider.Placement;
            var analyticsLocation = GetBannerAnalyticsLocation(placement);
            AdsLogger.Log("[Admob] Closing banner with placement: " + placement);
            if (_bannerAvailable != null)
            {
                _bannerAvailable.Destroy();
            }
        }

        /// <summary>
        /// A banner counts as viewed once it loads, so DidViewStart is sent here and not from Show.
        /// </summary>
        void HandleOnBannerLoaded(object sender, EventArgs args)
        {
            var bannerView = (BannerView)sender;
            var placement = bannerView.Placement;
            var attrProvider = GetBannerAttrProviderByPlacement(placement);
            var analyticsLocation = GetBannerAnalyticsLocation(placement);
            AdsLogger.Log("[Admob] Loaded banner with placement: " + placement);

            if (attrProvider != null)
            {
                Ads.DidViewStart(Ads.Ad.Banner, attrProvider, analyticsLocation);
            }
        }

        /// <summary>
        /// Banners have no separate cache step, so a load failure is reported as a view error.
        /// </summary>
        void HandleOnBannerFailedToLoad(object sender, EventArgs args)
        {
            var bannerView = (BannerView)sender;
            var placement = bannerView.Placement;
            var attrProvider = GetBannerAttrProviderByPlacement(placement);
            var analyticsLocation = GetBannerAnalyticsLocation(placement);
            AdsLogger.Log("[Admob] Failed banner with placement: " + placement);

            if (attrProvider != null)
            {
                Ads.DidViewError(Ads.Ad.Banner, attrProvider, analyticsLocation);
            }
        }

        /// <summary>
        /// Leaving the app from a banner is reported to Ads as a click.
        /// </summary>
        void HandleOnBannerLeavingApplication(object sender, EventArgs args)
        {
            var bannerView = (BannerView)sender;
            var placement = bannerView.Placement;
            var attrProvider = GetBannerAttrProviderByPlacement(placement);
            var analyticsLocation = GetBannerAnalyticsLocation(placement);

            if (attrProvider != null)
            {
                Ads.DidViewClick(Ads.Ad.Banner, attrProvider, analyticsLocation);
            }
        }

        #endregion

        #region Common

        /// <summary>
        /// These lookups return null for a placement that was never cached or shown. Every handler
        /// checks for null and then stays silent.
        /// </summary>
        private AttributedProvider GetVideoAttrProviderByPlacement(string placement)
        {
            if (videoPerPlacement.ContainsKey(placement))
            {
                return videoPerPlacement[placement];
            }
            return null;
        }

        private AttributedProvider GetInterstitialAttrProviderByPlacement(string placement)
        {
            if (interstitialPerPlacement.ContainsKey(placement))
            {
                return interstitialPerPlacement[placement];
            }
            return null;
        }

        private AttributedProvider GetBannerAttrProviderByPlacement(string placement)
        {
            if (bannerPerPlacement.ContainsKey(placement))
            {
                return bannerPerPlacement[placement];
            }
            return null;
        }

        /// <summary>
        /// These return an empty string when Show was never called for the placement, for example
        /// for an opening event on an ad shown some other way.
        /// </summary>
        private string GetInterstitialAnalyticsLocation(string placement)
        {
            if (interstitialAnalyticsLocation.ContainsKey(placement))
            {
                return interstitialAnalyticsLocation[placement];
            }
            return string.Empty;
        }

        private string GetVideoAnalyticsLocation(string placement)
        {
            if (videoAnalyticsLocation.ContainsKey(placement))
            {
                return videoAnalyticsLocation[placement];
            }
            return string.Empty;
        }

        private string GetBannerAnalyticsLocation(string placement)
        {
            if (bannerAnalyticsLocation.ContainsKey(placement))
            {
                return bannerAnalyticsLocation[placement];
            }
            return string.Empty;
        }

        #endregion
    }
}
