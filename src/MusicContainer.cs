using BRIBEVEL;
using UnityEngine;

/// <summary>
/// The menu music, played when music is enabled.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class MusicContainer : Singleton<MusicContainer>
{
	public static void PlayMusic()
	{
		if (Instance == null || !App.MusicEnabled)
		{
			return;
		}
		AudioSource source = Instance.GetComponent<AudioSource>();
		if (!source.isPlaying)
		{
			source.Play();
		}
	}

	public static void StopMusic()
	{
		if (Instance != null)
		{
			Instance.GetComponent<AudioSource>().Stop();
		}
	}
}
