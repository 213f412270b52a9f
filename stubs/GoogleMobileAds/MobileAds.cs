// Stand-in for the Google Mobile Ads Unity plugin (GoogleMobileAds.Api, 3.x with the game's Placement): MobileAds, AdRequest, AdSize, Reward, RewardedAd, InterstitialAd and BannerView.
using System;
using System.Collections.Generic;
using GoogleMobileAds.Common;

namespace GoogleMobileAds.Api
{
	public enum AdPosition { Top = 0, Bottom = 1, TopLeft = 2, TopRight = 3, BottomLeft = 4, BottomRight = 5, Center = 6 }
	public enum AdapterState { NotReady = 0, Ready = 1 }

	// Loads do not wait for Initialize, as in the plugin.
	public static class MobileAds
	{
		/// <summary>
		/// The app id is ignored in this stub; the plugin passes it to the SDK.
		/// </summary>
		public static void Initialize(string appId) { SdkStandIns.Touch(); }
	}

	public class AdRequest
	{
		private AdRequest() { }

		public class Builder
		{
			private readonly List<string> m_TestDevices = new List<string>();
			public Builder AddTestDevice(string deviceId) { m_TestDevices.Add(deviceId); return this; }
			/// <summary>
			/// Build ignores the collected test devices, unlike the plugin, whose request carries
			/// them to the SDK.
			/// </summary>
			public AdRequest Build() { return new AdRequest(); }
		}
	}

	public class AdSize
	{
		public AdSize(int width, int height) { Width = width; Height = height; }
		public int Width { get; }
		public int Height { get; }
	}

	public class Reward : EventArgs
	{
		public string Type { get; set; }
		public double Amount { get; set; }
	}

	// A rewarded ad for one ad unit (its Placement). The failure events are EventSlots: see GoogleMobileAds.Common.
	public class RewardedAd
	{
		private bool m_Loaded;

		public RewardedAd(string adUnitId) { Placement = adUnitId; }
		public string Placement { get; }
		public event EventHandler<EventArgs> OnAdLoaded, OnAdOpening, OnAdClosed;
		public event EventHandler<Reward> OnUserEarnedReward;
		public EventSlot OnAdFailedToLoad = new EventSlot(), OnAdFailedToShow = new EventSlot();

		public void LoadAd(AdRequest request)
		{
			SdkStandIns.Load(SdkStandIns.AdMob, Placement, AdKind.Rewarded, () => {
				m_Loaded = true;
				OnAdLoaded?.Invoke(this, EventArgs.Empty);
			}, message => OnAdFailedToLoad.Raise(this, message));
		}
		public bool IsLoaded() { return m_Loaded; }
		public void Show()
		{
			if (!m_Loaded) {
				SdkStandIns.Later(1, () => OnAdFailedToShow.Raise(this, "The ad is not ready to be shown."));
				return;
			}
			m_Loaded = false;
			// The reward is always one coin in this stub, whereas the plugin reports the type and
			// amount set for the ad unit.
			SdkStandIns.Show(SdkStandIns.AdMob, Placement, AdKind.Rewarded, () => OnAdOpening?.Invoke(this, EventArgs.Empty),
				() => OnUserEarnedReward?.Invoke(this, new Reward { Type = "coins", Amount = 1 }), () => OnAdClosed?.Invoke(this, EventArgs.Empty));
		}
	}

	// An interstitial for one ad unit; once destroyed it stays silent.
	public class InterstitialAd
	{
		private bool m_Loaded, m_Destroyed;

		public InterstitialAd(string adUnitId) { Placement = adUnitId; }
		public string Placement { get; }
		public event EventHandler<EventArgs> OnAdLoaded, OnAdOpening, OnAdClosed, OnAdLeavingApplication;
		public EventSlot OnAdFailedToLoad = new EventSlot();

		public void LoadAd(AdRequest request)
		{
			if (m_Destroyed) return;
			SdkStandIns.Load(SdkStandIns.AdMob, Placement, AdKind.Interstitial, () => {
				if (m_Destroyed) return;
				m_Loaded = true;
				OnAdLoaded?.Invoke(this, EventArgs.Empty);
			}, message => { if (!m_Destroyed) OnAdFailedToLoad.Raise(this, message); });
		}
		public bool IsLoaded() { return m_Loaded && !m_Destroyed; }
		public void Show()
		{
			if (!IsLoaded()) return;
			m_Loaded = false;
			SdkStandIns.Show(SdkStandIns.AdMob, Placement, AdKind.Interstitial, () => { if (!m_Destroyed) OnAdOpening?.Invoke(this, EventArgs.Empty); },
				null, () => { if (!m_Destroyed) OnAdClosed?.Invoke(this, EventArgs.Empty); });
		}
		public void Destroy() { m_Destroyed = true; m_Loaded = false; }
	}

	// A banner loads and shows itself on LoadAd (a shown banner is recorded when it loads); once destroyed it stays silent.
	public class BannerView
	{
		private bool m_Destroyed;

		/// <summary>
		/// Size and position are ignored here; the plugin uses them to size and place the banner.
		/// </summary>
		public BannerView(string adUnitId, AdSize adSize, AdPosition position) { Placement = adUnitId; }
		public string Placement { get; }
		public event EventHandler<EventArgs> OnAdLoaded, OnAdFailedToLoad, OnAdLeavingApplication;

		public void LoadAd(AdRequest request)
		{
			if (m_Destroyed) return;
			SdkStandIns.Load(SdkStandIns.AdMob, Placement, AdKind.Banner, () => {
				if (m_Destroyed) return;
				SdkStandIns.Shows.Add(new SdkAd(SdkStandIns.AdMob, Placement, AdKind.Banner));
				OnAdLoaded?.Invoke(this, EventArgs.Empty);
			}, message => { if (!m_Destroyed) OnAdFailedToLoad?.Invoke(this, EventArgs.Empty); });
		}
		public void Destroy() { m_Destroyed = true; }
	}
}
