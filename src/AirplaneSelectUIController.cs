/*
 * Runs the hangar screen where the player picks an airplane for the selected mission. Start builds
 * the ordered airplane list, fills a horizontal list of buttons and spawns the first airplane to
 * show. Choosing a button respawns the hangar model. An airplane that is not yet downloaded is
 * requested, and the model appears once its bundle finishes. _selected is the state the buy/equip
 * buttons, purchases and bundle callbacks all read. The list also sweeps back and forth by itself
 * until the user presses it or the persisted setting is off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AirplaneSelectUIController : UIScreen
{
	public static readonly string StartAutoScrollSaveKey = "StartAutoScrollSaveKey";

	/// <summary>
	/// Default is the fallback passed to the remote-config lookup in Start.
	/// </summary>
	protected class Config
	{
		public static readonly Config Default = new Config();

		public bool Enabled = true;
	}

	[SerializeField]
	private HangarCamera _hangarCamera;

	[SerializeField]
	private Transform _spawnPoint;

	[SerializeField]
	private BuyButton _buyButton;

	[SerializeField]
	private GameObject _equipButton;

	[SerializeField]
	private GameObject _equippedButton;

	[SerializeField]
	private GameObject _specificMissionsButton;

	[SerializeField]
	private GameObject _lotteryPrizeButton;

	[SerializeField]
	private GameObject _infoWindow;

	[SerializeField]
	private UIProgressBar _maxSpeedBar;

	[SerializeField]
	private UIProgressBar _handlingBar;

	[SerializeField]
	private UIProgressBar _weightBar;

	[SerializeField]
	private UILabel _seatsLabel;

	[SerializeField]
	private GameObject _listItem;

	[SerializeField]
	private UIScrollView _listAnchor;

	[SerializeField]
	private GameObject _requiredLabel;

	[SerializeField]
	private ParticleSystem _buyParticle;

	[SerializeField]
	private AirplaneDownloadStatus _airplaneDownloadStatus;

	private AirplaneData _selected;

	private GameObject _instance;

	private TopBarController _topbar;

	private ScreenController _screenController;

	private MissionData _mission;

	private AirplaneData _recommended;

	private bool _autoScroll;

	private float _autoScrollTime;

	private float _autoScrollTarget;

	private float _autoScrollInitial;

	private void Awake()
	{
		// Awake hooks the top bar, the buy button and the store. Start relies on _screenController
		// being set here.
		_topbar = FindObjectOfType<TopBarController>();
		_topbar.RegisterBack(TopBarBackPressed);
		_topbar.EventMoreCoinsPressed += MoreCoinsPressed;
		_screenController = FindObjectOfType<ScreenController>();
		_buyButton.EventButtonPressed += BuyAirplane;
		App.Store.ProductListReceived += OnProductListReceived;
	}

	private void Start()
	{
		_screenController.ShowScreen<AirplaneSelectUIController>();
		float pos = 0f;
		_mission = (MissionData)App.User.Regions.Selected.SelectedLevel;
		// The first mission airplane is the recommended one and gets the recommended flag on its
		// button.
		if (_mission.MissionAirplanes.Count() > 0)
		{
			_recommended = _mission.MissionAirplanes[0];
		}
		List<AirplaneData> list;
		// Required missions list only their own airplanes. Other missions list the whole
		// inventory.
		if (!_mission.AirplanesRequired)
		{
			list = new List<AirplaneData>(App.User.Inventory.GetItemsData<AirplaneData>());
		}
		else
		{
			list = new List<AirplaneData>(_mission.MissionAirplanes);
		}
		bool enabled = RemoteConfigWrapper.GetIapPlanesFirstConfig(Config.Default).Enabled;
		foreach (AirplaneData airplane in _mission.MissionAirplanes)
		{
			// A missing airplane makes Find return null, and List.Remove then does nothing, so
			// mission airplanes absent from the inventory are still added. Each Insert(0) puts the
			// latest one first: for mission airplanes [A, B, C] the list starts C, B, A.
			list.Remove(list.Find((AirplaneData x) => x.UniqueId == airplane.UniqueId));
			list.Insert(0, airplane);
		}
		if (_mission.AirplanesRequired)
		{
			// Moves IAP mission airplanes (remote config on) or non-IAP ones (off) to the very
			// front, keeping the same reversing pattern.
			if (enabled)
			{
				foreach (AirplaneData airplane in _mission.MissionAirplanes)
				{
					if (airplane.IsIAP)
					{
						list.Remove(list.Find((AirplaneData x) => x.UniqueId == airplane.UniqueId));
						list.Insert(0, airplane);
					}
				}
			}
			else
			{
				foreach (AirplaneData airplane in _mission.MissionAirplanes)
				{
					if (!airplane.IsIAP)
					{
						list.Remove(list.Find((AirplaneData x) => x.UniqueId == airplane.UniqueId));
						list.Insert(0, airplane);
					}
				}
			}
		}
		// The player's current airplane goes first of all, so index 0 shows it when it is in the
		// list.
		AirplaneData userAirplane = list.Find((AirplaneData x) => x.UniqueId == App.User.SelectedAirplane.UniqueId);
		if (userAirplane != null)
		{
			list.Remove(userAirplane);
			list.Insert(0, userAirplane);
		}
		BuildHorizontalList(list, ref pos);
		_listAnchor.ResetPosition();
		if (_listAnchor.shouldMoveHorizontally)
		{
			_listAnchor.horizontalScrollBar.value = 0f;
		}
		_requiredLabel.SetActive(_mission.AirplanesRequired);
		int index = 0;
		// Shows the first mission airplane the player owns. If none is owned, index stays 0.
		foreach (AirplaneData airplane in _mission.MissionAirplanes)
		{
			if (App.User.Inventory[airplane].Amount > 0)
			{
				index = list.IndexOf(airplane);
				break;
			}
		}
		SpawnAirplane(list[index]);
		_screenController.GetScreen<StoreBoxScreen>().EventBoughtPlanePack += RefreshItems;
		MusicContainer.PlayMusic();
		StartAutoScroll();
	}

	private void OnDestroy()
	{
		App.Store.ProductListReceived -= OnProductListReceived;
		App.Bundles.EventFinishedRequest -= InstantiatePlane;
	}

	private void TopBarBackPressed()
	{
		if (!_screenController.GetScreen<InfoPopupScreen>().IsActive() && !_screenController.GetScreen<CoinsPopUp>().IsActive())
		{
			if (_screenController.GetScreen<StoreBoxScreen>().IsActive())
			{
				_screenController.Back();
			}
			else if (App.User.Regions.Selected.Hidden)
			{
				App.GotoModeSelect();
			}
			else
			{
				App.GotoModeSelect(App.User.Regions.Selected);
			}
		}
	}

	private void MoreCoinsPressed()
	{
		StoreBoxScreen screen = _screenController.GetScreen<StoreBoxScreen>();
		if (!screen.IsActive())
		{
			_screenController.ShowScreen<StoreBoxScreen>();
			screen.ShowCoins();
		}
	}

	private void OnProductListReceived()
	{
		RefreshItems();
	}

	private void SpawnAirplane(AirplaneData airplane)
	{
		// The old model is removed and the download view cleared before anything else, so a
		// previous download stops being shown.
		Destroy(_instance);
		_selected = airplane;
		_airplaneDownloadStatus.SelectedAirplane = null;
		HighlightSelected();
		SetupBuyButton(airplane);
		// Unsubscribing first keeps at most one InstantiatePlane subscription, however often the
		// selection changes while downloads are pending.
		App.Bundles.EventFinishedRequest -= InstantiatePlane;
		if (airplane.IsReady)
		{
			_instance = Instantiate(airplane.AirplaneHangar, _spawnPoint.position, _spawnPoint.rotation);
			HangarAirplane hangarAirplane = _instance.GetComponent<HangarAirplane>();
			_hangarCamera.DistanceMax = hangarAirplane.CameraDistanceMax;
			_hangarCamera.DistanceMin = hangarAirplane.CameraDistanceMin;
			_maxSpeedBar.value = hangarAirplane.MaxSpeed;
			_handlingBar.value = hangarAirplane.Handling;
			_weightBar.value = hangarAirplane.Weight;
			_seatsLabel.text = airplane.PassengersCapacity.ToString();
			_infoWindow.SetActive(true);
		}
		else
		{
			_infoWindow.SetActive(false);
			// The model is created later by InstantiatePlane when the bundle finish event reports
			// this airplane's bundle.
			airplane.Request();
			_airplaneDownloadStatus.SelectedAirplane = airplane;
			App.Bundles.EventFinishedRequest += InstantiatePlane;
		}
	}

	private bool DoBundleNamesMatch(string bundle1, string bundle2)
	{
		// Equal names match. A name that differs only by the removed markers does not: "Plane" and
		// "PlaneIap" give false, because trimming one yields the other. "PlaneIap" and "Plane_1"
		// both trim to "Plane" and match.
		if (bundle1 == bundle2)
		{
			return true;
		}
		string trimmed1 = TrimString(bundle1);
		string trimmed2 = TrimString(bundle2);
		if (trimmed1 == bundle2 || trimmed2 == bundle1)
		{
			return false;
		}
		if (TrimString(bundle1) == TrimString(bundle2))
		{
			return true;
		}
		return false;
	}

	private string TrimString(string s)
	{
		// Removes every occurrence of each marker, not just a suffix.
		s = s.Replace("Iap", string.Empty);
		s = s.Replace("_1", string.Empty);
		return s;
	}

	private void InstantiatePlane(string bundleName)
	{
		// The finish event fires for any bundle, so events for other airplanes are ignored and the
		// subscription stays in place.
		if (!DoBundleNamesMatch(bundleName, _selected.name))
		{
			Debug.Log("[BundleTest] Bundle names did not match: " + bundleName + " and " + _selected.name);
			return;
		}
		if (!_selected.IsReady)
		{
			Debug.Log("[BundleTest] Bundle received is not ready");
			return;
		}
		Debug.Log("[BundleTest] Instantiating bundle: " + bundleName);
		SetupBuyButton(_selected);
		// Unsubscribes only after a matching, ready bundle, then builds the model the same way as
		// the ready branch of SpawnAirplane.
		App.Bundles.EventFinishedRequest -= InstantiatePlane;
		_instance = Instantiate(_selected.AirplaneHangar, _spawnPoint.position, _spawnPoint.rotation);
		HangarAirplane hangarAirplane = _instance.GetComponent<HangarAirplane>();
		_hangarCamera.DistanceMax = hangarAirplane.CameraDistanceMax;
		_hangarCamera.DistanceMin = hangarAirplane.CameraDistanceMin;
		_maxSpeedBar.value = hangarAirplane.MaxSpeed;
		_handlingBar.value = hangarAirplane.Handling;
		_weightBar.value = hangarAirplane.Weight;
		_seatsLabel.text = _selected.PassengersCapacity.ToString();
		_infoWindow.SetActive(true);
	}

	private void SetupBuyButton(AirplaneData airplane)
	{
		// Specific-mission airplanes are blocked only when the current mission does not require
		// airplanes.
		bool specificMissionOnly = !_mission.AirplanesRequired && airplane.SpecificMissionOnly;
		bool unsupportedType = (!_mission.SupportsGlider && airplane.IsGlider) || (!_mission.SupportsSeaAirplanes && airplane.IsWater) || (!_mission.SupportsAmphibiusAirplanes && airplane.IsAmphibius);
		// The checks run in priority order. A not-ready airplane hides every button. Then come
		// mission restrictions, owned (equip), lottery-only, and finally buy. Each later branch
		// shows exactly one button.
		if (!airplane.IsReady)
		{
			_specificMissionsButton.SetActive(false);
			_equippedButton.SetActive(false);
			_equipButton.SetActive(false);
			_buyButton.gameObject.SetActive(false);
			_lotteryPrizeButton.SetActive(false);
		}
		else if (specificMissionOnly || unsupportedType)
		{
			_specificMissionsButton.SetActive(true);
			_equippedButton.SetActive(false);
			_equipButton.SetActive(false);
			_buyButton.gameObject.SetActive(false);
			_lotteryPrizeButton.SetActive(false);
			if (unsupportedType)
			{
				// The label names the first region whose entry at index 4 supports this airplane
				// type. With no match, the label keeps its previous text.
				foreach (RegionData region in App.User.Regions)
				{
					MissionData missionData = region[4] as MissionData;
					if ((airplane.IsGlider && missionData.SupportsGlider) || (airplane.IsWater && missionData.SupportsSeaAirplanes) || (airplane.IsAmphibius && missionData.SupportsAmphibiusAirplanes))
					{
						UILabel label = _specificMissionsButton.GetComponentInChildren<UILabel>();
						if (label != null)
						{
							label.text = string.Format(Localization.Get("AirplaneSelectUnlocksOn"), region.Title);
						}
						break;
					}
				}
			}
		}
		else if (App.User.Inventory[airplane].Amount > 0)
		{
			_specificMissionsButton.SetActive(false);
			_equippedButton.SetActive(false);
			_equipButton.SetActive(true);
			_buyButton.gameObject.SetActive(false);
			_lotteryPrizeButton.SetActive(false);
		}
		else if (airplane.LotteryReward && !airplane.CanBuyWithSoftCurrency)
		{
			_specificMissionsButton.SetActive(false);
			_equippedButton.SetActive(false);
			_equipButton.SetActive(false);
			_buyButton.gameObject.SetActive(false);
			_lotteryPrizeButton.SetActive(true);
		}
		else
		{
			_specificMissionsButton.SetActive(false);
			_equippedButton.SetActive(false);
			_equipButton.SetActive(false);
			_buyButton.gameObject.SetActive(true);
			_buyButton.Setup(airplane.StoreItem);
			_lotteryPrizeButton.SetActive(false);
		}
	}

	public void EquipAirplane()
	{
		EquipAndPlay(_selected);
	}

	public void BuyAirplane()
	{
		App.Store.Buy(_selected.StoreItem, delegate(Store.BuyResult result)
		{
			// Unity objects compare equal to null once destroyed, so a purchase that completes
			// after this screen is gone does nothing.
			if (this != null)
			{
				switch (result)
				{
				case Store.BuyResult.Succeeded:
					_buyParticle.Play();
					RefreshItems();
					AnalyticsWrapper.PurchaseItem(_selected.StoreItem);
					// Only purchases without an IAP id are reported as a soft-currency spend.
					if (_selected.StoreItem.IapId == null)
					{
						AnalyticsWrapper.CurrencyVariation("Airplane", _selected.StoreItem, -_selected.StoreItem.SoftCurrencyCost);
					}
					break;
				case Store.BuyResult.FailedNotEnoughCurrency:
				{
					CoinsPopUp screen = _screenController.GetScreen<CoinsPopUp>();
					screen.Show();
					// Subscribed on each show. DeclinedCoinsOffer unsubscribes itself, so it runs
					// once per decline.
					screen.EventCancelled += DeclinedCoinsOffer;
					RefreshItems();
					break;
				}
				case Store.BuyResult.FailedCantBuyApply:
				case Store.BuyResult.FailedIap:
					RefreshItems();
					break;
				}
			}
		});
	}

	private void DeclinedCoinsOffer()
	{
		CoinsPopUp screen = _screenController.GetScreen<CoinsPopUp>();
		screen.EventCancelled -= DeclinedCoinsOffer;
		// Calls the tip by method name after a 0.3 delay, giving the popup time to close.
		Invoke("NoCoinstTip", 0.3f);
	}

	private void NoCoinsRegisters()
	{
		InfoPopupScreen screen = _screenController.GetScreen<InfoPopupScreen>();
		screen.EventButtonPressed -= MoreCoinsPressed;
		screen.EventCancelPressed -= NoCoinsRegisters;
		Invoke("NoCoinstTip", 0.3f);
	}

	private void NoCoinstTip()
	{
		// The persisted counter limits this tip to two showings across sessions.
		int tipCount = PlayerPrefs.GetInt("NoCoinsTipCount", 0);
		if (tipCount < 2)
		{
			PlayerPrefs.SetInt("NoCoinsTipCount", tipCount + 1);
			PlayerPrefs.Save();
			InfoPopupScreen screen = _screenController.GetScreen<InfoPopupScreen>();
			screen.Setup(Localization.Get("PopupTitleInfo"), Localization.Get("PopupEarnCoins"), InfoPopupScreen.PopupButtonGotIt);
			screen.Show();
		}
	}

	private void OnAirplaneSelected(AirplaneData airplane)
	{
		SpawnAirplane(airplane);
	}

	private void OnPress()
	{
		// Any press on a list button stops the sweep for this visit. It may also switch it off for
		// later visits.
		StopAutoScroll();
		DisableAutoScroll();
	}

	private void LateUpdate()
	{
		if (_autoScroll)
		{
			// Ping-pongs between 0 and 1. Time grows by 0.01 per DeltaTime unit, so one sweep
			// takes 100 units. At the end the endpoints are swapped and time resets.
			_listAnchor.horizontalScrollBar.value = Mathf.Lerp(_autoScrollInitial, _autoScrollTarget, _autoScrollTime);
			_autoScrollTime += GameTime.DeltaTime * 0.01f;
			if (_autoScrollTime >= 1f)
			{
				_autoScrollTime = 0f;
				float autoScrollInitial = _autoScrollInitial;
				_autoScrollInitial = _autoScrollTarget;
				_autoScrollTarget = autoScrollInitial;
			}
		}
	}

	public void StartAutoScroll()
	{
		// A missing key counts as on. The sweep starts only when the list is wider than its view.
		bool autoScrollOn = PlayerPrefs.GetInt(StartAutoScrollSaveKey, 1) == 1;
		if (autoScrollOn && _listAnchor.shouldMoveHorizontally)
		{
			_autoScrollTime = 0f;
			_autoScrollInitial = 0f;
			_autoScrollTarget = 1f;
			_autoScroll = true;
		}
	}

	public void StopAutoScroll()
	{
		_autoScroll = false;
	}

	public void DisableAutoScroll()
	{
		bool autoScrollOn = PlayerPrefs.GetInt(StartAutoScrollSaveKey, 1) == 1;
		// The off setting is saved only once Regions.Top.Number is above 0. Before that, each
		// visit starts the sweep again.
		if (autoScrollOn && App.User.Regions.Top.Number > 0)
		{
			PlayerPrefs.SetInt(StartAutoScrollSaveKey, 0);
			PlayerPrefs.Save();
		}
	}

	private void BuildHorizontalList(IEnumerable<AirplaneData> items, ref float pos)
	{
		foreach (AirplaneData item in items)
		{
			// Sea airplanes get no button while SavedObjectives is set. Start's index into the
			// list is not adjusted for them.
			if (App.SavedObjectives != null && item.IsWater)
			{
				continue;
			}
			GameObject itemContainer = InstantiateListItem(ref pos, _listItem, _listAnchor.transform);
			AirplaneButton button = itemContainer.GetComponent<AirplaneButton>();
			if (item == _recommended)
			{
				button.Setup(item, true);
			}
			else
			{
				button.Setup(item, false);
			}
			// The press callback is assigned rather than added, so each button keeps just this one
			// handler.
			button.EventAirplaneSelected += OnAirplaneSelected;
			button.EventPress = OnPress;
		}
	}

	private GameObject InstantiateListItem(ref float pos, GameObject item, Transform parent)
	{
		GameObject itemContainer = Instantiate(item);
		itemContainer.SetActive(true);
		itemContainer.transform.parent = parent;
		itemContainer.transform.localPosition = Vector3.zero;
		itemContainer.transform.localScale = Vector3.one;
		// Scale has just been reset to 1, so the width is the collider width. With width 200,
		// items land at 0, 200, 400 and pos ends at 600.
		float width = itemContainer.GetComponent<BoxCollider2D>().size.x * itemContainer.transform.localScale.x;
		itemContainer.transform.localPosition += new Vector3(pos, 0f, 0f);
		pos += width;
		return itemContainer;
	}

	private void RefreshItems()
	{
		foreach (AirplaneButton airplaneButton in _listAnchor.GetComponentsInChildren<AirplaneButton>())
		{
			airplaneButton.Refresh();
		}
		// Button states depend on ownership and store data, so they are rebuilt after purchases
		// and product-list updates.
		SetupBuyButton(_selected);
	}

	private void HighlightSelected()
	{
		foreach (AirplaneButton airplaneButton in _listAnchor.GetComponentsInChildren<AirplaneButton>())
		{
			airplaneButton.SetSelected(_selected);
		}
	}

	private void EquipAndPlay(AirplaneData airplane)
	{
		MusicContainer.StopMusic();
		App.User.SelectedAirplane = airplane;
		// Saves the chosen airplane before loading the level.
		App.SaveGame(null);
		App.PlayLevel(App.User.Regions.SelectedLevel);
	}
}
