using UnityEngine;

/// <summary>
/// A radio message: its text key, how long it stays on the HUD, and whether it points the player at the radar.
/// </summary>
public class RadioMsg : ScriptableObject
{
	[SerializeField]
	private string _message;

	[SerializeField]
	private float _duration = 4f;

	[SerializeField]
	private bool _important;

	[SerializeField]
	private bool _radarAlert;

	[SerializeField]
	private bool _showTip;

	[SerializeField]
	private bool _pause;

	public void Init(string message, float duration, bool important, bool radarAlert, bool showTip, bool pause)
	{
		_message = message;
		_duration = duration;
		_important = important;
		_radarAlert = radarAlert;
		_showTip = showTip;
		_pause = pause;
	}

	public string Message { get { return Localization.Get(_message); } }
	public float Duration { get { return _duration; } }
	public bool RadarAlert { get { return _radarAlert; } }
}
