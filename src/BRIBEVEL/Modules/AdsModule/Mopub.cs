using System.Collections.Generic;

using UnityEngine;

namespace BRIBEVEL.Modules.AdsModule
{
	/// <summary>
	/// Abstraction of a MoPub implementation as a video, interstitial and banner ad provider.
	/// </summary>
	public class Mopub : IVideo, IInterstitial, IBanner, IProvider
	{
		private string[] _interstitialPlacements;
		private string[] _videoPlacements;
		private string[] _bannerPlacements;
		
		/// <summary>
		/// This Dictionary keeps track of banners created through this module (but not any others that might have been created elsewhere).
		/// </summary>
		private Dictionary<string, AttributedProvider> _bannerAttrProvider = new Dictionary<string, AttributedProvider>();
		private Dictionary<string, AttributedProvider> _interstitialAttrProvider = new Dictionary<string, AttributedProvider>();
		private Dictionary<string, AttributedProvider> _videoAttrProvider = new Dictionary<string, AttributedProvider>();
		private Dictionary<AttributedProvider, string> _bannerAnalyticsLocations = new Dictionary<AttributedProvider, string>();
		private Dictionary<AttributedProvider, string> _interstitialAnalyticsLocations = new Dictionary<AttributedProvider, string>();
		private Dictionary<AttributedProvider, string> _videoAnalyticsLocations = new Dictionary<AttributedProvider, string>();
		/// <summary>
		/// These are static, so ready state is shared by every instance and survives
		/// re-registration. Initialize clears them. A missing key means the placement was never
		/// requested and counts as not loaded.
		/// </summary>
		private static Dictionary<string, bool> _interstitialLoaded = new Dictionary<string, bool>();
		private static Dictionary<string, bool> _rewardedVideoLoaded = new Dictionary<string, bool>();

		/// <summary>
		/// Registers an instance of this provider with the Ads class before the first scene loads.
		/// </summary>
		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
		public static void Register()
		{
			// BeforeSceneLoad runs this before the first scene loads, so the provider is
			// registered before any scene code asks Ads for it.
			Ads.RegisterProvider(new Mopub());
		}

		public string Id { get { return "mopub"; } }
		public bool Initialized { get; set; }

		void IProvider.Initialize(System.Collections.Generic.Dictionary<string, List<string>> allPlacements)
		{
			// In the editor nothing is set up. The placement arrays stay null and Initialized
			// stays false.
			if (Application.isEditor) {
				return;
			}
			_interstitialLoaded.Clear();
			_rewardedVideoLoaded.Clear();
			
			// All three keys must be present or the indexer throws KeyNotFoundException. Empty
			// lists are accepted.
			_interstitialPlacements = allPlacements[Ads.RegularInterstitialsKey].ToArray();
			_videoPlacements = allPlacements[Ads.RegularVideosKey].ToArray();
			_bannerPlacements = allPlacements[Ads.RegularBannersKey].ToArray();
			
			MoPubBase.LogLevel logLevel = MoPubBase.LogLevel.MPLogLevelDebug;
			string adUnitId = string.Empty;
			// The SDK is initialised with one ad unit, chosen as the first video placement, else
			// the first interstitial, else the first banner. For example, no videos and
			// interstitials ["a", "b"] give "a". If all three lists are empty it stays empty.
			if (_videoPlacements.Length > 0) {
				adUnitId = _videoPlacements[0];
			} else if (_interstitialPlacements.Length > 0) { 
				adUnitId = _interstitialPlacements[0];
			} else if (_bannerPlacements.Length > 0) {
				adUnitId = _bannerPlacements[0];
			}

			MoPubAndroid.InitializeSdk( new MoPubBase.SdkConfiguration { 
				AdUnitId = adUnitId,
				// (Optional) A MoPubBase.LogLevel value specifying the minimum log level you want to see.
				LogLevel = logLevel,
            });
			// Callbacks are attached before any plugin loads, so early load or fail events are not
			// missed.
			RegisterCallbacks();

			MoPubAndroid.LoadInterstitialPluginsForAdUnits(_interstitialPlacements);
			MoPubAndroid.LoadRewardedVideoPluginsForAdUnits(_videoPlacements);
			MoPubAndroid.LoadBannerPluginsForAdUnits(_bannerPlacements);
			// This is set only after the SDK, callbacks and plugins are all in place.
			Initialized = true;
		}

