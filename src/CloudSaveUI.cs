using BRIBEVEL.Core;
using CloudSave;
using UnityEngine;

/// <summary>
/// Offers to restore the player's cloud save when it holds more progress than this device.
/// </summary>
public static class CloudSaveUI
{
	/// <summary>
	/// The controller whose info popup asks the player.
	/// </summary>
	public static ScreenController PopupScreenController { get; set; }

	/// <summary>
	/// Checks the cloud save of the signed-in player, if any.
	/// </summary>
	public static void CheckCloudProgress()
	{
		if (App.SocialInteractor.IsAuthenticated)
		{
			RestoreFromSocialPlatform(App.SocialInteractor.UserId);
		}
	}

	public static void RestoreFromSocialPlatform(string userId)
	{
		CloudSaveServer.Fetch(userId, data =>
		{
			if (data == null)
			{
				return;
			}
			SaveDocument document = SaveDocument.FromRawBytes(data);
			if (!App.HasMoreProgress(document) || PopupScreenController == null)
			{
				return;
			}
			InfoPopupScreen popup = PopupScreenController.GetScreen<InfoPopupScreen>();
			popup.Setup(Localization.Get("PopupTitleCloudSave"), Localization.Get("PopupCloudSave"), InfoPopupScreen.PopupButtonNo, InfoPopupScreen.PopupButtonYes);
			popup.Show();
			System.Action restore = null, cancel = null;
			restore = () =>
			{
				popup.EventButtonPressed -= restore;
				popup.EventCancelPressed -= cancel;
				App.RestoreProfile(document);
			};
			cancel = () =>
			{
				popup.EventButtonPressed -= restore;
				popup.EventCancelPressed -= cancel;
			};
			popup.EventButtonPressed += restore;
			popup.EventCancelPressed += cancel;
		});
	}
}
