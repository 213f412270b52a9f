/*
 * Adapts the Chartboost SDK to the module's interstitial and rewarded-video provider interfaces.
 * Register, run by Unity after a scene loads, creates the single instance, subscribes its handlers
 * to two static events and hands it to Ads. IProvider.Initialize stores the placement lists,
 * applies credentials, makes sure an SDK MonoBehaviour exists and subscribes to the SDK callbacks.
 * The Cache and Show methods record, per placement, the AttributedProvider and the analytics
 * location. Each SDK callback looks both up by location name and raises the matching event, and
 * the handler turns it into Ads notifications, using per-impression flags so reward and close are
 * reported once.
 */
using ChartboostSDK;
using BRIBEVEL.Modules;
using System.Collections.Generic;
using BRIBEVEL.Modules.AdsModule;
using UnityEngine;
using CBChartboost = ChartboostSDK.Chartboost;

namespace BRIBEVEL.Modules
{
    public class Chartboost : IInterstitial, IVideo, IProvider
    {
        // variables marked protected so you can create a subclass of this
        // class and add your own functionality if you need to.
        protected enum AdCallbackEvent
        {
            CacheSuccess,
            CacheFail,
            ViewError,
            ViewStart,
            ViewClick,
            ViewClose,
            ViewReward,
        }

        /// <summary>
        /// Raised by the SDK callback methods below and subscribed in Register. The arguments are
        /// the ad type, the provider recorded for the placement (or null), the event, and the
        /// stored analytics location.
        /// </summary>
        protected static event System.Action<Ads.Ad, AttributedProvider, AdCallbackEvent, string> interstitialEvent;
        protected static event System.Action<Ads.Ad, AttributedProvider, AdCallbackEvent, string> videoEvent;
        private static Chartboost thisInstance;

        /// <summary>
        /// Placement to AttributedProvider, filled by CacheVideo and CacheInterstitial and read by
        /// every SDK callback; caching the same placement again replaces the entry.
        /// </summary>
        private static Dictionary<string, AttributedProvider> videoProvider = new Dictionary<string, AttributedProvider>();
        private static Dictionary<string, AttributedProvider> interstitialProvider = new Dictionary<string, AttributedProvider>();

        /// <summary>
        /// Placement to analytics location, set by each Show call so that the callbacks of that
        /// impression can report where it was shown.
        /// </summary>
        private static Dictionary<string, string> videoAnalyticsLocation = new Dictionary<string, string>();
        private static Dictionary<string, string> interstitialAnalyticsLocation = new Dictionary<string, string>();

        /// <summary>
        /// Replaced wholesale by the lists passed to IProvider.Initialize.
        /// </summary>
        private static List<string> videoPlacements = new List<string>();
        private static List<string> interstitialPlacements = new List<string>();
        internal static List<string> videoCrosspromoPlacements = new List<string>();
        internal static List<string> interstitialCrosspromoPlacements = new List<string>();

        /// <summary>
        /// Per-impression state of the video handler. ViewReward sets the reward flag, and the two
        /// log flags keep the reward-or-no-reward report and the close report to at most one each
        /// between ViewStart events.
        /// </summary>
        private bool didReceiveReward;
        private bool didLogVideoReward;
        private bool didLogVideoClose;
        /// <summary>
        /// Same guard for the interstitial close report.
        /// </summary>
        private bool didLogInterstitialClose;
        public string Id { get { return "chartboost"; } }
        public bool Initialized { get; set; }

        /// <summary>
        /// Maps a placement name to the SDK location object; every SDK call in this class gets its
        /// location here.
        /// </summary>
        CBLocation GetPlacementLocation(string placement)
        {
            return ChartboostSDK.CBLocation.locationFromName(placement);
        }

        /// <summary>
        /// Identifier used for analytics; it equals Id unless a subclass overrides it.
        /// </summary>
        protected virtual string _analyticsId { get { return Id; } }

        /// <summary>
        /// Unity calls this after a scene loads. It builds the instance whose flags the handlers
        /// use, wires its handlers to the static events and registers it with Ads.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        public static void Register()
        {
            thisInstance = new Chartboost();
            interstitialEvent += thisInstance.AdInterstitialEventHandler;
            videoEvent += thisInstance.AdVideoEventHandler;
            Ads.RegisterProvider(thisInstance);
        }

