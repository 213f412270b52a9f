using UnityEngine;

/// <summary>
/// Over the mission's altitude limit: the seconds left to come down before the mission fails.
/// </summary>
public class WarningMaxAltitude : MonoBehaviour
{
	[SerializeField]
	private UILabel _countDownLabel;

	public void Show()
	{
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	public void SetCountDownValue(int seconds)
	{
		_countDownLabel.text = seconds.ToString();
	}
}
