// Stand-in for Unity Ads 3.x (UnityEngine.Advertisements): Advertisement with its listeners and Banner, BannerPosition, BannerLoadOptions, BannerOptions, IUnityAdsListener and ShowResult.
using System;
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
	public enum ShowResult { Failed, Skipped, Finished }
	public enum BannerPosition { TOP_LEFT, TOP_CENTER, TOP_RIGHT, BOTTOM_LEFT, BOTTOM_CENTER, BOTTOM_RIGHT, CENTER }

	public interface IUnityAdsListener
	{
		void OnUnityAdsReady(string placementId);
		void OnUnityAdsDidError(string message);
		void OnUnityAdsDidStart(string placementId);
		void OnUnityAdsDidFinish(string placementId, ShowResult showResult);
	}

	public class BannerLoadOptions
	{
		public delegate void LoadCallback();
		public delegate void ErrorCallback(string message);
		public LoadCallback loadCallback { get; set; }
		public ErrorCallback errorCallback { get; set; }
	}

	public class BannerOptions
	{
		public delegate void BannerCallback();
		public BannerCallback showCallback { get; set; }
		public BannerCallback hideCallback { get; set; }
	}

	// Placements load by themselves once initialized, as the SDK's do: the stand-in learns a placement when the game asks
	// about it or shows it, answers OnUnityAdsReady when it has loaded, and loads it again after each show. The SDK does not
	// know a placement's format, so loads and shows are recorded as FullScreen; every show finishes (Finished).
	public static class Advertisement
	{
		private static bool s_Initialized;
		private static readonly List<IUnityAdsListener> s_Listeners = new List<IUnityAdsListener>();
		private static readonly Dictionary<string, bool> s_Placements = new Dictionary<string, bool>();

		static Advertisement()
		{
			SdkStandIns.OnReset(() => {
				s_Initialized = false;
				s_Listeners.Clear();
				s_Placements.Clear();
			});
		}

		public static void AddListener(IUnityAdsListener listener)
		{
			SdkStandIns.Touch();
			if (listener != null && !s_Listeners.Contains(listener)) s_Listeners.Add(listener);
		}

		public static void Initialize(string gameId, bool testMode)
		{
			SdkStandIns.Touch();
			s_Initialized = true;
		}

		public static bool IsReady(string placementId)
		{
			if (!s_Placements.ContainsKey(placementId)) Fetch(placementId);
			return s_Placements.TryGetValue(placementId, out bool ready) && ready;
		}

		public static void Show(string placementId)
		{
			if (!IsReady(placementId)) {
				SdkStandIns.Later(1, () => {
					Notify(l => l.OnUnityAdsDidError("Placement " + placementId + " is not ready to be shown"));
					Notify(l => l.OnUnityAdsDidFinish(placementId, ShowResult.Failed));
				});
				return;
			}
			s_Placements.Remove(placementId);
			SdkStandIns.Show(SdkStandIns.UnityAds, placementId, AdKind.FullScreen, () => Notify(l => l.OnUnityAdsDidStart(placementId)),
				null, () => { Notify(l => l.OnUnityAdsDidFinish(placementId, ShowResult.Finished)); Fetch(placementId); });
		}

		private static void Fetch(string placementId)
		{
			if (!s_Initialized) return;
			s_Placements[placementId] = false;
			SdkStandIns.Load(SdkStandIns.UnityAds, placementId, AdKind.FullScreen, () => {
				s_Placements[placementId] = true;
				Notify(l => l.OnUnityAdsReady(placementId));
			}, message => {
				s_Placements.Remove(placementId);
				Notify(l => l.OnUnityAdsDidError(message + " for placement " + placementId));
			});
		}

		private static void Notify(Action<IUnityAdsListener> call)
		{
			foreach (IUnityAdsListener listener in s_Listeners.ToArray()) call(listener);
		}

		// One banner at a time: Load answers through the load options, Show displays a loaded banner (loading it first if
		// needed; recorded when shown) and Hide hides it.
		public static class Banner
		{
			private static BannerPosition s_Position = BannerPosition.BOTTOM_CENTER;
			private static string s_Loaded, s_Shown;
			private static BannerOptions s_ShownOptions;

			static Banner()
			{
				SdkStandIns.OnReset(() => {
					s_Position = BannerPosition.BOTTOM_CENTER;
					s_Loaded = s_Shown = null;
					s_ShownOptions = null;
				});
			}

			public static void SetPosition(BannerPosition position) { s_Position = position; }

			public static void Load(string placementId, BannerLoadOptions options)
			{
				SdkStandIns.Load(SdkStandIns.UnityAds, placementId, AdKind.Banner, () => {
					s_Loaded = placementId;
					options?.loadCallback?.Invoke();
				}, message => options?.errorCallback?.Invoke(message));
			}

			public static void Show(string placementId, BannerOptions options)
			{
				if (s_Loaded != placementId) {
					Load(placementId, new BannerLoadOptions { loadCallback = () => Show(placementId, options) });
					return;
				}
				s_Shown = placementId;
				s_ShownOptions = options;
				SdkStandIns.Shows.Add(new SdkAd(SdkStandIns.UnityAds, placementId, AdKind.Banner));
				SdkStandIns.Later(1, () => options?.showCallback?.Invoke());
			}

			public static void Hide()
			{
				if (s_Shown == null) return;
				BannerOptions options = s_ShownOptions;
				s_Shown = null;
				s_ShownOptions = null;
				SdkStandIns.Later(1, () => options?.hideCallback?.Invoke());
			}
		}
	}
}
