// Stand-in for the engine's per-frame playback of legacy animations and audio sources, and the reset of the plain rendering and audio globals.
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class Playback
	{
		private static readonly List<Animation> s_Animations = new List<Animation>();
		private static readonly List<AudioSource> s_Sources = new List<AudioSource>();

		internal static void Add(Animation animation) { if (!animation.m_Ticked) { animation.m_Ticked = true; s_Animations.Add(animation); } }
		internal static void Add(AudioSource source) { if (!source.m_Ticked) { source.m_Ticked = true; s_Sources.Add(source); } }

		// Once a frame after Update and its coroutines, where Unity samples animations: animations on scaled time, audio on real time.
		internal static void Tick()
		{
			foreach (Animation a in s_Animations.ToArray())
				if (a.m_Destroyed) { s_Animations.Remove(a); a.m_Ticked = false; }
				else a.Advance(Time.deltaTime);
			foreach (AudioSource s in s_Sources.ToArray())
				if (!s.Advance(Time.unscaledDeltaTime)) { s_Sources.Remove(s); s.m_Ticked = false; }
		}

		internal static void Reset()
		{
			s_Animations.Clear();
			s_Sources.Clear();
			Shader.Clear();
			RenderSettings.Clear();
			AudioListener.Clear();
			UnityHost.PlayedClips.Clear();
		}
	}
}
