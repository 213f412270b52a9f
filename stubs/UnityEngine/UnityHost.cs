// The host side of the Unity stand-in: what Unity's player does for a game. It boots the runtime, steps frames in Unity's order,
// feeds input, sends application pause, focus and quit, and builds a scene's objects through a hook when the game loads a scene.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static partial class UnityHost
	{
		private static string s_PersistentDataPath = Path.Combine(AppContext.BaseDirectory, "persistent");
		private static float s_FixedAccumulator;

		// Builds the objects of a scene by name when the game loads it (the project holds no scenes).
		public static Action<string> SceneBuilder;
		// The scenes in build order; the first one is loaded by Boot.
		public static readonly List<string> SceneNames = new List<string>();
		public static readonly List<string> Logs = new List<string>();
		public static readonly List<Exception> Exceptions = new List<Exception>();
		public static bool Echo = true;
		// Other stand-ins clear their state here when the host resets.
		internal static event Action Resetting;

		public static string PersistentDataPath
		{
			get { return s_PersistentDataPath; }
			set { s_PersistentDataPath = value; PlayerPrefs.Forget(); }
		}

		// Runs the [RuntimeInitializeOnLoadMethod] methods of the given assemblies: BeforeSceneLoad, the first scene, then AfterSceneLoad.
		public static void Boot(params Assembly[] assemblies)
		{
			Directory.CreateDirectory(PersistentDataPath);
			var methods = assemblies.SelectMany(a => a.GetTypes())
				.SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				.Select(m => new { Method = m, Attribute = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() })
				.Where(x => x.Attribute != null && !x.Method.DeclaringType.ContainsGenericParameters).ToList();
			foreach (var x in methods.Where(x => x.Attribute.loadType == RuntimeInitializeLoadType.BeforeSceneLoad)) Lifecycle.Call(null, x.Method, null);
			if (SceneNames.Count > 0) {
				SceneManager.LoadScene(SceneNames[0]);
				SceneManager.PerformPendingLoad();
			}
			foreach (var x in methods.Where(x => x.Attribute.loadType == RuntimeInitializeLoadType.AfterSceneLoad)) Lifecycle.Call(null, x.Method, null);
		}

		// One frame in Unity's order: scene load, Start, FixedUpdate with physics, Update, coroutines and Invoke, LateUpdate, end of frame, destroy.
		public static void Step(float deltaTime = 1f / 60f)
		{
			Time.frameCount++;
			Time.unscaledDeltaTime = deltaTime;
			Time.deltaTime = Mathf.Min(deltaTime, Time.maximumDeltaTime) * Time.timeScale;
			Time.time += Time.deltaTime;
			Time.unscaledTime += deltaTime;
			Time.realtimeSinceStartup += deltaTime;
			SceneManager.PerformPendingLoad();
			Lifecycle.RunStarts();
			s_FixedAccumulator += Time.deltaTime;
			float frameDelta = Time.deltaTime;
			while (s_FixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f) {
				s_FixedAccumulator -= Time.fixedDeltaTime;
				Time.fixedTime += Time.fixedDeltaTime;
				Time.deltaTime = Time.fixedDeltaTime;
				Time.s_InFixed = true;
				Lifecycle.Broadcast("FixedUpdate");
				Physics.Simulate(Time.fixedDeltaTime);
				Coroutines.TickFixed();
				Time.s_InFixed = false;
				Time.deltaTime = frameDelta;
			}
			Lifecycle.RunStarts();
			Lifecycle.Broadcast("Update");
			Coroutines.TickUpdate();
			Playback.Tick();
			Lifecycle.Broadcast("LateUpdate");
			Coroutines.TickEndOfFrame();
			Lifecycle.ProcessDestroyQueue();
			Input.EndFrame();
		}
		public static void RunFrames(int count, float deltaTime = 1f / 60f)
		{
			for (int i = 0; i < count; i++) Step(deltaTime);
		}
		public static void RunSeconds(float seconds, float deltaTime = 1f / 60f)
		{
			float end = Time.unscaledTime + seconds - deltaTime * 0.5f;
			while (Time.unscaledTime < end) Step(deltaTime);
		}
		public static bool RunUntil(Func<bool> condition, int maxFrames = 3600, float deltaTime = 1f / 60f)
		{
			for (int i = 0; i < maxFrames; i++) {
				if (condition()) return true;
				Step(deltaTime);
			}
			return condition();
		}

		// Input feed: held keys and mouse buttons (KeyCode.Mouse0..2), axes, accelerometer, mouse position, touches.
		public static void SetKey(KeyCode key, bool held) { Input.SetKey(key, held); }
		public static void SetAxis(string axisName, float value) { Input.s_Axes[axisName] = value; }
		public static void SetAcceleration(Vector3 acceleration) { Input.acceleration = acceleration; }
		public static void SetMousePosition(Vector3 position) { Input.mousePosition = position; }
		public static void SetTouches(params Touch[] touches) { Input.s_Touches = touches ?? new Touch[0]; }

		public static void Pause(bool paused) { Lifecycle.Broadcast("OnApplicationPause", paused, false); }
		public static void Focus(bool focused) { Lifecycle.Broadcast("OnApplicationFocus", focused, false); }
		public static void Quit()
		{
			Lifecycle.Broadcast("OnApplicationQuit", null, false);
			PlayerPrefs.Save();
		}

		// Back to a fresh player: every object destroyed, time, input, assets and scenes cleared.
		public static void Reset()
		{
			Resetting?.Invoke();
			ClearUIAreas();
			Lifecycle.Clear();
			Physics.Clear();
			Coroutines.Clear();
			Input.Clear();
			Assets.Clear();
			SceneManager.Clear();
			PlayerPrefs.Forget();
			SceneBuilder = null;
			SceneNames.Clear();
			Logs.Clear();
			Exceptions.Clear();
			AndroidCalls.Clear();
			ResetSocial();
			s_FixedAccumulator = 0f;
			Time.frameCount = 0;
			Time.time = Time.unscaledTime = Time.realtimeSinceStartup = Time.fixedTime = Time.s_LevelLoadTime = 0f;
			Time.deltaTime = Time.unscaledDeltaTime = 0f;
			Time.timeScale = 1f;
			Application.QuitRequested = false;
			Application.LastOpenedUrl = null;
			Playback.Reset();
		}
	}
}
