// Stand-in for the cross-rewards SDK: advertising the partner app records the advertisement and starts the SDK's
// cool-down, during which the reward is not available.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class CrossRewards
{
	public sealed class Plugin
	{
		internal DateTime m_NextAvailable = DateTime.MinValue;
		public readonly List<string> Advertised = new List<string>();

		public void AdvertiseApp(string game)
		{
			Advertised.Add(game);
			Application.OpenURL("market://details?id=" + game);
			m_NextAvailable = DateTime.UtcNow + Cooldown;
		}
	}

	static CrossRewards() { UnityHost.Resetting += () => plugin = new Plugin(); }

	public static readonly TimeSpan Cooldown = TimeSpan.FromHours(24);
	public static Plugin plugin = new Plugin();
	public static string advertisedGame = "com.partner.game";

	public static bool IsAvailable() { return DateTime.UtcNow >= plugin.m_NextAvailable; }
	public static TimeSpan TimeUntilAvailable() { return IsAvailable() ? TimeSpan.Zero : plugin.m_NextAvailable - DateTime.UtcNow; }
}
