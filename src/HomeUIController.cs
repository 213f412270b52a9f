/*
 * Drives the home hangar: it spawns the selected airplane model, wires top bar and screen events,
 * and routes home menu actions to screens, the store, social achievements and level start. The
 * spawn is retried on every finished bundle request, and once when the bundle manifest is set,
 * until the selected airplane can be shown. The quit prompt is offered only when no other back
 * handler is registered.
 */
using UnityEngine;
using BRIBEVEL.Modules;

public class HomeUIController : MonoBehaviour
{
    [SerializeField]
    private HangarCamera _hangarCamera;
    [SerializeField]
    private Transform _spawnPoint;
    [SerializeField]
    private AirplaneData _startPlane;
    [SerializeField]
    private AirplaneDownloadStatus _downloadStatus;

    TopBarController _topbar;
    ScreenController _screenController;


    /// <summary>
    /// The string argument is ignored; it only matches the signature of the bundle event this is
    /// subscribed to.
    /// </summary>
    private void SpawnAirplane(string airplaneName)
    {
        if (App.User.SelectedAirplane != null && App.User.SelectedAirplane.AirplaneHangar != null)
        {
            // The start plane is spawned even when it is not marked ready; any other plane waits
            // until IsReady.
            if (App.User.SelectedAirplane.IsReady || App.User.SelectedAirplane == _startPlane)
            {
                GameObject airplane = Instantiate(App.User.SelectedAirplane.AirplaneHangar, _spawnPoint.position, _spawnPoint.rotation);
                HangarAirplane hangarAirplane = airplane.GetComponent<HangarAirplane>();


                _hangarCamera.DistanceMax = hangarAirplane.CameraDistanceMax;
                _hangarCamera.DistanceMin = hangarAirplane.CameraDistanceMin;

                // Once a model is spawned, later bundle requests no longer trigger spawns.
                App.Bundles.EventFinishedRequest -= SpawnAirplane;
            }
        }
    }

    void OnBundlesManifestLoad()
    {
        CreatePlane();
        // One-shot handler that removes itself after the first manifest.
        App.Bundles.EventManifestSet -= OnBundlesManifestLoad;
    }

    void CreatePlane()
    {
        _downloadStatus.SelectedAirplane = null;
        SpawnAirplane("");
    }

    void Start()
    {
        // Both subscriptions are made before the first attempt, so a plane that is not ready yet
        // still spawns when its bundle arrives.
        App.Bundles.EventFinishedRequest += SpawnAirplane;
        App.Bundles.EventManifestSet += OnBundlesManifestLoad;
        CreatePlane();
        _topbar = FindObjectOfType<TopBarController>();
        _topbar.EventMoreCoinsPressed += MoreCoinsPressed;

        _screenController = FindObjectOfType<ScreenController>();

        OptionsScreen options = _screenController.GetScreen<OptionsScreen>();
        options.EventBackPressed += BackPressedHide;
        options.EventRestorePurchasesPressed += RestorePurchases;

        NewsScreen news = _screenController.GetScreen<NewsScreen>();
        news.EventBackPressed += BackPressedHide;

        StoreBoxScreen storeBoxScreen = _screenController.GetScreen<StoreBoxScreen>();
        storeBoxScreen.EventBackPressed += BackPressed;

        MusicContainer.PlayMusic();


        // Tips stay on only while no level of the first region is completed.
        TipSystemManager.Enabled = App.User.Regions[0].Levels.GetCompletedCount() == 0;
        TipSystemManager.ShowTip("TapToPlayAndroid", 0);

        _screenController.ShowScreen<HangarScreen>();

        CloudSaveUI.PopupScreenController = _screenController;
        CloudSaveUI.CheckCloudProgress();
    }

    void Awake()
    {
        RemoteConfig.Changed += OnRemoteConfigChanged;
    }

    void OnDisable()
    {
        if (App.IsValid)
        {
            RemoteConfig.Changed -= OnRemoteConfigChanged;
        }
    }

