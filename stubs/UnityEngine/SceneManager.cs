// Stand-in for Unity's SceneManager: a scene load happens at the start of the next frame; the host's scene hook builds its objects.
using System;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public struct Scene
	{
		internal string m_Name;
		internal int m_Index;
		public string name { get { return m_Name; } }
		public int buildIndex { get { return m_Index; } }
		public bool isLoaded { get { return m_Name != null; } }
		public bool IsValid() { return m_Name != null; }
	}

	public static class SceneManager
	{
		private static Scene s_Active;
		internal static string s_Pending;
		internal static AsyncOperation s_PendingOperation;

		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		public static Scene GetActiveScene() { return s_Active; }
		public static void LoadScene(string sceneName) { LoadSceneAsync(sceneName); }
		public static void LoadScene(int sceneBuildIndex) { LoadScene(UnityHost.SceneNames[sceneBuildIndex]); }
		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			s_Pending = sceneName;
			s_PendingOperation = new AsyncOperation { isDone = false };
			return s_PendingOperation;
		}

		internal static void PerformPendingLoad()
		{
			if (s_Pending == null) return;
			string sceneName = s_Pending;
			AsyncOperation op = s_PendingOperation;
			s_Pending = null;
			Lifecycle.UnloadScene();
			s_Active = new Scene { m_Name = sceneName, m_Index = UnityHost.SceneNames.IndexOf(sceneName) };
			Time.s_LevelLoadTime = Time.time;
			Lifecycle.BeginLoad();
			try { UnityHost.SceneBuilder?.Invoke(sceneName); } finally { Lifecycle.EndLoad(); }
			// Always reports Single, since no load overload here takes a LoadSceneMode, unlike
			// Unity, which offers Additive loads.
			sceneLoaded?.Invoke(s_Active, LoadSceneMode.Single);
			op?.Complete();
		}
		internal static void Clear()
		{
			s_Active = default(Scene);
			s_Pending = null;
			s_PendingOperation = null;
			sceneLoaded = null;
		}
	}
}
