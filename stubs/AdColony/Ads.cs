// Stand-in for the AdColony Unity SDK (namespace AdColony): Ads with Configure, RequestInterstitialAd, ShowAd and its static callbacks, AppOptions, AdOptions and InterstitialAd.
using System;
using System.Collections.Generic;

namespace AdColony
{
	public enum AdOrientationType { AdColonyOrientationPortrait, AdColonyOrientationLandscape, AdColonyOrientationAll }

	public class AppOptions
	{
		public AdOrientationType AdOrientation { get; set; }
		public bool DisableLogging { get; set; }
	}

	public class AdOptions { }

	// A loaded ad for a zone; it expires once shown.
	public class InterstitialAd
	{
		internal InterstitialAd(string zoneId) { ZoneId = zoneId; }
		public string ZoneId { get; }
		public bool Expired { get; internal set; }
	}

	// Every zone is a rewarded (V4VC) zone. Requests fail until Configure has named the zone.
	public static class Ads
	{
		private static readonly HashSet<string> s_Zones = new HashSet<string>();

		public static event Action<InterstitialAd> OnRequestInterstitial, OnOpened, OnClosed, OnClicked;
		public static event Action<string> OnRequestInterstitialFailedWithZone;
		public static event Action<string, bool, string, int> OnRewardGranted;

		static Ads()
		{
			SdkStandIns.OnReset(() => {
				s_Zones.Clear();
				OnRequestInterstitial = OnOpened = OnClosed = OnClicked = null;
				OnRequestInterstitialFailedWithZone = null;
				OnRewardGranted = null;
			});
		}

		public static void Configure(string appId, AppOptions appOptions, params string[] zoneIds)
		{
			SdkStandIns.Touch();
			s_Zones.UnionWith(zoneIds ?? new string[0]);
		}

		public static void RequestInterstitialAd(string zoneId, AdOptions adOptions)
		{
			if (!s_Zones.Contains(zoneId)) {
				SdkStandIns.Later(1, () => OnRequestInterstitialFailedWithZone?.Invoke(zoneId));
				return;
			}
			SdkStandIns.Load(SdkStandIns.AdColony, zoneId, AdKind.Rewarded, () => OnRequestInterstitial?.Invoke(new InterstitialAd(zoneId)),
				message => OnRequestInterstitialFailedWithZone?.Invoke(zoneId));
		}

		public static void ShowAd(InterstitialAd ad)
		{
			if (ad == null || ad.Expired) return;
			ad.Expired = true;
			SdkStandIns.Show(SdkStandIns.AdColony, ad.ZoneId, AdKind.Rewarded, () => OnOpened?.Invoke(ad),
				() => OnRewardGranted?.Invoke(ad.ZoneId, true, "coins", 1), () => OnClosed?.Invoke(ad));
		}
	}
}
