/*
 * Animates a label's number toward a target. Each frame it interpolates from the shown value over
 * the given duration and rounds the result for display.
 */
using UnityEngine;

/// <summary>
/// A number label that counts up (or down) to its new value.
/// </summary>
[RequireComponent(typeof(UILabel))]
public class AnimatedNumericalText : MonoBehaviour
{
	private float _value;
	private float _from;
	private int _to;
	private float _duration;
	private float _time;

	public void SetNonAnimatedValue(int value)
	{
		_value = _from = _to = value;
		_time = _duration = 0f;
		Display();
	}

	public void SetValue(int value, float seconds)
	{
		_from = _value;
		_to = value;
		_duration = seconds;
		_time = 0f;
	}

	private void Update()
	{
		if (_value == _to)
		{
			return;
		}
		_time += Time.deltaTime;
		// Lerp clamps, so once the duration has passed the value lands on _to and Update stops.
		// For example, 100 to 200 over 2 s shows 150 at 1 s, and zero seconds jumps straight to
		// the target.
		_value = _duration > 0f ? Mathf.Lerp(_from, _to, _time / _duration) : _to;
		Display();
	}

	private void Display()
	{
		GetComponent<UILabel>().text = string.Format("{0:N0}", Mathf.RoundToInt(_value));
	}
}
