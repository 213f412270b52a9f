using UnityEngine;

namespace Framework {
	/// <summary>
	/// A clip with the volume it is played at.
	/// </summary>
	[System.Serializable]
	public class AudioClipInfo {
		[SerializeField]
		private AudioClip _clip;

		[SerializeField]
		[UnityEngine.Range(0f, 1f)]
		private float _volume = 1f;

		public AudioClip Clip {
			get {
				return _clip;
			}
		}

		public float Volume {
			get {
				return _volume;
			}
		}
	}
}
