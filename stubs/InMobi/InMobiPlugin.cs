// Stand-in for the InMobi Unity plugin (namespace InMobiAds.Api): InMobiPlugin, RewardedVideoAd, InterstitialAd and BannerAd.
using System;

namespace InMobiAds.Api
{
	// Creating the plugin starts the SDK; loads made before that fail.
	public class InMobiPlugin
	{
		internal static bool s_Started;

		static InMobiPlugin() { SdkStandIns.OnReset(() => s_Started = false); }
		public InMobiPlugin(string accountId)
		{
			SdkStandIns.Touch();
			s_Started = true;
		}
		public void SetLogLevel(string logLevel) { }

		internal static void Load(string placement, AdKind kind, Action loaded, Action failed)
		{
			if (s_Started) SdkStandIns.Load(SdkStandIns.InMobi, placement, kind, loaded, message => failed());
			else SdkStandIns.Later(1, failed);
		}
	}

	// The plugin's argument types for OnAdLoadFailed and OnAdRewardActionCompleted (AdLoadFailedEventArgs,
	// AdRewardActionCompletedEventArgs) live in the game's src/, which this assembly cannot see; the events carry EventArgs.
	public abstract class FullScreenAd
	{
		private readonly string m_Placement;
		private readonly AdKind m_Kind;
		private int m_ReadyIn = -1;

		protected FullScreenAd(string placementId, AdKind kind) { m_Placement = placementId; m_Kind = kind; }
		public event EventHandler<EventArgs> OnAdLoadSucceeded, OnAdLoadFailed, OnAdDisplayed, OnAdDisplayFailed, OnAdDismissed, OnUserLeftApplication;

		public void LoadAd()
		{
			InMobiPlugin.Load(m_Placement, m_Kind, () => { m_ReadyIn = SdkStandIns.Generation; OnAdLoadSucceeded?.Invoke(this, EventArgs.Empty); },
				() => OnAdLoadFailed?.Invoke(this, EventArgs.Empty));
		}
		public bool isReady() { return m_ReadyIn == SdkStandIns.Generation; }
		public void Show()
		{
			if (!isReady()) {
				SdkStandIns.Later(1, () => OnAdDisplayFailed?.Invoke(this, EventArgs.Empty));
				return;
			}
			m_ReadyIn = -1;
			SdkStandIns.Show(SdkStandIns.InMobi, m_Placement, m_Kind, () => OnAdDisplayed?.Invoke(this, EventArgs.Empty),
				m_Kind == AdKind.Rewarded ? Rewarded : (Action)null, () => OnAdDismissed?.Invoke(this, EventArgs.Empty));
		}
		protected virtual void Rewarded() { }
	}

	public class RewardedVideoAd : FullScreenAd
	{
		public RewardedVideoAd(string placementId) : base(placementId, AdKind.Rewarded) { }
		public event EventHandler<EventArgs> OnAdRewardActionCompleted;
		protected override void Rewarded() { OnAdRewardActionCompleted?.Invoke(this, EventArgs.Empty); }
	}

	public class InterstitialAd : FullScreenAd
	{
		public InterstitialAd(string placementId) : base(placementId, AdKind.Interstitial) { }
	}

	// A banner shows itself when it loads (recorded then); once destroyed it stays silent.
	public class BannerAd
	{
		private readonly string m_Placement;
		private bool m_Destroyed;

		public BannerAd(string placementId, int width, int height, int position) { m_Placement = placementId; }
		public event EventHandler<EventArgs> OnAdLoadSucceeded, OnAdLoadFailed, OnUserLeftApplication;

		public void LoadAd()
		{
			if (m_Destroyed) return;
			InMobiPlugin.Load(m_Placement, AdKind.Banner, () => {
				if (m_Destroyed) return;
				SdkStandIns.Shows.Add(new SdkAd(SdkStandIns.InMobi, m_Placement, AdKind.Banner));
				OnAdLoadSucceeded?.Invoke(this, EventArgs.Empty);
			}, () => { if (!m_Destroyed) OnAdLoadFailed?.Invoke(this, EventArgs.Empty); });
		}
		public void DestroyAd() { m_Destroyed = true; }
	}
}