        /// <summary>
        /// All four keys must be present, because the dictionary indexer throws
        /// KeyNotFoundException for a missing key.
        /// </summary>
        void IProvider.Initialize(Dictionary<string, List<string>> allPlacements)
        {
            videoPlacements = allPlacements[Ads.RegularVideosKey];
            interstitialPlacements = allPlacements[Ads.RegularInterstitialsKey];
            videoCrosspromoPlacements = allPlacements[Ads.CrosspromoVideosKey];
            interstitialCrosspromoPlacements = allPlacements[Ads.CrosspromoInterstitialsKey];
            
            // Credentials reach CBSettings before the SDK component is looked up or created.
            ChartboostData.Initialize();
            

            // Add the Chartboost MonoBehaviour
            ChartboostSDK.Chartboost chartboostSDK = Object.FindObjectOfType<ChartboostSDK.Chartboost>();
            // Reuses an existing Chartboost component in the scene; otherwise one is added to a
            // new GameObject named Chartboost.
            if (chartboostSDK == null)
            {
                chartboostSDK = (new GameObject("Chartboost")).AddComponent<ChartboostSDK.Chartboost>();
            }

	        // Interstitial callbacks; each one resolves its location back to the stored provider
	        // and analytics location and raises interstitialEvent.
	        CBChartboost.didFailToLoadInterstitial += OnDidFailToLoadInterstitialEvent;
		    CBChartboost.didCloseInterstitial += OnDidCloseInterstitialEvent;
		    CBChartboost.didClickInterstitial += OnDidClickInterstitialEvent;
		    CBChartboost.didDisplayInterstitial += OnDidShowInterstitialEvent;
		    CBChartboost.didCacheInterstitial += OnCacheInterstitial;

		    // Rewarded-video callbacks, which feed videoEvent the same way.
		    CBChartboost.didCompleteRewardedVideo += OnCompleteRewardedVideo;
            CBChartboost.didDisplayRewardedVideo += OnDidDisplayVideo;
		    CBChartboost.didCloseRewardedVideo += OnCloseRewardedVideo;
		    CBChartboost.didClickRewardedVideo += OnClickRewardedVideo;
		    CBChartboost.didFailToLoadRewardedVideo += OnFailToLoadRewardedVideo;
		    CBChartboost.didCacheRewardedVideo += OnCacheRewardedVideo;

		    // Configure Chartboost's MonoBehaviour 
		    CBChartboost.setAutoCacheAds(false);

		    // Auto-caching is disabled just above, so ads are cached through the CacheVideo and
		    // CacheInterstitial requests.
		    Initialized = true;
        }

        /// <summary>
        /// Turns video callbacks into Ads notifications. The sequence ViewStart, ViewReward,
        /// ViewClose yields DidViewStart, DidViewReward, DidViewClose. The sequence ViewStart,
        /// ViewClick, ViewClose yields DidViewStart, DidViewClick, DidViewNoReward, DidViewClose,
        /// and the final close adds nothing because both log flags are already set.
        /// </summary>
        protected virtual void AdVideoEventHandler(Ads.Ad adType, AttributedProvider attrProvider, AdCallbackEvent adEvent, string analyticsLocation)
        {
            // Events for other ad types are ignored.
            if (adType != Ads.Ad.Video)
            {
                return;
            }

            switch (adEvent)
            {
                case AdCallbackEvent.CacheSuccess:
                    Ads.DidCacheSuccess(Ads.Ad.Video, attrProvider);
                    break;
                case AdCallbackEvent.CacheFail:
                    Ads.DidCacheFail(Ads.Ad.Video, attrProvider);
                    break;
                case AdCallbackEvent.ViewError:
                    Ads.DidViewError(Ads.Ad.Video, attrProvider, analyticsLocation);
                    break;
                case AdCallbackEvent.ViewStart:
                    Ads.DidViewStart(Ads.Ad.Video, attrProvider, analyticsLocation);
                    // All three flags are reset, so each impression starts unrewarded with nothing
                    // logged.
                    didLogVideoReward = false;
                    didLogVideoClose = false;
                    didReceiveReward = false;
                    break;
                case AdCallbackEvent.ViewClick:
                    Ads.DidViewClick(Ads.Ad.Video, attrProvider, analyticsLocation);
                    // A click also settles the impression: the reward outcome known so far and the
                    // close are reported here, and the flags stop a later ViewClose from reporting
                    // them again.
                    if (!didLogVideoReward)
                    {
                        if (didReceiveReward)
                        {
                            Ads.DidViewReward(Ads.Ad.Video, attrProvider, analyticsLocation);
                        }
                        else
                        {
                            Ads.DidViewNoReward(Ads.Ad.Video, attrProvider, analyticsLocation);
                        }
                        // Once the outcome is logged, a later ViewReward only sets the flag again,
                        // and nothing more is reported until the next ViewStart.
                        didReceiveReward = false;
                        didLogVideoReward = true;
                    }
                    if (!didLogVideoClose)
                    {
                        Ads.DidViewClose(Ads.Ad.Video, attrProvider, analyticsLocation);
                        didLogVideoClose = true;
                    }
                    break;
                case AdCallbackEvent.ViewClose:
                    // The outcome depends on whether ViewReward arrived earlier in this
                    // impression.
                    if (!didLogVideoReward)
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
                        didLogVideoReward = true;
                    }
                    if (!didLogVideoClose)
                    {
                        Ads.DidViewClose(Ads.Ad.Video, attrProvider, analyticsLocation);
                        didLogVideoClose = true;
                    }
                    break;
                case AdCallbackEvent.ViewReward:
                    // Only recorded here; the reward is reported when the video is closed or
                    // clicked.
                    didReceiveReward = true;
                    break;
            }
        }