    void OnRemoteConfigChanged()
    {
        // Forwards each remote config change to the UI as a broadcast named OnRemoteConfigChanged.
        UIRoot.Broadcast("OnRemoteConfigChanged");
    }

    private void MoreCoinsPressed()
    {
        StoreBoxScreen screen = _screenController.GetScreen<StoreBoxScreen>();
        // Ignored while the store is already open, so a second tap does not show it again.
        if (!screen.IsActive())
        {
            _screenController.ShowScreen<StoreBoxScreen>();
            screen.ShowCoins();
        }
    }

    public void AirplaneSelect()
    {
        StoreBoxScreen screen =_screenController.ShowScreen<StoreBoxScreen>();
        screen.ShowPackages();
    }

    public void Options()
    {
        _screenController.ShowScreen<OptionsScreen>();
    }

    public void News()
    {
    	_screenController.ShowScreen<NewsScreen>();
    }

    public void Achievements()
    {
        if (!UnityEngine.Social.localUser.authenticated)
        {
            // Users who are not signed in are signed in first; achievements open and cloud
            // progress is restored only if sign-in succeeds.
            App.SocialConnect(delegate(bool signed)
            {
                if (signed)
                {
                    UnityEngine.Social.ShowAchievementsUI();
                    CloudSaveUI.RestoreFromSocialPlatform(App.SocialInteractor.UserId);
                }
            });
        }
        else
        {
            UnityEngine.Social.ShowAchievementsUI();
        }
    }

    private void BackPressed()
    {
        _screenController.Back();
    }

    private void BackPressedHide()
    {
        _screenController.ShowScreen<HangarScreen>();
    }

    private void OnClick()
    {
        InfoPopupScreen popup = _screenController.GetScreen<InfoPopupScreen>();
        // The quit prompt appears only when the top bar has no back handler registered and the
        // popup is not already open. On this prompt, cancel is the Quit button and the main button
        // returns to the game.
        if (!_topbar.IsBackRegistered() && !popup.IsActive())
        {
            popup.Show();
            popup.Setup(Localization.Get("PopupTitleQuit"), Localization.Get("PopupQuit"), 
                InfoPopupScreen.PopupButtonQuit,
                InfoPopupScreen.PopupButtonReturn);
            popup.EventCancelPressed += ExitGame;
            popup.EventButtonPressed += ReturnGame;
        }
    }

    void ReturnGame()
    {
        InfoPopupScreen popup = _screenController.GetScreen<InfoPopupScreen>();
        popup.EventCancelPressed -= ExitGame;
        // Returning removes both quit handlers; quitting leaves them in place because the
        // application closes.
        popup.EventButtonPressed -= ReturnGame;
    }

    void ExitGame()
    {
        Application.Quit();
    }

    private void RestorePurchases()
    {
        App.Store.RestorePurchases();
    }

    private void DeclinedCoinsOffer()
    {
        CoinsPopUp coinsPopUp = _screenController.GetScreen<CoinsPopUp>();
        coinsPopUp.EventCancelled -= DeclinedCoinsOffer;

        // Invoke looks up NoCoinstTip by name after 0.3 seconds, so the string must match the
        // method name exactly.
        Invoke("NoCoinstTip", 0.3f);
    }

    public void MissionSelect()
    {
        App.Bundles.EventFinishedRequest -= SpawnAirplane;

        // Once the first level is completed the player goes to mode select. Before that, the start
        // plane is forced and the first level starts directly.
        if (App.User.Regions[0].Levels[0].IsCompleted)
        {
            App.GotoModeSelect(null);
        }
        else
        {
            MusicContainer.StopMusic();
            App.User.SelectedAirplane = _startPlane;
            App.User.Regions.SelectedLevel = App.User.Regions[0].Levels[0];
            App.PlayLevel(App.User.Regions.SelectedLevel);
        }
    }
}
