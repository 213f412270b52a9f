// Stand-in for the maker's own ad network SDK (global namespace): BRIBEVELAdNet's static calls and BRIBEVELAdNetMessageReceiver's listeners per placement.
using System;
using System.Collections.Generic;

public static class BRIBEVELAdNet
{
	public static void Initialize(string gameId, bool debugMode) { BRIBEVELAdNetMessageReceiver.Initialize(); }
	public static void ShowVideo(string placement) { BRIBEVELAdNetMessageReceiver.Show(placement, AdKind.Rewarded); }
	public static bool IsVideoReady(string placement) { return BRIBEVELAdNetMessageReceiver.IsReady(placement); }
	public static void ShowInterstitial(string placement) { BRIBEVELAdNetMessageReceiver.Show(placement, AdKind.Interstitial); }
	public static bool IsInterstitialReady(string placement) { return BRIBEVELAdNetMessageReceiver.IsReady(placement); }
}

// The SDK caches by itself: once initialized, every placement it knows (one with a listener, or one the game asked about)
// loads, answers its ready listeners, and loads again after each show. A show runs the start listeners, then the finish
// listeners with Completed (Skipped for a skipped video); a failed load or a show of an ad that is not ready raises OnErrorEvent.
public static class BRIBEVELAdNetMessageReceiver
{
	public enum BRIBEVELAdNetErrorCode { InitializationError, LoadError, ShowError }
	public enum BRIBEVELAdNetFinishState { Completed, Skipped }

	private static bool s_Initialized;
	private static readonly Dictionary<string, bool> s_Placements = new Dictionary<string, bool>();
	private static readonly Dictionary<string, List<Action<BRIBEVELAdNetFinishState>>> s_Finish = new Dictionary<string, List<Action<BRIBEVELAdNetFinishState>>>();
	private static readonly Dictionary<string, List<Action>> s_Ready = new Dictionary<string, List<Action>>(), s_Start = new Dictionary<string, List<Action>>();

	public static event Action<BRIBEVELAdNetErrorCode, string> OnErrorEvent;

	static BRIBEVELAdNetMessageReceiver()
	{
		SdkStandIns.OnReset(() => {
			s_Initialized = false;
			s_Placements.Clear();
			s_Finish.Clear();
			s_Ready.Clear();
			s_Start.Clear();
			OnErrorEvent = null;
		});
	}

	public static void AddOnFinishEventListener(string placement, Action<BRIBEVELAdNetFinishState> listener) { Add(s_Finish, placement, listener); }
	public static void AddOnReadyListener(string placement, Action listener) { Add(s_Ready, placement, listener); }
	public static void AddOnStartEvent(string placement, Action listener) { Add(s_Start, placement, listener); }

	private static void Add<T>(Dictionary<string, List<T>> listeners, string placement, T listener)
	{
		SdkStandIns.Touch();
		if (!listeners.TryGetValue(placement, out List<T> list)) listeners[placement] = list = new List<T>();
		list.Add(listener);
		if (s_Initialized && !s_Placements.ContainsKey(placement)) Fetch(placement);
	}

	internal static void Initialize()
	{
		SdkStandIns.Touch();
		s_Initialized = true;
		var known = new HashSet<string>(s_Finish.Keys);
		known.UnionWith(s_Ready.Keys);
		known.UnionWith(s_Start.Keys);
		foreach (string placement in known)
			if (!s_Placements.ContainsKey(placement)) Fetch(placement);
	}

	internal static bool IsReady(string placement)
	{
		if (!s_Placements.ContainsKey(placement)) Fetch(placement);
		return s_Placements.TryGetValue(placement, out bool ready) && ready;
	}

	internal static void Show(string placement, AdKind kind)
	{
		if (!IsReady(placement)) {
			SdkStandIns.Later(1, () => OnErrorEvent?.Invoke(BRIBEVELAdNetErrorCode.ShowError, "No ad ready for placement " + placement));
			return;
		}
		s_Placements.Remove(placement);
		bool skipped = kind == AdKind.Rewarded && SdkStandIns.s_Skipping;
		SdkStandIns.Show(SdkStandIns.AdNet, placement, kind, () => Run(s_Start, placement, l => l()),
			null, () => { Run(s_Finish, placement, l => l(skipped ? BRIBEVELAdNetFinishState.Skipped : BRIBEVELAdNetFinishState.Completed)); Fetch(placement); });
	}

	private static void Fetch(string placement)
	{
		if (!s_Initialized) return;
		s_Placements[placement] = false;
		SdkStandIns.Load(SdkStandIns.AdNet, placement, AdKind.FullScreen, () => {
			s_Placements[placement] = true;
			Run(s_Ready, placement, l => l());
		}, message => {
			s_Placements.Remove(placement);
			OnErrorEvent?.Invoke(BRIBEVELAdNetErrorCode.LoadError, message + " for placement " + placement);
		});
	}

	private static void Run<T>(Dictionary<string, List<T>> listeners, string placement, Action<T> call)
	{
		if (listeners.TryGetValue(placement, out List<T> list))
			foreach (T listener in list.ToArray()) call(listener);
	}
}
