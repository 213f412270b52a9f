// Stand-in for the ironSource Unity SDK in demand-only mode (global namespace): IronSource.Agent, IronSourceEvents' static events, IronSourceSegment, IronSourceAdUnits, IronSourcePlacement and IronSourceError.
using System;
using System.Collections.Generic;
using UnityEngine;

public class IronSourceAdUnits
{
	public const string REWARDED_VIDEO = "rewardedvideo", INTERSTITIAL = "interstitial";
}

public class IronSourceSegment
{
	public string segmentName;
}

public class IronSourcePlacement
{
	private readonly string m_Name, m_RewardName;
	private readonly int m_RewardAmount;

	internal IronSourcePlacement(string placementName, string rewardName, int rewardAmount) { m_Name = placementName; m_RewardName = rewardName; m_RewardAmount = rewardAmount; }
	public override string ToString() { return m_Name + " : " + m_RewardName + " : " + m_RewardAmount; }
}

public class IronSourceError
{
	private readonly int m_Code;
	private readonly string m_Description;

	internal IronSourceError(int code, string description) { m_Code = code; m_Description = description; }
	public string getDescription() { return m_Description; }
	public override string ToString() { return m_Code + " : " + m_Description; }
}

public class IronSource
{
	public static IronSource Agent { get; } = new IronSource();
	private IronSource() { }

	/// <summary>
	/// Consent, segment and the integration check do nothing here; the real SDK applies consent and
	/// segment to its requests, and validateIntegration logs an integration report.
	/// </summary>
	public void setConsent(bool consent) { }
	public void setSegment(IronSourceSegment segment) { }
	/// <summary>
	/// The app key is ignored and only the listed ad units are recorded; the real SDK initializes
	/// with that key.
	/// </summary>
	public void initISDemandOnly(string appKey, params string[] adUnits) { IronSourceEvents.Initialize(adUnits); }
	public void validateIntegration() { }
	public void showISDemandOnlyRewardedVideo(string instanceId) { IronSourceEvents.Show(AdKind.Rewarded, instanceId); }
	public bool isISDemandOnlyRewardedVideoAvailable(string instanceId) { return IronSourceEvents.IsReady(AdKind.Rewarded, instanceId); }
	public void loadISDemandOnlyInterstitial(string instanceId) { IronSourceEvents.Load(AdKind.Interstitial, instanceId); }
	public void showISDemandOnlyInterstitial(string instanceId) { IronSourceEvents.Show(AdKind.Interstitial, instanceId); }
	public bool isISDemandOnlyInterstitialReady(string instanceId) { return IronSourceEvents.IsReady(AdKind.Interstitial, instanceId); }
}

// The SDK's callbacks. Rewarded video instances load by themselves once the unit is initialized (the stand-in learns an
// instance when the game asks about it or shows it) and load again after each show; interstitials load on request. A show
// uses up the loaded ad; showing one that is not loaded fails.
public class IronSourceEvents : MonoBehaviour
{
	private static readonly HashSet<string> s_Units = new HashSet<string>();
	private static readonly Dictionary<string, bool> s_Videos = new Dictionary<string, bool>();
	private static readonly HashSet<string> s_Interstitials = new HashSet<string>();

	public static event Action<string> onRewardedVideoAdOpenedDemandOnlyEvent, onRewardedVideoAdClosedDemandOnlyEvent;
	public static event Action<string, bool> onRewardedVideoAvailabilityChangedDemandOnlyEvent;
	public static event Action<string, IronSourcePlacement> onRewardedVideoAdRewardedDemandOnlyEvent, onRewardedVideoAdClickedDemandOnlyEvent;
	public static event Action<string, IronSourceError> onRewardedVideoAdShowFailedDemandOnlyEvent;
	public static event Action<string> onInterstitialAdReadyDemandOnlyEvent, onInterstitialAdShowSucceededDemandOnlyEvent, onInterstitialAdClickedDemandOnlyEvent, onInterstitialAdClosedDemandOnlyEvent;
	public static event Action<string, IronSourceError> onInterstitialAdLoadFailedDemandOnlyEvent, onInterstitialAdShowFailedDemandOnlyEvent;

