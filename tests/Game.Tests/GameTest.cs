using System;
using System.Collections;
using System.Reflection;
using System.Threading;
using BRIBEVEL;
using BRIBEVEL.Core.Ntp;
using Sntp;
using UnityEngine;

namespace Game.Tests
{
	// A test that runs the game: the engine booted as Unity does, App loaded from its prefab, trusted time from a local
	// time server. Boot again after UnityHost.Reset() to start the game anew on the same data folder.
	public abstract class GameTest : HostTest
	{
		protected static readonly SntpServer TimeServer = new SntpServer();

		protected GameTest()
		{
			NtpClock.Host = "127.0.0.1";
			NtpClock.Port = TimeServer.Port;
			ForgetGameStatics();
		}

		// In Unity each run of the game is a new process; here the tests share one, so what a run leaves in the
		// game's static state is forgotten: event subscribers, the tip registry, remote config's fetch, work left for the main thread, and the flags a quit sets, after which
		// the auto-created singletons (App, Ads...) would never be created again.
		protected static void ForgetGameStatics()
		{
			foreach (string field in new[] { "_listeners", "_active" })
				((IList)typeof(TipSystemManager).GetField(field, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
			typeof(BRIBEVEL.Modules.RemoteConfig).GetField("_fetching", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
			((System.Collections.Generic.Queue<Action>)typeof(MainThreadDispatcher).GetField("_actions", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
			foreach (Type type in typeof(App).Assembly.GetTypes())
			{
				if (type.Name.StartsWith("<") || type.ContainsGenericParameters) continue;
				foreach (FieldInfo f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (typeof(Delegate).IsAssignableFrom(f.FieldType) && !f.IsInitOnly) f.SetValue(null, null);
				for (Type t = type.BaseType; t != null; t = t.BaseType)
					if (t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(AutoCreateSingleton<>) || t.GetGenericTypeDefinition() == typeof(AutoLoadSingleton<>)))
						t.GetField("_quitting", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
			}
		}

		protected void Boot()
		{
			UnityHost.Boot(typeof(App).Assembly);
			App.Create();
			UnityHost.Step();
		}

		// Starts the game anew: everything goes but the data folder.
		protected void Reboot()
		{
			UnityHost.Reset();
			ForgetGameStatics();
			UnityHost.PersistentDataPath = DataPath;
			Boot();
		}

		// Steps frames, giving other threads (sockets) time, until the condition holds.
		protected static bool WaitFor(Func<bool> condition, int frames = 300)
		{
			for (int i = 0; i < frames && !condition(); i++)
			{
				UnityHost.Step();
				Thread.Sleep(5);
			}
			return condition();
		}
	}
}
