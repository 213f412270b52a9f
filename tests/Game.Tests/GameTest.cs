using System;
using System.Threading;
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
