using UnityEngine;

namespace Framework {
	public static class AudioSourceExtensions {
		/// <summary>
		/// Plays the clip once at its volume; an empty info plays nothing.
		/// </summary>
		public static void PlayOneShot(this AudioSource source, AudioClipInfo info) {
			if(info != null && info.Clip != null) {
				source.PlayOneShot(info.Clip, info.Volume);
			}
		}
	}
}
