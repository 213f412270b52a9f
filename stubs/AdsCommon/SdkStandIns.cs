// Shared by the ad SDK stand-ins: the hidden scheduler that delivers SDK callbacks on later frames, and the test hooks (failing or hanging loads, the record of loads and shows).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public enum AdKind { Interstitial, Rewarded, Banner, FullScreen }

// One load request or one show made to an SDK stand-in; FullScreen is a full-screen ad whose format the SDK does not know (Unity Ads, auto-loads).
public sealed record SdkAd(string Sdk, string Placement, AdKind Kind);

public static class SdkStandIns
{
	// The SDK names used by the hooks and records: the game's provider ids.
	public const string AdMob = "admob", AdColony = "adcolony", Chartboost = "chartboost", InMobi = "inmobi", MoPub = "mopub", IronSource = "ironsource", AppLovin = "applovin", UnityAds = "unityads", AdNet = "adspot";
	public static readonly string[] All = { AdMob, AdColony, Chartboost, InMobi, MoPub, IronSource, AppLovin, UnityAds, AdNet };

	// Frames from a load request to its answer, and between the steps of a show (opened, rewarded, closed).
	public static int LoadFrames = 2;
	public static int ShowFrames = 1;
	public static readonly List<SdkAd> Loads = new List<SdkAd>();
	public static readonly List<SdkAd> Shows = new List<SdkAd>();

	private static readonly HashSet<string> s_Failing = new HashSet<string>();
	private static readonly HashSet<string> s_Hanging = new HashSet<string>();
	internal static bool s_Skipping;
	private static readonly List<Action> s_Resets = new List<Action>();
	internal static SdkScheduler s_Scheduler;

	// Loads requested from now on fail through the SDK's own failure callback (or never answer) until turned off.
	public static void FailLoads(string sdk, bool fail) { Touch(); if (fail) s_Failing.Add(sdk); else s_Failing.Remove(sdk); }
	public static void HangLoads(string sdk, bool hang) { Touch(); if (hang) s_Hanging.Add(sdk); else s_Hanging.Remove(sdk); }
	// Rewarded ads shown from now on close before their reward (the user skips them) until turned off.
	public static void SkipRewards(bool skip) { s_Skipping = skip; }

	// Forgets hooks, records, pending callbacks and every SDK's state (loaded ads, listeners, subscribed static events).
	// Runs by itself when UnityHost.Reset destroys the scheduler, so each fresh player gets fresh SDKs.
	public static void Reset()
	{
		Generation++;
		s_Failing.Clear();
		s_Hanging.Clear();
		s_Skipping = false;
		Loads.Clear();
		Shows.Clear();
		LoadFrames = 2;
		ShowFrames = 1;
		if (!ReferenceEquals(s_Scheduler, null)) s_Scheduler.m_Queue.Clear();
		foreach (Action reset in s_Resets.ToArray()) reset();
	}

	internal static void OnReset(Action reset) { s_Resets.Add(reset); }

	// Ads loaded before the last reset are gone with the SDK's state, whoever still holds their objects.
	internal static int Generation;

	// The scheduler is created on demand, kept across scene loads, and made again after UnityHost.Reset destroyed it. One that
	// missed its updates (made while UnityHost.Reset was clearing the world, so never run) is replaced too.
	internal static void Touch()
	{
		if (s_Scheduler != null && Time.frameCount >= s_Scheduler.m_LastFrame && Time.frameCount - s_Scheduler.m_LastFrame <= 2) return;
		var go = new GameObject("SdkStandIns") { hideFlags = HideFlags.HideAndDontSave };
		UnityEngine.Object.DontDestroyOnLoad(go);
		s_Scheduler = go.AddComponent<SdkScheduler>();
	}

	internal static void Later(int frames, Action action)
	{
		Touch();
		s_Scheduler.m_Queue.Add(new SdkScheduler.Entry { Frame = Time.frameCount + Math.Max(1, frames), Action = action });
	}

	// A load request: loaded() or failed(message) LoadFrames later, or no answer at all while the SDK's loads hang.
	internal static void Load(string sdk, string placement, AdKind kind, Action loaded, Action<string> failed)
	{
		Loads.Add(new SdkAd(sdk, placement, kind));
		Touch();
		if (s_Hanging.Contains(sdk)) return;
		bool fail = s_Failing.Contains(sdk);
		Later(LoadFrames, () => { if (fail) failed("No fill"); else loaded(); });
	}

	// A show of a loaded ad: recorded now, opened next frame, then rewarded (rewarded formats only) and closed ShowFrames apart.
	internal static void Show(string sdk, string placement, AdKind kind, Action opened, Action rewarded, Action closed)
	{
		Shows.Add(new SdkAd(sdk, placement, kind));
		Later(1, () => {
			opened?.Invoke();
			Later(ShowFrames, () => {
				if (kind == AdKind.Rewarded && !s_Skipping) rewarded?.Invoke();
				Later(ShowFrames, () => closed?.Invoke());
			});
		});
	}
}

internal sealed class SdkScheduler : MonoBehaviour
{
	internal sealed class Entry
	{
		public int Frame;
		public Action Action;
	}

	internal readonly List<Entry> m_Queue = new List<Entry>();
	internal int m_LastFrame = Time.frameCount;

	private void Update()
	{
		int frame = m_LastFrame = Time.frameCount;
		List<Entry> due = m_Queue.Where(e => e.Frame <= frame).ToList();
		m_Queue.RemoveAll(e => e.Frame <= frame);
		foreach (Entry e in due) {
			try {
				e.Action();
			} catch (Exception ex) {
				Debug.LogException(ex);
			}
		}
	}

	private void OnDestroy()
	{
		if (!ReferenceEquals(SdkStandIns.s_Scheduler, this)) return;
		SdkStandIns.Reset();
		SdkStandIns.s_Scheduler = null;
	}
}
