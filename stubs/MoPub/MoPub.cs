// Stand-in for the MoPub Unity SDK (global namespace): MoPubBase's types, MoPubAndroid's static calls and MoPubManager's static events.
using System;
using System.Collections.Generic;
using UnityEngine;

public class MoPubBase
{
	public enum LogLevel { MPLogLevelDebug = 20, MPLogLevelInfo = 30, MPLogLevelNone = 70 }
	public enum AdPosition { TopLeft, TopCenter, TopRight, Centered, BottomLeft, BottomCenter, BottomRight }
	public enum BannerType { Size320x50, Size300x250, Size728x90, Size160x600 }

	public struct SdkConfiguration
	{
		public string AdUnitId;
		public LogLevel LogLevel;
	}

	protected MoPubBase() { }
}

public class MoPubAndroid : MoPubBase
{
	/// <summary>
	/// The configuration is ignored, so its log level has no effect; the real SDK initializes with
	/// the given ad unit and log level.
	/// </summary>
	public static void InitializeSdk(SdkConfiguration sdkConfiguration) { MoPubManager.Initialize(); }
	public static void LoadInterstitialPluginsForAdUnits(string[] adUnitIds) { MoPubManager.AddUnits(AdKind.Interstitial, adUnitIds); }
	public static void LoadRewardedVideoPluginsForAdUnits(string[] adUnitIds) { MoPubManager.AddUnits(AdKind.Rewarded, adUnitIds); }
	public static void LoadBannerPluginsForAdUnits(string[] adUnitIds) { MoPubManager.AddUnits(AdKind.Banner, adUnitIds); }
	/// <summary>
	/// Keywords are ignored here; the real SDK sends them with the ad request.
	/// </summary>
	public static void RequestInterstitialAd(string adUnitId, string keywords, string userDataKeywords) { MoPubManager.Request(AdKind.Interstitial, adUnitId); }
	public static void ShowInterstitialAd(string adUnitId) { MoPubManager.Show(AdKind.Interstitial, adUnitId); }
	public static void RequestRewardedVideo(string adUnitId) { MoPubManager.Request(AdKind.Rewarded, adUnitId); }
	public static void ShowRewardedVideo(string adUnitId) { MoPubManager.Show(AdKind.Rewarded, adUnitId); }
	/// <summary>
	/// Position and banner size are ignored; the real SDK places and sizes the banner by them.
	/// </summary>
	public static void CreateBanner(string adUnitId, AdPosition position, BannerType bannerType = BannerType.Size320x50) { MoPubManager.Request(AdKind.Banner, adUnitId); }
	public static void DestroyBanner(string adUnitId) { MoPubManager.DestroyBanner(adUnitId); }
}

// The SDK's callbacks. Requests fail until InitializeSdk ran and the ad unit's plugin was loaded; a show uses up the loaded ad;
// showing a video that is not loaded fails to play; a banner shows itself when it loads (recorded then).
public class MoPubManager : MonoBehaviour
{
	private static bool s_Initialized;
	private static readonly Dictionary<AdKind, HashSet<string>> s_Units = new Dictionary<AdKind, HashSet<string>>();
	private static readonly HashSet<string> s_Loaded = new HashSet<string>(), s_Banners = new HashSet<string>();

	public static event Action<string> OnInterstitialLoadedEvent, OnInterstitialShownEvent, OnInterstitialClickedEvent, OnInterstitialDismissedEvent, OnInterstitialExpiredEvent;
	public static event Action<string, string> OnInterstitialFailedEvent;
	public static event Action<string> OnRewardedVideoLoadedEvent, OnRewardedVideoExpiredEvent, OnRewardedVideoShownEvent, OnRewardedVideoClosedEvent, OnRewardedVideoClickedEvent;
	public static event Action<string, string> OnRewardedVideoFailedEvent, OnRewardedVideoFailedToPlayEvent;
	public static event Action<string, string, float> OnRewardedVideoReceivedRewardEvent;
	public static event Action<string, float> OnAdLoadedEvent;
	public static event Action<string, string> OnAdFailedEvent;
	public static event Action<string> OnAdClickedEvent;

