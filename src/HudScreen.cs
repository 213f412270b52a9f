/*
 * Turns button presses into events: toggle buttons flip a local flag, update their indicator where
 * there is one, and raise the new value, while sliders raise their bar value. Callers drive
 * everything else through setters that show or hide groups and fill labels, converting units on
 * the way (metres to feet, seconds to m:ss, Euler bank to signed degrees). Short feedback such as
 * cash, XP, checkpoints and passenger flux is replayed by switching its object off and on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The flight HUD: speed, altitude and climb readouts, radar, objective and radio text, timers, mission feedback, and the
/// cockpit buttons (throttle, engines, brakes, gear, rudder, pause, drop, time scale, powerup, glider fly-again), whose presses
/// it raises as events.
/// </summary>
public class HudScreen : UIScreen
{
	[SerializeField] private UILabel _speedLabel;
	[SerializeField] private UILabel _altitudeLabel;
	[SerializeField] private UILabel _climbLabel;
	[SerializeField] private HudInstrumentNeedle _speedNeedle;
	[SerializeField] private RelativeAltitudeUIController _relativeAltitude;
	[SerializeField] private MissionRadar _radar;
	[SerializeField] private RaceCountdown _raceCountdown;
	[SerializeField] private UILabel _racePositionLabel;

	[SerializeField] private UILabel _objectiveLabel;
	[SerializeField] private GameObject _targetTimeGroup;
	[SerializeField] private UILabel _targetTimeLabel;
	[SerializeField] private GameObject _targetDistanceGroup;
	[SerializeField] private UILabel _targetDistanceLabel;
	[SerializeField] private GameObject _targetFocus;
	[SerializeField] private GameObject _missionProgressGroup;
	[SerializeField] private UIProgressBar _missionProgressBar;
	[SerializeField] private GameObject _wingAngleGroup;
	[SerializeField] private UILabel _wingAngleLabel;
	[SerializeField] private GameObject _passengerGroup;
	[SerializeField] private UILabel _passengerLabel;
	[SerializeField] private UILabel _passengerFluxLabel;

	[SerializeField] private GameObject _throttleGroup;
	[SerializeField] private UIProgressBar _throttleBar;
	[SerializeField] private GameObject _rudderGroup;
	[SerializeField] private UIProgressBar _rudderBar;
	[SerializeField] private GameObject _brakesGroup;
	[SerializeField] private GameObject _brakesOn;
	[SerializeField] private GameObject _landingGearButton;
	[SerializeField] private GameObject _landingGearDown;
	[SerializeField] private GameObject _dropButton;
	[SerializeField] private GameObject _powerupButton;
	[SerializeField] private GameObject _gliderFlyAgainButton;

	[SerializeField] private GameObject _breakAlert;
	[SerializeField] private GameObject _landingGearAlert;
	[SerializeField] private GameObject _engineFailLabel;
	[SerializeField] private GameObject _gliderWind;
	[SerializeField] private GameObject _checkpointFeedback;
	[SerializeField] private GameObject _tryAgainFeedback;
	[SerializeField] private GameObject _collectStarFeedback;
	[SerializeField] private UILabel _gainedCashLabel;
	[SerializeField] private UILabel _gainedXpLabel;
	[SerializeField] private GameObject _missionCompletedGroup;
	[SerializeField] private UILabel _missionCompletedRewardLabel;
	[SerializeField] private UILabel _missionCompletedXpLabel;

	public Action<float> EventThrottleChanged;
	public Action<bool> EventToggleEngines;
	public Action<bool> EventToggleBrakes;
	public Action<bool> EventToggleLandingGear;
	public Action<float> EventRudderChanged;
	public Action EventTogglePause;
	public Action EventDropPressed;
	public Action EventToggleTimeScale;
	public Action EventPowerUpButtonPressed;
	public Action EventGliderFlyAgainPressed;

	// The airplane spawns with its engines running, brakes off and gear down.
	private bool _engines = true;
	/// <summary>
	/// These flags are the HUD's own idea of the cockpit state; each press flips one, and none is
	/// read back from the airplane.
	/// </summary>
	private bool _brakes;
	private bool _landingGear = true;
	/// <summary>
	/// Zero means no altitude limit, which also keeps the relative altitude bar hidden and not
	/// updated.
	/// </summary>
	private float _maxRelativeAltitude;
	private float _maxWingAngle;
	/// <summary>
	/// Set once the speed needle has been initialised on the first readout.
	/// </summary>
	private bool _needleReady;

	#region Buttons

	public void ThrottleSliderChanged()
	{
		// Passes the bar value unchanged, in the progress bar's 0 to 1 range.
		Raise(EventThrottleChanged, _throttleBar.value);
	}

	/// <summary>
	/// Maps the bar's 0..1 onto -1..1: 0 gives -1, 0.25 gives -0.5, 1 gives +1.
	/// </summary>
	public void RudderSliderChanged()
	{
		// The slider's middle is the neutral rudder.
		Raise(EventRudderChanged, _rudderBar.value * 2f - 1f);
	}

	public void EnginesPressed()
	{
		// The raised value is the state after the press; engines have no indicator object to
		// update.
		_engines = !_engines;
		Raise(EventToggleEngines, _engines);
	}

	public void ToggleBrakes()
	{
		_brakes = !_brakes;
		_brakesOn.SetActive(_brakes);
		Raise(EventToggleBrakes, _brakes);
	}

	public void ToggleLandingGear()
	{
		_landingGear = !_landingGear;
		_landingGearDown.SetActive(_landingGear);
		Raise(EventToggleLandingGear, _landingGear);
	}

	public void PausePressed()
	{
		Raise(EventTogglePause);
	}

	public void DropPressed()
	{
		Raise(EventDropPressed);
	}

	public void TimeScalePressed()
	{
		Raise(EventToggleTimeScale);
	}

	public void PowerUpPressed()
	{
		Raise(EventPowerUpButtonPressed);
	}

	public void GliderFlyAgainPressed()
	{
		// Hidden before the event is raised, so it takes one press until a caller shows it again
		// through GliderFlyAgainState.
		_gliderFlyAgainButton.SetActive(false);
		Raise(EventGliderFlyAgainPressed);
	}

	/// <summary>
	/// Shared by the buttons: with no subscriber the press does nothing.
	/// </summary>
	private static void Raise(Action handler)
	{
		if (handler != null) handler();
	}

	private static void Raise<T>(Action<T> handler, T value)
	{
		if (handler != null) handler(value);
	}

	#endregion

	#region Setup

	public void Setup(List<MissionObjective> objectives, List<VisibleOnRadar> visibleOnRadar, int radarViewScale)
	{
		_radar.Setup(objectives, visibleOnRadar, radarViewScale);
	}

	public void SetupPowerup(PowerupData powerup)
	{
		// Shown only for a powerup that exists and is unlocked; null hides it.
		_powerupButton.SetActive(powerup != null && powerup.HasUnlocked);
	}

	/// <summary>
	/// These setters only show or hide their group; they do not reset the local toggle flags.
	/// </summary>
	public void SetThrottleState(bool visible) { _throttleGroup.SetActive(visible); }
	public void ShowRudder(bool visible) { _rudderGroup.SetActive(visible); }
	public void SetBreaksGroupState(bool visible) { _brakesGroup.SetActive(visible); }
	public void SetLandingGearButtonActive(bool active) { _landingGearButton.SetActive(active); }
	public void SetDropButtonActive(bool active) { _dropButton.SetActive(active); }
	public void GliderFlyAgainState(bool active) { _gliderFlyAgainButton.SetActive(active); }

	public void SetThrottle(float value)
	{
		_throttleBar.value = value;
	}

	/// <summary>
	/// Without a limit (0) the relative altitude bar is hidden.
	/// </summary>
	public void SetMaxRelativeAltitude(float maxAltitude)
	{
		_maxRelativeAltitude = maxAltitude;
		_relativeAltitude.gameObject.SetActive(maxAltitude > 0);
	}

	public void StartRaceCountdown(uint from, uint to)
	{
		_raceCountdown.gameObject.SetActive(true);
		_raceCountdown.StartCountdown(from, to);
	}

	#endregion

	#region Readouts

	public void SetHudInfo(float knots, float relativeAltitude, float climbFeetPerMinute)
	{
		if (!_needleReady)
		{
			// Initialised on the first readout rather than in setup.
			_speedNeedle.Init();
			_needleReady = true;
		}
		_speedLabel.text = Mathf.RoundToInt(knots).ToString();
		_speedNeedle.SetNeedleValue(knots, relativeAltitude);
		// Metres to feet, then rounded: 100 m shows 328.
		_altitudeLabel.text = Mathf.RoundToInt(relativeAltitude * Conversions.MetersToFeet).ToString();
		// Climb arrives already in feet per minute and is only rounded.
		_climbLabel.text = Mathf.RoundToInt(climbFeetPerMinute).ToString();
		// Skipped with no limit, matching the hidden bar.
		if (_maxRelativeAltitude > 0)
		{
			_relativeAltitude.SetInfo(relativeAltitude, _maxRelativeAltitude);
		}
	}

	public void UpdateRadar(Vector2 position, float headingDegrees)
	{
		_radar.UpdateRadar(position, headingDegrees);
	}

	public void AddFreeFlightObjective(FreeFlightObjective objective)
	{
		// Only the destination spot is added to the radar, not the origin.
		_radar.AddTarget(objective.MissionSpot.transform);
	}

	public void ClearRadarObjectives()
	{
		_radar.ClearTargets();
	}

	public void SetCurrentObjectiveDescription(string text, bool radarAlert)
	{
		_objectiveLabel.text = text;
		if (radarAlert)
		{
			// The radar alert plays only when asked; the label text always changes.
			_radar.PlayAlert();
		}
	}

	public void SetTargetTimeVisible(bool visible) { _targetTimeGroup.SetActive(visible); }

	public void SetTargetTime(float seconds)
	{
		// Rounds up, so any time left shows at least 0:01: 59.2 s shows 1:00, 125.5 s shows 2:06,
		// and negative values clamp to 0:00.
		int whole = Mathf.Max(0, Mathf.CeilToInt(seconds));
		_targetTimeLabel.text = string.Format("{0}:{1:00}", whole / 60, whole % 60);
	}

	public void SetTargetDistanceVisible(bool visible) { _targetDistanceGroup.SetActive(visible); }

	public void SetTargetDistance(float feet, bool tooClose, bool tooFar)
	{
		// The value is rounded and given an ft suffix; the label turns red when either edge of the
		// distance band is crossed.
		_targetDistanceLabel.text = Mathf.RoundToInt(feet) + "ft";
		_targetDistanceLabel.color = tooClose || tooFar ? Color.red : Color.white;
	}

	public void SetTargetFocusState(bool visible) { _targetFocus.SetActive(visible); }

	/// <summary>
	/// Puts the focus mark over the target as the main camera sees it (1 UI unit per metre at 1 m ahead); behind the camera it
	/// goes off.
	/// </summary>
	public void UpdateTargetFocus(Vector3 position)
	{
		// Camera-local coordinates, where positive z is in front of the camera.
		Vector3 view = Camera.main.transform.InverseTransformPoint(position);
		_targetFocus.SetActive(view.z > 0);
		if (view.z > 0)
		{
			// Perspective divide: a target 10 m right and 20 m ahead lands at x 0.5.
			_targetFocus.transform.localPosition = new Vector3(view.x / view.z, view.y / view.z, 0f);
		}
	}

	public void SetMissionProgressVisible(bool visible) { _missionProgressGroup.SetActive(visible); }
	public void SetMissionProgress(float progress) { _missionProgressBar.value = progress; }

	public void SetWingAngleState(bool visible, float maxAngle)
	{
		_wingAngleGroup.SetActive(visible);
		// Kept as the red threshold for UpdateWingAngle even when the group is hidden.
		_maxWingAngle = maxAngle;
	}

	/// <summary>
	/// The bank as Unity's Euler z (0..360); past the limit the readout turns red.
	/// </summary>
	public void UpdateWingAngle(float angle)
	{
		// DeltaAngle maps 0..360 to -180..180: an Euler z of 350 reads -10°, red when the limit is
		// below 10.
		float bank = Mathf.DeltaAngle(0f, angle);
		_wingAngleLabel.text = Mathf.RoundToInt(bank) + "°";
		_wingAngleLabel.color = Mathf.Abs(bank) > _maxWingAngle ? Color.red : Color.white;
	}

	public void SetPassengerCounterState(bool visible) { _passengerGroup.SetActive(visible); }

	public void UpdatePassengerCounter(int partial, int total)
	{
		// Shown as partial over total, for example 6/10.
		_passengerLabel.text = partial + "/" + total;
	}

	/// <summary>
	/// Passengers boarding (+) or leaving (-).
	/// </summary>
	public void ShowPassengerFlux(int passengers, bool boarding)
	{
		// The sign comes from the flag, not from the count: boarding 3 shows +3, leaving 3 shows
		// -3.
		_passengerFluxLabel.text = (boarding ? "+" : "-") + passengers;
		Restart(_passengerFluxLabel.gameObject);
	}

	public void ChangePosition(int position)
	{
		// The race position is shown as a bare number.
		_racePositionLabel.text = position.ToString();
	}

	#endregion

	#region Alerts and feedback

	public void SetBreakAlertState(bool active) { _breakAlert.SetActive(active); }
	/// <summary>
	/// Alert setters only show or hide; the HUD keeps no state for them.
	/// </summary>
	public void SetLandingGearAlertState(bool active) { _landingGearAlert.SetActive(active); }
	public void SetEngineFailLabelState(bool active) { _engineFailLabel.SetActive(active); }
	public void SetGliderWindState(bool active) { _gliderWind.SetActive(active); }
	public void ShowCheckPoint() { Restart(_checkpointFeedback); }
	public void ShowTryAgain() { Restart(_tryAgainFeedback); }
	public void ShowCollectStar() { Restart(_collectStarFeedback); }

	public void GainedCash(int coins)
	{
		// The label is set before the replay so the animation shows the new amount.
		_gainedCashLabel.text = "+" + coins;
		Restart(_gainedCashLabel.gameObject);
	}

	public void GainedXp(int xp)
	{
		_gainedXpLabel.text = "+" + xp + " XP";
		Restart(_gainedXpLabel.gameObject);
	}

	public void ShowMissionCompleted(int reward, int xp)
	{
		_missionCompletedRewardLabel.text = "+" + reward;
		_missionCompletedXpLabel.text = "+" + xp + " XP";
		// Both labels are filled before the group's animation replays.
		Restart(_missionCompletedGroup);
	}

	// Turning a feedback object off and on replays its animation.
	private static void Restart(GameObject feedback)
	{
		// An object already off is simply turned on; the off step matters only when it is still
		// showing.
		feedback.SetActive(false);
		feedback.SetActive(true);
	}

	#endregion
}
