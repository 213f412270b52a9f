// Stand-in for the remote config back end: it answers a fetch with the values the host has set (none by default),
// so the game keeps the defaults it passes.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RemoteConfigService
{
	public static class RemoteConfigServer
	{
		private static readonly Dictionary<string, string> s_Values = new Dictionary<string, string>();

		static RemoteConfigServer() { UnityHost.Resetting += s_Values.Clear; }

		// A value is the JSON of the config object stored under the key.
		public static void Set(string key, string json) { s_Values[key] = json; }
		public static void Fetch(Action<Dictionary<string, string>> onValues) { onValues(new Dictionary<string, string>(s_Values)); }
	}
}
