/*
 * Runs a singleton ad manager for a Unity game. Registered providers are matched against the
 * remote ads config to build ordered waterfalls for banners, interstitials, videos and their
 * crosspromo variants, and each waterfall is handed to a per-format controller. Caching walks a
 * waterfall one provider at a time: each request starts a stopwatch and a timed executor, and the
 * provider's callbacks or the timeout move the walk on. Provider callbacks come back through the
 * static Did* methods, which look up the matching timers and executor by AttributedProvider. Show
 * requests set DisplayingAd until completion, and failed shows restart caching for that format.
 */
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using UnityEngine;

namespace BRIBEVEL.Modules
{
    public class Ads : AutoCreateManager<Ads>
    {
        /// <summary>
        /// Static flag read by OnApplicationFocus; it stays true from Show until the wrapped
        /// completion callback runs, so focus lost to an ad's overlay does not restart caching.
        /// </summary>
        static bool displayingAd;

        #region REGISTERED PROVIDERS
        /// <summary>
        /// Provider ids; SetupAttributedProviders and GetPlacementsForProvider compare them with
        /// IProvider.Id and with the first key of each config entry.
        /// </summary>
        public const string KeyProviderAdColony = "adcolony";
        public const string KeyProviderAdMob = "admob";
        public const string KeyProviderAppLovin = "applovin";
        public const string KeyProviderChartboost = "chartboost";
        public const string KeyProviderFacebook = "facebook";
        public const string KeyProviderInMobi = "inmobi";
        public const string KeyProviderMoPub = "mopub";
        public const string KeyProviderUnityAds = "unityads";
        public const string KeyProviderVungle = "vungle";
        public const string KeyProviderCrossPromo = "xp";
        public const string KeyProviderIronSource = "ironsource";
        public const string KeyProviderAdspot = "adspot";
        #endregion

        #region PLACEMENTS KEYS
        /// <summary>
        /// Keys of the placement map that GetAllPlacementsForProvider builds and passes to
        /// IProvider.Initialize.
        /// </summary>
        public const string RegularBannersKey = "regular_banners";
        public const string RegularInterstitialsKey = "regular_interstitials";
        public const string RegularVideosKey = "regular_videos";
        public const string CrosspromoInterstitialsKey = "crosspromo_interstitials";
        public const string CrosspromoVideosKey = "crosspromo_videos";
        #endregion

        /// <summary>
        /// Prefix of the PlayerPrefs key recording a shown one-time ad; the campaign name is
        /// appended with no separator.
        /// </summary>
        private const string OneTimeAdPrefix = "BRIBEVEL.Ads.OneTimeAd";

        /// <summary>
        /// Timeout executor of the latest cache request per provider, stored by TryToCacheNextAd
        /// and handed to the controller by DidCacheSuccess and DidCacheFail; a new request for the
        /// same provider overwrites the entry.
        /// </summary>
        Dictionary<AttributedProvider, OneTimeExecutor> providerExecutors = new Dictionary<AttributedProvider, OneTimeExecutor>();
        /// <summary>
        /// Session counters, zeroed by OnApplicationPause on both pause and resume and incremented
        /// only by successful shows.
        /// </summary>
        internal int numInterstitialsShownInSession = 0;
        internal int numVideoShownInSession = 0;
        internal float lastInterstitialShowTime = 0;

        /// <summary>
        /// Per-provider stopwatches: cache request to cache callback, view request (set through
        /// SetViewRequestTimer) to view start or error, and view start to close. Each getter
        /// removes its entry once read.
        /// </summary>
        Dictionary<AttributedProvider, Stopwatch> cacheRequestTimers = new Dictionary<AttributedProvider, Stopwatch>();
        Dictionary<AttributedProvider, Stopwatch> viewRequestTimers = new Dictionary<AttributedProvider, Stopwatch>();
        Dictionary<AttributedProvider, Stopwatch> viewStartTimers = new Dictionary<AttributedProvider, Stopwatch>();

        public enum Ad
        {
            Interstitial,
            Video,
            InterstitialCrosspromo,
            VideoCrosspromo,
            Banner
        }

        public enum BannerAdPosition
        {
            TopLeft,
            TopCenter,
            TopRight,
            Centered,
            BottomLeft,
            BottomCenter,
            BottomRight
        }

        /// <summary>
        /// Result of a controller's Cache call, which TryToCacheNextAd uses to stop the timeout,
        /// wait for a callback, or skip to the next provider.
        /// </summary>
        public enum CacheState
        {
            CacheInProgress,
            InvalidProvider,
            AlreadyHasCache
        }

        /// <summary>
        /// Optional overrides given to Initialize; when null, Config falls back to RemoteConfig and
        /// firstSession to Analytics.
        /// </summary>
        public delegate AdsConfig ConfigDelegate();
        public delegate bool FirstSessionDelegate();

