/*
 * Sits between the home screen and mission select, showing the pilot licence title and balloon
 * count and opening mission select or free flight. Start goes straight to mission select when
 * App.InitialRegion is set, and shows the free flight lock while its region is locked. OnEnable
 * and OnDisable pair the back and more-coins top bar handlers.
 */
using UnityEngine;

public class ModeSelectController : UIScreen {
	
	#region Static Fields

	/// <summary>
	/// This PlayerPrefs key is set to 1 once missions have been chosen.
	/// </summary>
	public static readonly string ModeFirstTime = "ModeFirstTime";

	#endregion

	#region Inspector Fields

	[SerializeField]
	private MissionData _freeflightMission;

	[SerializeField]
	private UILabel _pilotLicence;

	[SerializeField]
	private UILabel _collectedBallons;

	[SerializeField]
	private GameObject _lockedGroup;

	[SerializeField]
	private UILabel _starsNeededlabel;

	#endregion

	#region Object Lifecycle

	/// <summary>
	/// Runs before OnEnable, which needs _topbar.
	/// </summary>
	private void Awake() {
		_topbar = FindObjectOfType<TopBarController>();
		TipSystemManager.Enabled = true;
	}

	private void OnEnable() {
		_topbar.RegisterBack(TopBarBackPressed);
		_topbar.EventMoreCoinsPressed += MoreCoinsPressed;
		// The labels are refreshed on every enable; the bracketed tags colour the value and [-]
		// ends the colour.
		_pilotLicence.text = "Pilot Licence: [dca500]" + App.User.Regions.Top.Title + "[-]";
		_collectedBallons.text = "Collected balloons: [dca500]" + App.User.TotalLoons + "[-]";
	}
	
	private void OnDisable() {
		_topbar.UnregisterBack(TopBarBackPressed);
		_topbar.EventMoreCoinsPressed -= MoreCoinsPressed;
	}

	private void Start() {
		GetComponentInParent<ScreenController>().ShowScreen<ModeSelectController>();
		TipSystemManager.ShowTip("StartRegion", 0.2f);

		if (App.InitialRegion != null) {
			OnMissionsSelected ();
		}
		// The lock overlay and the star count shown come from the free flight mission's region.
		_lockedGroup.SetActive(!_freeflightMission.Region.IsUnlocked);
		_starsNeededlabel.text = _freeflightMission.Region.StarsNeeded.ToString ();

		MusicContainer.PlayMusic ();
		
	}

	#endregion

	#region Public Methods

	public void OnMissionsSelected() {
		GetComponentInParent<ScreenController>().ShowScreen <MissionSelectController>();
		PlayerPrefs.SetInt(ModeFirstTime, 1);
		TipSystemManager.Hide("StartRegion");
	}

	/// <summary>
	/// Unlike MissionSelectController.OnFreeflightSelected, this checks only the region's unlock
	/// and not the star count.
	/// </summary>
	public void OnFreeflightSelected() {
		if (_freeflightMission.Region.IsUnlocked) {
			App.User.Regions.Selected = _freeflightMission.Region;
			App.User.Regions.SelectedLevel = _freeflightMission;
			App.GotoAirplaneSelect();
		}
	}

	#endregion

	#region Private Methods

	// This handler's for the device top bar "Back" action.
	private void TopBarBackPressed()
    {
		// Escape back to main menu if we are on the topmost screen.
		if (gameObject.activeInHierarchy) {
			App.GotoHome();
		} else {
			// Otherwise, attempt to go to the previous screen using the screen controller's back functionality.
			GetComponentInParent<ScreenController>().Back();
		}
	}

	/// <summary>
	/// Opens the store on its coin section unless the store is already showing.
	/// </summary>
	private void MoreCoinsPressed() {
        var controller = GetComponentInParent<ScreenController>();
		var store = controller.GetScreen<StoreBoxScreen>();
		if (!store.IsActive()) {
			controller.ShowScreen<StoreBoxScreen>();
			store.ShowCoins();
		}
	}

	#endregion

	#region Private Fields

	private TopBarController _topbar;
	
	#endregion
}
