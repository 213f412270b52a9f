/*
 * Drives the game through its menus, with scenes built by MenuScenes. MenuTest installs
 * MenuScenes.Build as the host's scene hook before booting. Its helpers load scenes, step frames,
 * restart with the saved data kept, and leave the scene before teardown. Each MenuTests case walks
 * one flow through controller methods, top-bar calls or simulated clicks. It then checks active
 * screens, label texts, the active scene name and the user's state, and most cases end by
 * asserting that the host recorded no exceptions. A few cases stand alone, building a camera or an
 * animated object by hand.
 */
using System.Collections;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
	// Runs the game into its menu scenes, built by MenuScenes through the scene hook.
	public abstract class MenuTest : GameTest
	{
		// Boots into the home scene and runs until its objects have started.
		protected void Home()
		{
			// The hook must be set before Boot so that the first scene load is built by
			// MenuScenes.
			UnityHost.SceneBuilder = MenuScenes.Build;
			Boot();
			UnityHost.RunFrames(2);
		}

		// Loads a scene the way the game does and runs until its objects have started.
		protected static void Go(System.Action load)
		{
			load();
			UnityHost.RunFrames(2);
		}

		protected static T Find<T>() where T : Object { return Object.FindObjectOfType<T>(); }

		protected static AirplaneData Airplane(string name) { return Resources.Load<AirplaneData>("Data/Airplanes/" + name); }

		// Leaves the scene while App is there for the objects that go with it (at a real quit App stops first).
		protected static void Leave()
		{
			// "None" matches no menu scene, so MenuScenes.Build adds nothing and the step only
			// tears down the old scene.
			SceneManager.LoadScene("None");
			UnityHost.Step();
		}

		// The player quits (PlayerPrefs are saved) and starts the game again.
		protected void RebootHome()
		{
			// The order matters: the scene is left while App still exists, the host quits and
			// resets, and the game statics are cleared. The data path is then set back to DataPath
			// so the restarted game uses the same save folder before Home boots again.
			Leave();
			UnityHost.Quit();
			UnityHost.Reset();
			ForgetGameStatics();
			UnityHost.PersistentDataPath = DataPath;
			Home();
		}

		/// <summary>
		/// Skips inactive children by default, so the inactive list templates are not counted.
		/// </summary>
		protected static T[] Items<T>(Component list) where T : Component { return list.GetComponentsInChildren<T>(); }

		public override void Dispose()
		{
			// Leaves the scene first so its objects go while App is still present, then runs the
			// base teardown, then clears the game statics for the next test.
			Leave();
			base.Dispose();
			ForgetGameStatics();
		}
	}

	public class MenuTests : MenuTest
	{
		[Fact]
		public void J4_HangarHome()
		{
			Home();
			var home = Find<HomeUIController>();
			var popup = MenuScenes.Screen<InfoPopupScreen>();

			Assert.NotNull(Find<HangarAirplane>());
			Assert.True(MenuScenes.Screen<HangarScreen>().IsActive());
			// The once-only home tip is visible on a first run.
			Assert.True(((ObjectEnablerTip)TipSystemManager.GetTip("TapToPlayAndroid")).TipObject.activeSelf);

			home.Options();
			Assert.True(MenuScenes.Screen<OptionsScreen>().IsActive());
			MenuScenes.TopBar.BackPressed();
			Assert.True(MenuScenes.Screen<HangarScreen>().IsActive());
			home.News();
			Assert.True(MenuScenes.Screen<NewsScreen>().IsActive());
			MenuScenes.TopBar.BackPressed();
			home.AirplaneSelect();
			Assert.True(SceneKit.Get<GameObject>(MenuScenes.Screen<StoreBoxScreen>(), "_packagesGroup").activeSelf);
			MenuScenes.TopBar.BackPressed();
			Assert.True(MenuScenes.Screen<HangarScreen>().IsActive());

			// A click on the home controller's object opens the info popup, and cancelling it
			// requests an application quit.
			UnityHost.ClickUI(home.gameObject);
			Assert.True(popup.IsActive());
			popup.CancelPressed();
			Assert.True(Application.QuitRequested);

			// With no mission won, mission select loads the first mission scene directly, with the
			// Cub selected.
			home.MissionSelect();
			UnityHost.Step();
			Assert.Equal("Mission_R0M0", SceneManager.GetActiveScene().name);
			Assert.Equal("cub", App.User.SelectedAirplane.UniqueId);

			// After region 0's first mission is won, the same call lands on ModeSelect instead.
			App.User.Regions[0][0].Win(true, false, false);
			Go(App.GotoHome);
			Find<HomeUIController>().MissionSelect();
			UnityHost.RunFrames(2);
			Assert.Equal("ModeSelect", SceneManager.GetActiveScene().name);
			Assert.Empty(UnityHost.Exceptions);
		}

		[Fact]
		public void J5_Options()
		{
			Home();
			Find<HomeUIController>().Options();
			UnityHost.Step();
			var options = MenuScenes.Screen<OptionsScreen>();
			var music = SceneKit.Get<UIToggle>(options, "_musicToggle");

			// Turning audio off also disables the music toggle and clears its value.
			UnityHost.ClickUI(SceneKit.Get<UIToggle>(options, "_audioToggle").gameObject);
			Assert.False(App.AudioEnabled);
			Assert.False(music.enabled);
			Assert.False(music.value);
			MenuScenes.TopBar.BackPressed();
			Find<HomeUIController>().Options();
			// Turning audio back on restores music. Clicking the music toggle then turns off only
			// music.
			UnityHost.ClickUI(SceneKit.Get<UIToggle>(options, "_audioToggle").gameObject);
			Assert.True(App.MusicEnabled && music.value);
			UnityHost.ClickUI(music.gameObject);
			Assert.True(App.AudioEnabled);
			Assert.False(App.MusicEnabled);
			options.SetControlSimulation();
			// Restoring purchases here must not grant the Mustang.
			options.RestorePurchasesPressed();
			Assert.False(App.User.Inventory.Contains(Airplane("Mustang")));
			Assert.Equal("V1.4.2(318)", SceneKit.Get<UILabel>(options, "_version").text);

			// Each press flips the sign-in state and switches the label between LOG OUT and LOG
			// IN.
			options.SocialButtonPress();
			Assert.True(App.SocialInteractor.IsAuthenticated);
			Assert.Equal("LOG OUT", SceneKit.Get<UILabel>(options, "_googlePlayLabel").text);
			options.SocialButtonPress();
			Assert.False(App.SocialInteractor.IsAuthenticated);
			Assert.Equal("LOG IN", SceneKit.Get<UILabel>(options, "_googlePlayLabel").text);

			MenuScenes.TopBar.BackPressed();
			Assert.True(MenuScenes.Screen<HangarScreen>().IsActive());
			// After a restart, music stays off and the non-arcade control type set by
			// SetControlSimulation still holds.
			RebootHome();
			Assert.False(App.MusicEnabled);
			Assert.False(App.User.ControlTypeArcade);
			Assert.Empty(UnityHost.Exceptions);
		}

		[Fact]
		public void J6_News()
		{
			// Set before boot so that the badge is on when home starts.
			RemoteConfigService.RemoteConfigServer.Set("News", "{\"Enabled\":true,\"Text\":\"Air show on Sunday\"}");
			Home();
			GameObject badge = SceneKit.Get<UIWidget>(Find<NewsAlert>(), "_alert").gameObject;
			Assert.True(badge.activeSelf);

			Find<HomeUIController>().News();
			Assert.Equal("Air show on Sunday", SceneKit.Get<UILabel>(MenuScenes.Screen<NewsScreen>(), "_newsLabel").text);
			MenuScenes.TopBar.BackPressed();
			// Leaving the news screen after reading it clears the badge.
			Assert.False(badge.activeSelf);

			// New text followed by re-initialising remote config turns the badge back on after one
			// step.
			RemoteConfigService.RemoteConfigServer.Set("News", "{\"Enabled\":true,\"Text\":\"New plane\"}");
			BRIBEVEL.Modules.RemoteConfig.Initialize();
			UnityHost.Step();
			Assert.True(badge.activeSelf);
			Assert.Empty(UnityHost.Exceptions);
		}

		[Fact]
		public void J7_ModeSelect()
		{
			Home();
			Go(() => App.GotoModeSelect());
			var mode = MenuScenes.Screen<ModeSelectController>();
			Assert.True(mode.IsActive());
			// [dca500] and [-] are NGUI colour markup wrapped around each value.
			Assert.Equal("Pilot Licence: [dca500]Countryside[-]", SceneKit.Get<UILabel>(mode, "_pilotLicence").text);
			Assert.Equal("Collected balloons: [dca500]0[-]", SceneKit.Get<UILabel>(mode, "_collectedBallons").text);
			// On a fresh profile free flight is locked, and selecting it keeps the game on
			// ModeSelect.
			Assert.True(SceneKit.Get<GameObject>(mode, "_lockedGroup").activeSelf);
			mode.OnFreeflightSelected();
			UnityHost.Step();
			Assert.Equal("ModeSelect", SceneManager.GetActiveScene().name);

			mode.OnMissionsSelected();
			Assert.True(MenuScenes.Screen<MissionSelectController>().IsActive());
			Assert.False(mode.IsActive());

			// On the reloaded scene free flight is unlocked and leads to AirplaneSelect, with R0FF
			// selected.
			Go(() => App.GotoModeSelect());
			mode = MenuScenes.Screen<ModeSelectController>();
			Assert.False(SceneKit.Get<GameObject>(mode, "_lockedGroup").activeSelf);
			mode.OnFreeflightSelected();
			UnityHost.RunFrames(2);
			Assert.Equal("AirplaneSelect", SceneManager.GetActiveScene().name);
			Assert.Equal("R0FF", App.User.Regions.SelectedLevel.UniqueId);
			Assert.Empty(UnityHost.Exceptions);
		}
	
		[Fact]
		public void J8_RegionAndMissionList()
		{
			Home();
			// Passing a region opens the scene on the mission list instead of the mode screen.
			Go(() => App.GotoModeSelect(App.User.Regions[0]));
			var list = MenuScenes.Screen<MissionSelectController>();
			var center = list.GetComponentInChildren<UICenterOnChild>();
			MissionButtonsListItem[] regions = Items<MissionButtonsListItem>(list);
			UnityHost.RunSeconds(0.5f);

			Assert.True(list.IsActive());
			Assert.True(App.User.Regions[0].IsUnlocked);
			// Two region items: region 0 is open and region 1 shows its locked group.
			Assert.Equal(2, regions.Length);
			Assert.False(SceneKit.Get<GameObject>(regions[0], "_lockedGroup").activeSelf);
			Assert.True(SceneKit.Get<GameObject>(regions[1], "_lockedGroup").activeSelf);
			Assert.Equal("Mission 1-2", SceneKit.Get<UILabel>(Items<MissionButton>(regions[0])[1], "_title").text);
			Assert.Same(regions[0].gameObject, center.centeredObject);
			Assert.True(((ObjectEnablerTip)TipSystemManager.GetTip("StartMission")).TipObject.activeInHierarchy);
			list.Next();
			Assert.Same(regions[1].gameObject, center.centeredObject);
			list.Previous();
			Assert.Same(regions[0].gameObject, center.centeredObject);

			// Button 1 of region 0, titled "Mission 1-2", selects R0M1, so labels count from one
			// and ids count from zero.
			UnityHost.ClickUI(Items<MissionButton>(regions[0])[1].gameObject);
			Assert.True(MenuScenes.Screen<MissionBriefingController>().IsActive());
			Assert.Equal("R0M1", App.User.Regions.SelectedLevel.UniqueId);
			MenuScenes.Screen<MissionBriefingController>().Hide();

			// Free flight for a region stays on ModeSelect until its first mission is won with all
			// three flags. It then opens AirplaneSelect with R0FF selected.
			regions[0].FreeFlightSelected();
			UnityHost.Step();
			Assert.Equal("ModeSelect", SceneManager.GetActiveScene().name);
			App.User.Regions[0][0].Win(true, true, true);
			regions[0].FreeFlightSelected();
			UnityHost.Step();
			Assert.Equal("AirplaneSelect", SceneManager.GetActiveScene().name);
			Assert.Equal("R0FF", App.User.Regions.SelectedLevel.UniqueId);

			Go(() => App.GotoModeSelect(App.User.Regions[0]));
			// Back from the mission list returns to the Home scene.
			MenuScenes.TopBar.BackPressed();
			UnityHost.Step();
			Assert.Equal("Home", SceneManager.GetActiveScene().name);
			Assert.Empty(UnityHost.Exceptions);
		}

		[Fact]
		public void J9_MissionBriefing()
		{
			Home();
			Go(() => App.GotoModeSelect(App.User.Regions[0]));
			var briefing = MenuScenes.Screen<MissionBriefingController>();
			// Index 4 is region 0's fifth mission, Mission 1-5.
			UnityHost.ClickUI(Items<MissionButton>(MenuScenes.Screen<MissionSelectController>())[4].gameObject);
			UnityHost.Step();

			Assert.Equal("Mission 1-5", SceneKit.Get<UILabel>(briefing, "_titleLabel").text);
			Assert.Equal("150", SceneKit.Get<UILabel>(briefing, "_reward1Label").text);
			Assert.Equal("200", SceneKit.Get<UILabel>(briefing, "_reward3Label").text);
			Assert.Equal("+120 XP", SceneKit.Get<UILabel>(briefing, "_xpReward").text);
			// While the 3.0 MB mission download runs, the play button is hidden and the status
			// root is shown. 2.5 simulated seconds later this flips.
			Assert.False(SceneKit.Get<GameObject>(briefing, "_playButton").activeSelf);
			var download = SceneKit.Get<MissionDownloadStatus>(briefing, "_downloadStatus");
			Assert.True(SceneKit.Get<GameObject>(download, "_root").activeSelf);
			Assert.EndsWith("/ 3.0 MB", SceneKit.Get<UILabel>(download, "_progressLabel").text);

			UnityHost.RunSeconds(2.5f);
			Assert.True(SceneKit.Get<GameObject>(briefing, "_playButton").activeSelf);
			Assert.False(SceneKit.Get<GameObject>(download, "_root").activeSelf);
			// Accepting the briefing loads AirplaneSelect.
			briefing.Accpet();
			UnityHost.Step();
			Assert.Equal("AirplaneSelect", SceneManager.GetActiveScene().name);
			Assert.Empty(UnityHost.Exceptions);
		}

		[Fact]
		public void J10_AirplaneSelect()
		{
			Home();
			Go(App.GotoAirplaneSelect);
			var select = MenuScenes.Screen<AirplaneSelectUIController>();
			AirplaneButton[] buttons = Items<AirplaneButton>(select);

			Assert.Equal(new[] { "Cub", "Cessna", "Mustang", "Glider" }, buttons.Select(b => SceneKit.Get<UILabel>(b, "_name").text));
			Assert.Equal("Cub(Clone)", Find<HangarAirplane>().name);
			Assert.True(SceneKit.Get<GameObject>(select, "_equipButton").activeSelf);

			// Picking the Cessna removes the hangar plane and hides the buy button while its
			// download status shows. After 2.5 seconds the Cessna model appears, with its
			// undiscounted price of 2,000.
			UnityHost.ClickUI(buttons[1].gameObject);
			UnityHost.Step();
			Assert.Null(Find<HangarAirplane>());
			Assert.False(SceneKit.Get<BuyButton>(select, "_buyButton").gameObject.activeSelf);
			Assert.True(SceneKit.Get<GameObject>(SceneKit.Get<AirplaneDownloadStatus>(select, "_airplaneDownloadStatus"), "_root").activeSelf);
			UnityHost.RunSeconds(2.5f);
			Assert.Equal("Cessna(Clone)", Find<HangarAirplane>().name);
			Assert.Equal("2,000", SceneKit.Get<UILabel>(SceneKit.Get<BuyButton>(select, "_buyButton"), "_price").text);
			// The Glider's specific-missions button names the region that unlocks it.
			UnityHost.ClickUI(buttons[3].gameObject);
			Assert.True(SceneKit.Get<GameObject>(select, "_specificMissionsButton").activeSelf);
			Assert.Equal("Unlocks on Coast", SceneKit.Get<GameObject>(select, "_specificMissionsButton").GetComponentInChildren<UILabel>().text);

			// Selecting the Cub again and equipping it loads the first mission scene.
			UnityHost.ClickUI(buttons[0].gameObject);
			select.EquipAirplane();
			UnityHost.Step();
			Assert.Equal("Mission_R0M0", SceneManager.GetActiveScene().name);
			Assert.Equal("cub", App.User.SelectedAirplane.UniqueId);
			Assert.Empty(UnityHost.Exceptions);
		}
	
		[Fact]
		public void J12_TopBarAndStoreBox()
		{
			// Registered before boot so that the small coin pack card shows this price.
			Billing.BillingClient.Catalogue["com.bribevel.flight.coins.small"] = "$0.99";
			Home();
			TopBarController bar = MenuScenes.TopBar;
			var store = MenuScenes.Screen<StoreBoxScreen>();
			// A new profile shows 500 coins, and 12345 is formatted with a thousands separator as
			// "12,345".
			Assert.Equal("500", SceneKit.Get<UILabel>(bar, "_coinsLabel").text);
			App.User.SoftCurrency = 12345;
			Assert.Equal("12,345", SceneKit.Get<UILabel>(bar, "_coinsLabel").text);

			bar.MoreCoinsPressed();
			Assert.True(SceneKit.Get<GameObject>(store, "_coinsGroup").activeSelf);
			Assert.False(SceneKit.Get<GameObject>(store, "_packagesGroup").activeSelf);
			// Cards are matched by type name; the order is small pack, then large pack.
			Assert.Equal(new[] { "$0.99", "PopupButtonGetIt" }, Items<MonoBehaviour>(store).Where(c => c.GetType().Name == "CoinPackCard").Select(c => SceneKit.Get<UILabel>(c, "_realPrices").text));
			// Opening the store registers a back handler on the bar, and back removes it.
			Assert.True(bar.IsBackRegistered());
			bar.BackPressed();
			Assert.True(MenuScenes.Screen<HangarScreen>().IsActive());
			Assert.False(bar.IsBackRegistered());

			Go(() => App.GotoModeSelect(App.User.Regions[0]));
			bar = MenuScenes.TopBar;
			Assert.True(SceneKit.Get<GameObject>(bar, "_lotteryButton").activeSelf);
			Assert.True(SceneKit.Get<GameObject>(bar, "_specialPackButton").activeSelf);
			bar.LotteryPressed();
			Assert.True(MenuScenes.Screen<LotteryScreen>().IsActive());
			MenuScenes.Screen<LotteryScreen>().Close();
			bar.SpecialPackPressed();
			Assert.True(MenuScenes.Screen<StarterPackScreen>().IsActive());
			MenuScenes.Screen<StarterPackScreen>().Close();

			// Owning the Mustang and the starter coins hides the special pack button on the next
			// ModeSelect load.
			App.User.Inventory.Add(Airplane("Mustang"));
			App.User.Inventory.Add(Resources.Load<InventoryItemData>("Data/Store/StarterCoins"));
			Go(() => App.GotoModeSelect(App.User.Regions[0]));
			Assert.False(SceneKit.Get<GameObject>(MenuScenes.TopBar, "_specialPackButton").activeSelf);
			Assert.Empty(UnityHost.Exceptions);
		}

		[Fact]
		public void J19_Tips()
		{
			Home();
			GameObject tap = ((ObjectEnablerTip)TipSystemManager.GetTip("TapToPlayAndroid")).TipObject;
			Assert.True(tap.activeSelf);
			TipSystemManager.Hide("TapToPlayAndroid");
			Assert.False(tap.activeSelf);
			Assert.True(TipSystemManager.IsTipDone("TapToPlayAndroid"));

			Go(() => App.GotoModeSelect());
			GameObject start = ((ObjectEnablerTip)TipSystemManager.GetTip("StartRegion")).TipObject;
			// StartRegion starts hidden and shows after 0.3 seconds. Choosing Missions then hides
			// it and marks it done.
			Assert.False(start.activeSelf);
			UnityHost.RunSeconds(0.3f);
			Assert.True(start.activeSelf);
			MenuScenes.Screen<ModeSelectController>().OnMissionsSelected();
			Assert.False(start.activeSelf);
			Assert.True(TipSystemManager.IsTipDone("StartRegion"));

			// After a restart the once-only home tip stays hidden, while StartRegion, added
			// without once, shows again.
			RebootHome();
			Assert.False(((ObjectEnablerTip)TipSystemManager.GetTip("TapToPlayAndroid")).TipObject.activeSelf);
			Go(() => App.GotoModeSelect());
			UnityHost.RunSeconds(0.3f);
			Assert.True(((ObjectEnablerTip)TipSystemManager.GetTip("StartRegion")).TipObject.activeSelf);
			Assert.Empty(UnityHost.Exceptions);
		}

		[Fact]
		public void J20_AchievementsSignInAndCloudSave()
		{
			Home();
			App.User.XP = 300;
			App.User.SoftCurrency = 3210;
			App.User.AudioEnabled = false;
			// Saves the current state (XP 300, 3,210 coins, audio off) into cloud slot "g01", then
			// changes the local values so the load can be seen.
			CloudSave.CloudSaveServer.Store("g01", new BRIBEVEL.Core.SaveDocument(1, (BRIBEVEL.Core.SaveObject)App.User.Save(null)).ToRawBytes());
			App.User.XP = 0;
			App.User.SoftCurrency = 600;
			App.User.AudioEnabled = true;

			// This call signs in, shows the achievements UI once and opens the info popup. The
			// popup's button applies the cloud save, giving XP 300, 3,210 coins and paused audio.
			Find<HomeUIController>().Achievements();
			Assert.True(App.SocialInteractor.IsAuthenticated);
			Assert.Equal(1, UnityHost.AchievementsUIShown);
			var popup = MenuScenes.Screen<InfoPopupScreen>();
			Assert.True(popup.IsActive());
			popup.ButtonPressed();
			Assert.Equal(300, App.User.XP);
			Assert.Equal("3,210", SceneKit.Get<UILabel>(MenuScenes.TopBar, "_coinsLabel").text);
			Assert.True(AudioListener.pause);

			// Progress is recorded for both achievements despite the sign-out between them, and
			// the player ends up signed in.
			App.Achievements.RegisterAchievement(Social.AchievementManager.AchievementType.SpeedOfSound, 100);
			GooglePlayGames.PlayGamesPlatform.Instance.SignOut();
			App.Achievements.RegisterAchievement(Social.AchievementManager.AchievementType.WaterLanding, 100);
			Assert.Equal(100, UnityHost.AchievementProgress["achievement_speed_of_sound"]);
			Assert.Equal(100, UnityHost.AchievementProgress["achievement_water_landing"]);
			Assert.True(App.SocialInteractor.IsAuthenticated);

			RebootHome();
			Assert.Equal(300, App.User.XP);
			Assert.Empty(UnityHost.Exceptions);
		}

		[Fact]
		public void J31_HangarCameraOrbitsOnDragAndSpinsWhenIdle()
		{
			Home();
			Transform camera = Find<HangarCamera>().transform;
			UnityHost.RunSeconds(2f);
			// Assert.Equal with precision 0 compares the yaw rounded to whole degrees: 166 after
			// two idle seconds, 178 three seconds after a 60-pixel horizontal drag, and 180 four
			// seconds later.
			Assert.Equal(166f, camera.eulerAngles.y, 0);

			UnityHost.SetMousePosition(new Vector3(100f, 100f));
			UnityHost.SetKey(KeyCode.Mouse0, true);
			UnityHost.Step();
			UnityHost.SetMousePosition(new Vector3(160f, 100f));
			UnityHost.Step();
			UnityHost.SetKey(KeyCode.Mouse0, false);
			UnityHost.RunSeconds(3f);
			Assert.Equal(178f, camera.eulerAngles.y, 0);

			UnityHost.RunSeconds(4f);
			Assert.Equal(180f, camera.eulerAngles.y, 0);
			Assert.Empty(UnityHost.Exceptions);
		}

		[Fact]
		public void SafeAreaOfAPortraitScreenIsAFractionOfItsOwnSides()
		{
			// Clears the cached safe area so the portrait values set below are read. The finally
			// block restores the landscape screen and clears the cache again.
			typeof(SafeAreaImporter).GetField("cachedSafeAreaRect", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			Screen.width = 1080;
			Screen.height = 1920;
			Screen.orientation = ScreenOrientation.Portrait;
			Screen.safeArea = new Rect(0f, 96f, 1080f, 1728f);
			try {
				var camera = new GameObject("Camera").AddComponent<Camera>();
				camera.gameObject.AddComponent<SafeAreaAdapter>();
				// The expected values are the safe area over the screen height: 96 / 1920 = 0.05
				// and 1728 / 1920 = 0.9.
				Assert.Equal(0.05f, camera.rect.y, 3);
				Assert.Equal(0.9f, camera.rect.height, 3);
			} finally {
				Screen.width = 1920;
				Screen.height = 1080;
				Screen.orientation = ScreenOrientation.LandscapeLeft;
				Screen.safeArea = new Rect(0f, 0f, 1920f, 1080f);
				typeof(SafeAreaImporter).GetField("cachedSafeAreaRect", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			}
		}

		[Fact]
		public void AlphaAnimatorWithNoPhaseEnabledHoldsFullAlpha()
		{
			var fade = new GameObject("Fade");
			// The object stays inactive until every field is set, so its enable runs with the
			// configured states.
			fade.SetActive(false);
			var renderer = fade.AddComponent<MeshRenderer>();
			var animator = fade.AddComponent<AlphaAnimator>();
			foreach (string phase in new[] { "_onEnable", "_onLoop", "_onDisable" })
				SceneKit.Set(animator, phase, new AlphaAnimator.State { curve = AnimationCurve.Linear(0f, 0f, 1f, 1f), speed = 1f });
			SceneKit.Set(animator, "shaderColorParamName", "_Color");
			fade.SetActive(true);
			UnityHost.RunFrames(10);
			Assert.Equal(1f, renderer.material.color.a);
		}

		[Fact]
		public void HangarSpawnsThePlaneWhoseBundleFinishesLater()
		{
			Home();
			App.User.SelectedAirplane = Airplane("Cessna");
			// The Cessna's download is started before home loads. The hangar has no plane until
			// the download finishes 2.5 seconds later, and then exactly one plane spawns.
			Airplane("Cessna").Request();
			Go(App.GotoHome);
			Assert.Null(Find<HangarAirplane>());

			UnityHost.RunSeconds(2.5f);
			Assert.Equal("Cessna(Clone)", Find<HangarAirplane>().name);
			Assert.Equal(1, Object.FindObjectsOfType<HangarAirplane>().Length);
		}

		[Fact]
		public void AirplaneSelectLeftWhileItsPlaneDownloadsSpawnsNothingLater()
		{
			Home();
			Go(App.GotoAirplaneSelect);
			// Clicking the Cessna starts its download, and the scene is left for ModeSelect before
			// it finishes. Once the plane is ready, nothing spawns there.
			UnityHost.ClickUI(Items<AirplaneButton>(MenuScenes.Screen<AirplaneSelectUIController>())[1].gameObject);
			Go(() => App.GotoModeSelect(App.User.Regions[0]));

			UnityHost.RunSeconds(2.5f);
			Assert.True(Airplane("Cessna").IsReady);
			Assert.Null(Find<HangarAirplane>());
			Assert.Empty(UnityHost.Exceptions);
		}

		[Fact]
		public void SecondRegionUnlocksByStarsOnceAndStartsWithTheLandingMission()
		{
			Home();
			// Three stars on each of region 0's first two missions unlock region 1.
			App.User.Regions[0][0].Win(true, true, true);
			App.User.Regions[0][1].Win(true, true, true);
			Go(() => App.GotoModeSelect(App.User.Regions[1]));
			var list = MenuScenes.Screen<MissionSelectController>();
			MissionButtonsListItem[] regions = Items<MissionButtonsListItem>(list);
			UnityHost.RunSeconds(0.2f);

			Assert.True(App.User.Regions[1].IsUnlocked);
			// The unlock feedback shows on the first visit, and the LandMission tip appears only
			// after 2.5 more seconds.
			Assert.True(SceneKit.Get<GameObject>(regions[1], "_unlockFeedback").activeSelf);
			Assert.False(((ObjectEnablerTip)TipSystemManager.GetTip("LandMission")).TipObject.activeSelf);
			UnityHost.RunSeconds(2.5f);
			Assert.True(((ObjectEnablerTip)TipSystemManager.GetTip("LandMission")).TipObject.activeSelf);
			list.Previous();
			Assert.Same(regions[1].gameObject, list.GetComponentInChildren<UICenterOnChild>().centeredObject);
			// Region 1's first button does not open the briefing.
			UnityHost.ClickUI(Items<MissionButton>(regions[1])[0].gameObject);
			Assert.False(MenuScenes.Screen<MissionBriefingController>().IsActive());

			// After a restart region 1 stays unlocked and its feedback does not show again. Its
			// second button loads Mission_R1M1 directly.
			RebootHome();
			Assert.True(App.User.Regions[1].IsUnlocked);
			Go(() => App.GotoModeSelect(App.User.Regions[1]));
			UnityHost.RunSeconds(0.2f);
			Assert.False(SceneKit.Get<GameObject>(Items<MissionButtonsListItem>(MenuScenes.Screen<MissionSelectController>())[1], "_unlockFeedback").activeSelf);
			UnityHost.ClickUI(Items<MissionButton>(Items<MissionButtonsListItem>(MenuScenes.Screen<MissionSelectController>())[1])[1].gameObject);
			UnityHost.Step();
			Assert.Equal("Mission_R1M1", SceneManager.GetActiveScene().name);
			Assert.Empty(UnityHost.Exceptions);
		}
	}
}
