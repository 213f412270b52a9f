/*
 * Adapts Unity's Advertisement SDK to the shared Ads module for videos, interstitials and banners.
 * Register creates one instance before the first scene loads. Initialize then stores the placement
 * lists, subscribes the instance as the SDK listener and starts the SDK. Show calls store the
 * AttributedProvider and analytics location per placement in static dictionaries, and the SDK's
 * start and finish callbacks look them up to report start, reward, no-reward, close or error to
 * Ads. A banner Show that arrives before the SDK reports its placement ready is held back and run
 * later from OnUnityAdsReady.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Advertisements;

namespace BRIBEVEL.Modules {
    public class UnityAds : IVideo, IInterstitial, IBanner, IUnityAdsListener {
        /// <summary>
        /// Initialize replaces these with the caller's List objects rather than copies, so changes
        /// the caller makes to them later are visible here.
        /// </summary>
        private static List<string> bannerPlacements = new List<string>();
	    private static List<string> interstitialPlacements = new List<string>();
	    private static List<string> videoPlacements = new List<string>();
	    
	    /// <summary>
	    /// Keyed by placement. A new Show on the same placement overwrites the entry, so callbacks
	    /// report against the latest request for that placement.
	    /// </summary>
	    private static Dictionary<string, AttributedProvider> interstitialAttrProvider =
	    	new Dictionary<string, AttributedProvider>();
	    private static Dictionary<string, AttributedProvider> videoAttrProvider = 
	    	new Dictionary<string, AttributedProvider>();

	    private static Dictionary<string, string> interstitialAnalyticsLocation =
	    	new Dictionary<string, string>();
	    private static Dictionary<string, string> videoAnalyticsLocation =
	    	new Dictionary<string, string>();

	    /// <summary>
	    /// Set true by OnUnityAdsReady for banner placements and never reset in this class.
	    /// </summary>
	    private static Dictionary<string, bool> bannerIsReady = new Dictionary<string, bool>();
	    /// <summary>
	    /// Holds at most one pending load per banner placement, so a second Show before ready
	    /// replaces the first. An entry is set to null after it runs rather than removed.
	    /// </summary>
	    private static Dictionary<string, Action> bannerOnReadyActions = new Dictionary<string, Action>();
	    
	    private static UnityAds thisInstance;
	    
        public string Id => "unityads";

        public bool Initialized { get; set; }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        public static void Register() {
	    	thisInstance = new UnityAds();
            Ads.RegisterProvider(thisInstance);
        }

        private static Action<bool> _completed;
        private static Action<bool> _bannerAction;

        /// <summary>
        /// Banner, interstitial and video keys must all be present, since a missing key throws.
        /// AddListener runs before Initialize, so ready callbacks raised while the SDK starts
        /// already reach this instance.
        /// </summary>
        public void Initialize(Dictionary<string, List<string>> allPlacements) {
            bannerPlacements = allPlacements[Ads.RegularBannersKey];
            interstitialPlacements = allPlacements[Ads.RegularInterstitialsKey];
            videoPlacements = allPlacements[Ads.RegularVideosKey];

            const bool testMode = false;
            // Config returns the iOS config on iOS builds and the Android config otherwise.
            var key = UnityAdsData.Config.GameId;

            Advertisement.AddListener(this);
            Advertisement.Initialize(key, testMode);
            
            Initialized = true;
        }

        /// <summary>
        /// Location and provider are stored before Advertisement.Show, so OnUnityAdsDidStart and
        /// OnUnityAdsDidFinish can find them for this placement.
        /// </summary>
        void IVideo.Show(AttributedProvider attrProvider, string analyticsLocation)
        {
            videoAnalyticsLocation[attrProvider.Placement] = analyticsLocation;
            videoAttrProvider[attrProvider.Placement] = attrProvider;
            Advertisement.Show(attrProvider.Placement);
        }

        bool IVideo.HasVideoAvailable(AttributedProvider attrProvider)
        {
            return Advertisement.IsReady(attrProvider.Placement);
        }

        /// <summary>
        /// Does nothing; availability is checked directly through Advertisement.IsReady.
        /// </summary>
        void IVideo.CacheVideo(AttributedProvider attrProvider) {
        }

	    /// <summary>
	    /// Maps the Ads position onto the SDK enum and falls back to bottom-center for any value
	    /// not listed. The steps form a chain: a load whose loadCallback shows the banner, whose
	    /// showCallback then reports start to Ads. A load error reports an error to Ads instead.
	    /// </summary>
	    void IBanner.Show(AttributedProvider attrProvider, string analyticsLocation, Ads.BannerAdPosition position, int width, int height) {
	    	BannerPosition bannerPosition = BannerPosition.BOTTOM_CENTER;
		    switch (position) {
		        case Ads.BannerAdPosition.Centered:
		            bannerPosition = BannerPosition.CENTER;
		            break;
		        case Ads.BannerAdPosition.BottomCenter:
		            bannerPosition = BannerPosition.BOTTOM_CENTER;
		            break;
		        case Ads.BannerAdPosition.BottomLeft:
		            bannerPosition = BannerPosition.BOTTOM_LEFT;
		            break;
		        case Ads.BannerAdPosition.BottomRight:
		            bannerPosition = BannerPosition.BOTTOM_RIGHT;
		            break;
		        case Ads.BannerAdPosition.TopCenter:
		            bannerPosition = BannerPosition.TOP_CENTER;
		            break;
		        case Ads.BannerAdPosition.TopLeft:
		            bannerPosition = BannerPosition.TOP_LEFT;
		            break;
		        case Ads.BannerAdPosition.TopRight:
		            bannerPosition = BannerPosition.TOP_RIGHT;
		            break;
		    }
	    	// The position is applied to the SDK banner right away, even when the load below waits
	    	// until the placement is ready.
	    	Advertisement.Banner.SetPosition(bannerPosition);

            var placement = attrProvider.Placement;
            AdsLogger.Log("[UnityAds] Loading banner with placement: " + placement);

            var loadOptions = new BannerLoadOptions();

            var showOptions = new BannerOptions();
            // Start is reported to Ads only once the SDK shows the banner, not when it loads.
            showOptions.showCallback += () => {
                AdsLogger.Log("[UnityAds] Displayed banner with placement: " + placement);
                Ads.DidViewStart(Ads.Ad.Banner, attrProvider, analyticsLocation);
            };
            // Hiding is only logged; nothing is reported to Ads.
            showOptions.hideCallback += () => {
                AdsLogger.Log("[UnityAds] Banner hidden with placement: " + placement);
            };

            loadOptions.errorCallback += (message) => {
                AdsLogger.Log("[UnityAds] Failed banner with placement: " + placement);
                Ads.DidViewError(Ads.Ad.Banner, attrProvider, analyticsLocation);
            };
            loadOptions.loadCallback += () => {
                AdsLogger.Log("[UnityAds] Loaded banner with placement: " + placement);
                Advertisement.Banner.Show(placement, showOptions);
            };

            // Captures placement and loadOptions, so the same load with its callbacks can run
            // later from OnUnityAdsReady.
            Action loadAndShowBanner= () => {
                Advertisement.Banner.Load(placement, loadOptions);
            };

            // Loads now if OnUnityAdsReady has already marked this placement; otherwise the load
            // waits. For example, a Show before ready stores the action, and the first ready event
            // for that placement runs it once.
            if (bannerIsReady.ContainsKey(attrProvider.Placement) && bannerIsReady[attrProvider.Placement]) {
                loadAndShowBanner();
            } else {
                AdsLogger.Log("[UnityAds] Banner not ready yet; wait for it: " + placement);
                bannerOnReadyActions[attrProvider.Placement] = loadAndShowBanner;
            }
	    }

	    /// <summary>
	    /// Hide takes no placement, so this hides whichever banner the SDK is showing; attrProvider
	    /// is used only for the log.
	    /// </summary>
	    void IBanner.Close(AttributedProvider attrProvider) {
            AdsLogger.Log("[UnityAds] Closing banner with placement: " + attrProvider.Placement);
	        Advertisement.Banner.Hide();
	    }

        void IInterstitial.Show(AttributedProvider attrProvider, string analyticsLocation)
        {
            interstitialAnalyticsLocation[attrProvider.Placement] = analyticsLocation;
            interstitialAttrProvider[attrProvider.Placement] = attrProvider;
            Advertisement.Show(attrProvider.Placement);
        }

        bool IInterstitial.HasInterstitialAvailable(AttributedProvider attrProvider)
        {
            return Advertisement.IsReady(attrProvider.Placement);
        }

        void IInterstitial.CacheInterstitial(AttributedProvider attrProvider) {
        }

	    /// <summary>
	    /// Only banner placements are tracked; ready events for video and interstitial placements
	    /// are just logged. The pending action is cleared after it runs, so a later ready event for
	    /// the same placement does not load the banner again.
	    /// </summary>
	    void IUnityAdsListener.OnUnityAdsReady(string placement) {
            AdsLogger.Log("[UnityAds] OnUnityAdsReady for placement" + placement);
	        if (bannerPlacements.Contains(placement)) {
                bannerIsReady[placement] = true;
                var onReadyAction = bannerOnReadyActions.ContainsKey(placement) ? bannerOnReadyActions[placement] : null;
                if (onReadyAction != null) {
                    onReadyAction();
                    bannerOnReadyActions[placement] = null;
                }
	        }
	    }

	    /// <summary>
	    /// Only logs; SDK-level errors are not reported to Ads. Show failures are handled in
	    /// OnUnityAdsDidFinish as ShowResult.Failed.
	    /// </summary>
	    void IUnityAdsListener.OnUnityAdsDidError(string message) {
            AdsLogger.LogFormat("[UnityAds] OnUnityAdsDidError message: {0}", message);
        }

    	/// <summary>
    	/// Interstitial lists are checked first, so a placement in both lists is treated as an
    	/// interstitial, and a placement in neither list, such as a banner, is ignored. For videos,
    	/// Finished gives a reward then a close, Skipped gives a no-reward then a close, and Failed
    	/// gives only an error. If Show never recorded the placement, the lookups return null and
    	/// an empty location, and both are still passed to Ads.
    	/// </summary>
    	void IUnityAdsListener.OnUnityAdsDidFinish(string placement, ShowResult result) {
            if (interstitialPlacements.Contains(placement)) {
                var attrProvider = GetInterstitialAttrProvider(placement);
                var analyticsLocation = GetInterstitialAnalyticsLocation(placement);

                switch (result) {
                    case ShowResult.Failed:
                        AdsLogger.LogFormat("[UnityAds] OnUnityAdsDidFinish inter placement={0} showResult.failed", placement);
                        Ads.DidViewError(Ads.Ad.Interstitial, attrProvider, analyticsLocation);
                        break;
                    case ShowResult.Finished:
                        AdsLogger.LogFormat("[UnityAds] OnUnityAdsDidFinish inter placement={0} showResult.finished", placement);
                        Ads.DidViewClose(Ads.Ad.Interstitial, attrProvider, analyticsLocation);
                        break;
                    case ShowResult.Skipped:
                        AdsLogger.LogFormat("[UnityAds] OnUnityAdsDidFinish inter placement={0} showResult.skipped", placement);
                        // Nothing to do here since interstitials you generally can't skip.
                        break;
                }
            } else if (videoPlacements.Contains(placement)) {
                var attrProvider = GetVideoAttrProvider(placement);
                var analyticsLocation = GetVideoAnalyticsLocation(placement);
                switch (result) {
                    case ShowResult.Failed:
                        AdsLogger.LogFormat("[UnityAds] OnUnityAdsDidFinish video placement={0} showResult.failed", placement);
                        Ads.DidViewError(Ads.Ad.Video, attrProvider, analyticsLocation);
                        break;
                    case ShowResult.Finished:
                        AdsLogger.LogFormat("[UnityAds] OnUnityAdsDidFinish video placement={0} showResult.finished", placement);
                        Ads.DidViewReward(Ads.Ad.Video, attrProvider, analyticsLocation);
                        Ads.DidViewClose(Ads.Ad.Video, attrProvider, analyticsLocation);
                        break;
                    case ShowResult.Skipped:
                        AdsLogger.LogFormat("[UnityAds] OnUnityAdsDidFinish video placement={0} showResult.skipped", placement);
                        Ads.DidViewNoReward(Ads.Ad.Video, attrProvider, analyticsLocation);
                        Ads.DidViewClose(Ads.Ad.Video, attrProvider, analyticsLocation);
                        break;
                }
            }
    	}

    	/// <summary>
    	/// Uses the same list priority as OnUnityAdsDidFinish; starts for placements in neither
    	/// list are ignored.
    	/// </summary>
    	void IUnityAdsListener.OnUnityAdsDidStart(string placement) {
            if (interstitialPlacements.Contains(placement)) {
                var attrProvider = GetInterstitialAttrProvider(placement);
                var analyticsLocation = GetInterstitialAnalyticsLocation(placement);
                AdsLogger.LogFormat("[UnityAds] OnUnityAdsDidStart inter placement={0}", placement);
                Ads.DidViewStart(Ads.Ad.Interstitial, attrProvider, analyticsLocation);
            } else if (videoPlacements.Contains(placement)) {
                var attrProvider = GetVideoAttrProvider(placement);
                var analyticsLocation = GetVideoAnalyticsLocation(placement);
                AdsLogger.LogFormat("[UnityAds] OnUnityAdsDidStart video placement={0}", placement);
                Ads.DidViewStart(Ads.Ad.Video, attrProvider, analyticsLocation);
            }
    	}

        /// <summary>
        /// Returns null with a warning when no Show recorded this placement; callers pass that null
        /// to Ads unchanged.
        /// </summary>
        private AttributedProvider GetInterstitialAttrProvider(string placement) {
            if (interstitialAttrProvider.ContainsKey(placement)) {
                return interstitialAttrProvider[placement];
            }
            AdsLogger.LogWarningFormat("[UnityAds] Could not find interstitial attributed provider for placement {0}", placement);
            return null;
        }

        private AttributedProvider GetVideoAttrProvider(string placement) {
            if (videoAttrProvider.ContainsKey(placement)) {
                return videoAttrProvider[placement];
            }
            AdsLogger.LogWarningFormat("[UnityAds] Could not find video attributed provider for placement {0}", placement);
            return null;
        }

        /// <summary>
        /// Falls back to an empty location with a warning when no interstitial Show recorded this
        /// placement.
        /// </summary>
        private string GetInterstitialAnalyticsLocation(string placement) {
            if (interstitialAnalyticsLocation.ContainsKey(placement)) {
                return interstitialAnalyticsLocation[placement];
            }
            AdsLogger.LogWarningFormat("[UnityAds] Could not find interstitial analytics location for placement {0}", placement);
            return string.Empty;
        }

        /// <summary>
        /// Falls back to an empty location with a warning when no video Show recorded this
        /// placement.
        /// </summary>
        private string GetVideoAnalyticsLocation(string placement) {
            if (videoAnalyticsLocation.ContainsKey(placement)) {
                return videoAnalyticsLocation[placement];
            }
            AdsLogger.LogWarningFormat("[UnityAds] Could not find interstitial analytics location for placement {0}", placement);
            return string.Empty;
        }
    }
}