		private void ClearCallbacks()
		{
			//Interstitials:
			MoPubManager.OnInterstitialLoadedEvent -= OnInterstitialLoadedEvent;
			MoPubManager.OnInterstitialFailedEvent -= OnInterstitialFailedEvent;
			MoPubManager.OnInterstitialShownEvent -= OnInterstitialShownEvent;
			MoPubManager.OnInterstitialClickedEvent -= OnInterstitialClickedEvent;
			MoPubManager.OnInterstitialDismissedEvent -= OnInterstitialDismissedEvent;
			MoPubManager.OnInterstitialExpiredEvent -= OnInterstitialExpiredEvent;
			//Rewarded Video:
			MoPubManager.OnRewardedVideoLoadedEvent -= OnRewardedVideoLoadedEvent;
			MoPubManager.OnRewardedVideoFailedEvent -= OnRewardedVideoFailedEvent;
			MoPubManager.OnRewardedVideoExpiredEvent -= OnRewardedVideoExpiredEvent;
			MoPubManager.OnRewardedVideoShownEvent -= OnRewardedVideoShownEvent;
			MoPubManager.OnRewardedVideoFailedToPlayEvent -= OnRewardedVideoFailedToPlayEvent;
			MoPubManager.OnRewardedVideoReceivedRewardEvent -= OnRewardedVideoReceivedRewardEvent;
			MoPubManager.OnRewardedVideoClosedEvent -= OnRewardedVideoClosedEvent;
			MoPubManager.OnRewardedVideoClickedEvent -= OnRewardedVideoClickedEvent;
			//Banner:
			MoPubManager.OnAdFailedEvent -= OnAdFailedEvent;
			MoPubManager.OnAdLoadedEvent -= OnAdLoadedEvent;
			MoPubManager.OnAdClickedEvent -= OnAdClickedEvent;
		}

		private void RegisterCallbacks()
		{
			// Unsubscribing first keeps a second Initialize from attaching every handler twice.
			// Removing a handler that was never attached does nothing.
			ClearCallbacks();
			
			//Interstitial:
			MoPubManager.OnInterstitialLoadedEvent += OnInterstitialLoadedEvent;
			MoPubManager.OnInterstitialFailedEvent += OnInterstitialFailedEvent;
			MoPubManager.OnInterstitialShownEvent += OnInterstitialShownEvent;
			MoPubManager.OnInterstitialClickedEvent += OnInterstitialClickedEvent;
			MoPubManager.OnInterstitialDismissedEvent += OnInterstitialDismissedEvent;
			MoPubManager.OnInterstitialExpiredEvent += OnInterstitialExpiredEvent;
			//Rewarded Video:
			MoPubManager.OnRewardedVideoLoadedEvent += OnRewardedVideoLoadedEvent;
			MoPubManager.OnRewardedVideoFailedEvent += OnRewardedVideoFailedEvent;
			MoPubManager.OnRewardedVideoExpiredEvent += OnRewardedVideoExpiredEvent;
			MoPubManager.OnRewardedVideoShownEvent += OnRewardedVideoShownEvent;
			MoPubManager.OnRewardedVideoFailedToPlayEvent += OnRewardedVideoFailedToPlayEvent;
			MoPubManager.OnRewardedVideoReceivedRewardEvent += OnRewardedVideoReceivedRewardEvent;
			MoPubManager.OnRewardedVideoClosedEvent += OnRewardedVideoClosedEvent;
			MoPubManager.OnRewardedVideoClickedEvent += OnRewardedVideoClickedEvent;
			//Banner:
			MoPubManager.OnAdFailedEvent += OnAdFailedEvent;
			MoPubManager.OnAdLoadedEvent += OnAdLoadedEvent;
			MoPubManager.OnAdClickedEvent += OnAdClickedEvent;
		}


		#region IVideo