        Dictionary<string, IProvider> m_registeredProviders = new Dictionary<string, IProvider>();
        /// <summary>
        /// Returns a new list built from the dictionary's values on each read, so callers can
        /// iterate it while providers are being registered.
        /// </summary>
        public static List<IProvider> RegisteredProviders
        {
            get { return Instance.m_registeredProviders.Values.ToList(); }
        }

        ConfigDelegate config;
        FirstSessionDelegate firstSessionDelegate;

        bool oneTimeEnable = true;
        bool autoCacheEnabled = true;

        BannerController bannerController;
        public static bool DisplayingAd { get { return displayingAd; } set { displayingAd = value; } }
        internal static bool PayingUser { get { return Iap.IsPayingUser; } }
        /// <summary>
        /// Evaluated again on every read, so one method may see different values if the delegate or
        /// remote config changes between reads.
        /// </summary>
        public static AdsConfig Config { get { return Instance.config != null ? Instance.config() : RemoteConfig.Get<AdsConfig>("BRIBEVELAds", AdsModule.AdsData.Config); } }
        internal bool firstSession { get { return firstSessionDelegate != null ? firstSessionDelegate() : Analytics.IsFirstSession; } }
        /// <summary>
        /// Controllers are created on first access. The regular and crosspromo instances differ
        /// only in the first constructor flag.
        /// </summary>
        BannerController BannerController { get { if (bannerController == null) { bannerController = new BannerController(this); } return bannerController; } set { bannerController = value; } }

        InterstitialController interstitialController;
        InterstitialController InterstitialController { get { if (interstitialController == null) { interstitialController = new InterstitialController(this, true, true); } return interstitialController; } set { interstitialController = value; } }

        InterstitialController interstitialCrosspromoController;
        InterstitialController InterstitialCrosspromoController { get { if (interstitialCrosspromoController == null) { interstitialCrosspromoController = new InterstitialController(this, false, true); } return interstitialCrosspromoController; } set { interstitialCrosspromoController = value; } }

        VideoController videoController;
        VideoController VideoController { get { if (videoController == null) { videoController = new VideoController(this, true, true); } return videoController; } set { videoController = value; } }

        VideoController videoCrosspromoController;
        VideoController VideoCrosspromoController { get { if (videoCrosspromoController == null) { videoCrosspromoController = new VideoController(this, false, true); } return videoCrosspromoController; } set { videoCrosspromoController = value; } }

        #region INITIALIZATION
        /// <summary>
        /// Runs before the first scene loads with no overrides, so the manager exists even if game
        /// code never calls Initialize.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void InitializeOnLoadMethod()
        {
            Initialize();
        }

        /// <summary>
        /// Builds the waterfalls and starts caching, then tries the one-time ad. The remote config
        /// subscription comes last and is removed in OnDestroy.
        /// </summary>
        void Start()
        {
            SetupProvidersConfigs();
            TriggerOneTimeAd();
            RemoteConfig.Changed += OnRemoteConfigChanged;
        }

        protected override void OnDestroy()
        {
            RemoteConfig.Changed -= OnRemoteConfigChanged;
            base.OnDestroy();
        }

        /// <summary>
        /// Counters reset on both pause and resume, so the session limits count from the last
        /// transition. The one-time ad is retried only on resume.
        /// </summary>
        void OnApplicationPause(bool pauseStatus)
        {
            numInterstitialsShownInSession = 0;
            numVideoShownInSession = 0;
            if (!pauseStatus)
            {
                TriggerOneTimeAd();
            }
        }

        /// <summary>
        /// Caching happens when focus is regained. DisplayingAd prevents restarting the waterfalls
        /// while an ad's own overlay is taking focus.
        /// </summary>
        void OnApplicationFocus(bool hasFocus)
        {
            AdsLogger.LogFormat("pauseStatus={0} DisplayingAd={1}", hasFocus, DisplayingAd);
            // Only the regular interstitial and video waterfalls restart here; each CacheAd resets
            // its waterfall to the top.
            if (hasFocus && !DisplayingAd)
            {
                AdsLogger.Log("Caching ads when coming back from background");
                CacheAd(Ads.Ad.Interstitial);
                CacheAd(Ads.Ad.Video);
            }
        }

        /// <summary>
        /// Analytics is initialized first. Reset runs only when an override is given; both fields
        /// are then assigned, so a call with one override clears the other back to its default.
        /// </summary>
        public static void Initialize(ConfigDelegate config = null, FirstSessionDelegate firstSessionDelegate = null)
        {
            BRIBEVEL.Modules.Analytics.Initialize(null);
            
            if (config != null || firstSessionDelegate != null)
            { 
                Instance.Reset();
            }
            Instance.config = config;
            Instance.firstSessionDelegate = firstSessionDelegate;

            Create();
        }
        #endregion

