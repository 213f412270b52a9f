// Stand-in for Unity's Input: keys, axes, mouse, accelerometer and touches, all fed by the host through UnityHost.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
		LeftShift = 304, LeftControl = 306, Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
	}
	public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		internal static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
		internal static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
		internal static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
		internal static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
		internal static Touch[] s_Touches = new Touch[0];

		public static Vector3 acceleration { get; internal set; }
		public static Vector3 mousePosition { get; internal set; }
		public static bool multiTouchEnabled { get; set; } = true;
		public static int touchCount { get { return s_Touches.Length; } }
		public static Touch[] touches { get { return (Touch[])s_Touches.Clone(); } }
		public static Touch GetTouch(int index) { return s_Touches[index]; }
		public static bool anyKey { get { return s_Held.Count > 0; } }
		public static bool anyKeyDown { get { return s_Down.Count > 0; } }

		// After ResetInputAxes, keys and axes read as released for the rest of that frame.
		private static int s_ResetFrame = -1;
		private static bool Live { get { return s_ResetFrame != Time.frameCount; } }

		public static bool GetKey(KeyCode key) { return Live && s_Held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return Live && s_Down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return Live && s_Up.Contains(key); }
		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
		/// <summary>
		/// An axis name with no stored value reads as 0 in this stub, unlike Unity, which throws an
		/// ArgumentException for an axis that is not set up.
		/// </summary>
		public static float GetAxis(string axisName) { return Live && s_Axes.TryGetValue(axisName, out float v) ? v : 0f; }
		/// <summary>
		/// Gives the same stored value as GetAxis in this stub, whereas Unity's GetAxisRaw returns
		/// the value without the smoothing that GetAxis applies.
		/// </summary>
		public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }
		public static void ResetInputAxes() { s_ResetFrame = Time.frameCount; }

		internal static void SetKey(KeyCode key, bool held)
		{
			if (held && s_Held.Add(key)) s_Down.Add(key);
			if (!held && s_Held.Remove(key)) s_Up.Add(key);
		}
		internal static void EndFrame()
		{
			s_Down.Clear();
			s_Up.Clear();
		}
		internal static void Clear()
		{
			s_ResetFrame = -1;
			s_Axes.Clear();
			s_Held.Clear();
			s_Down.Clear();
			s_Up.Clear();
			s_Touches = new Touch[0];
			acceleration = Vector3.zero;
			mousePosition = Vector3.zero;
		}
	}
}
