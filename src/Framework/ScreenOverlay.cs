/*
 * Covers the screen with a GUITexture and fades it by driving animation clips from real time,
 * unaffected by Time.timeScale. A fade to black turns the input blocker on, and a fade from black
 * turns it off. IsFading stays true until the clip ends.
 */
using UnityEngine;
using System.Collections;

namespace Framework {
	[AddComponentMenu("Framework/Screen Overlay")]
	[RequireComponent(typeof(Camera))]
	[RequireComponent(typeof(GUILayer))]
	[RequireComponent(typeof(GUITexture))]
	[RequireComponent(typeof(Animation))]
	public class ScreenOverlay : MonoBehaviour {
		[SerializeField]
		private AnimationClip _fadeToBlackClip;

		[SerializeField]
		private AnimationClip _fadeFromBlackClip;

		[SerializeField]
		private GameObject _inputBlocker;

		private bool _isFading = false;

		private void Awake() {
			// With no assigned texture, a 1x1 half-grey, half-transparent pixel is made so the
			// overlay has something to draw.
			if(GetComponent<GUITexture>().texture == null) {
				var texture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
				texture.SetPixel(0, 0, new Color(0.5f, 0.5f, 0.5f, 0.5f));
				texture.Apply(false, true);
				GetComponent<GUITexture>().texture = texture;
			}
			_inputBlocker.SetActive(false);
		}

		private GUITexture guiTexture;

		private void Start() {
			guiTexture = GetComponent<GUITexture>();
			guiTexture.pixelInset = new Rect(0, 0, Screen.width, Screen.height);
		}

		private void Update() {
			guiTexture.enabled = !Mathf.Approximately(guiTexture.color.a, 0);
		}

		public Color Color {
			get {
				return guiTexture.color;
			}
			set {
				guiTexture.color = value;
			}
		}

		/// <summary>
		/// Stopping coroutines first ends any running fade, so its closing _isFading = false cannot
		/// land after this fade starts.
		/// </summary>
		public Coroutine FadeToBlack() {
			StopAllCoroutines();
			_isFading = true;
			_inputBlocker.SetActive(true);
			return StartCoroutine(PlayMonitor(_fadeToBlackClip.name));
		}

		public Coroutine FadeFromBlack() {
			StopAllCoroutines();
			_isFading = true;
			_inputBlocker.SetActive(false);
			return StartCoroutine(PlayMonitor(_fadeFromBlackClip.name));
		}

		public bool IsFading() {
			return _isFading;
		}

		private IEnumerator PlayMonitor(string name) {
			GetComponent<Animation>().Play(name);
			var anim = GetComponent<Animation>()[name];
			// The clip's own speed is zeroed. Its time is set each frame from real seconds
			// elapsed, then pinned to the end before stopping.
			anim.speed = 0;

			var startTime = Time.realtimeSinceStartup;
			while(anim.time < anim.length) {
				anim.time = Time.realtimeSinceStartup - startTime;
				yield return null;
			}
			anim.time = anim.length;
			GetComponent<Animation>().Stop();
			_isFading = false;
		}
	}
}
