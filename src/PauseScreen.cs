/*
 * Pause menu that shows the coin total, the control-scheme choice and a calibrate action, with one
 * group for free flight and another for missions. Button handlers only raise the matching Action
 * fields, except the control-scheme ones, which also store and save the choice. The coin label
 * follows App.User through a subscription made in Awake and removed in OnDestroy.
 */
using System;
using UnityEngine;

public class PauseScreen : UIScreen
{
    // Field references to the UI
    [SerializeField]
    UILabel _coinsLabel;

    [SerializeField]
    GameObject _controlArcadeOn;
    [SerializeField]
    GameObject _controlArcadeOff;
    [SerializeField]
    GameObject _controlSimulationOn;
    [SerializeField]
    GameObject _controlSimulationOff;
    [SerializeField]
    GameObject _calibrateFeedback;

    [SerializeField]
    GameObject _freeflightGroup;
    [SerializeField]
    GameObject _missionsGroup;

    // Delegates
    public Action EventCalibrate;
    public Action EventExitMission;
    public Action EventRestartMission;
    public Action EventTogglePause;
    public Action EventSetControlArcade;
    public Action EventSetControlSimulation;

    /// <summary>
    /// Picks the group before showing, so exactly one of the free-flight and mission groups is
    /// visible.
    /// </summary>
    public void Show(bool freeflight)
    {
        _freeflightGroup.SetActive(freeflight);
        _missionsGroup.SetActive(!freeflight);
        base.Show();
    }

    #region Startup


    void Awake()
    {
        UpdateValues();
        SetControlType(App.User.ControlTypeArcade);

        App.User.EventSoftCurrencyChanged += SoftCurrencyChanged;
    }

    void OnDestroy()
    {
        // Unsubscribing is skipped when App.User is null at teardown.
        if (App.User != null)
        {
            App.User.EventSoftCurrencyChanged -= SoftCurrencyChanged;
        }
    }

    void OnEnable()
    {
        _calibrateFeedback.SetActive(false);
    }
    #endregion


    #region Public Methods

    void SoftCurrencyChanged(int total, int added)
    {
        UpdateValues();
    }

    void UpdateValues()
    {
        // N0 adds group separators and no decimals, so 12345 becomes 12,345 under an English
        // culture.
        _coinsLabel.text = string.Format("{0:N0}", App.User.SoftCurrency);
    }

    private void SetControlType(bool arcade)
    {
        _controlArcadeOn.SetActive(arcade);
        _controlArcadeOff.SetActive(!arcade);
        _controlSimulationOn.SetActive(!arcade);
        _controlSimulationOff.SetActive(arcade);
    }

    /// <summary>
    /// The context-menu entry lets this be called from the inspector; listeners are notified before
    /// the choice is stored and saved.
    /// </summary>
    [ContextMenu("Arcade Control")]
    public void SetControlArcade()
    {
        SetControlType(true);
        if (EventSetControlArcade != null)
        {
            EventSetControlArcade();
        }
        App.User.ControlTypeArcade = true;
        App.SaveGame();
    }

    [ContextMenu("Simulation Control")]
    public void SetControlSimulation()
    {
        SetControlType(false);
        if (EventSetControlSimulation != null)
        {
            EventSetControlSimulation();
        }
        App.User.ControlTypeArcade = false;
        App.SaveGame();
    }

    public void Calibrate()
    {
        // Deactivating and then reactivating the feedback object makes it run its enable logic
        // again, so each press restarts the feedback.
        _calibrateFeedback.SetActive(false);
        _calibrateFeedback.SetActive(true);
        if (EventCalibrate != null)
        {
            EventCalibrate();
        }
    }

    public void ExitMission()
    {
        if (EventExitMission != null)
        {
            EventExitMission();
        }
    }

    public void RestartMission()
    {
        if (EventRestartMission != null)
        {
            EventRestartMission();
        }
    }


    public void TogglePause()
    {
        if (EventTogglePause != null)
        {
            EventTogglePause();
        }
    }

    #endregion
}