	static IronSourceEvents()
	{
		SdkStandIns.OnReset(() => {
			s_Units.Clear();
			s_Videos.Clear();
			s_Interstitials.Clear();
			onRewardedVideoAdOpenedDemandOnlyEvent = onRewardedVideoAdClosedDemandOnlyEvent = null;
			onRewardedVideoAvailabilityChangedDemandOnlyEvent = null;
			onRewardedVideoAdRewardedDemandOnlyEvent = onRewardedVideoAdClickedDemandOnlyEvent = null;
			onRewardedVideoAdShowFailedDemandOnlyEvent = null;
			onInterstitialAdReadyDemandOnlyEvent = onInterstitialAdShowSucceededDemandOnlyEvent = onInterstitialAdClickedDemandOnlyEvent = onInterstitialAdClosedDemandOnlyEvent = null;
			onInterstitialAdLoadFailedDemandOnlyEvent = onInterstitialAdShowFailedDemandOnlyEvent = null;
		});
	}

	private void Awake()
	{
		gameObject.name = "IronSourceEvents";
		DontDestroyOnLoad(gameObject);
	}

	internal static void Initialize(string[] adUnits)
	{
		SdkStandIns.Touch();
		s_Units.UnionWith(adUnits ?? new string[0]);
	}

	internal static bool IsReady(AdKind kind, string instanceId)
	{
		if (kind == AdKind.Interstitial) return s_Interstitials.Contains(instanceId);
		if (!s_Videos.ContainsKey(instanceId)) Load(AdKind.Rewarded, instanceId);
		return s_Videos.TryGetValue(instanceId, out bool ready) && ready;
	}

	internal static void Load(AdKind kind, string instanceId)
	{
		bool video = kind == AdKind.Rewarded;
		if (!s_Units.Contains(video ? IronSourceAdUnits.REWARDED_VIDEO : IronSourceAdUnits.INTERSTITIAL)) {
			if (!video) SdkStandIns.Later(1, () => onInterstitialAdLoadFailedDemandOnlyEvent?.Invoke(instanceId, new IronSourceError(508, "Init failure of the mediation/Network")));
			return;
		}
		if (video) s_Videos[instanceId] = false;
		SdkStandIns.Load(SdkStandIns.IronSource, instanceId, kind, () => {
			if (video) {
				s_Videos[instanceId] = true;
				onRewardedVideoAvailabilityChangedDemandOnlyEvent?.Invoke(instanceId, true);
			} else {
				s_Interstitials.Add(instanceId);
				onInterstitialAdReadyDemandOnlyEvent?.Invoke(instanceId);
			}
		}, message => {
			if (video) {
				s_Videos.Remove(instanceId);
				onRewardedVideoAvailabilityChangedDemandOnlyEvent?.Invoke(instanceId, false);
			} else onInterstitialAdLoadFailedDemandOnlyEvent?.Invoke(instanceId, new IronSourceError(509, message));
		});
	}

	internal static void Show(AdKind kind, string instanceId)
	{
		if (kind == AdKind.Rewarded) {
			if (!IsReady(kind, instanceId)) {
				SdkStandIns.Later(1, () => onRewardedVideoAdShowFailedDemandOnlyEvent?.Invoke(instanceId, new IronSourceError(509, "No ads to show")));
				return;
			}
			s_Videos[instanceId] = false;
			// Every reward reports the same fixed placement, reward name and amount, unlike the
			// real SDK, which reports the placement set up for the app.
			SdkStandIns.Show(SdkStandIns.IronSource, instanceId, kind, () => {
					onRewardedVideoAvailabilityChangedDemandOnlyEvent?.Invoke(instanceId, false);
					onRewardedVideoAdOpenedDemandOnlyEvent?.Invoke(instanceId);
				},
				() => onRewardedVideoAdRewardedDemandOnlyEvent?.Invoke(instanceId, new IronSourcePlacement("DefaultRewardedVideo", "coins", 1)),
				() => { onRewardedVideoAdClosedDemandOnlyEvent?.Invoke(instanceId); Load(AdKind.Rewarded, instanceId); });
			return;
		}
		if (!s_Interstitials.Remove(instanceId)) {
			SdkStandIns.Later(1, () => onInterstitialAdShowFailedDemandOnlyEvent?.Invoke(instanceId, new IronSourceError(509, "No ads to show")));
			return;
		}
		SdkStandIns.Show(SdkStandIns.IronSource, instanceId, kind, () => onInterstitialAdShowSucceededDemandOnlyEvent?.Invoke(instanceId),
			null, () => onInterstitialAdClosedDemandOnlyEvent?.Invoke(instanceId));
	}
}
