using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Hangar screen. Lists airplanes for the selected mission, spawns the chosen one at _spawnPoint
/// and shows the buy, equip or unlock button that fits it.
/// </summary>
public class AirplaneSelectUIController : UIScreen
{
	public static readonly string StartAutoScrollSaveKey = "StartAutoScrollSaveKey";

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
		_topbar = UnityEngine.Object.FindObjectOfType<TopBarController>();
		_topbar.RegisterBack(TopBarBackPressed);
		_topbar.EventMoreCoinsPressed += MoreCoinsPressed;
		_screenController = UnityEngine.Object.FindObjectOfType<ScreenController>();
		_buyButton.EventButtonPressed += BuyAirplane;
		App.Store.ProductListReceived += OnProductListReceived;
	}

	/// <summary>
	/// List order is built by repeated Insert(0). Mission airplanes end up in reverse order at the
	/// front. For required missions the IAP or non-IAP group is moved ahead of them. The user's
	/// current airplane goes first of all.
	/// </summary>
	private void Start()
	{
		_screenController.ShowScreen<AirplaneSelectUIController>();
		float pos = 0f;
		_mission = (MissionData)App.User.Regions.Selected.SelectedLevel;
		if (_mission.MissionAirplanes.Count() > 0)
		{
			_recommended = _mission.MissionAirplanes[0];
		}
		List<AirplaneData> list;
		if (!_mission.AirplanesRequired)
		{
			list = new List<AirplaneData>(App.User.Inventory.GetItemsData<AirplaneData>());
		}
		else
		{
			list = new List<AirplaneData>(_mission.MissionAirplanes);
		}
		// Config.Default has Enabled true.
		bool enabled = RemoteConfigWrapper.GetIapPlanesFirstConfig(Config.Default).Enabled;
		AirplaneData[] missionAirplanes = _mission.MissionAirplanes;
		foreach (AirplaneData t in missionAirplanes)
		{
			// Removes any copy by UniqueId before inserting, so no airplane appears twice. If
			// there is no copy, Remove gets null and removes nothing.
			list.Remove(list.Find((AirplaneData x) => x.UniqueId == t.UniqueId));
			list.Insert(0, t);
		}
		if (_mission.AirplanesRequired)
		{
			if (enabled)
			{
				missionAirplanes = _mission.MissionAirplanes;
				foreach (AirplaneData t2 in missionAirplanes)
				{
					if (t2.IsIAP)
					{
						list.Remove(list.Find((AirplaneData x) => x.UniqueId == t2.UniqueId));
						list.Insert(0, t2);
					}
				}
			}
			else
			{
				missionAirplanes = _mission.MissionAirplanes;
				foreach (AirplaneData t3 in missionAirplanes)
				{
					if (!t3.IsIAP)
					{
						list.Remove(list.Find((AirplaneData x) => x.UniqueId == t3.UniqueId));
						list.Insert(0, t3);
					}
				}
			}
		}
		AirplaneData airplaneData = list.Find((AirplaneData x) => x.UniqueId == App.User.SelectedAirplane.UniqueId);
		if (airplaneData != null)
		{
			list.Remove(airplaneData);
			list.Insert(0, airplaneData);
		}
		BuildHorizontalList(list, ref pos);
		_listAnchor.ResetPosition();
		// Scroll bar is only set when the content is wider than the view.
		if (_listAnchor.shouldMoveHorizontally)
		{
			_listAnchor.horizontalScrollBar.value = 0f;
		}
		_requiredLabel.SetActive(_mission.AirplanesRequired);
		// Defaults to the first entry, which is the user's current airplane when it was found.
		// Otherwise the first owned mission airplane is spawned. Every mission airplane was
		// inserted above, so IndexOf finds it.
		int index = 0;
		AirplaneData[] missionAirplanes2 = _mission.MissionAirplanes;
		foreach (AirplaneData airplaneData2 in missionAirplanes2)
		{
			if (App.User.Inventory[airplaneData2].Amount > 0)
			{
				index = list.IndexOf(airplaneData2);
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
		// Back is ignored while the info or coins popup is open.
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

	/// <summary>
	/// Order matters. The old instance is destroyed and the download status cleared first, so a
	/// finish event for the previous airplane is not acted on. Unsubscribing before the optional
	/// subscribe keeps InstantiatePlane attached at most once.
	/// </summary>
	private void SpawnAirplane(AirplaneData airplane)
	{
		UnityEngine.Object.Destroy(_instance);
		_selected = airplane;
		_airplaneDownloadStatus.SelectedAirplane = null;
		HighlightSelected();
		SetupBuyButton(airplane);
		App.Bundles.EventFinishedRequest -= InstantiatePlane;
		if (airplane.IsReady)
		{
			_instance = UnityEngine.Object.Instantiate(airplane.AirplaneHangar, _spawnPoint.position, _spawnPoint.rotation);
			HangarAirplane component = _instance.GetComponent<HangarAirplane>();
			_hangarCamera.DistanceMax = component.CameraDistanceMax;
			_hangarCamera.DistanceMin = component.CameraDistanceMin;
			_maxSpeedBar.value = component.MaxSpeed;
			_handlingBar.value = component.Handling;
			_weightBar.value = component.Weight;
			_seatsLabel.text = airplane.PassengersCapacity.ToString();
			_infoWindow.SetActive(true);
		}
		else
		{
			_infoWindow.SetActive(false);
			airplane.Request();
			_airplaneDownloadStatus.SelectedAirplane = airplane;
			App.Bundles.EventFinishedRequest += InstantiatePlane;
		}
	}

	/// <summary>
	/// Equal names match. If trimming one name gives exactly the other, they count as different:
	/// "CubIap" vs "Cub" is false. Otherwise the trimmed forms are compared: "CubIap" vs "Cub_1" is
	/// true.
	/// </summary>
	private bool DoBundleNamesMatch(string bundle1, string bundle2)
	{
		if (bundle1 == bundle2)
		{
			return true;
		}
		string a = TrimString(bundle1);
		string b = TrimString(bundle2);
		if (a == bundle2 || b == bundle1)
		{
			return false;
		}
		if (TrimString(bundle1) == TrimString(bundle2))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Removes every occurrence of these substrings, not only a suffix.
	/// </summary>
	private string TrimString(string s)
	{
		s = s.Replace("Iap", string.Empty);
		s = s.Replace("_1", string.Empty);
		return s;
	}

	/// <summary>
	/// Raised for any finished bundle, so it ignores bundles that are not the selected airplane's.
	/// It detaches only after instantiating.
	/// </summary>
	private void InstantiatePlane(string bundleName)
	{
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
		App.Bundles.EventFinishedRequest -= InstantiatePlane;
		_instance = UnityEngine.Object.Instantiate(_selected.AirplaneHangar, _spawnPoint.position, _spawnPoint.rotation);
		HangarAirplane component = _instance.GetComponent<HangarAirplane>();
		_hangarCamera.DistanceMax = component.CameraDistanceMax;
		_hangarCamera.DistanceMin = component.CameraDistanceMin;
		_maxSpeedBar.value = component.MaxSpeed;
		_handlingBar.value = component.Handling;
		_weightBar.value = component.Weight;
		_seatsLabel.text = _selected.PassengersCapacity.ToString();
		_infoWindow.SetActive(true);
	}

	/// <summary>
	/// Precedence: not ready hides every button, then restricted, owned, lottery prize, and finally
	/// buy. At most one button is shown.
	/// </summary>
	private void SetupBuyButton(AirplaneData airplane)
	{
		bool flag = !_mission.AirplanesRequired && airplane.SpecificMissionOnly;
		bool flag2 = (!_mission.SupportsGlider && airplane.IsGlider) || (!_mission.SupportsSeaAirplanes && airplane.IsWater) || (!_mission.SupportsAmphibiusAirplanes && airplane.IsAmphibius);
		if (!airplane.IsReady)
		{
			_specificMissionsButton.SetActive(false);
			_equippedButton.SetActive(false);
			_equipButton.SetActive(false);
			_buyButton.gameObject.SetActive(false);
			_lotteryPrizeButton.SetActive(false);
		}
		else if (flag || flag2)
		{
			_specificMissionsButton.SetActive(true);
			_equippedButton.SetActive(false);
			_equipButton.SetActive(false);
			_buyButton.gameObject.SetActive(false);
			_lotteryPrizeButton.SetActive(false);
			if (flag2)
			{
				// Uses the mission at index 4 of each region. The first region whose mission
				// supports this airplane type names the label. If none does, the label keeps its
				// previous text.
				foreach (RegionData item in App.User.Regions)
				{
					MissionData missionData = item[4] as MissionData;
					if ((airplane.IsGlider && missionData.SupportsGlider) || (airplane.IsWater && missionData.SupportsSeaAirplanes) || (airplane.IsAmphibius && missionData.SupportsAmphibiusAirplanes))
					{
						UILabel componentInChildren = _specificMissionsButton.GetComponentInChildren<UILabel>();
						if (componentInChildren != null)
						{
							componentInChildren.text = string.Format(Localization.Get("AirplaneSelectUnlocksOn"), item.Title);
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
			StoreItem storeItem = airplane.StoreItem;
			_buyButton.Setup(storeItem);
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
			// The purchase callback can arrive after this screen is destroyed; Unity's == reports
			// a destroyed object as null.
			if (!(this == null))
			{
				switch (result)
				{
				case Store.BuyResult.Succeeded:
					_buyParticle.Play();
					RefreshItems();
					AnalyticsWrapper.PurchaseItem(_selected.StoreItem);
					// No IapId means a soft-currency purchase, logged as a negative currency
					// change.
					if (_selected.StoreItem.IapId == null)
					{
						AnalyticsWrapper.CurrencyVariation("Airplane", _selected.StoreItem, -_selected.StoreItem.SoftCurrencyCost);
					}
					break;
				case Store.BuyResult.FailedNotEnoughCurrency:
				{
					CoinsPopUp screen = _screenController.GetScreen<CoinsPopUp>();
					screen.Show();
					// DeclinedCoinsOffer removes this handler itself, so each failed purchase adds
					// only one.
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
		// Invoked by name, so the string must match the method name exactly. Delayed 0.3 s after
		// the popup closes.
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
		int @int = PlayerPrefs.GetInt("NoCoinsTipCount", 0);
		// The count is persisted, so the tip is shown at most twice on this device.
		if (@int < 2)
		{
			PlayerPrefs.SetInt("NoCoinsTipCount", @int + 1);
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
		StopAutoScroll();
		DisableAutoScroll();
	}

	private void LateUpdate()
	{
		if (_autoScroll)
		{
			_listAnchor.horizontalScrollBar.value = Mathf.Lerp(_autoScrollInitial, _autoScrollTarget, _autoScrollTime);
			// At 0.01 per unit of GameTime.DeltaTime, one sweep takes 100 seconds of game time. At
			// 1 the ends swap, so the list ping-pongs.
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
		// The key defaults to 1, so auto-scroll runs until DisableAutoScroll stores 0.
		bool flag = PlayerPrefs.GetInt(StartAutoScrollSaveKey, 1) == 1;
		if (flag && _listAnchor.shouldMoveHorizontally)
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
		bool flag = PlayerPrefs.GetInt(StartAutoScrollSaveKey, 1) == 1;
		// Saved only once App.User.Regions.Top.Number is above 0. Before that, auto-scroll starts
		// again on every visit.
		if (flag && App.User.Regions.Top.Number > 0)
		{
			PlayerPrefs.SetInt(StartAutoScrollSaveKey, 0);
			PlayerPrefs.Save();
		}
	}

	private void BuildHorizontalList(IEnumerable<AirplaneData> items, ref float pos)
	{
		foreach (AirplaneData item in items)
		{
			// Skipped items stay in the list passed to SpawnAirplane, so list indices can differ
			// from button order.
			if (App.SavedObjectives != null && item.IsWater)
			{
				continue;
			}
			GameObject gameObject = InstantiateListItem(ref pos, _listItem, _listAnchor.transform);
			AirplaneButton component = gameObject.GetComponent<AirplaneButton>();
			if (item == _recommended)
			{
				component.Setup(item, true);
			}
			else
			{
				component.Setup(item, false);
			}
			component.EventAirplaneSelected += OnAirplaneSelected;
			component.EventPress = OnPress;
		}
	}

	private GameObject InstantiateListItem(ref float pos, GameObject item, Transform parent)
	{
		GameObject gameObject = UnityEngine.Object.Instantiate(item);
		gameObject.SetActive(true);
		gameObject.transform.parent = parent;
		gameObject.transform.localPosition = Vector3.zero;
		gameObject.transform.localScale = Vector3.one;
		// Uses the collider width at scale 1. With a width of 200, items sit at 0, 200, 400 and so
		// on.
		float num = gameObject.GetComponent<BoxCollider2D>().size.x * gameObject.transform.localScale.x;
		gameObject.transform.localPosition += new Vector3(pos, 0f, 0f);
		pos += num;
		return gameObject;
	}

	/// <summary>
	/// Called after purchases, store product updates and plane packs, so ownership and prices are
	/// re-read.
	/// </summary>
	private void RefreshItems()
	{
		AirplaneButton[] componentsInChildren = _listAnchor.GetComponentsInChildren<AirplaneButton>();
		foreach (AirplaneButton airplaneButton in componentsInChildren)
		{
			airplaneButton.Refresh();
		}
		SetupBuyButton(_selected);
	}

	private void HighlightSelected()
	{
		AirplaneButton[] componentsInChildren = _listAnchor.GetComponentsInChildren<AirplaneButton>();
		foreach (AirplaneButton airplaneButton in componentsInChildren)
		{
			airplaneButton.SetSelected(_selected);
		}
	}

	private void EquipAndPlay(AirplaneData airplane)
	{
		// The airplane is stored and saved before the level loads, so the level sees the new
		// choice.
		MusicContainer.StopMusic();
		App.User.SelectedAirplane = airplane;
		App.SaveGame(null);
		App.PlayLevel(App.User.Regions.SelectedLevel);
	}
}