		/// <summary>
		/// Calls into MoPub's ad API to present a rewarded video on screen.
		/// Each invocation of Show will generate only one view, start, and close if play is completed without an error.
		/// Callers may use view callbacks to track metrics based on displaying a video.
		/// </summary>
		void IVideo.Show(AttributedProvider attrProvider, string analyticsLocation)
		{
			// The location is keyed by provider. Every view callback reads it, so a callback for a
			// provider never shown throws KeyNotFoundException.
			_videoAnalyticsLocations[attrProvider] = analyticsLocation;
			MoPubAndroid.ShowRewardedVideo(attrProvider.Placement);
		}

		bool IVideo.HasVideoAvailable(AttributedProvider attrProvider)
		{
			// ContainsKey guards the indexer, which would throw for a placement never requested.
			return _rewardedVideoLoaded.ContainsKey(attrProvider.Placement) && _rewardedVideoLoaded[attrProvider.Placement];
		}

		void IVideo.CacheVideo(AttributedProvider attrProvider)
		{
			// The mapping is stored before any request and even when a video is already loaded, so
			// load, show, click and close callbacks resolve this placement to the latest provider.
			// Video callbacks look the placement up here and throw KeyNotFoundException for a
			// placement that never passed through IVideo.CacheVideo, because IVideo.Show does not
			// add it.
			_videoAttrProvider[attrProvider.Placement] = attrProvider;
			CacheVideo(attrProvider);
		}

		private void CacheVideo(AttributedProvider attrProvider)
		{
			if (((IVideo)this).HasVideoAvailable(attrProvider)) {
				AdsLogger.Log(string.Format("[MoPub] Video for placement {0} is already loaded", attrProvider.Placement));
				return;
			}

			// The placement is marked known but not ready. It becomes true only in
			// OnRewardedVideoLoadedEvent.
			_rewardedVideoLoaded[attrProvider.Placement] = false;
			MoPubAndroid.RequestRewardedVideo(attrProvider.Placement);
		}

		/// <summary>
		/// Called when a user clicks on the ad displayed by the video player.
		/// </summary>
		/// <param name="placement">The placement ID of the video that was clicked.</param>
		private void OnRewardedVideoClickedEvent(string placement)
		{
			// Fire view click event:
			var attrProvider = _videoAttrProvider[placement];
			Ads.DidViewClick(Ads.Ad.Video, attrProvider, _videoAnalyticsLocations[attrProvider]);
		}

		/// <summary>
		/// Called when the video player is closed.
		/// </summary>
		/// <param name="placement">The placement ID of the video that is being closed.</param>
		private void OnRewardedVideoClosedEvent(string placement)
		{
			// Fire close event:
			var attrProvider = _videoAttrProvider[placement];
			// A closed video has been used up, so the next CacheVideo requests a new one.
			_rewardedVideoLoaded[placement] = false;
			// One flag serves every video placement. A reward event only counts if it arrives
			// before the close event. The flag is reset before DidViewClose, so the next video
			// starts without a reward.
			if (didReceiveReward) {
				Ads.DidViewReward(Ads.Ad.Video, attrProvider, _videoAnalyticsLocations[attrProvider]);
			} else {
				Ads.DidViewNoReward(Ads.Ad.Video, attrProvider, _videoAnalyticsLocations[attrProvider]);
			}
			didReceiveReward = false;
			Ads.DidViewClose(Ads.Ad.Video, attrProvider, _videoAnalyticsLocations[attrProvider]);
		}

		private bool didReceiveReward = false;

		/// <summary>
		/// Fired when the user has earned the reward for a video.
		/// </summary>
		/// <param name="placement">The placement ID of the rewarded video.</param>
		private void OnRewardedVideoReceivedRewardEvent(string placement, string label, float amount)
		{
			AdsLogger.Log("[MoPub] Did receive reward");
			didReceiveReward = true;
		}

		/// <summary>
		/// Called when there was an error playing the video.
		/// </summary>
		/// <param name="placement">The placement ID of the video that couldn't play.</param>
		/// <param name="errorMessage">An error message.</param>
		private void OnRewardedVideoFailedToPlayEvent(string placement, string errorMessage)
		{
			// Fire error event:
			var attrProvider = _videoAttrProvider[placement];
			Ads.DidViewError(Ads.Ad.Video, attrProvider, _videoAnalyticsLocations[attrProvider]);
		}