        /// <summary>
        /// Does nothing when the ads config is disabled, and then neither sets DisplayingAd nor
        /// calls completed.
        /// </summary>
        public static void Show(Ad adType, string analyticsLocation, System.Action<bool> completed = null)
        {
            if (!Config.enable) return;

            DisplayingAd = true;
            // Wraps the caller's callback so DisplayingAd is cleared after it runs, whether the
            // show succeeded or failed.
            System.Action<bool> finalCompletedAction = (bool success) =>
            {
                if (completed != null)
                    completed(success);

                DisplayingAd = false;
                return;
            };

            // Banner has no case here; banners are shown through LoadBanner.
            switch (adType)
            {
                case Ad.Video:
                    Instance.TryToShowVideo(Ad.Video, Instance.VideoController, analyticsLocation, finalCompletedAction);
                    break;
                case Ad.VideoCrosspromo:
                    Instance.TryToShowVideo(Ad.VideoCrosspromo, Instance.VideoCrosspromoController, analyticsLocation, finalCompletedAction);
                    break;
                case Ad.Interstitial:
                    Instance.TryToShowInterstitial(Ad.Interstitial, Instance.InterstitialController, analyticsLocation, finalCompletedAction);
                    break;
                case Ad.InterstitialCrosspromo:
                    Instance.TryToShowInterstitial(Ad.InterstitialCrosspromo, Instance.InterstitialCrosspromoController, analyticsLocation, finalCompletedAction);
                    break;
            }
        }

        /// <summary>
        /// Ignored when ads are disabled or the provider is null. Ids are unique and the first
        /// registration wins. A provider registered after the waterfalls are built joins them only
        /// when SetupProvidersConfigs runs again, through InitializeProviders or a remote config
        /// change.
        /// </summary>
        public static void RegisterProvider(IProvider provider)
        {
            if (!Config.enable || provider == null)
                return;

            if (Instance.m_registeredProviders.ContainsKey(provider.Id))
                return;

            AdsLogger.Log("Registering " + provider.Id);
            Instance.m_registeredProviders[provider.Id] = provider;
        }

        /// <summary>
        /// When disabled, CacheAd returns before resetting any waterfall, so no new cache walks
        /// start. Requests already in flight still call back.
        /// </summary>
        public static void SetAutoCache(bool enable)
        {
            Instance.autoCacheEnabled = enable;
            AdsLogger.Log("Auto cache is " + (Instance.autoCacheEnabled ? "enabled" : "disabled"));
        }

        public static void SetActiveOneTimeAd(bool enable)
        {
            Instance.oneTimeEnable = enable;
        }

        /// <summary>
        /// Rebuilds every waterfall from the current config, restarts interstitial and video
        /// caching, and retries the one-time ad.
        /// </summary>
        internal static void InitializeProviders()
        {
            Instance.SetupProvidersConfigs();
            Instance.TriggerOneTimeAd();
        }

        #region Callbacks for providers
        /// <summary>
        /// The executor may be null when no cache request was recorded for this provider. The
        /// elapsed time is -1 when its stopwatch is missing.
        /// </summary>
        internal static void DidCacheSuccess(Ad adType, AttributedProvider attrProvider)
        {
            AdsLogger.Log(adType, "Did cache success.");
            OneTimeExecutor executor = null;
            if (Instance.providerExecutors.ContainsKey(attrProvider))
            {
                executor = Instance.providerExecutors[attrProvider];
            }
            // Reading the elapsed time also removes the cache timer, so a second callback for the
            // same request gets -1 and logs a warning.
            long elapsedTime = Instance.GetCacheRequestElapsedTime(attrProvider);

            switch (adType)
            {
                case Ad.Banner:
                    throw new System.Exception("Banner has no cache flow");
                case Ad.Interstitial:
                    Instance.InterstitialController.DidCacheSuccess(attrProvider, elapsedTime, executor);
                    break;
                case Ad.InterstitialCrosspromo:
                    Instance.InterstitialCrosspromoController.DidCacheSuccess(attrProvider, elapsedTime, executor);
                    break;
                case Ad.Video:
                    Instance.VideoController.DidCacheSuccess(attrProvider, elapsedTime, executor);
                    break;
                case Ad.VideoCrosspromo:
                    Instance.VideoCrosspromoController.DidCacheSuccess(attrProvider, elapsedTime, executor);
                    break;
            }
        }

        internal static void DidCacheFail(Ad adType, AttributedProvider attrProvider)
        {
            AdsLogger.Log(adType, "Did cache fail.");

            OneTimeExecutor executor = null;
            if (Instance.providerExecutors.ContainsKey(attrProvider))
            {
                executor = Instance.providerExecutors[attrProvider];
            }
            long elapsedTime = Instance.GetCacheRequestElapsedTime(attrProvider);

            switch (adType)
            {
                case Ad.Banner:
                    throw new System.Exception("Banner has no cache flow");
                case Ad.Interstitial:
                    Instance.InterstitialController.DidCacheFail(attrProvider, elapsedTime, executor);
                    break;
                case Ad.InterstitialCrosspromo:
                    Instance.InterstitialCrosspromoController.DidCacheFail(attrProvider, elapsedTime, executor);
                    break;
                case Ad.Video:
                    Instance.VideoController.DidCacheFail(attrProvider, elapsedTime, executor);
                    break;
                case Ad.VideoCrosspromo:
                    Instance.VideoCrosspromoController.DidCacheFail(attrProvider, elapsedTime, executor);
                    break;
            }
        }

