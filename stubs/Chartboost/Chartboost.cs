// Stand-in for the Chartboost Unity SDK (namespace ChartboostSDK): the Chartboost behaviour's static API for interstitials and rewarded videos, CBLocation, CBImpressionError and CBSettings.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ChartboostSDK
{
	public enum CBImpressionError { Internal, InternetUnavailable, NetworkFailure, NoAdFound, SessionNotStarted, ImpressionAlreadyVisible }

	public sealed class CBLocation
	{
		private readonly string m_Name;
		private CBLocation(string name) { m_Name = name; }
		public static CBLocation locationFromName(string name) { return new CBLocation(name); }
		public override string ToString() { return m_Name; }
		public override bool Equals(object obj) { return obj is CBLocation other && other.m_Name == m_Name; }
		public override int GetHashCode() { return m_Name == null ? 0 : m_Name.GetHashCode(); }
	}

	public class CBSettings : ScriptableObject
	{
		private static CBSettings s_Instance;
		private static bool s_Logging;
		private string m_IOSAppId, m_IOSAppSecret, m_AndroidAppId, m_AndroidAppSecret, m_AmazonAppId, m_AmazonAppSecret;

		public static CBSettings Instance { get { return s_Instance != null ? s_Instance : (s_Instance = CreateInstance<CBSettings>()); } }
		public static void enableLogging(bool enabled) { s_Logging = enabled; }
		public void SetIOSAppId(string id) { m_IOSAppId = id; }
		public void SetIOSAppSecret(string secret) { m_IOSAppSecret = secret; }
		public void SetAndroidAppId(string id) { m_AndroidAppId = id; }
		public void SetAndroidAppSecret(string secret) { m_AndroidAppSecret = secret; }
		public void SetAmazonAppId(string id) { m_AmazonAppId = id; }
		public void SetAmazonAppSecret(string secret) { m_AmazonAppSecret = secret; }
	}

	// The SDK runs while a Chartboost behaviour is alive (it keeps itself across scene loads); without one, caches and shows
	// fail with SessionNotStarted. A show uses up the cached ad; with auto-cache on, the location caches again after the close.
	public class Chartboost : MonoBehaviour
	{
		private static Chartboost s_Instance;
		private static bool s_AutoCache = true;
		private static readonly HashSet<string> s_Interstitials = new HashSet<string>(), s_Videos = new HashSet<string>();

		public static event Action<CBLocation> didCacheInterstitial, didDisplayInterstitial, didClickInterstitial, didCloseInterstitial;
		public static event Action<CBLocation> didCacheRewardedVideo, didDisplayRewardedVideo, didClickRewardedVideo, didCloseRewardedVideo;
		public static event Action<CBLocation, CBImpressionError> didFailToLoadInterstitial, didFailToLoadRewardedVideo;
		public static event Action<CBLocation, int> didCompleteRewardedVideo;

		static Chartboost()
		{
			SdkStandIns.OnReset(() => {
				s_Instance = null;
				s_AutoCache = true;
				s_Interstitials.Clear();
				s_Videos.Clear();
				didCacheInterstitial = didDisplayInterstitial = didClickInterstitial = didCloseInterstitial = null;
				didCacheRewardedVideo = didDisplayRewardedVideo = didClickRewardedVideo = didCloseRewardedVideo = null;
				didFailToLoadInterstitial = didFailToLoadRewardedVideo = null;
				didCompleteRewardedVideo = null;
			});
		}

		private void Awake()
		{
			s_Instance = this;
			DontDestroyOnLoad(gameObject);
			SdkStandIns.Touch();
		}
		private void OnDestroy() { if (s_Instance == this) s_Instance = null; }

		public static void setAutoCacheAds(bool autoCacheAds) { s_AutoCache = autoCacheAds; }

		public static bool hasInterstitial(CBLocation location) { return s_Interstitials.Contains(location.ToString()); }
		public static void cacheInterstitial(CBLocation location) { Cache(location, false); }
		public static void showInterstitial(CBLocation location) { Show(location, false); }
		public static bool hasRewardedVideo(CBLocation location) { return s_Videos.Contains(location.ToString()); }
		public static void cacheRewardedVideo(CBLocation location) { Cache(location, true); }
		public static void showRewardedVideo(CBLocation location) { Show(location, true); }

		private static void Cache(CBLocation location, bool video)
		{
			if (s_Instance == null) {
				SdkStandIns.Later(1, () => Failed(location, video, CBImpressionError.SessionNotStarted));
				return;
			}
			SdkStandIns.Load(SdkStandIns.Chartboost, location.ToString(), video ? AdKind.Rewarded : AdKind.Interstitial, () => {
				(video ? s_Videos : s_Interstitials).Add(location.ToString());
				if (video) didCacheRewardedVideo?.Invoke(location); else didCacheInterstitial?.Invoke(location);
			}, message => Failed(location, video, CBImpressionError.NoAdFound));
		}

		private static void Show(CBLocation location, bool video)
		{
			if (s_Instance == null || !(video ? s_Videos : s_Interstitials).Remove(location.ToString())) {
				CBImpressionError error = s_Instance == null ? CBImpressionError.SessionNotStarted : CBImpressionError.NoAdFound;
				SdkStandIns.Later(1, () => Failed(location, video, error));
				return;
			}
			// The reward passed to didCompleteRewardedVideo is always 1 in this stub, whereas the
			// real SDK passes the reward amount set for the location on the Chartboost dashboard.
			if (video)
				SdkStandIns.Show(SdkStandIns.Chartboost, location.ToString(), AdKind.Rewarded, () => didDisplayRewardedVideo?.Invoke(location),
					() => didCompleteRewardedVideo?.Invoke(location, 1), () => { didCloseRewardedVideo?.Invoke(location); if (s_AutoCache) Cache(location, true); });
			else
				SdkStandIns.Show(SdkStandIns.Chartboost, location.ToString(), AdKind.Interstitial, () => didDisplayInterstitial?.Invoke(location),
					null, () => { didCloseInterstitial?.Invoke(location); if (s_AutoCache) Cache(location, false); });
		}

		private static void Failed(CBLocation location, bool video, CBImpressionError error)
		{
			if (video) didFailToLoadRewardedVideo?.Invoke(location, error); else didFailToLoadInterstitial?.Invoke(location, error);
		}
	}
}