        /// <summary>
        /// Interstitial counterpart of the video handler, without reward tracking; a ViewReward
        /// event matches no case and is dropped.
        /// </summary>
        protected virtual void AdInterstitialEventHandler(Ads.Ad adType, AttributedProvider attrProvider, AdCallbackEvent adEvent, string analyticsLocation)
        {
            if (adType != Ads.Ad.Interstitial)
            {
                return;
            }

            switch (adEvent)
            {
                case AdCallbackEvent.CacheSuccess:
                    Ads.DidCacheSuccess(Ads.Ad.Interstitial, attrProvider);
                    break;
                case AdCallbackEvent.CacheFail:
                    Ads.DidCacheFail(Ads.Ad.Interstitial, attrProvider);
                    break;
                case AdCallbackEvent.ViewError:
                    Ads.DidViewError(Ads.Ad.Interstitial, attrProvider, analyticsLocation);
                    break;
                case AdCallbackEvent.ViewStart:
                    Ads.DidViewStart(Ads.Ad.Interstitial, attrProvider, analyticsLocation);
                    // Re-arms the close report for this impression.
                    didLogInterstitialClose = false;
                    break;
                case AdCallbackEvent.ViewClick:
                    Ads.DidViewClick(Ads.Ad.Interstitial, attrProvider, analyticsLocation);
                    // As with video, a click also reports the close, and the flag keeps the
                    // following ViewClose from repeating it.
                    if (!didLogInterstitialClose)
                    {
                        Ads.DidViewClose(Ads.Ad.Interstitial, attrProvider, analyticsLocation);
                        didLogInterstitialClose = true;
                    }
                    break;
                case AdCallbackEvent.ViewClose:
                    if (!didLogInterstitialClose)
                    {
                        Ads.DidViewClose(Ads.Ad.Interstitial, attrProvider, analyticsLocation);
                        didLogInterstitialClose = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// The location is stored per placement for the callbacks of this impression.
        /// </summary>
        void IVideo.Show(AttributedProvider attrProvider, string analyticsLocation)
        {
            string placement = attrProvider.Placement;
            // Overwrites any location left by an earlier impression of the same placement, and is
            // stored before showing so the display callbacks can find it.
            videoAnalyticsLocation[placement] = analyticsLocation;
            AdsLogger.Log("[Chartboost] Showing video with placement: " + placement);
            CBLocation location = GetPlacementLocation(placement);
            ChartboostSDK.Chartboost.showRewardedVideo(location);
        }

        bool IVideo.HasVideoAvailable(AttributedProvider attrProvider)
        {
            CBLocation location = GetPlacementLocation(attrProvider.Placement);
            // Asks the SDK directly; the stored providers are not consulted.
            return ChartboostSDK.Chartboost.hasRewardedVideo(location);
        }

        void IVideo.CacheVideo(AttributedProvider attrProvider)
        {
            CBLocation location = GetPlacementLocation(attrProvider.Placement);
            
            // Recorded before the availability check, so callbacks for this placement find the
            // provider even when no new cache request is made.
            videoProvider[attrProvider.Placement] = attrProvider;
            
            // No request is sent when a video is already cached for this location.
            if (!ChartboostSDK.Chartboost.hasRewardedVideo(location))
            {
                ChartboostSDK.Chartboost.cacheRewardedVideo(location);
            }
        }

        /// <summary>
        /// The error detail is dropped; only CacheFail is forwarded.
        /// </summary>
        void OnFailToLoadRewardedVideo(ChartboostSDK.CBLocation location, CBImpressionError error)
        {
            // The location's string form is the dictionary key. A lookup finds an entry only if it
            // equals the placement string recorded by CacheVideo or Show; otherwise the event
            // carries null and an empty string.
            string strLocation = location.ToString();

            var attrProvider = GetVideoAttributedProvider(strLocation);
            var analyticsLocationStr = GetVideoAnalyticsLocation(strLocation);

            // The null check skips raising the event when no handler is subscribed.
            if (videoEvent != null) videoEvent(Ads.Ad.Video, attrProvider, AdCallbackEvent.CacheFail, analyticsLocationStr);
        }

        void OnClickRewardedVideo(ChartboostSDK.CBLocation location)
        {
            string strLocation = location.ToString();

            var attrProvider = GetVideoAttributedProvider(strLocation);
            var analyticsLocationStr = GetVideoAnalyticsLocation(strLocation);

            if (videoEvent != null) videoEvent(Ads.Ad.Video, attrProvider, AdCallbackEvent.ViewClick, analyticsLocationStr);
        }

        void OnCloseRewardedVideo(ChartboostSDK.CBLocation location)
        {
            string strLocation = location.ToString();

            var attrProvider = GetVideoAttributedProvider(strLocation);
            var analyticsLocationStr = GetVideoAnalyticsLocation(strLocation);

            if (videoEvent != null) videoEvent(Ads.Ad.Video, attrProvider, AdCallbackEvent.ViewClose, analyticsLocationStr);
        }

        void OnDidDisplayVideo(ChartboostSDK.CBLocation location)
        {
            string strLocation = location.ToString();

            var attrProvider = GetVideoAttributedProvider(strLocation);
            var analyticsLocationStr = GetVideoAnalyticsLocation(strLocation);

            if (videoEvent != null) videoEvent(Ads.Ad.Video, attrProvider, AdCallbackEvent.ViewStart, analyticsLocationStr);
        }

        /// <summary>
        /// The reward amount is not used. Completion only marks the impression as rewarded.
        /// </summary>
        void OnCompleteRewardedVideo(ChartboostSDK.CBLocation location, int reward)
        {
            string strLocation = location.ToString();

            var attrProvider = GetVideoAttributedProvider(strLocation);
            var analyticsLocationStr = GetVideoAnalyticsLocation(strLocation);

            if (videoEvent != null) videoEvent(Ads.Ad.Video, attrProvider, AdCallbackEvent.ViewReward, analyticsLocationStr);
        }

        void OnCacheRewardedVideo(ChartboostSDK.CBLocation location)
        {
            string strLocation = location.ToString();

            var attrProvider = GetVideoAttributedProvider(strLocation);
            var analyticsLocationStr = GetVideoAnalyticsLocation(strLocation);

            if (videoEvent != null) videoEvent(Ads.Ad.Video, attrProvider, AdCallbackEvent.CacheSuccess, analyticsLocationStr);
        }

        /// <summary>
        /// The location is stored per placement for the callbacks of this impression.
        /// </summary>
        void IInterstitial.Show(AttributedProvider attrProvider, string analyticsLocation)
        {
            string placement = attrProvider.Placement;
            // Overwrites any location left by an earlier interstitial at the same placement.
            interstitialAnalyticsLocation[placement] = analyticsLocation;
            AdsLogger.Log("[Chartboost] Showing interstitial with placement: " + placement);
            CBLocation location = GetPlacementLocation(placement);
            ChartboostSDK.Chartboost.showInterstitial(location);
        }

        bool IInterstitial.HasInterstitialAvailable(AttributedProvider attrProvider)
        {
            CBLocation location = GetPlacementLocation(attrProvider.Placement);
            return CBChartboost.hasInterstitial(location);
        }

        void IInterstitial.CacheInterstitial(AttributedProvider attrProvider)
        {
            CBLocation location = GetPlacementLocation(attrProvider.Placement);
            
            // Stored before the check so callbacks resolve the provider even if nothing new is
            // cached.
            interstitialProvider[attrProvider.Placement] = attrProvider;

            // A cache request goes out only when no interstitial is ready at this location.
            if (!CBChartboost.hasInterstitial(location))
            {
                CBChartboost.cacheInterstitial(location);
            }
        }

        void OnCacheInterstitial(ChartboostSDK.CBLocation location)
        {
            string strLocation = location.ToString();

            var attrProvider = GetInterstitialAttributedProvider(strLocation);
            var analyticsLocationStr = GetInterstitialAnalyticsLocation(strLocation);

            if (interstitialEvent != null) interstitialEvent(Ads.Ad.Interstitial, attrProvider, AdCallbackEvent.CacheSuccess, analyticsLocationStr);
        }

        /// <summary>
        /// The error detail is dropped; only CacheFail is forwarded.
        /// </summary>
        void OnDidFailToLoadInterstitialEvent(ChartboostSDK.CBLocation location, CBImpressionError error)
        {
            string strLocation = location.ToString();

            var attrProvider = GetInterstitialAttributedProvider(strLocation);
            var analyticsLocationStr = GetInterstitialAnalyticsLocation(strLocation);

            if (interstitialEvent != null) interstitialEvent(Ads.Ad.Interstitial, attrProvider, AdCallbackEvent.CacheFail, analyticsLocationStr);
        }

        void OnDidCloseInterstitialEvent(ChartboostSDK.CBLocation location)
        {
            string strLocation = location.ToString();

            var attrProvider = GetInterstitialAttributedProvider(strLocation);
            var analyticsLocationStr = GetInterstitialAnalyticsLocation(strLocation);

            if (interstitialEvent != null) interstitialEvent(Ads.Ad.Interstitial, attrProvider, AdCallbackEvent.ViewClose, analyticsLocationStr);
        }
        void OnDidClickInterstitialEvent(ChartboostSDK.CBLocation location)
        {
            string strLocation = location.ToString();

            var attrProvider = GetInterstitialAttributedProvider(strLocation);
            var analyticsLocationStr = GetInterstitialAnalyticsLocation(strLocation);

            if (interstitialEvent != null) interstitialEvent(Ads.Ad.Interstitial, attrProvider, AdCallbackEvent.ViewClick, analyticsLocationStr);
        }

        /// <summary>
        /// The display callback marks the start of an interstitial impression.
        /// </summary>
        void OnDidShowInterstitialEvent(ChartboostSDK.CBLocation location)
        {
            string strLocation = location.ToString();

            var attrProvider = GetInterstitialAttributedProvider(strLocation);
            var analyticsLocationStr = GetInterstitialAnalyticsLocation(strLocation);

            if (interstitialEvent != null) interstitialEvent(Ads.Ad.Interstitial, attrProvider, AdCallbackEvent.ViewStart, analyticsLocationStr);
        }

        /// <summary>
        /// Returns null for a placement never passed to CacheVideo, so Ads then receives a null
        /// provider.
        /// </summary>
        private AttributedProvider GetVideoAttributedProvider(string placement)
        {
            if (videoProvider.ContainsKey(placement))
            {
                return videoProvider[placement];
            }
            return null;
        }

        /// <summary>
        /// Returns null for a placement never passed to CacheInterstitial.
        /// </summary>
        private AttributedProvider GetInterstitialAttributedProvider(string placement)
        {
            if (interstitialProvider.ContainsKey(placement))
            {
                return interstitialProvider[placement];
            }
            return null;
        }

        /// <summary>
        /// Returns an empty string for a placement never shown.
        /// </summary>
        private string GetVideoAnalyticsLocation(string placement)
        {
            if (videoAnalyticsLocation.ContainsKey(placement))
            {
                return videoAnalyticsLocation[placement];
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns an empty string for an interstitial placement never shown.
        /// </summary>
        private string GetInterstitialAnalyticsLocation(string placement)
        {
            if (interstitialAnalyticsLocation.ContainsKey(placement))
            {
                return interstitialAnalyticsLocation[placement];
            }
            return string.Empty;
        }
    }
}