        /// <summary>
        /// Reports how long the view request took before failing, measured from the timer set
        /// through SetViewRequestTimer.
        /// </summary>
        internal static void DidViewError(Ad adType, AttributedProvider attrProvider, string analyticsLocation)
        {
            long elapsedTime = Instance.GetViewRequestElapsedTime(attrProvider);

            switch (adType)
            {
                case Ad.Banner:
                    Instance.BannerController.DidViewError(attrProvider, analyticsLocation);
                    break;
                case Ad.Interstitial:
                    Instance.InterstitialController.DidViewError(attrProvider, analyticsLocation, elapsedTime);
                    break;
                case Ad.InterstitialCrosspromo:
                    Instance.InterstitialCrosspromoController.DidViewError(attrProvider, analyticsLocation, elapsedTime);
                    break;
                case Ad.Video:
                    Instance.VideoController.DidViewError(attrProvider, analyticsLocation, elapsedTime);
                    break;
                case Ad.VideoCrosspromo:
                    Instance.VideoCrosspromoController.DidViewError(attrProvider, analyticsLocation, elapsedTime);
                    break;
            }
        }

        /// <summary>
        /// Starts the view-start timer before forwarding, so DidViewClose can report how long the
        /// ad stayed on screen.
        /// </summary>
        internal static void DidViewStart(Ad adType, AttributedProvider attrProvider, string analyticsLocation)
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            Instance.viewStartTimers[attrProvider] = stopwatch;

            // View request time ends here; both start and error consume the same timer, so only
            // the first of them gets a real value.
            long elapsedTime = Instance.GetViewRequestElapsedTime(attrProvider);

            switch (adType)
            {
                case Ad.Banner:         
                    Instance.BannerController.DidViewStart(attrProvider, analyticsLocation);
                    break;
                case Ad.Interstitial:
                    Instance.InterstitialController.DidViewStart(attrProvider, analyticsLocation, elapsedTime);
                    break;
                case Ad.InterstitialCrosspromo:
                    Instance.InterstitialCrosspromoController.DidViewStart(attrProvider, analyticsLocation, elapsedTime);
                    break;
                case Ad.Video:
                    Instance.VideoController.DidViewStart(attrProvider, analyticsLocation, elapsedTime);
                    break;
                case Ad.VideoCrosspromo:  
                    Instance.VideoCrosspromoController.DidViewStart(attrProvider, analyticsLocation, elapsedTime);
                    break;
            }
        }

        internal static void DidViewClick(Ad adType, AttributedProvider attrProvider, string analyticsLocation)
        {
            switch (adType)
            {
                case Ad.Banner:
                    Instance.BannerController.DidViewClick(attrProvider, analyticsLocation);
                    break;
                case Ad.Interstitial:
                    Instance.InterstitialController.DidViewClick(attrProvider, analyticsLocation);
                    break;
                case Ad.InterstitialCrosspromo:
                    Instance.InterstitialCrosspromoController.DidViewClick(attrProvider, analyticsLocation);
                    break;
                case Ad.Video:
                    Instance.VideoController.DidViewClick(attrProvider, analyticsLocation);
                    break;
                case Ad.VideoCrosspromo:
                    Instance.VideoCrosspromoController.DidViewClick(attrProvider, analyticsLocation);
                    break;
            }
        }

        /// <summary>
        /// Uses the timer started in DidViewStart; if no start was reported, the elapsed time is
        /// -1.
        /// </summary>
        internal static void DidViewClose(Ad adType, AttributedProvider attrProvider, string analyticsLocation)
        {
            long elapsedTime = Instance.GetViewStartElapsedTime(attrProvider);

            switch (adType)
            {
                case Ad.Banner:
                    throw new System.Exception("Banner provider shouldn't call DidViewClose (already called by BannerController)");
                case Ad.Interstitial:
                    Instance.InterstitialController.DidViewClose(attrProvider, analyticsLocation, elapsedTime);
                    break;
                case Ad.InterstitialCrosspromo:
                    Instance.InterstitialCrosspromoController.DidViewClose(attrProvider, analyticsLocation, elapsedTime);
                    break;
                case Ad.Video:
                    Instance.VideoController.DidViewClose(attrProvider, analyticsLocation, elapsedTime);
                    break;
                case Ad.VideoCrosspromo:
                    Instance.VideoCrosspromoController.DidViewClose(attrProvider, analyticsLocation, elapsedTime);
                    break;
            }
        }

