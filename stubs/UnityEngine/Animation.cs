// Stand-in for Unity's legacy animation: AnimationClip, AnimationState and the Animation component. Nothing is sampled;
// a playing state's time runs on scaled time each frame, and a state that does not loop stops at the end of its clip.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class AnimationClip : Object
	{
		private float m_Length;
		private WrapMode m_WrapMode;

		public float length { get { return m_Length; } }
		public WrapMode wrapMode { get { return m_WrapMode; } set { m_WrapMode = value; } }
		// Nothing is animated: a curve only makes the clip last until its last key.
		public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
		{
			if (curve != null && curve.length > 0) m_Length = Mathf.Max(m_Length, curve[curve.length - 1].time);
		}
	}

	public sealed class AnimationState
	{
		internal AnimationState(AnimationClip clip, WrapMode wrapMode) { this.clip = clip; name = clip.name; this.wrapMode = wrapMode; }

		public AnimationClip clip { get; private set; }
		public string name { get; set; }
		public bool enabled { get; set; }
		public float time { get; set; }
		public float speed { get; set; } = 1f;
		public WrapMode wrapMode { get; set; }
		public float length { get { return clip != null ? clip.length : 0f; } }
		public float normalizedTime { get { float l = length; return l > 0f ? time / l : 0f; } set { time = value * length; } }

		internal bool AtEnd { get { return speed >= 0f ? time >= length : time <= 0f; } }
		internal void Advance(float deltaTime)
		{
			time += deltaTime * speed;
			if (wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong || wrapMode == WrapMode.ClampForever || !AtEnd) return;
			enabled = false;
			time = Mathf.Clamp(time, 0f, length);
		}
	}

	public sealed class Animation : Behaviour
	{
		private AnimationClip m_Clip;
		private AnimationClip[] m_Animations = new AnimationClip[0];
		private bool m_PlayAutomatically = true;
		private WrapMode m_WrapMode;
		[NonSerialized] private List<AnimationState> m_States;
		[NonSerialized] internal bool m_Ticked;

		private void Awake() { Playback.Add(this); }
		private void OnEnable() { if (m_PlayAutomatically && m_Clip != null) Play(); }

		// The default clip; it is one of the states as well.
		public AnimationClip clip { get { return m_Clip; } set { m_Clip = value; if (value != null && m_States != null) AddState(value); } }
		public bool playAutomatically { get { return m_PlayAutomatically; } set { m_PlayAutomatically = value; } }
		public WrapMode wrapMode { get { return m_WrapMode; } set { m_WrapMode = value; } }
		public bool isPlaying { get { return States.Exists(s => s.enabled); } }
		public AnimationState this[string name] { get { return States.Find(s => s.name == name); } }
		public bool IsPlaying(string name) { AnimationState s = this[name]; return s != null && s.enabled; }

		public bool Play() { return m_Clip != null && Play(m_Clip.name); }
		// Stops the other states; a state already playing goes on from where it is, a finished one starts over.
		public bool Play(string animation)
		{
			AnimationState state = this[animation];
			if (state == null) {
				Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!\nPlease attach an animation clip with the name '" + animation + "' to this animation.");
				return false;
			}
			// Every other state is stopped and rewound, whatever its layer: this stub has no
			// layers, unlike Unity, where Play with the default PlayMode.StopSameLayer stops only
			// the animations in the same layer.
			foreach (AnimationState s in States)
				if (s != state) Rewind(s);
			if (!state.enabled && state.AtEnd) state.time = state.speed >= 0f ? 0f : state.length;
			state.enabled = true;
			Playback.Add(this);
			return true;
		}
		public void Stop() { foreach (AnimationState s in States) Rewind(s); }
		public void Stop(string name) { AnimationState s = this[name]; if (s != null) Rewind(s); }

		private static void Rewind(AnimationState s) { s.enabled = false; s.time = 0f; }
		private List<AnimationState> States
		{
			get {
				if (m_States != null) return m_States;
				m_States = new List<AnimationState>();
				foreach (AnimationClip c in m_Animations ?? new AnimationClip[0])
					if (c != null) AddState(c);
				if (m_Clip != null) AddState(m_Clip);
				return m_States;
			}
		}
		private void AddState(AnimationClip c)
		{
			if (!m_States.Exists(s => s.name == c.name)) m_States.Add(new AnimationState(c, c.wrapMode != WrapMode.Default ? c.wrapMode : m_WrapMode));
		}

		internal void Advance(float deltaTime)
		{
			if (!isActiveAndEnabled) return;
			foreach (AnimationState s in States.ToArray())
				if (s.enabled) s.Advance(deltaTime);
		}
	}
}
