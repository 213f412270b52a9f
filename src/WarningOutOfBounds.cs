using UnityEngine;

/// <summary>
/// Leaving the map: the seconds left to come back before the mission fails.
/// </summary>
public class WarningOutOfBounds : MonoBehaviour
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