        /// <summary>
        /// Only video formats carry rewards; the other types throw so a mis-wired provider callback
        /// fails loudly.
        /// </summary>
        internal static void DidViewReward(Ad adType, AttributedProvider attrProvider, string analyticsLocation)
        {
            switch (adType)
            {
                case Ad.Banner:
                    throw new System.Exception("Banner has no reward");
                case Ad.Interstitial:
                case Ad.InterstitialCrosspromo:
                    throw new System.Exception("Interstitial has no reward");
                case Ad.Video:
                    Instance.VideoController.DidViewReward(attrProvider, analyticsLocation);
                    break;
                case Ad.VideoCrosspromo:
                    Instance.VideoCrosspromoController.DidViewReward(attrProvider, analyticsLocation);
                    break;
            }
        }

        internal static void DidViewNoReward(Ad adType, AttributedProvider attrProvider, string analyticsLocation)
        {
            switch (adType)
            {
                case Ad.Banner:
                    throw new System.Exception("Banner has no reward");
                case Ad.Interstitial:
                case Ad.InterstitialCrosspromo:
                    throw new System.Exception("Interstitial has no reward");
                case Ad.Video:
                    Instance.VideoController.DidViewNoReward(attrProvider, analyticsLocation);
                    break;
                case Ad.VideoCrosspromo:
                    Instance.VideoCrosspromoController.DidViewNoReward(attrProvider, analyticsLocation);
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Defaults to a 320x50 banner; the waterfall comes from SetupProvidersConfigs.
        /// </summary>
        public static void LoadBanner(string analyticsLocation, int width = 320, int height = 50)
        {
            Instance.BannerController.LoadBanner(analyticsLocation, width, height);
        }

        public static void StopLoadingBanner()
        {
            Instance.BannerController.StopLoadingBanners();
        }

        /// <summary>
        /// Returns false when the one-time ad is disabled, has no campaign, was already shown, or
        /// could not be shown.
        /// </summary>
        public static bool ShowOneTimeAd()
        {
            return Instance.TriggerOneTimeAd();
        }

        public static void LogAdOpportunityEvent(Ad adType, string analyticsLocation)
        {
            AdsAnalytics.LogViewOpportunity(adType, analyticsLocation);
        }

        /// <summary>
        /// Restarts the waterfall from its first provider and requests a cache. The
        /// remoteConfigChanged flag is forwarded so providers are re-initialized with new
        /// placements.
        /// </summary>
        internal static void CacheAd(Ad adType, bool remoteConfigChanged = false)
        {
            if (!Instance.autoCacheEnabled)
            {
                AdsLogger.Log("Auto cache is disabled. Use Ads.SetAutoCache(true) to enable auto cache.");
                return;
            }

            // Reset controller's waterfall
            switch (adType)
            {
                case Ad.Interstitial:
                    Instance.InterstitialController.ResetWaterfall();
                    break;
                case Ad.Video:
                    Instance.VideoController.ResetWaterfall();
                    break;
                case Ad.InterstitialCrosspromo:
                    Instance.InterstitialCrosspromoController.ResetWaterfall();
                    break;
                case Ad.VideoCrosspromo:
                    Instance.VideoCrosspromoController.ResetWaterfall();
                    break;
            }

            TryToCacheNextAd(adType, remoteConfigChanged);
        }

        #region Show Ads
        /// <summary>
        /// On failure, completed(false) is dispatched to the main thread, so DisplayingAd clears
        /// after this call returns. A cache walk for the same format then starts.
        /// </summary>
        internal void TryToShowVideo(Ad adType, VideoController controller, string analyticsLocation, System.Action<bool> completed)
        {
            AdsLogger.Log(adType, "Ads: Trying to show video");

            if (controller.Show(analyticsLocation, completed))
            {
                numVideoShownInSession++;
            }
            else
            {
                TriggerCompletedAction(completed, false);
                AdsLogger.Log(adType, "No video was displayed, caching one video.");
                CacheAd(adType);
            }
        }

        /// <summary>
        /// Returns whether the ad was shown; TriggerOneTimeAd uses this to decide whether to mark
        /// the campaign as shown.
        /// </summary>
        internal bool TryToShowInterstitial(Ad adType, InterstitialController controller, string analyticsLocation, System.Action<bool> completed)
        {
            bool interstitialWasShown = false;

            AdsLogger.Log(adType, "Ads: Trying to show Interstitial");
            if (controller.Show(analyticsLocation, completed))
            {
                // Unscaled real time of the last successful interstitial, unaffected by time scale
                // or pauses of game time.
                lastInterstitialShowTime = Time.realtimeSinceStartup;
                numInterstitialsShownInSession++;
                interstitialWasShown = true;
            }
            else
            {
                TriggerCompletedAction(completed, false);

                AdsLogger.Log(adType, "No interstitial was displayed, caching one interstitial.");
                CacheAd(adType);
            }

            return interstitialWasShown;
        }
        #endregion

        #region Providers Methods
        /// <summary>
        /// Logs the registered ids, e.g. "2 providers registered: a, b" or "1 provider registered:
        /// a", then stops when ads are disabled.
        /// </summary>
        internal void SetupProvidersConfigs(bool remoteConfigChanged = false)
        {
            string providers = string.Join(
                ", ",
                m_registeredProviders.Select(
                    rp => rp.Value.Id
                ).ToArray()
            );

            AdsLogger.LogFormat(
                "{0} provider{1} registered: {2}",
                m_registeredProviders.Count,
                m_registeredProviders.Count == 1 ? string.Empty : "s",
                providers
            );

            if (!Config.enable)
            {
                AdsLogger.Log("Ads display is disabled");
                return;
            }

            // Each waterfall keeps the order of its config list and drops entries whose provider
            // is not registered.
            List<AttributedProvider> bannersWaterfall = SetupAttributedProviders(Config.networks.banners, Ad.Banner);
            List<AttributedProvider> videosWaterfall = SetupAttributedProviders(Config.networks.videos, Ad.Video);
            List<AttributedProvider> videosCrosspromoWaterfall = SetupAttributedProviders(Config.crossPromoNetworks.videos, Ad.VideoCrosspromo);

            List<AttributedProvider> interstitialsWaterfall = SetupAttributedProviders(Config.networks.interstitials, Ad.Interstitial);
            List<AttributedProvider> interstitialsCrosspromoWaterfall = SetupAttributedProviders(Config.crossPromoNetworks.interstitials, Ad.InterstitialCrosspromo);

            // Regular controllers also receive the crosspromo waterfall, while crosspromo
            // controllers get only that list.
            InterstitialController.SetWaterfall(interstitialsWaterfall);
            InterstitialController.SetCrosspromoWaterfall(interstitialsCrosspromoWaterfall);

            VideoController.SetWaterfall(videosWaterfall);
            VideoController.SetCrosspromoWaterfall(videosCrosspromoWaterfall);

            // Only the regular interstitial and video walks start here. Crosspromo walks start
            // through CacheAd when a show of that type fails.
            BannerController.SetupBannersWaterfall(bannersWaterfall);

            InterstitialCrosspromoController.SetCrosspromoWaterfall(interstitialsCrosspromoWaterfall);
            VideoCrosspromoController.SetCrosspromoWaterfall(videosCrosspromoWaterfall);

            // Starts the Interstitial cache waterfall
            CacheAd(Ad.Interstitial, remoteConfigChanged);

            // Starts the Video cache waterfall
            CacheAd(Ad.Video, remoteConfigChanged);
        }

        /// <summary>
        /// Builds the map passed to IProvider.Initialize, one list per placement key, each possibly
        /// empty.
        /// </summary>
        internal Dictionary<string, List<string>> GetAllPlacementsForProvider(string providerId)
        {
            Dictionary<string, List<string>> placements = new Dictionary<string, List<string>>()
            {
                { RegularBannersKey, GetPlacementsForProvider(providerId, Config.networks.banners) },
                { RegularInterstitialsKey, GetPlacementsForProvider(providerId, Config.networks.interstitials) },
                { RegularVideosKey, GetPlacementsForProvider(providerId, Config.networks.videos) },
                { CrosspromoInterstitialsKey, GetPlacementsForProvider(providerId, Config.crossPromoNetworks.interstitials) },
                { CrosspromoVideosKey, GetPlacementsForProvider(providerId, Config.crossPromoNetworks.videos) },
            };
            return placements;
        }

        /// <summary>
        /// Each config entry is read as one provider-to-placement pair through its first key; an
        /// entry with no keys makes First throw. For id "a" and entries [{a:p1},{b:p2},{a:""}] the
        /// result is [p1], since empty placements are skipped.
        /// </summary>
        internal List<string> GetPlacementsForProvider(string providerId, List<Dictionary<string, string>> providersConfigs)
        {
            List<string> placements = new List<string>();
            foreach (Dictionary<string, string> config in providersConfigs)
            {
                string key = config.Keys.First();
                if (key != providerId)
                    continue;

                if (!config.ContainsKey(providerId))
                    continue;

                string placement = config[providerId];
                if (!string.IsNullOrEmpty(placement))
                {
                    placements.Add(placement);
                }
            }
            return placements;
        }

        /// <summary>
        /// Advances one step of a cache walk. A null next provider ends the walk; the timeout, an
        /// invalid provider, or the controller's handling of cache callbacks move it on.
        /// </summary>
        internal static void TryToCacheNextAd(Ad adType, bool remoteConfigChanged = false)
        {
            AttributedProvider attrProvider = null;
            // Stays 0 for types without a case, but those return early because no provider is
            // found.
            float timeout = 0;
            switch (adType)
            {
                case Ad.Interstitial:
                    attrProvider = Instance.InterstitialController.GetNextInterstitial();
                    timeout = Config.interstitialsCacheTimeout;
                    break;
                case Ad.Video:
                    attrProvider = Instance.VideoController.GetNextVideo();
                    timeout = Config.videosCacheTimeout;
                    break;
                case Ad.InterstitialCrosspromo:
                    attrProvider = Instance.InterstitialCrosspromoController.GetNextInterstitial();
                    timeout = Config.interstitialsCacheTimeout;
                    break;
                case Ad.VideoCrosspromo:
                    attrProvider = Instance.VideoCrosspromoController.GetNextVideo();
                    timeout = Config.videosCacheTimeout;
                    break;
            }

            if (attrProvider == null)
            {
                AdsLogger.Log(adType, "Waterfall ended.");
                return;
            }

            // The provider is initialized before its timer starts, so initialization time is not
            // counted as cache time.
            Instance.InitializeProvider(attrProvider, remoteConfigChanged);

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            Instance.cacheRequestTimers[attrProvider] = stopwatch;

            // One time executor that calls TryToCacheNextAd if the provider didn't respond within the timeout
            OneTimeExecutor executor = new OneTimeExecutor(Instance).ExecutorWithDelay(
                () =>
                {
                    AdsLogger.LogFormat(adType, "Ads: {0} timeout for {1}", adType, attrProvider);
                    // The timeout is truncated for logging, e.g. 7.5 is logged as 7.
                    AdsAnalytics.LogTimeout(attrProvider, (long)timeout);

                    TryToCacheNextAd(adType);
                },
                timeout
            );

            AdsAnalytics.LogCacheRequest(attrProvider);

            CacheState cacheResult = CacheState.InvalidProvider;
            switch (adType)
            {
                case Ad.Interstitial:
                    cacheResult = Instance.InterstitialController.Cache(attrProvider);
                    break;
                case Ad.Video:
                    cacheResult = Instance.VideoController.Cache(attrProvider);
                    break;
                case Ad.InterstitialCrosspromo:
                    cacheResult = Instance.InterstitialCrosspromoController.Cache(attrProvider);
                    break;
                case Ad.VideoCrosspromo:
                    cacheResult = Instance.VideoCrosspromoController.Cache(attrProvider);
                    break;
            }

            // AlreadyHasCache stops the timeout so the walk halts on a filled cache.
            // InvalidProvider runs the executor's one action right away with a move to the next
            // provider.
            switch (cacheResult)
            {
                case CacheState.AlreadyHasCache:
                    executor.Stop();
                    break;
                case CacheState.CacheInProgress:
                    // Nothing to do here as the ad provider will call back when the ad is cached
                    break;
                case CacheState.InvalidProvider:
                    executor.Execute(() => TryToCacheNextAd(adType));
                    break;
            }

            // Stored after the Cache call so later callbacks can hand this executor to the
            // controller.
            Instance.providerExecutors[attrProvider] = executor;
        }

        /// <summary>
        /// Initializes a provider on first use, and again after a remote config change so it
        /// receives the new placements.
        /// </summary>
        internal void InitializeProvider(AttributedProvider attrProvider, bool remoteConfigChanged = false)
        {
            IProvider provider = attrProvider.Provider;
            if (!provider.Initialized || remoteConfigChanged)
            {
                AdsLogger.LogFormat("Initializing provider {0}", provider.Id);

                Dictionary<string, List<string>> placements = GetAllPlacementsForProvider(provider.Id);
                provider.Initialize(placements);

                // Crosspromo providers report cache events here, which retry the one-time ad once
                // an ad is ready.
                if (provider is ICrosspromo)
                {
                    (provider as ICrosspromo).SetCacheEventHandler(CrosspromoCacheHandler);
                }
            }
        }

        /// <summary>
        /// Runs the callback through MainThreadDispatcher instead of calling it inline. A null
        /// callback is skipped.
        /// </summary>
        void TriggerCompletedAction(System.Action<bool> completed, bool completedParameter)
        {
            MainThreadDispatcher.Dispatch(() =>
            {
                if (completed != null)
                    completed(completedParameter);
            });
        }

        /// <summary>
        /// Pairs each config entry's first key and value with the registered provider of that id,
        /// keeping config order. E.g. entries [{a:p1},{c:p2},{a:p1}] with only "a" registered give
        /// one AttributedProvider (a, p1), if equal pairs compare equal. Empty placements are kept.
        /// </summary>
        List<AttributedProvider> SetupAttributedProviders(List<Dictionary<string, string>> providersConfigs, Ad adType)
        {
            List<AttributedProvider> waterfall = new List<AttributedProvider>();
            foreach (Dictionary<string, string> config in providersConfigs)
            {
                string key = config.Keys.First();
                string placement = config[key];

                foreach (IProvider registeredProvider in RegisteredProviders)
                {
                    if (registeredProvider.Id != key)
                        continue;

                    AttributedProvider attrProvider = new AttributedProvider(registeredProvider, placement, adType);
                    if (!waterfall.Contains(attrProvider))
                    {
                        waterfall.Add(attrProvider);
                    }
                }
            }
            return waterfall;
        }
        #endregion

        /// <summary>
        /// Tries the opening crosspromo interstitial once per campaign, persisting success in
        /// PlayerPrefs. It is retried from Start, resume, remote config changes,
        /// InitializeProviders and crosspromo cache events until it succeeds.
        /// </summary>
        bool TriggerOneTimeAd()
        {
            if (!oneTimeEnable || !Config.crossPromoOpeningOneTimeAdEnable)
            {
                return false;
            }

            string campaign = Config.crossPromoOpeningOneTimeAdCurrentCampaign;
            if (string.IsNullOrEmpty(campaign))
            {
                return false;
            }

            // E.g. campaign "spring" gives the key "BRIBEVEL.Ads.OneTimeAdspring" and the
            // analytics location "one_time_ad#spring".
            string oneTimeAdKey = OneTimeAdPrefix + campaign;
            bool oneTimeAdAlreadyShown = PlayerPrefs.GetInt(oneTimeAdKey, 0) == 1;
            if (oneTimeAdAlreadyShown)
            {
                return false;
            }

            string location = string.Format("one_time_ad#{0}", campaign);
            // No completion callback is passed, and DisplayingAd is not set because Show is
            // bypassed.
            bool success = TryToShowInterstitial(Ads.Ad.InterstitialCrosspromo, InterstitialCrosspromoController, location, null);
            if (success)
            {
                // Marked only after a successful show, so a failed attempt stays eligible. Save
                // writes it to disk at once.
                PlayerPrefs.SetInt(oneTimeAdKey, 1);
                PlayerPrefs.Save();
            }

            AdsLogger.Log("Ads: trying to showing one time ad! result=" + success);
            return success;
        }

        #region Remote Config
        void CrosspromoCacheHandler()
        {
            TriggerOneTimeAd();
        }

        /// <summary>
        /// Passes true so every provider in the rebuilt waterfalls is initialized again with the
        /// new placements.
        /// </summary>
        void OnRemoteConfigChanged()
        {
            AdsLogger.Log("RemoteConfig changed: initializing providers");
            SetupProvidersConfigs(true);
            TriggerOneTimeAd();
        }
        #endregion

        #region Stopwatch methods
        /// <summary>
        /// Returns elapsed milliseconds and removes the timer, or -1 with a warning when none
        /// exists. E.g. a request started 1200 ms ago returns 1200, and a repeated callback returns
        /// -1.
        /// </summary>
        long GetCacheRequestElapsedTime(AttributedProvider attrProvider)
        {
            long elapsedTime = -1L;
            if (Instance.cacheRequestTimers.ContainsKey(attrProvider))
            {
                Stopwatch stopwatch = Instance.cacheRequestTimers[attrProvider];
                elapsedTime = stopwatch.ElapsedMilliseconds;
                stopwatch.Stop();
                Instance.cacheRequestTimers.Remove(attrProvider);
            }
            else
            {
                AdsLogger.LogWarningFormat("Could not find cache request timer for {0}", attrProvider);
            }
            return elapsedTime;
        }

        long GetViewRequestElapsedTime(AttributedProvider attrProvider)
        {
            long elapsedTime = -1L;
            if (Instance.viewRequestTimers.ContainsKey(attrProvider))
            {
                Stopwatch stopwatch = Instance.viewRequestTimers[attrProvider];
                elapsedTime = stopwatch.ElapsedMilliseconds;
                stopwatch.Stop();
                Instance.viewRequestTimers.Remove(attrProvider);
            }
            else
            {
                AdsLogger.LogWarningFormat("Could not find view request timer for {0}", attrProvider);
            }
            return elapsedTime;
        }

        /// <summary>
        /// Internal, unlike the other getters, so it can be called from outside this class. It
        /// follows the same rule: read once, then removed.
        /// </summary>
        internal long GetViewStartElapsedTime(AttributedProvider attrProvider)
        {
            long elapsedTime = -1L;
            if (Instance.viewStartTimers.ContainsKey(attrProvider))
            {
                Stopwatch stopwatch = Instance.viewStartTimers[attrProvider];
                elapsedTime = stopwatch.ElapsedMilliseconds;
                stopwatch.Stop();
                Instance.viewStartTimers.Remove(attrProvider);
            }
            else
            {
                AdsLogger.LogWarningFormat("Could not find view start timer for {0}", attrProvider);
            }
            return elapsedTime;
        }

        /// <summary>
        /// Overwrites any earlier view timer for the same provider. GetViewRequestElapsedTime
        /// consumes it on view start or error.
        /// </summary>
        internal void SetViewRequestTimer(AttributedProvider attrProvider, Stopwatch stopwatch)
        {
            viewRequestTimers[attrProvider] = stopwatch;
        }
        #endregion
    }
}