		/// <summary>
		/// Fired when a video starts playing.
		/// </summary>
		/// <param name="placement">The placement ID of the video that has begun playing.</param>
		private void OnRewardedVideoShownEvent(string placement)
		{
			AdsLogger.Log("[MoPub] Did show video");
			// Fire view start event:
			var attrProvider = _videoAttrProvider[placement];
			Ads.DidViewStart(Ads.Ad.Video, attrProvider, _videoAnalyticsLocations[attrProvider]);
		}

		/// <summary>
		/// Fired when a video is expired.
		/// </summary>
		/// <param name="placement">The placement ID of the video that has expired.</param>
		private void OnRewardedVideoExpiredEvent(string placement)
		{
			AdsLogger.Log("[MoPub] Did expire video");
			AttributedProvider attrProvider = _videoAttrProvider[placement];
			AdsLogger.Log("[MoPub] Did expire video");
			// Clearing the flag makes HasVideoAvailable false, so the next CacheVideo requests a
			// fresh video.
			_rewardedVideoLoaded[placement] = false;
		}

		private void OnRewardedVideoFailedEvent(string placement, string errorMessage)
		{
			AdsLogger.Log("[MoPub] Did video cache fail");
			// A failed load is marked not ready, so a later CacheVideo call will request again
			// rather than return early.
			_rewardedVideoLoaded[placement] = false;
			var attrProvider = _videoAttrProvider[placement];
			Ads.DidCacheFail(Ads.Ad.Video, attrProvider);
		}

		private void OnRewardedVideoLoadedEvent(string placement)
		{
			AdsLogger.Log("[MoPub] Did video cache");
			_rewardedVideoLoaded[placement] = true;
			var attrProvider = _videoAttrProvider[placement];
			Ads.DidCacheSuccess(Ads.Ad.Video, attrProvider);
		}

		#endregion
		#region IInterstitial

		/// <summary>
		/// Calls into MoPub's ad API to present an interstitial on screen.
		/// Each invocation of Show will generate only one view, start, and close if play is completed without an error.
		/// Callers may use view callbacks to track metrics based on displaying an interstitial.
		/// </summary>
		void IInterstitial.Show(AttributedProvider attrProvider, string analyticsLocation)
		{
			_interstitialAnalyticsLocations[attrProvider] = analyticsLocation;
			// Unlike video, showing also records the placement mapping, so interstitial view
			// callbacks resolve even if the provider differs from the one cached.
			_interstitialAttrProvider[attrProvider.Placement] = attrProvider;
			MoPubAndroid.ShowInterstitialAd(attrProvider.Placement);
		}

		/// <summary>
		/// Fires when the interstitial is dismissed and the UI is closed
		/// </summary>
		/// <param name="placement">Ad unit identifier.</param>
		private void OnInterstitialDismissedEvent(string placement)
		{
			AdsLogger.Log("[MoPub] Did interstitial dismissed");
			// A dismissed interstitial has been used up. It is marked not loaded so the next
			// CacheInterstitial requests a new one.
			_interstitialLoaded[placement] = false;
			var attrProvider = _interstitialAttrProvider[placement];
			Ads.DidViewClose(Ads.Ad.Interstitial, attrProvider, _interstitialAnalyticsLocations[attrProvider]);
		}

		/// <summary>
		/// Fires when the user clicks on the interstitial
		/// </summary>
		/// <param name="placement">Ad unit identifier.</param>
		private void OnInterstitialClickedEvent(string placement)
		{
			AdsLogger.Log("[MoPub] Did interstitial clicked");
			// Fire click event:
			var attrProvider = _interstitialAttrProvider[placement];
			Ads.DidViewClick(Ads.Ad.Interstitial, attrProvider, _interstitialAnalyticsLocations[attrProvider]);
		}

