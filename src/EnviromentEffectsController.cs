/*
 * Toggles a wind effect object and runs a one-shot sky change that plays the sky animation while
 * blending the global fog color toward a target color along a curve.
 */
using UnityEngine;

public class EnviromentEffectsController : MonoBehaviour 
{
	[SerializeField]
	private Animation _skyAnim;

	[SerializeField]
	private AnimationCurve _fogAnimCurve;

	[SerializeField]
	private Color _forTargetColor;

	[SerializeField]
	private GameObject _windEffect;

	private Color _fogOriginalColor;
	private float _curveTime;
	private bool _changeFogColor;

	public void ShowWind()
	{
		_windEffect.SetActive(true);
	}

	public void HideWind()
	{
		_windEffect.SetActive(false);
	}

	public void ChangeSkyColor()
	{
		// A call made while a blend is still running is ignored, and the fog color in effect at
		// the start becomes the blend origin.
		if(_changeFogColor == false)
		{
			_skyAnim.Play();
			_curveTime = 0;
			_changeFogColor = true;
			_fogOriginalColor = RenderSettings.fogColor;
		}
	}

	void Update()
	{
		if(_changeFogColor == true)
		{
			// Curve time advances at half of real time, so a curve whose last key is at 2 takes 4
			// seconds; the curve needs at least one key.
			_curveTime += Time.deltaTime / 2f;
			float lenght = _fogAnimCurve[_fogAnimCurve.length - 1].time;

			if(_curveTime > lenght)
			{
				// Past the last key, time is pinned there for one final evaluation and the blend
				// stops.
				_changeFogColor = false;
				_curveTime = lenght;
			}

			float fogLerp = _fogAnimCurve.Evaluate(_curveTime);

			RenderSettings.fogColor = Color.Lerp(_fogOriginalColor, _forTargetColor, fogLerp);
		}
	}
}
