/*
 * Collects every MissionSpot below it, including inactive ones, and on Init hooks their landing
 * events to Landed. StartObjective makes one job current and boards its passengers. Each landing
 * at the destination delivers those on board, and a passenger job completes only once all are
 * delivered, with reboarding at the origin spot between trips. Update adds up flown time for the
 * coin reward and counts down timed jobs. Completion and timeout both clear the current job before
 * raising their event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs free flight: the mission spots below this object, the job the player took (landing at its spot completes it, or
/// delivers its passengers, in trips), its time limit, the pay for flight time, and the glider's start in the air.
/// </summary>
public class FreeFlightController : MonoBehaviour
{
	[Serializable]
	public class StartState
	{
		[SerializeField]
		private Airplane.AirplaneSnapshot _airplaneSnapshot;

		public Airplane.AirplaneSnapshot AirplaneSnapshot { get { return _airplaneSnapshot; } }
	}

	[SerializeField] private Transform _overviewCameraPosition;
	[SerializeField] private StartState _airplaneStart = new StartState();
	[SerializeField] private float _coinsPerMinute = 60f;

	public Action<FreeFlightObjective> EventObjectiveCompleted;
	public Action<FreeFlightObjective> EventObjectiveStarted;
	public Action<FreeFlightObjective> EventObjectiveTimeOut;
	public Action<int, int> EventObjectiveProgress;
	public Action<int> EventObjectiveProgressPrepare;
	public Action<List<MissionSpot>> EventSpotsLoaded;

	private List<MissionSpot> _spots;
	private Airplane _airplane;
	private FreeFlightObjective _objective;
	private int _onBoard;
	private float _flightTime;

	public List<MissionSpot> Spots { get { return _spots; } }
	public Transform OverviewCameraPosition { get { return _overviewCameraPosition; } }
	public StartState AirplaneStart { get { return _airplaneStart; } }

	public MissionSpot RandomMissionSpot
	{
		// The int overload of Range excludes the upper bound, so any index it returns is valid;
		// with no spots the indexing throws.
		get { return _spots[UnityEngine.Random.Range(0, _spots.Count)]; }
	}

	private void Awake()
	{
		_spots = new List<MissionSpot>(GetComponentsInChildren<MissionSpot>(true));
	}

	private void OnDestroy()
	{
		// Jobs on offer are kept only while the player is in free flight.
		if (App.IsValid)
		{
			App.SavedObjectives = null;
		}
	}

	public MissionSpot GetMissionSpot(string name)
	{
		return _spots.Find(s => s.name == name);
	}

	public void Init(Airplane airplane)
	{
		_airplane = airplane;
		foreach (MissionSpot spot in _spots)
		{
			spot.Init(this, airplane);
			spot.LandedSpotEvent += Landed;
		}
		if (EventSpotsLoaded != null)
		{
			EventSpotsLoaded(_spots);
		}
	}

	public bool IsObjectiveActive()
	{
		return _objective != null;
	}

	public FreeFlightObjective GetObjective()
	{
		return _objective;
	}

	/// <summary>
	/// The coins for the time flown since the last pay.
	/// </summary>
	public int GetRewardFlightTime()
	{
		// At 60 coins per minute, 90 s of flight gives RoundToInt(90) = 90 coins; the timer then
		// resets, so each flown second is paid once.
		int reward = Mathf.RoundToInt(_flightTime * _coinsPerMinute / 60f);
		_flightTime = 0f;
		return reward;
	}

	public void StartObjective(FreeFlightObjective objective)
	{
		_objective = objective;
		objective.ProgressPartial = 0;
		objective.RemaningTime = objective.Time;
		// Starting a job clears App.SavedObjectives, the saved list of jobs on offer.
		App.SavedObjectives = null;
		if (EventObjectiveStarted != null)
		{
			EventObjectiveStarted(objective);
		}
		Board();
	}

	public void ResetGlider()
	{
		_airplane.RestoreSnapshot(_airplaneStart.AirplaneSnapshot);
	}

	private void Board()
	{
		if (_objective.IsProgressMission)
		{
			// Boards no more than the seats or the passengers still to deliver: capacity 4, total
			// 10 and 8 delivered gives 2.
			_onBoard = Mathf.Min(App.User.SelectedAirplane.PassengersCapacity, _objective.ProgressTotal - _objective.ProgressPartial);
			if (EventObjectiveProgressPrepare != null)
			{
				EventObjectiveProgressPrepare(_onBoard);
			}
		}
	}

	private void Landed(MissionSpot spot)
	{
		if (_objective == null)
		{
			return;
		}
		if (spot == _objective.MissionSpot)
		{
			if (_objective.IsProgressMission)
			{
				_objective.ProgressPartial += _onBoard;
				_onBoard = 0;
				if (EventObjectiveProgress != null)
				{
					EventObjectiveProgress(_objective.ProgressPartial, _objective.ProgressTotal);
				}
				if (_objective.ProgressPartial < _objective.ProgressTotal)
				{
					return;
				}
			}
			FreeFlightObjective completed = _objective;
			// Cleared before the event so handlers see no current job and may start another.
			_objective = null;
			if (EventObjectiveCompleted != null)
			{
				EventObjectiveCompleted(completed);
			}
		}
		else if (spot == _objective.From && _onBoard == 0)
		{
			// Back at the origin with nobody on board, the next group boards.
			Board();
		}
	}

	private void Update()
	{
		if (_airplane == null)
		{
			return;
		}
		if (_airplane.GetCurrentState() == Airplane.State.Flying)
		{
			_flightTime += GameTime.DeltaTime;
		}
		// Only timed jobs (Time > 0) count down; the decrement sits inside the condition, so
		// untimed jobs never touch RemaningTime.
		if (_objective != null && _objective.Time > 0 && (_objective.RemaningTime -= GameTime.DeltaTime) <= 0)
		{
			FreeFlightObjective timedOut = _objective;
			_objective = null;
			if (EventObjectiveTimeOut != null)
			{
				EventObjectiveTimeOut(timedOut);
			}
		}
	}
}
