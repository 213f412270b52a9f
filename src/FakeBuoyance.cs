/*
 * Sets local y to amplitude·sin(2π·t/period) while playing, on pause-aware game time. Stopping
 * snaps y back to 0; _time is kept, so playing again resumes the same phase.
 */
using UnityEngine;

/// <summary>
/// Bobs the object up and down while it floats.
/// </summary>
public class FakeBuoyance : MonoBehaviour
{
	[SerializeField]
	private float _amplitude = 0.1f;

	[SerializeField]
	private float _period = 2f;

	private bool _playing;
	private float _time;

	public void ShouldPlay(bool play)
	{
		_playing = play;
		if (!play)
		{
			transform.localPosition = new Vector3(transform.localPosition.x, 0f, transform.localPosition.z);
		}
	}

	private void Update()
	{
		if (_playing)
		{
			_time += GameTime.DeltaTime;
			float y = _amplitude * Mathf.Sin(_time * 2f * Mathf.PI / _period);
			transform.localPosition = new Vector3(transform.localPosition.x, y, transform.localPosition.z);
		}
	}
}
