/*
 * Builds a horizontally scrolling list with one item per visible region, scrolls it to a starting
 * region, and drives first-run tips, region-unlock effects and the automatic popups shown on
 * arrival. Awake unlocks any regions the player now qualifies for and builds the list into the
 * regions map. It then schedules AutoScroll and ShowAppRate through Invoke, and ScrollFinished
 * runs each time centring ends. OnEnable and OnDisable pair the top bar handlers, and OnEnable
 * also grants the daily lottery ticket. Popups requested while the lottery screen is open wait for
 * its close event and then unsubscribe themselves.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using BRIBEVEL;
using BRIBEVEL.Modules;


public class MissionSelectController : UIScreen {

	#region Static Fields

	/// <summary>
	/// Set to 1 in PlayerPrefs the first time the starter pack is shown automatically, so
	/// AutoShowStarterPack fires at most once while that preference stays set.
	/// </summary>
	public static readonly string StarterPackDisplayedSaveKey = "StarterPackDisplayed";
	public static readonly string RouletteDisplayedSaveKey1 = "Roulette1Displayed";
	public static readonly string RouletteDisplayedSaveKey2 = "Roulette2Displayed";

	#endregion

	#region Inspector Fields

	[SerializeField]
	private GameObject _listItem;

	[SerializeField]
	private GameObject _ComingSoonlistItem;

	[SerializeField]
	private UIScrollView _listAnchor;

	#endregion

	#region Object Lifecycle

	/// <summary>
	/// Runs before OnEnable, which uses topBar without a null check and so needs it assigned here.
	/// Unlocks are applied before BuildList so each list item is set up from the updated region
	/// state. AutoScroll is delayed 0.1 seconds, so it runs after the list exists.
	/// </summary>
	private void Awake() {
		topBar = FindObjectOfType<TopBarController>();		
		CheckRegionUnlocked();
		TipSystemManager.Enabled = true;
		Invoke("ShowAppRate", 1f);
		BuildList();
		// ScrollFinished runs whenever a centring animation completes, after AutoScroll as well as
		// after Next or Previous.
		_listAnchor.GetComponent<UICenterOnChild>().onFinished += ScrollFinished;
		Invoke("AutoScroll", 0.1f);
		App.SavedObjectives = null;
	}

	private void Start() {
		var controller = GetComponentInParent<ScreenController>();
		controller.ShowScreen<MissionSelectController>();
		MusicContainer.PlayMusic();
		// BuildList left the scroll view disabled, and it is turned back on here.
		_listAnchor.enabled = true;
		CloudSaveUI.PopupScreenController = controller;
		CloudSaveUI.CheckCloudProgress();
	}

	private void OnDisable() {
		// Removes each handler that OnEnable registered, so a disabled screen no longer reacts to
		// top bar presses.
		if (topBar != null) {
			topBar.UnregisterBack(TopBarBackPressed);
			topBar.EventMoreCoinsPressed -= MoreCoinsPressed;
			topBar.UnregisterLottery(ShowLottery);
			topBar.UnregisterSpecialPack(ShowStarterPackScreen);
		}
	}

	private void OnEnable() {
		// Grants one lottery ticket once the validated clock reaches LotteryRewardDate, then moves
		// that date to 24 hours after the current time. A player returning after three days
		// therefore gets one ticket, not three.
		if (AppDateTime.Validated) {
			DateTime now = AppDateTime.UtcNow;
			DateTime lastTime = App.User.LotteryRewardDate;
			if (now >= lastTime) {
				App.User.LotteryTickets++;
				lastTime = now.AddDays(1);
				App.User.LotteryRewardDate = lastTime;
				App.SaveGame();
			}
		}

		topBar.RegisterBack(TopBarBackPressed);
		topBar.EventMoreCoinsPressed += MoreCoinsPressed;
		topBar.RegisterLottery(ShowLottery);
		// The special pack button is registered together with whether the starter pack can be
		// shown right now.
		topBar.RegisterSpecialPack(ShowStarterPackScreen, CanShowStarterPackScreen());
	}

	#endregion

	#region Public Methods

	/// <summary>
	/// Free flight needs both an unlocked region and enough total stars. With
	/// FreeFlight.StarsNeeded at 30 and 29 stars, the tap does nothing.
	/// </summary>
	public void OnFreeflightSelected(MissionData freeflightMission) 
	{
		if (freeflightMission.Region.IsUnlocked && App.User.TotalStars() >= freeflightMission.Region.FreeFlight.StarsNeeded) 
		{
			App.User.Regions.Selected = freeflightMission.Region;
			App.User.Regions.SelectedLevel = freeflightMission;
			App.GotoAirplaneSelect();
		}
	}
	#endregion

	#region Private Methods

	private void BuildList() {
		// A fresh map is made on each build, keyed by region. Dictionary.Add in
		// BuildHorizontalList throws if the same region is listed twice.
		regions = new Dictionary<RegionData, Transform>();
		_listAnchor.enabled = false;

		float pos = 0f;
		BuildHorizontalList(App.User.Regions, ref pos);

		// There is one scrollbar step per region item, plus one for the optional coming-soon item.
		// For example, 5 visible regions and a coming-soon item give 6 steps.
		_listAnchor.horizontalScrollBar.numberOfSteps = regions.Count + (_ComingSoonlistItem != null ? 1 : 0);
	}

	/// <summary>
	/// Returns false when the region has no list item, since hidden regions are never added, which
	/// lets AutoScroll fall back.
	/// </summary>
	private bool ScrollToRegion(RegionData region, bool instant = false) {
		Transform t;
		if (!regions.TryGetValue(region, out t)) {
			return false;
		}
		if (instant) {
			Vector3 pos = t.localPosition;
			// Moves the content by the item's offset negated, so an item at x 2048 with scale 1
			// shifts the view by -2048 and is brought into view at once; CenterOn then settles it
			// on the centre.
			pos.x = -pos.x * t.localScale.x;
			pos.y = 0;
			pos.z = 0;
			_listAnchor.MoveRelative(pos);
			_listAnchor.GetComponent<UICenterOnChild>().CenterOn(t);
		} else {
			_listAnchor.GetComponent<UICenterOnChild>().CenterOn(t);
		}

		return true;
	}

	private void AutoScroll() {
		// Prefers App.InitialRegion, but uses the player's top region when none is set or it has
		// no list item.
		if (App.InitialRegion != null) {
			if (!ScrollToRegion(App.InitialRegion, true)) {
				ScrollToRegion(App.User.Regions.Top, true);
			}
		} else {
			ScrollToRegion(App.User.Regions.Top, true);
		}
	}

	private void ScrollFinished() {
		// Always checks the top region, whichever item was actually centred.
		RegionData region = App.User.Regions.Top;
        // Reads 0 until this region's unlock effect has been shown; the key is set to 1 below when
        // the effect plays.
        bool showUnlockFeedback = PlayerPrefs.GetInt("regionUnlocked" + region.Number, 0) == 0;

        if (App.User.Regions.Top.Number == 0)
        {
            TipSystemManager.ShowTip("StartMission", 0.2f);

            if (App.User.Regions.Top.Levels.GetCompletedCount() >= 3)
            {
                TipSystemManager.ShowTip("FirstSpecialMission", 0.2f);
            }
        }

        // Marks the LandMission tip done once the level at index 1 of region 1 is completed, so
        // the check that follows doesn't show it.
        if(App.User.Regions[1][1].IsCompleted)
            TipSystemManager.GetTip("LandMission").TipDone();

        // While the LandMission tip is pending on region 1, scrolling is switched off. The tip
        // waits 2.5 seconds when the unlock effect is also about to play, and 0.2 seconds
        // otherwise.
        if (App.User.Regions.Top.Number == 1 && !TipSystemManager.IsTipDone("LandMission"))
        {
            ScrollActive(false);
            TipSystemManager.ShowTip("LandMission", showUnlockFeedback ? 2.5f : 0.2f);
        }

        // Region 0 never plays the unlock effect; every other region plays it once, remembered per
        // region number.
        if (region.Number > 0 && region.IsUnlocked && showUnlockFeedback) {
            PlayerPrefs.SetInt("regionUnlocked" + region.Number, 1);

            Transform regionObject;
            if (regions.TryGetValue(region, out regionObject)) {
                MissionButtonsListItem listItem = regionObject.GetComponent<MissionButtonsListItem>();
                listItem.ShowUnlockFeedback();
            }
        }
    }
    
    public void Next() {
        ScrollRegion(true);
    }

    public void Previous() {
        ScrollRegion(false);
    }

    /// <summary>
    /// Steps from the centred item to its neighbour among the MissionButtonsListItem children. At
    /// either end, or when the centred object isn't one of them, nothing moves.
    /// </summary>
    private void ScrollRegion(bool next) {
        if (scrollDisabled) {
            return;
        }

        UICenterOnChild centerOnChild = _listAnchor.GetComponent<UICenterOnChild>();
        MissionButtonsListItem[] children = _listAnchor.GetComponentsInChildren<MissionButtonsListItem>();
        for (int i = 0; i < children.Length; i++) {
            if (children[i].gameObject == centerOnChild.centeredObject) {
                if (next) {
                    if (i < children.Length - 1) {
                        centerOnChild.CenterOn(children[i + 1].transform);
                    }
                } else {
                    if (i > 0) {
                        centerOnChild.CenterOn(children[i - 1].transform);
                    }
                }
                break;
            }
        }
    }

    private void ScrollActive(bool active)
    {
        // scrollDisabled blocks Next and Previous, while the scroll view component itself is
        // disabled as well.
        scrollDisabled = !active;
        _listAnchor.enabled = active;
    }

	/// <summary>
	/// A region with LevelRequiredToUnlock unlocks only when that level is completed, whatever the
	/// star count. Any other region unlocks when total stars reach StarsNeeded, so 12 stars unlock
	/// a region needing 12. The game is saved once, and only if something was unlocked.
	/// </summary>
	private void CheckRegionUnlocked() {
		int stars = App.User.TotalStars();
		bool modified = false;
		foreach (RegionData region in App.User.Regions) {
			if (region.LevelRequiredToUnlock != null) {
				if(!region.IsUnlocked && region.LevelRequiredToUnlock.IsCompleted) {
					region.Unlock();
					modified = true;
				}
			}
			else if (stars >= region.StarsNeeded && !region.IsUnlocked) {
				region.Unlock();
				modified = true;
			}
		}

		if (modified) {
			App.SaveGame();
		}
	}

	/// <summary>
	/// Back returns home only when no info popup, mission briefing or lottery screen sits on top.
	/// </summary>
	private void TopBarBackPressed() {
	    var controller = GetComponentInParent<ScreenController>();

		if(controller.GetScreen<InfoPopupScreen>().IsActive()){
			// Info Popup deactivates background and don't need to exit to main menu
			return;
		}

		var briefing = controller.GetScreen<MissionBriefingController>();
		if (briefing != null && briefing.IsActive())
		{
			// The mission briefing "passes behind" the region selector
			return;
		}

		var lottery = controller.GetScreen<LotteryScreen>();
		if (lottery != null && lottery.IsActive())
		{
			// The lottery "passes behind" the region selector
			return;
		}

		if (gameObject.activeInHierarchy) {
			App.GotoHome();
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

	/// <summary>
	/// Lays regions out left to right in list order, skipping hidden ones; pos carries the running
	/// x offset between InstantiateListItem calls.
	/// </summary>
	private void BuildHorizontalList(User.RegionList items, ref float pos) {
		foreach (RegionData item in items) {
			if (!item.Hidden) {
				GameObject itemContainer = InstantiateListItem(ref pos, _listItem, _listAnchor.transform);
				MissionButtonsListItem listItem = itemContainer.GetComponent<MissionButtonsListItem>();
				listItem.Setup(item);
				listItem.EventFreeFlightSelected += OnFreeflightSelected;				
				regions.Add(item, itemContainer.transform);

                if (item.Number == 0)
                {
                    // The tip objects are moved under the region 0 and region 1 items so that they
                    // scroll with them. The casts require these tips to be ObjectEnablerTip.
                    GameObject popup = ((ObjectEnablerTip)TipSystemManager.GetTip("StartMission")).TipObject;
                    popup.transform.parent = itemContainer.transform;
                    popup.transform.localPosition = Vector3.zero;

                    GameObject popup2 = ((ObjectEnablerTip)TipSystemManager.GetTip("FirstSpecialMission")).TipObject;
                    popup2.transform.parent = itemContainer.transform;
                    popup2.transform.localPosition = new Vector3(269f, -230f, 0f);
                }
                else if (item.Number == 1)
                {
                    GameObject popup = ((ObjectEnablerTip)TipSystemManager.GetTip("LandMission")).TipObject;
                    popup.transform.parent = itemContainer.transform;
                    popup.transform.localPosition = Vector3.zero;
                }
            }
        }

		// The optional coming-soon item goes last and is not added to regions.
		if (_ComingSoonlistItem != null) {
			InstantiateListItem(ref pos, _ComingSoonlistItem, _listAnchor.transform);
		}
	}

	/// <summary>
	/// Places a copy at the current offset and advances pos by its collider width times its scale.
	/// Scale is reset to one first, so with 1024-wide colliders the items land at 0, 1024 and 2048.
	/// </summary>
	private GameObject InstantiateListItem(ref float pos, GameObject item, Transform parent) {
		GameObject itemContainer = Instantiate(item);
		itemContainer.SetActive(true);
		itemContainer.transform.parent = parent;
		itemContainer.transform.localPosition = Vector3.zero;
		itemContainer.transform.localScale = Vector3.one;
		float add = itemContainer.GetComponent<BoxCollider2D>().size.x * itemContainer.transform.localScale.x;
		itemContainer.transform.localPosition += new Vector3(pos, 0f, 0f);
		pos += add;

		return itemContainer;
	}

	/// <summary>
	/// Runs one second after Awake and shows at most one thing. The order is the review prompt,
	/// then the starter pack, roulette or one-time offer, and only when none of these applies, an
	/// interstitial. The level is 10 times the top region number plus the top level number, so
	/// region 2, level 3 gives 23.
	/// </summary>
	private void ShowAppRate()
	{
		// calculate current level
		int topLevel = 10 * App.User.Regions.Top.Number + App.User.Regions.Top.Levels.Top.Number;

		var controller = GetComponentInParent<ScreenController>();
		var lottery = controller.GetScreen<LotteryScreen>();
		// Nothing is prompted while the lottery is open.
		if (lottery.IsActive())
		{
			return;
		}

		// normal behaviour if lottery is not active
		var infoPop = controller.GetScreen<InfoPopupScreen>();
		var appRate = new AppRatingPopup(infoPop);
		// Evaluated by AppRater, this needs both the level and the star minimum from remote
		// config, with AppRaterConfig.Default (level 0, 6 stars) passed as the fallback.
		Func<bool> canAskForReview = () =>
		{
			AppRaterConfig cfg = RemoteConfigWrapper.GetAppRaterConfig(AppRaterConfig.Default);
			Debug.Log("--> Req: lvl: " + topLevel + " / " + cfg.MinimumLevel + "; star: " + App.User.TotalStars() + " / " + cfg.MinimumStars);
			return topLevel >= cfg.MinimumLevel && App.User.TotalStars() >= cfg.MinimumStars;
		};

        // Priority: AppRater, StarterPack, Roulette, OneTimeOffer, Interstitial...
        if (!AppRater.AskForReview(appRate, canAskForReview) && !AutoShowStarterPack() && !AutoShowRoulette() && !AutoShowOneTimeOffer())
        {
            // When ShowAds is off it is only switched on here, so an interstitial appears from the
            // next visit that reaches this branch.
            if (!App.ShowAds)
            {
                App.ShowAds = true;
            }
            else
            {
                App.Ads.ShowInterstitial("MissionSelect");
            }
        }
	}
    
    /// <summary>
    /// Fires only beyond region 0, when planes are available and the saved RouletteCount exceeds
    /// the manager's count, for example 4 against 3. The saved count is then reset to 0 and the
    /// screen opened through Invoke.
    /// </summary>
    public bool AutoShowRoulette()
    {
        var discountStore = GetComponentInParent<ScreenController>().GetScreen<DiscountStoreScreen>();
        if (!discountStore.PlanesAvailable())
        {
            return false;
        }

        if (App.User.Regions.Top.Number > 0)
        {
            int savedKeyVaue = PlayerPrefs.GetInt("RouletteCount", 0);
            int rouletteCount = App.RouletteManager.RouletteCount;

            if (savedKeyVaue > rouletteCount) {

                PlayerPrefs.SetInt("RouletteCount", 0);
                Invoke("ShowRouletteScreen", 0f);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Works like AutoShowRoulette using the OneTimeOfferCount key, and it also needs FindOffer to
    /// pick an offer.
    /// </summary>
    public bool AutoShowOneTimeOffer()
    {
        if (App.User.Regions.Top.Number > 0)
        {
            int savedKeyVaue = PlayerPrefs.GetInt("OneTimeOfferCount", 0);
            int oneTimeOfferCount = App.OneTimeOfferManager.OneTimeOfferCount;

            if (savedKeyVaue > oneTimeOfferCount && GetComponentInParent<ScreenController>().GetScreen<OneTimeOfferScreen>().FindOffer())
            {
                PlayerPrefs.SetInt("OneTimeOfferCount", 0);
                Invoke("ShowOntTimeOfferScreen", 0f);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Shown once beyond region 0. The key is set before the show delayed by 1.5 seconds, so the
    /// pack counts as displayed even if that show later returns early.
    /// </summary>
    private bool AutoShowStarterPack()
    {
        bool wasDisplayed = PlayerPrefs.GetInt(StarterPackDisplayedSaveKey, 0) == 1;
        if (App.User.Regions.Top.Number > 0 && !wasDisplayed)
        {
            PlayerPrefs.SetInt(StarterPackDisplayedSaveKey, 1);
            Invoke("ShowStarterPackScreen", 1.5f);
            return true;
        }
        return false;
    }

    /// <summary>
    /// While the lottery is open, the show is retried from the lottery's close event. The final -=
    /// removes that retry so later closes don't reopen the offer. FindOffer runs again before
    /// showing.
    /// </summary>
    private void ShowOntTimeOfferScreen()
    {
        var controller = GetComponentInParent<ScreenController>();
        var lottery = controller.GetScreen<LotteryScreen>();
        if (lottery.IsActive())
        {
            lottery.EventLotteryClosed += ShowOntTimeOfferScreen;
            return;
        }

        if (controller.GetScreen<OneTimeOfferScreen>().FindOffer())
        {
            controller.ShowScreen<OneTimeOfferScreen>();
        }

        lottery.EventLotteryClosed -= ShowOntTimeOfferScreen;
    }

    /// <summary>
    /// Uses the same retry-on-lottery-close pattern as ShowOntTimeOfferScreen, rechecking plane
    /// availability before opening the roulette.
    /// </summary>
    private void ShowRouletteScreen()
    {
        var controller = GetComponentInParent<ScreenController>();
        var lottery = controller.GetScreen<LotteryScreen>();
        if (lottery.IsActive())
        {
            lottery.EventLotteryClosed += ShowRouletteScreen;
            return;
        }

        if (controller.GetScreen<DiscountStoreScreen>().PlanesAvailable())
        {
            controller.ShowScreen<RouletteScreen>();
        }

        lottery.EventLotteryClosed -= ShowRouletteScreen;
    }

    /// <summary>
    /// Also serves as the top bar special pack handler. The -= before += keeps a single
    /// SpecialPackBought subscription however often the pack is shown.
    /// </summary>
    private void ShowStarterPackScreen()
    {
        var controller = GetComponentInParent<ScreenController>();
        var lottery = controller.GetScreen<LotteryScreen>();
        if (lottery.IsActive())
        {
            lottery.EventLotteryClosed += ShowStarterPackScreen;
            return;
        }

        if (!CanShowStarterPackScreen())
        {
            lottery.EventLotteryClosed -= ShowStarterPackScreen;
            return;
        }

        var starterPack = findStarterPackScreen();
        starterPack.Show();
        starterPack.EventBoughtPack -= SpecialPackBought;
        starterPack.EventBoughtPack += SpecialPackBought;

        lottery.EventLotteryClosed -= ShowStarterPackScreen;
    }

    private void ShowLottery()
    {
        var controller = GetComponentInParent<ScreenController>();
        var lottery = controller.GetScreen<LotteryScreen>();
        lottery.Show();
    }

    private void SpecialPackBought()
    {
        topBar.RegisterBoughtStarterPack();
    }

    /// <summary>
    /// Returns false when no StarterPackScreen is found.
    /// </summary>
    private bool CanShowStarterPackScreen()
    {
        var starterPack = findStarterPackScreen();
        if (starterPack != null)
        {
            return starterPack.CanShow;
        }
        return false;
    }

    // ScreenController.GetScreen<>() is an expensive method
    private StarterPackScreen findStarterPackScreen()
    {
        if(_starterPackScreen == null)
        {
            _starterPackScreen = GetComponentInParent<ScreenController>().GetScreen<StarterPackScreen>();
        }
        return _starterPackScreen;
    }

	#endregion

	#region Private Fields

	/// <summary>
	/// Holds the fallback thresholds for the review prompt, passed to RemoteConfigWrapper.
	/// </summary>
	private class AppRaterConfig
	{
		public static readonly AppRaterConfig Default = new AppRaterConfig();

		public int MinimumLevel = 0;
		public int MinimumStars = 6;
	}

	private TopBarController topBar;
	private bool started = false;
	private Dictionary<RegionData, Transform> regions;
	private bool scrollDisabled = false;
	/// <summary>
	/// Cached by findStarterPackScreen; it stays null, and is looked up again on each call, while
	/// no screen is found.
	/// </summary>
	private StarterPackScreen _starterPackScreen;

	#endregion
}
