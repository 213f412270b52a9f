/*
 * Drives the options menu: it copies the audio, music and control-scheme settings from App into
 * toggles and on/off objects, writes changes back and saves them, and offers a social
 * log-in/log-out button. Awake picks which social button set is live, and OnEnable refreshes every
 * widget and registers BackPressed with the top bar until OnDisable removes it. Back and
 * restore-purchase presses are only forwarded through the two Action fields.
 */
using System;
using BRIBEVEL;
using UnityEngine;

public class OptionsScreen : UIScreen
{
    // Delegates
    public Action EventBackPressed;
    public Action EventRestorePurchasesPressed;
    
    // Field references to the UI
    [SerializeField]
    UIToggle _audioToggle;
    [SerializeField]
    UIToggle _musicToggle;
    [SerializeField]
    UISprite _musicDisabledSprite;
    [SerializeField]
    UILabel _version;
    [SerializeField]
    GameObject _controlArcadeOn;
    [SerializeField]
    GameObject _controlArcadeOff;
    [SerializeField]
    GameObject _controlSimulationOn;
    [SerializeField]
    GameObject _controlSimulationOff;
    [SerializeField]
    GameObject _googlePlayButton;
    [SerializeField]
    UILabel _googlePlayLabel;
    [SerializeField]
    GameObject _googlePlayLogged;
    [SerializeField]
    GameObject _gameCenterButton;
    [SerializeField]
    UILabel _gameCenterLabel;
    [SerializeField]
    GameObject _gameCenterLogged;

    /// <summary>
    /// Aliases for the social button set chosen in Awake; UpdateUI and SocialButtonPress only use
    /// these.
    /// </summary>
    GameObject _loginButton;
    UILabel _loginLabel;
    GameObject _loginLogged;

    TopBarController _topBar;

    private SocialInteractor _socialInteractor;

    #region Startup
    void Awake()
    {
        _topBar = FindObjectOfType<TopBarController>();
        SetControlType(App.User.ControlTypeArcade);

        _socialInteractor = App.SocialInteractor;

        // Only the first set is shown and aliased, so the second set stays hidden and is never
        // updated.
        _googlePlayButton.SetActive(true);
        _gameCenterButton.SetActive(false);

        _loginButton = _googlePlayButton;
        _loginLabel = _googlePlayLabel;
        _loginLogged = _googlePlayLogged;
    }

    #endregion

    #region Public Methods

    void OnEnable()
    {
        _audioToggle.value = App.AudioEnabled;
        _musicToggle.value = App.MusicEnabled;
        UpdateMusicToggle();
        if (Singleton<App>.IsValid)
        {
            _version.text = string.Format("V{0}({1})", BRIBEVEL.Core.BuildInfo.AppVersion, BRIBEVEL.Core.BuildInfo.BuildNumber);
        }

        // Undone in OnDisable, so the back handler is registered only while this screen is
        // enabled.
        _topBar.RegisterBack(BackPressed);

        UpdateUI();
    }

    void OnDisable()
    {
        _topBar.UnregisterBack(BackPressed);
    }

    void UpdateUI()
    {
        _loginButton.GetComponent<UIButton>().isEnabled = true;

        if (_socialInteractor.IsAuthenticated)
        {
            _loginLabel.text = "LOG OUT";
            _loginLogged.SetActive(true);
        }
        else
        {
            _loginLabel.text = "LOG IN";
            _loginLogged.SetActive(false);
        }
    }

    /// <summary>
    /// Signed out: disables the button until App.SocialConnect reports back, so taps cannot start
    /// overlapping attempts, and on success restores the cloud save for the user id. Signed in:
    /// signs out only when the active social platform is a PlayGamesPlatform, then refreshes the
    /// labels.
    /// </summary>
    public void SocialButtonPress()
    {
        if (_socialInteractor.IsAuthenticated == false)
        {
            _loginButton.GetComponent<UIButton>().isEnabled = false;

            App.SocialConnect((signed) =>
            {
                _loginButton.GetComponent<UIButton>().isEnabled = true;
                UpdateUI();

                if (signed)
                {                    
                    CloudSaveUI.RestoreFromSocialPlatform(_socialInteractor.UserId);
                }
            });
        }
        else
        {
            var platform = UnityEngine.Social.Active as GooglePlayGames.PlayGamesPlatform;
            if (platform != null)
            {
                platform.SignOut();
            }

            UpdateUI();
        }
    }

    /// <summary>
    /// Each pair is set opposite, so arcade true shows ArcadeOn and SimulationOff and hides the
    /// other two.
    /// </summary>
    private void SetControlType(bool arcade)
    {
        _controlArcadeOn.SetActive(arcade);
        _controlArcadeOff.SetActive(!arcade);
        _controlSimulationOn.SetActive(!arcade);
        _controlSimulationOff.SetActive(arcade);
    }

    public void SetControlArcade()
    {
        SetControlType(true);
        App.User.ControlTypeArcade = true;
        App.SaveGame();
    }

    public void SetControlSimulation()
    {
        SetControlType(false);
        App.User.ControlTypeArcade = false;
        App.SaveGame();
    }

    /// <summary>
    /// While audio is off the music toggle is locked and shown as off, but App.MusicEnabled keeps
    /// its stored value, so turning audio back on shows that value again.
    /// </summary>
    void UpdateMusicToggle()
    {
        _musicToggle.enabled = App.AudioEnabled;
        _musicToggle.value = App.MusicEnabled && App.AudioEnabled;
        _musicDisabledSprite.gameObject.SetActive(!App.AudioEnabled);
    }

    public void BackPressed()
    {
        if (EventBackPressed != null)
        {
            EventBackPressed();
        }
    }

    public void RestorePurchasesPressed()
    {
        if (EventRestorePurchasesPressed != null)
        {
            EventRestorePurchasesPressed();
        }
    }

    public void AudioPressed()
    {
        // UIToggle.current is the toggle whose change is being dispatched, so this only works as
        // the audio toggle's callback.
        App.AudioEnabled = UIToggle.current.value;
        UpdateMusicToggle();
    }

    public void MusicPressed()
    {
        // While audio is off the toggle is locked and only set from code; the stored setting stays.
        if (App.AudioEnabled)
        {
            App.MusicEnabled = UIToggle.current.value;
        }
    }
    #endregion
}
