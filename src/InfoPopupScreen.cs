/*
 * Shows a titled message with either a single button or a cancel and confirm pair. Each Setup
 * overload fills the labels and turns on exactly one of the two button groups. ButtonPressed and
 * CancelPressed hide the popup first and then raise their event. The static captions are read
 * through Localization each time they are asked for.
 */
using System;
using UnityEngine;

/// <summary>
/// The shared message popup, with one button or with cancel and confirm buttons.
/// </summary>
public class InfoPopupScreen : UIScreen
{
	[SerializeField]
	private UILabel _title;

	[SerializeField]
	private UILabel _message;

	[SerializeField]
	private GameObject _oneButton;

	[SerializeField]
	private UILabel _buttonLabel;

	[SerializeField]
	private GameObject _twoButtons;

	[SerializeField]
	private UILabel _cancelLabel;

	[SerializeField]
	private UILabel _okLabel;

	/// <summary>
	/// Raised by ButtonPressed and CancelPressed after the popup is hidden; nothing happens when no
	/// handler is attached.
	/// </summary>
	public event Action EventButtonPressed;
	public event Action EventCancelPressed;

	/// <summary>
	/// Every read looks the caption up again; nothing is cached here.
	/// </summary>
	public static string PopupButtonOK { get { return Localization.Get("PopupButtonOK"); } }
	public static string PopupButtonGotIt { get { return Localization.Get("PopupButtonGotIt"); } }
	public static string PopupButtonQuit { get { return Localization.Get("PopupButtonQuit"); } }
	public static string PopupButtonReturn { get { return Localization.Get("PopupButtonReturn"); } }
	public static string PopupButtonLeave { get { return Localization.Get("PopupButtonLeave"); } }
	public static string PopupButtonStay { get { return Localization.Get("PopupButtonStay"); } }
	public static string PopupButtonNo { get { return Localization.Get("PopupButtonNo"); } }
	public static string PopupButtonYes { get { return Localization.Get("PopupButtonYes"); } }
	public static string PopupButtonGetCoins { get { return Localization.Get("PopupButtonGetCoins"); } }
	public static string PopupButtonCancel { get { return Localization.Get("PopupButtonCancel"); } }
	public static string PopupButtonBuy { get { return Localization.Get("PopupButtonBuy"); } }

	/// <summary>
	/// Single-button layout: the cancel and ok labels keep their old text, but their group is
	/// hidden.
	/// </summary>
	public void Setup(string title, string message, string button)
	{
		_title.text = title;
		_message.text = message;
		_buttonLabel.text = button;
		_oneButton.SetActive(true);
		_twoButtons.SetActive(false);
	}

	/// <summary>
	/// Two-button layout: the single button's label keeps its old text, but its group is hidden.
	/// </summary>
	public void Setup(string title, string message, string cancel, string ok)
	{
		_title.text = title;
		_message.text = message;
		_cancelLabel.text = cancel;
		_okLabel.text = ok;
		_oneButton.SetActive(false);
		_twoButtons.SetActive(true);
	}

	/// <summary>
	/// The popup closes before the handlers run, so a handler may show it again.
	/// </summary>
	public void ButtonPressed()
	{
		Hide();
		if (EventButtonPressed != null)
		{
			EventButtonPressed();
		}
	}

	public void CancelPressed()
	{
		// Hides first, as ButtonPressed does, so a cancel handler can show the popup again.
		Hide();
		if (EventCancelPressed != null)
		{
			EventCancelPressed();
		}
	}
}
