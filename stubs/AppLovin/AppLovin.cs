// Stand-in for the legacy AppLovin Unity plugin (global namespace): the static AppLovin calls for zone interstitials and rewarded interstitials, and AppLovinCallbackReceiver, the game's listener that hands each SDK event to EventReceived.
using System;
using System.Collections.Generic;
using UnityEngine;

// Loads fail until InitializeSdk ran. A show uses up the preloaded ad; showing one that is not ready is only logged.
public class AppLovin
{
	private static bool s_Initialized;
	private static readonly HashSet<string> s_Interstitials = new HashSet<string>(), s_Rewarded = new HashSet<string>();

	static AppLovin()
	{
		SdkStandIns.OnReset(() => {
			s_Initialized = false;
			s_Interstitials.Clear();
			s_Rewarded.Clear();
		});
	}

	public static void SetHasUserConsent(string isUserConsentSet) { }
	public static void SetSdkKey(string sdkKey) { }
	public static void SetVerboseLoggingOn(string verboseLogging) { }
	public static void InitializeSdk()
	{
		SdkStandIns.Touch();
		s_Initialized = true;
	}

	public static void PreloadInterstitial(string zoneId) { Load(zoneId, false); }
	public static bool HasPreloadedInterstitial(string zoneId) { return s_Interstitials.Contains(zoneId); }
	public static void ShowInterstitialForZoneId(string zoneId) { Show(zoneId, false); }
	public static void LoadRewardedInterstitial(string zoneId) { Load(zoneId, true); }
	public static bool IsIncentInterstitialReady(string zoneId) { return s_Rewarded.Contains(zoneId); }
	public static void ShowRewardedInterstitialForZoneId(string zoneId) { Show(zoneId, true); }

	private static void Load(string zoneId, bool rewarded)
	{
		var failed = rewarded ? AppLovinCallbackReceiver.AppLovinEventId.LOADREWARDEDFAILED : AppLovinCallbackReceiver.AppLovinEventId.LOADINTERFAILED;
		if (!s_Initialized) {
			SdkStandIns.Later(1, () => AppLovinCallbackReceiver.Deliver(failed));
			return;
		}
		SdkStandIns.Load(SdkStandIns.AppLovin, zoneId, rewarded ? AdKind.Rewarded : AdKind.Interstitial, () => {
			(rewarded ? s_Rewarded : s_Interstitials).Add(zoneId);
			AppLovinCallbackReceiver.Deliver(rewarded ? AppLovinCallbackReceiver.AppLovinEventId.LOADEDREWARDED : AppLovinCallbackReceiver.AppLovinEventId.LOADEDINTER);
		}, message => AppLovinCallbackReceiver.Deliver(failed));
	}

	private static void Show(string zoneId, bool rewarded)
	{
		if (!(rewarded ? s_Rewarded : s_Interstitials).Remove(zoneId)) {
			Debug.LogWarning("AppLovin: no ad ready for zone " + zoneId);
			return;
		}
		if (rewarded)
			SdkStandIns.Show(SdkStandIns.AppLovin, zoneId, AdKind.Rewarded, () => AppLovinCallbackReceiver.Deliver(AppLovinCallbackReceiver.AppLovinEventId.DISPLAYEDREWARDED),
				() => AppLovinCallbackReceiver.Deliver(AppLovinCallbackReceiver.AppLovinEventId.REWARDAPPROVED), () => AppLovinCallbackReceiver.Deliver(AppLovinCallbackReceiver.AppLovinEventId.HIDDENREWARDED));
		else
			SdkStandIns.Show(SdkStandIns.AppLovin, zoneId, AdKind.Interstitial, () => AppLovinCallbackReceiver.Deliver(AppLovinCallbackReceiver.AppLovinEventId.DISPLAYEDINTER),
				null, () => AppLovinCallbackReceiver.Deliver(AppLovinCallbackReceiver.AppLovinEventId.HIDDENINTER));
	}
}

// Registers itself as the SDK's listener when it wakes (the game never sets one) and keeps itself across scene loads;
// events raised while no receiver is alive are lost, as the plugin's messages to a missing object are.
public class AppLovinCallbackReceiver : MonoBehaviour
{
	public enum AppLovinEventId { LOADEDREWARDED, LOADREWARDEDFAILED, DISPLAYEDREWARDED, REWARDAPPROVED, REWARDREJECTED, HIDDENREWARDED, LOADEDINTER, LOADINTERFAILED, DISPLAYEDINTER, HIDDENINTER, CLICKED }

	public static Action<AppLovinEventId> EventReceived;
	private static AppLovinCallbackReceiver s_Listener;

	static AppLovinCallbackReceiver()
	{
		SdkStandIns.OnReset(() => {
			EventReceived = null;
			s_Listener = null;
		});
	}

	private void Awake()
	{
		s_Listener = this;
		DontDestroyOnLoad(gameObject);
	}
	private void OnDestroy() { if (s_Listener == this) s_Listener = null; }

	internal static void Deliver(AppLovinEventId eventId)
	{
		if (s_Listener != null) EventReceived?.Invoke(eventId);
	}
}
