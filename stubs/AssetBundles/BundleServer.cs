// Stand-in for the asset-bundle server and the device's bundle cache: a requested bundle downloads over a few seconds
// of game time, reporting its bytes, and is then kept in a cache folder under Application.persistentDataPath.
using System.IO;
using UnityEngine;

namespace AssetBundles
{
	public sealed class BundleDownload
	{
		internal float m_Start;
		public string Name { get; internal set; }
		public long TotalBytes { get { return BundleServer.BundleBytes; } }
		public float Progress { get { return BundleServer.Offline ? 0f : Mathf.Clamp01((Time.realtimeSinceStartup - m_Start) / BundleServer.DownloadSeconds); } }
		public long ReceivedBytes { get { return (long)(TotalBytes * Progress); } }
		public string Error { get { return BundleServer.Offline ? "No internet connection" : null; } }
		public bool IsDone
		{
			get {
				if (Error != null || Progress < 1f) return false;
				Directory.CreateDirectory(BundleServer.CachePath);
				File.WriteAllText(Path.Combine(BundleServer.CachePath, Name), Name);
				return true;
			}
		}
	}

	public static class BundleServer
	{
		public static float DownloadSeconds = 2f;
		public static long BundleBytes = 3 * 1024 * 1024;
		public static bool Offline;

		internal static string CachePath { get { return Path.Combine(Application.persistentDataPath, "bundles"); } }

		public static bool IsCached(string name) { return File.Exists(Path.Combine(CachePath, name)); }
		public static BundleDownload Download(string name) { return new BundleDownload { Name = name, m_Start = Time.realtimeSinceStartup }; }
	}
}
