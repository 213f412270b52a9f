// The example host: it does Unity's part for the game. It boots the engine stand-in, runs frames and prints what the game logs.
using UnityEngine;

internal static class Program
{
	private static int Main()
	{
		UnityHost.Boot(typeof(BRIBEVEL.Core.BuildInfo).Assembly);
		UnityHost.RunSeconds(2f);
		UnityHost.Quit();
		return 0;
	}
}
