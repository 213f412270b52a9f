// Stand-in for the cloud save service: it keeps one saved game per player id (as raw bytes) for as long as the host runs.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CloudSave
{
	public static class CloudSaveServer
	{
		private static readonly Dictionary<string, byte[]> s_Saves = new Dictionary<string, byte[]>();

		static CloudSaveServer() { UnityHost.Resetting += s_Saves.Clear; }

		public static void Store(string userId, byte[] data) { s_Saves[userId] = (byte[])data.Clone(); }

		// Answers with the player's saved game, or null when there is none.
		public static void Fetch(string userId, Action<byte[]> onData)
		{
			onData(s_Saves.TryGetValue(userId, out byte[] data) ? (byte[])data.Clone() : null);
		}
	}
}
