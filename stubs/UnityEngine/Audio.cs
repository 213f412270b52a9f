// Stand-in for Unity's audio: AudioClip, AudioSource and AudioListener. Nothing is heard; a source keeps its play state, runs through its clip on real time and records the clips it starts.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		private float m_Length;

		private AudioClip() { }
		public float length { get { return m_Length; } }
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, m_Length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
		}
	}

	public sealed class AudioSource : Behaviour
	{
		private AudioClip m_Clip;
		private float m_Volume = 1f;
		private float m_Pitch = 1f;
		private bool m_Loop;
		private bool m_Mute;
		private bool m_PlayOnAwake = true;
		[NonSerialized] private bool m_Playing, m_Paused;
		[NonSerialized] private float m_Time, m_Delay;
		[NonSerialized] private List<AudioClip> m_Played;
		[NonSerialized] internal bool m_Ticked;

		public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
		public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
		public float pitch { get { return m_Pitch; } set { m_Pitch = value; } }
		public bool loop { get { return m_Loop; } set { m_Loop = value; } }
		public bool mute { get { return m_Mute; } set { m_Mute = value; } }
		public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
		public bool isPlaying { get { return m_Playing && !m_Paused; } }
		public float time { get { return m_Time; } set { m_Time = value; } }
		// Not Unity API: the clips this source started (Play, PlayDelayed once the delay is over, PlayOneShot), in order.
		public IReadOnlyList<AudioClip> PlayedClips { get { return m_Played ?? (m_Played = new List<AudioClip>()); } }

		private void OnEnable() { if (m_PlayOnAwake && m_Clip != null) Play(); }
		private void OnDisable() { Stop(); }

		public void Play() { PlayDelayed(0f); }
		public void Play(ulong delay) { PlayDelayed(delay / 44100f); }
		public void PlayDelayed(float delay)
		{
			if (m_Clip == null || !CanPlay()) return;
			m_Playing = true;
			m_Paused = false;
			m_Time = 0f;
			m_Delay = Mathf.Max(0f, delay);
			if (m_Delay <= 0f) Record(m_Clip);
			Playback.Add(this);
		}
		public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
		public void PlayOneShot(AudioClip clip, float volumeScale) { if (clip != null && CanPlay()) Record(clip); }
		public void Stop() { m_Playing = m_Paused = false; m_Time = m_Delay = 0f; }
		public void Pause() { if (m_Playing) m_Paused = true; }
		public void UnPause() { m_Paused = false; }

		// As Unity: a temporary "One shot audio" object plays the clip and is destroyed when it ends.
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { PlayClipAtPoint(clip, position, 1f); }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
		{
			var go = new GameObject("One shot audio");
			go.transform.position = position;
			AudioSource source = go.AddComponent<AudioSource>();
			source.clip = clip;
			source.volume = volume;
			source.Play();
			Destroy(go, (clip != null ? clip.length : 0f) * (Time.timeScale < 0.01f ? 0.01f : Time.timeScale));
		}

		private bool CanPlay()
		{
			if (isActiveAndEnabled) return true;
			Debug.LogWarning("Can not play a disabled audio source");
			return false;
		}
		private void Record(AudioClip clip)
		{
			(m_Played ?? (m_Played = new List<AudioClip>())).Add(clip);
			UnityHost.PlayedClips.Add(clip);
		}

		// One frame of real time; false once the source has nothing left to play.
		internal bool Advance(float deltaTime)
		{
			if (m_Destroyed || !m_Playing || m_Clip == null) { m_Playing = false; return false; }
			if (m_Paused || AudioListener.pause) return true;
			if (m_Delay > 0f) {
				m_Delay -= deltaTime;
				if (m_Delay <= 0f) { m_Delay = 0f; Record(m_Clip); }
				return true;
			}
			m_Time += deltaTime * Mathf.Abs(m_Pitch);
			float length = m_Clip.length;
			if (m_Time < length) return true;
			if (m_Loop) { m_Time = length > 0f ? m_Time % length : 0f; return true; }
			Stop();
			return false;
		}
	}

	public sealed class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
		public static bool pause { get; set; }
		internal static void Clear() { volume = 1f; pause = false; }
	}

	public static partial class UnityHost
	{
		// Every clip an AudioSource started, in order (see AudioSource.PlayedClips); cleared by Reset.
		public static readonly List<AudioClip> PlayedClips = new List<AudioClip>();
	}
}