		/// <summary>
		/// Fires when the ad is shown on screen.
		/// </summary>
		/// <param name="placement">Ad unit identifier.</param>
		private void OnInterstitialShownEvent(string placement)
		{
			AdsLogger.Log("[MoPub] Did interstitial started showing");
			var attrProvider = _interstitialAttrProvider[placement];
			Ads.DidViewStart(Ads.Ad.Interstitial, attrProvider, _interstitialAnalyticsLocations[attrProvider]);
		}

		/// <summary>
		/// Called when are ad response has failed to load
		/// </summary>
		/// <param name="placement">Ad unit identifier.</param>
		/// <param name="errorMessage">Error message.</param>
		private void OnInterstitialFailedEvent(string placement, string errorMessage)
		{
			AdsLogger.Log("[MoPub] Did interstitial cache failed");
			// A failed load is marked not ready, so a later CacheInterstitial call will request
			// again.
			_interstitialLoaded[placement] = false;
			// Fire cache fail event:
			var attrProvider = _interstitialAttrProvider[placement];
			Ads.DidCacheFail(Ads.Ad.Interstitial, attrProvider);
		}

		/// <summary>
		/// Fires when our ad request was successful and an ad was loaded for ad unit id
		/// </summary>
		/// <param name="placement">Ad unit identifier.</param>
		private void OnInterstitialLoadedEvent(string placement)
		{
			AdsLogger.Log("[MoPub] Did interstitial cache");
			_interstitialLoaded[placement] = true;
			var attrProvider = _interstitialAttrProvider[placement];
			Ads.DidCacheSuccess(Ads.Ad.Interstitial, attrProvider);
		}

		/// <summary>
		/// Event sent when the interstitial cache expired
		/// </summary>
		/// <param name="placement">Ad unit identifier.</param>
		private void OnInterstitialExpiredEvent(string placement)
		{
			AdsLogger.Log("[MoPub] Did interstitial cache expired");
			// An expired interstitial is marked unavailable, so the next CacheInterstitial
			// requests a fresh one.
			_interstitialLoaded[placement] = false;
		}

		bool IInterstitial.HasInterstitialAvailable(AttributedProvider attrProvider)
		{
			return _interstitialLoaded.ContainsKey(attrProvider.Placement) && _interstitialLoaded[attrProvider.Placement];
		}

		void IInterstitial.CacheInterstitial(AttributedProvider attrProvider)
		{
			CacheInterstitial(attrProvider);
		}

		/// <summary>
		/// Requests an interstitial for the provider's placement from MoPub, unless one is already loaded.
		/// Successful caching operations will invoke OnInterstitialLoadedEvent.
		/// Failed caching operations will invoke OnInterstitialFailedEvent.
		/// </summary>
		public void CacheInterstitial(AttributedProvider attrProvider)
		{
			if (((IInterstitial)this).HasInterstitialAvailable(attrProvider)) {
				AdsLogger.Log(string.Format("[MoPub] Interstitial for placement {0} is already loaded", attrProvider.Placement));
				return;
			}

			// Both entries are written before the request, because OnInterstitialLoadedEvent and
			// OnInterstitialFailedEvent look the placement up and would throw without it.
			_interstitialLoaded[attrProvider.Placement] = false;
			_interstitialAttrProvider[attrProvider.Placement] = attrProvider;

			// No keywords are passed with the request.
			MoPubAndroid.RequestInterstitialAd(attrProvider.Placement, string.Empty, string.Empty);
		}

		#endregion
		#region IBanner
		/// <summary>
		/// Calls into MoPub's ads API to display a banner on screen at the given position.
		/// Successful operations will invoke OnAdLoadedEvent.
		/// Failed operations will invoke OnAdFailedEvent.
		/// </summary>
		void IBanner.Show(AttributedProvider attrProvider, string analyticsLocation, Ads.BannerAdPosition position, int width, int height)
		{
			AdsLogger.Log($"Creating banner with adUnit {attrProvider.Placement}");
			_bannerAnalyticsLocations[attrProvider] = analyticsLocation;
			_bannerAttrProvider[attrProvider.Placement] = attrProvider;
			// PositionDict throws KeyNotFoundException for any position it does not list. Both
			// dictionaries are written first, because the load, fail and click callbacks read
			// them.
			MoPubAndroid.CreateBanner(attrProvider.Placement, PositionDict[position], GetBannerType(width, height));
		}

