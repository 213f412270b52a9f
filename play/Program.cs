// The example host: it does Unity's part for the game. It boots the engine stand-in, starts the game's App,
// runs a few seconds of frames and prints what the game logs. Trusted time comes from a local time server.
using BRIBEVEL.Core.Ntp;
using Sntp;
using UnityEngine;

internal static class Program
{
	private static int Main()
	{
		using (var timeServer = new SntpServer())
		{
			NtpClock.Host = "127.0.0.1";
			NtpClock.Port = timeServer.Port;
			UnityHost.Boot(typeof(App).Assembly);
			App.Create();
			UnityHost.RunSeconds(3f);
			UnityHost.Quit();
		}
		return 0;
	}
}
