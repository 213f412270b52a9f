/*
 * Adapts the shared info popup to the app rater's popup interface. Show, hide and the rate layout
 * pass straight to the popup, and the rater's yes and no actions are hooked to its button and
 * cancel events.
 */
using System;
using BRIBEVEL.Modules;

/// <summary>
/// The review request, shown in the shared info popup.
/// </summary>
public class AppRatingPopup : IAppRaterPopup
{
	private readonly InfoPopupScreen _popup;

	public AppRatingPopup(InfoPopupScreen popup)
	{
		_popup = popup;
	}

	public void Show()
	{
		_popup.Show();
	}

	public void Hide()
	{
		_popup.Hide();
	}

	public void SetupReviewLayout()
	{
		_popup.Setup(Localization.Get("PopupTitleRate"), Localization.Get("PopupRate"), InfoPopupScreen.PopupButtonNo, InfoPopupScreen.PopupButtonYes);
	}

	public void RegisterNoCallback(Action noAction)
	{
		_popup.EventCancelPressed += noAction;
	}

	public void RegisterYesCallback(Action yesAction)
	{
		_popup.EventButtonPressed += yesAction;
	}

	/// <summary>
	/// Removal only works when the same delegate instance that was registered is passed back.
	/// </summary>
	public void UnregisterNoCallback(Action noAction)
	{
		_popup.EventCancelPressed -= noAction;
	}

	public void UnregisterYesCallback(Action yesAction)
	{
		_popup.EventButtonPressed -= yesAction;
	}
}