	static MoPubManager()
	{
		SdkStandIns.OnReset(() => {
			s_Initialized = false;
			s_Units.Clear();
			s_Loaded.Clear();
			s_Banners.Clear();
			OnInterstitialLoadedEvent = OnInterstitialShownEvent = OnInterstitialClickedEvent = OnInterstitialDismissedEvent = OnInterstitialExpiredEvent = null;
			OnInterstitialFailedEvent = null;
			OnRewardedVideoLoadedEvent = OnRewardedVideoExpiredEvent = OnRewardedVideoShownEvent = OnRewardedVideoClosedEvent = OnRewardedVideoClickedEvent = null;
			OnRewardedVideoFailedEvent = OnRewardedVideoFailedToPlayEvent = null;
			OnRewardedVideoReceivedRewardEvent = null;
			OnAdLoadedEvent = null;
			OnAdFailedEvent = null;
			OnAdClickedEvent = null;
		});
	}

	internal static void Initialize()
	{
		SdkStandIns.Touch();
		s_Initialized = true;
	}
	internal static void AddUnits(AdKind kind, string[] adUnitIds)
	{
		if (!s_Units.TryGetValue(kind, out HashSet<string> units)) s_Units[kind] = units = new HashSet<string>();
		units.UnionWith(adUnitIds ?? new string[0]);
	}
	private static string Key(AdKind kind, string adUnitId) { return kind + "/" + adUnitId; }

	internal static void Request(AdKind kind, string adUnitId)
	{
		if (kind == AdKind.Banner) s_Banners.Add(adUnitId);
		if (!s_Initialized || !s_Units.TryGetValue(kind, out HashSet<string> units) || !units.Contains(adUnitId)) {
			SdkStandIns.Later(1, () => Failed(kind, adUnitId, s_Initialized ? "The plugin for this ad unit was not loaded" : "The SDK is not initialized"));
			return;
		}
		SdkStandIns.Load(SdkStandIns.MoPub, adUnitId, kind, () => Loaded(kind, adUnitId), message => Failed(kind, adUnitId, message));
	}

	private static void Loaded(AdKind kind, string adUnitId)
	{
		if (kind == AdKind.Banner) {
			if (!s_Banners.Contains(adUnitId)) return;
			SdkStandIns.Shows.Add(new SdkAd(SdkStandIns.MoPub, adUnitId, AdKind.Banner));
			// A loaded banner always reports a height of 50, whatever size was asked for; the real
			// SDK reports the banner's own height.
			OnAdLoadedEvent?.Invoke(adUnitId, 50f);
			return;
		}
		s_Loaded.Add(Key(kind, adUnitId));
		if (kind == AdKind.Rewarded) OnRewardedVideoLoadedEvent?.Invoke(adUnitId); else OnInterstitialLoadedEvent?.Invoke(adUnitId);
	}

	private static void Failed(AdKind kind, string adUnitId, string message)
	{
		if (kind == AdKind.Banner) { if (s_Banners.Contains(adUnitId)) OnAdFailedEvent?.Invoke(adUnitId, message); }
		else if (kind == AdKind.Rewarded) OnRewardedVideoFailedEvent?.Invoke(adUnitId, message);
		else OnInterstitialFailedEvent?.Invoke(adUnitId, message);
	}

	internal static void Show(AdKind kind, string adUnitId)
	{
		if (!s_Loaded.Remove(Key(kind, adUnitId))) {
			if (kind == AdKind.Rewarded) SdkStandIns.Later(1, () => OnRewardedVideoFailedToPlayEvent?.Invoke(adUnitId, "No video loaded for ad unit"));
			return;
		}
		// A rewarded show always grants the same fixed reward name and amount; the real SDK grants
		// what is set up for the ad unit.
		if (kind == AdKind.Rewarded)
			SdkStandIns.Show(SdkStandIns.MoPub, adUnitId, kind, () => OnRewardedVideoShownEvent?.Invoke(adUnitId),
				() => OnRewardedVideoReceivedRewardEvent?.Invoke(adUnitId, "coins", 1f), () => OnRewardedVideoClosedEvent?.Invoke(adUnitId));
		else
			SdkStandIns.Show(SdkStandIns.MoPub, adUnitId, kind, () => OnInterstitialShownEvent?.Invoke(adUnitId),
				null, () => OnInterstitialDismissedEvent?.Invoke(adUnitId));
	}

	internal static void DestroyBanner(string adUnitId) { s_Banners.Remove(adUnitId); }
}
