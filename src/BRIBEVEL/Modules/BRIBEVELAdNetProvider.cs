/*
 * Adapts the BRIBEVELAdNet native layer to the shared Ads module as a video and interstitial
 * crosspromo provider. Register creates one instance before the first scene loads and hands it to
 * Ads. Ads later calls Initialize with the placement lists, which attaches start, ready and finish
 * listeners for each placement and an error listener, then starts the SDK. Show and Cache calls
 * record the latest AttributedProvider in one shared field, and Show also records the analytics
 * location per placement. The listeners read both back when events arrive, so each event is
 * reported against whichever request came last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRIBEVEL.Modules.AdsModule;
using UnityEngine;

namespace BRIBEVEL.Modules {
	public class BRIBEVELAdNetProvider  : IVideoCrosspromo, IInterstitialCrosspromo {
	   	/// <summary>
	   	/// Set by Register; holds the single registered instance.
	   	/// </summary>
	   	private static BRIBEVELAdNetProvider thisInstance;
	    
	    public string Id => "adspot";

	    public bool Initialized { get; set; }

	    /// <summary>
	    /// Unity runs this before the first scene loads, so the provider is registered with Ads
	    /// before any scene code can ask for ads.
	    /// </summary>
	    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        public static void Register() {
	    	thisInstance = new BRIBEVELAdNetProvider();
            Ads.RegisterProvider(thisInstance);
        }

        /// <summary>
        /// Static, so it is shared by every instance. It is invoked from the ready listeners of
        /// interstitial placements and stays null until SetCacheEventHandler is called.
        /// </summary>
        protected internal static Action cacheEventHandler;
        /// <summary>
        /// Latest AttributedProvider passed to Show or a Cache method. Finish, start and error
        /// events are reported against it whichever placement raised them.
        /// </summary>
        private AttributedProvider _lastAttrProvider;


        /// <summary>
        /// Maps placement to analytics location. Show writes it and the event listeners read it; a
        /// later Show on the same placement overwrites the entry.
        /// </summary>
        private Dictionary<string, string> interstitialAnalyticsLocations = new Dictionary<string, string>();
        private Dictionary<string, string> videoAnalyticsLocations = new Dictionary<string, string>();
        
     	/// <summary>
     	/// All four placement keys must be present in allPlacements, since a missing key makes the
     	/// dictionary indexer throw before Initialized is set. A placement listed under both a
     	/// regular and a crosspromo key has its registration method run twice.
     	/// </summary>
     	void IProvider.Initialize(Dictionary<string, List<string>> allPlacements) {
            AdNetLog($"BRIBEVELAdNet.Initialize: {this} game id: {BRIBEVELAdNetData.Config.GameId}");
            interstitialPlacements = allPlacements[Ads.RegularInterstitialsKey].ToArray();
            videoPlacements = allPlacements[Ads.RegularVideosKey].ToArray();
            crosspromoInterstitialPlacements = allPlacements[Ads.CrosspromoInterstitialsKey].ToArray();
            crosspromoVideoPlacements = allPlacements[Ads.CrosspromoVideosKey].ToArray();

            // Listeners are attached before BRIBEVELAdNet.Initialize is called, so events raised
            // after initialization already have a listener.
            foreach (var placement in interstitialPlacements) {
                RegisterInterstitialEventHandlers(placement);
            }
            foreach (var placement in videoPlacements) {
                RegisterVideoEventHandlers(placement);
            }
            foreach (var placement in crosspromoInterstitialPlacements) {
                RegisterInterstitialEventHandlers(placement);
            }
            foreach (var placement in crosspromoVideoPlacements) {
                RegisterVideoEventHandlers(placement);
            }

            // Removing the handler before adding it keeps a second Initialize call from attaching
            // this handler twice.
            BRIBEVELAdNetMessageReceiver.OnErrorEvent -= OnErrorEvent;
            BRIBEVELAdNetMessageReceiver.OnErrorEvent += OnErrorEvent;

            const bool debugModeEnabled = false;
            BRIBEVELAdNet.Initialize(BRIBEVELAdNetData.Config.GameId, debugModeEnabled);

            // Set only after the SDK call returns, so an exception there leaves the provider
            // marked uninitialized.
            Initialized = true;
        }

        /// <summary>
        /// Only ShowError codes reach Ads; other codes are only logged. With no earlier Show or
        /// Cache call, _lastAttrProvider is null and the error is dropped without a log. The ad
        /// type depends on which list holds the last placement, and interstitial lists are checked
        /// first. A placement found in none of the lists reports nothing.
        /// </summary>
        private void OnErrorEvent(BRIBEVELAdNetMessageReceiver.BRIBEVELAdNetErrorCode code, string message) {
            if (_lastAttrProvider != null) {
                AdNetLog(string.Format("OnErrorEvent message: {0} placement: {1}", message, _lastAttrProvider.Placement));
                if (code == BRIBEVELAdNetMessageReceiver.BRIBEVELAdNetErrorCode.ShowError) {
                    var isInterstitial = interstitialPlacements.Contains(_lastAttrProvider.Placement) ||
                                         crosspromoInterstitialPlacements.Contains(_lastAttrProvider.Placement);
                    var isVideo = videoPlacements.Contains(_lastAttrProvider.Placement) ||
                                  crosspromoVideoPlacements.Contains(_lastAttrProvider.Placement);
                    if (isInterstitial) {
                        Ads.DidViewError(Ads.Ad.Interstitial, _lastAttrProvider, GetInterstitialAnalyticsLocation(_lastAttrProvider.Placement));
                    } else if (isVideo) {
                        Ads.DidViewError(Ads.Ad.Video, _lastAttrProvider, GetVideoAnalyticsLocation(_lastAttrProvider.Placement));
                    }
                }
            }
        }

        /// <summary>
        /// The request is recorded before ShowVideo is called, so that when the SDK raises start
        /// and finish events for this placement, the listeners already find the provider and
        /// location.
        /// </summary>
        void IVideo.Show(AttributedProvider attrProvider, string analyticsLocation) {
            var placement = attrProvider.Placement;
            _lastAttrProvider = attrProvider;
            videoAnalyticsLocations[placement] = analyticsLocation;
            BRIBEVELAdNet.ShowVideo(placement);
        }

    	/// <summary>
    	/// Readiness comes straight from the SDK; nothing here tracks it.
    	/// </summary>
    	bool IVideo.HasVideoAvailable(AttributedProvider attrProvider) {
            return BRIBEVELAdNet.IsVideoReady(attrProvider.Placement);
        }

        /// <summary>
        /// Only updates _lastAttrProvider, so later events and errors are reported against this
        /// request; no load call is made.
        /// </summary>
        void IVideo.CacheVideo(AttributedProvider attrProvider) {
            _lastAttrProvider = attrProvider;
            AdNetLog("This provider automatically caches video ads");
        }

        void IInterstitial.Show(AttributedProvider attrProvider, string analyticsLocation) {
            var placement = attrProvider.Placement;
            _lastAttrProvider = attrProvider;
            interstitialAnalyticsLocations[placement] = analyticsLocation;
            BRIBEVELAdNet.ShowInterstitial(placement);
        }

        bool IInterstitial.HasInterstitialAvailable(AttributedProvider attrProvider) {
            return BRIBEVELAdNet.IsInterstitialReady(attrProvider.Placement);
        }

        void IInterstitial.CacheInterstitial(AttributedProvider attrProvider) {
            _lastAttrProvider = attrProvider;
            AdNetLog("This provider automatically caches interstitial ads");
        }

        /// <summary>
        /// Replaces any earlier handler. Passing null turns off the ready callback, because the
        /// listener checks for null.
        /// </summary>
        void ICrosspromo.SetCacheEventHandler(Action handler) {
            cacheEventHandler = handler;
        }

        /// <summary>
        /// Each listener closes over placement, so the location lookup uses the placement that
        /// raised the event, while the provider still comes from the shared _lastAttrProvider.
        /// Finish reports a close and start reports a start, both as InterstitialCrosspromo, for
        /// every placement routed here.
        /// </summary>
        private void RegisterInterstitialEventHandlers(string placement) {
            BRIBEVELAdNetMessageReceiver.AddOnFinishEventListener(placement, (state) => {
                var analyticsLocation = GetInterstitialAnalyticsLocation(placement);
                AdNetLog(string.Format("OnFinishEvent: {0}, placement: {1}, state: {2}", this, placement, state));
                Ads.DidViewClose(Ads.Ad.InterstitialCrosspromo, _lastAttrProvider, analyticsLocation);
            });
            // Runs cacheEventHandler on each ready event of an interstitial placement; the video
            // ready listener below only logs.
            BRIBEVELAdNetMessageReceiver.AddOnReadyListener(placement, () => {
                AdNetLog(string.Format("OnReady: {0}, placement: {1}", this, placement));

                if (cacheEventHandler != null) {
                    cacheEventHandler();
                }
            });
            BRIBEVELAdNetMessageReceiver.AddOnStartEvent(placement, () => {
                var analyticsLocation = GetInterstitialAnalyticsLocation(placement);
                AdNetLog(string.Format("OnStart: {0}, placement: {1}", this, placement));
                Ads.DidViewStart(Ads.Ad.InterstitialCrosspromo, _lastAttrProvider, analyticsLocation);
            });
        }

        /// <summary>
        /// Finish always ends with a close. Before it comes a reward when the state is Completed,
        /// and a no-reward for any other finish state, so any non-Completed finish gives
        /// DidViewNoReward and then DidViewClose.
        /// </summary>
        private void RegisterVideoEventHandlers(string placement) {
            BRIBEVELAdNetMessageReceiver.AddOnFinishEventListener(placement, (state) => {
                var analyticsLocation = GetVideoAnalyticsLocation(placement);
                // Reward, or no reward for a video not watched to its end, is reported before close.
                if (state == BRIBEVELAdNetMessageReceiver.BRIBEVELAdNetFinishState.Completed) {
                    Ads.DidViewReward(Ads.Ad.VideoCrosspromo, _lastAttrProvider, analyticsLocation);
                } else {
                    Ads.DidViewNoReward(Ads.Ad.VideoCrosspromo, _lastAttrProvider, analyticsLocation);
                }
                AdNetLog(string.Format("OnFinishEvent: {0}, placement: {1}, state: {2}", this, placement, state));
                Ads.DidViewClose(Ads.Ad.VideoCrosspromo, _lastAttrProvider, analyticsLocation);
            });
            BRIBEVELAdNetMessageReceiver.AddOnReadyListener(placement, () => {
                AdNetLog(string.Format("OnReady: {0}, placement: {1}", this, placement));
            });
            BRIBEVELAdNetMessageReceiver.AddOnStartEvent(placement, () => {
                var analyticsLocation = GetVideoAnalyticsLocation(placement);
                AdNetLog(string.Format("OnStart: {0}, placement: {1}", this, placement));
                Ads.DidViewStart(Ads.Ad.VideoCrosspromo, _lastAttrProvider, analyticsLocation);
            });
        }

        /// <summary>
        /// Adds a prefix so this provider's lines can be told apart in the shared log.
        /// </summary>
        private static void AdNetLog(object message) {
            AdsLogger.Log("[BRIBEVELAdNet] " + message);
        }

        /// <summary>
        /// Logs and falls back to an empty location when Show never recorded this placement, for
        /// example when an event arrives before any Show. Callers still pass that location on to
        /// Ads.
        /// </summary>
        private string GetVideoAnalyticsLocation(string placement) {
            if(videoAnalyticsLocations.ContainsKey(placement)) {
                return videoAnalyticsLocations[placement];
            }
            AdsLogger.LogFormat("Could not find video analytics location for {0}", placement);
            return string.Empty;
        }

        private string GetInterstitialAnalyticsLocation(string placement) {
            if (interstitialAnalyticsLocations.ContainsKey(placement)) {
                return interstitialAnalyticsLocations[placement];
            }
            AdsLogger.LogFormat("Could not find interstitial analytics location for {0}", placement);
            return string.Empty;
        }

        /// <summary>
        /// Filled by Initialize through ToArray, so these are copies; later changes to the caller's
        /// lists are not seen here.
        /// </summary>
        private string[] interstitialPlacements;
        private string[] videoPlacements;
        private string[] crosspromoInterstitialPlacements;
        private string[] crosspromoVideoPlacements;
    }
}