		void IBanner.Close(AttributedProvider attrProvider)
		{
			// The banner dictionaries are not cleared here, so a late callback for this placement
			// still resolves to the last provider shown.
			MoPubAndroid.DestroyBanner(attrProvider.Placement);
		}

		/// <summary>
		/// Called when our ad request for a banner ad is successful, and a banner ad is available for a particular ad unit id
		/// </summary>
		/// <param name="placement">Ad unit identifier.</param>
		/// <param name="height">Height of the loaded Ad</param>
		private void OnAdLoadedEvent(string placement, float height)
		{
			// For banners a successful load is reported as a view start, since CreateBanner both
			// loads and displays.
			AdsLogger.Log($"Loaded banner with placement={placement} height={height}");
			//figure out what provider banner is
			var attrProvider = _bannerAttrProvider[placement];
			// Fire view start event:
			Ads.DidViewStart(Ads.Ad.Banner, attrProvider, _bannerAnalyticsLocations[attrProvider]);
		}

		/// <summary>
		/// Called when our ad request for a banner ad is NOT successful
		/// </summary>
		/// <param name="placement">Ad unit identifier.</param>
		/// <param name="errorMessage">Error message.</param>
		private void OnAdFailedEvent(string placement, string errorMessage)
		{
			// A banner load failure is reported as a view error, not a cache failure, because
			// banners are never cached ahead of showing.
			AdsLogger.LogWarningFormat($"[mopub] Failed to load banner placement={placement} error={errorMessage}");
			//figure out what provider banner is
			var attrProvider = _bannerAttrProvider[placement];
			// Fire view error event:
			Ads.DidViewError(Ads.Ad.Banner, attrProvider, _bannerAnalyticsLocations[attrProvider]);
		}

		/// <summary>
		/// Called when the banner ad is clicked.
		/// </summary>
		/// <param name="placement">Ad unit identifier.</param>
		private void OnAdClickedEvent(string placement)
		{
			AdsLogger.LogWarningFormat($"[mopub] Banner was clicked");
			//figure out what provider banner is
			var attrProvider = _bannerAttrProvider[placement];
			// Fire view click event:
			Ads.DidViewClick(Ads.Ad.Banner, attrProvider, _bannerAnalyticsLocations[attrProvider]);
		}

		/// <summary>
		/// This covers every position Show may be given. Adding a BannerAdPosition value needs a
		/// matching entry here.
		/// </summary>
		private static readonly Dictionary<Ads.BannerAdPosition, MoPubBase.AdPosition> PositionDict = new Dictionary<Ads.BannerAdPosition, MoPubBase.AdPosition>()
		{
			{ Ads.BannerAdPosition.TopLeft, MoPubBase.AdPosition.TopLeft },
			{ Ads.BannerAdPosition.TopCenter, MoPubBase.AdPosition.TopCenter },
			{ Ads.BannerAdPosition.TopRight, MoPubBase.AdPosition.TopRight },
			{ Ads.BannerAdPosition.Centered, MoPubBase.AdPosition.Centered },
			{ Ads.BannerAdPosition.BottomLeft, MoPubBase.AdPosition.BottomLeft },
			{ Ads.BannerAdPosition.BottomCenter, MoPubBase.AdPosition.BottomCenter },
			{ Ads.BannerAdPosition.BottomRight, MoPubBase.AdPosition.BottomRight }
		};

		/**
		 * Converts a width and height into a banner type.
		 *
		 * @param width The width.
		 * @param height The height
		 * @return The banner type.
		 */
		private static MoPubBase.BannerType GetBannerType(int width, int height)
        {
            // Only exact sizes match, and any other size falls back to 320x50. For example, 300x50
            // gives Size320x50, and so does 90x728.
            if (width == 728 && height == 90)
            {
                return MoPubBase.BannerType.Size728x90;
            }
            if (width == 160 && height == 600)
            {
                return MoPubBase.BannerType.Size160x600;
            }
            if (width == 300 && height == 250)
            {
                return MoPubBase.BannerType.Size300x250;
            }
            return MoPubBase.BannerType.Size320x50;
        }

		#endregion
	}

}
