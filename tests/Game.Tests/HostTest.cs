using System;
using System.IO;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	// Each test starts a fresh player (the engine stand-in is one static runtime) with its own data folder.
	public abstract class HostTest : IDisposable
	{
		protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

		protected HostTest()
		{
			UnityHost.Reset();
			UnityHost.Echo = false;
			UnityHost.PersistentDataPath = DataPath;
			Directory.CreateDirectory(DataPath);
		}

		public virtual void Dispose()
		{
			UnityHost.Reset();
			Directory.Delete(DataPath, true);
		}
	}
}
