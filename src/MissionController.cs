/*
 * Plays a mission from StartMission, which begins objective 0. Each objective reports back through
 * ObjectiveCompleted, which begins the next one. After the last objective the mission ends, either
 * as completed or, in a race not won in first place, as a race failure. Update runs only after
 * Init has supplied the airplane and while the mission is running; it counts down the mission
 * time, ranks the race and checks the wing-walking bank angle. A mission time-out, an objective
 * time-out, a wing failure or the end of the last objective clears _running, which stops all of
 * these checks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs a mission: its objectives one after another, its time limit, stars, the race against AI flyers or the wing walker's
/// bank limit; tells the level what happens through its events. It also holds the mission's places (overview camera, spawn,
/// end cutscene) and its weather and altitude limit.
/// </summary>
public class MissionController : MonoBehaviour
{
	[Serializable]
	public class CrosswindSettings
	{
		[SerializeField]
		private Transform _direction;

		[SerializeField]
		private float _intensity;

		public Transform Direction { get { return _direction; } }
		public float Intensity { get { return _intensity; } }
	}

	[Serializable]
	public class TurbulenceSettings
	{
		[SerializeField]
		private float _intensity;

		public float Intensity { get { return _intensity; } }
	}

	/// <summary>
	/// How the airplane starts when it starts in the air.
	/// </summary>
	[Serializable]
	public class StartState
	{
		[SerializeField]
		private Airplane.AirplaneSnapshot _airplaneSnapshot;

		public Airplane.AirplaneSnapshot AirplaneSnapshot { get { return _airplaneSnapshot; } }
	}

	[SerializeField] private List<MissionObjective> _objectives = new List<MissionObjective>();
	[SerializeField] private Transform _overviewCameraPosition;
	[SerializeField] private Transform _airplaneSpawnPoint;
	[SerializeField] private Transform _endCutseneCameraPosition;
	[SerializeField] private Transform _endCutseneStartPosition;
	[SerializeField] private Transform _endCutseneEndPosition;
	[SerializeField] private bool _startInAir;
	[SerializeField] private StartState _airplaneState = new StartState();
	/// <summary>
	/// Seconds for the whole mission; 0 for no limit.
	/// </summary>
	[SerializeField] private float _time;
	[SerializeField] private float _maxAllowedAltitude;
	[SerializeField] private CrosswindSettings _crosswind = new CrosswindSettings();
	[SerializeField] private TurbulenceSettings _turbulence = new TurbulenceSettings();
	[SerializeField] private bool _loudWindSound;
	[SerializeField] private int _radarViewScale = 2;
	[SerializeField] private bool _isRace;
	[SerializeField] private List<Transform> _racers = new List<Transform>();
	[SerializeField] private bool _isWingWalking;
	[SerializeField] private float _maxWingAngle = 30f;

	public Action EventMissionCompleted;
	public Action<MissionObjective, MissionObjective> EventObjectiveCompleted;
	public Action<MissionObjective> EventObjectiveStarted;
	public Action<MissionObjective> EventObjectiveTimeOut;
	public Action EventMissionTimeOut;
	public Action<CollectableStar> EventStarCollected;
	public Action<int> EventObjectiveFailRace;
	public Action<int> EventChangedRacePosition;
	public Action EventObjectiveFailWing;

	private Airplane _airplane;
	private bool _running;
	private int _racePosition;

	public List<MissionObjective> Objectives { get { return _objectives; } }
	public Transform OverviewCameraPosition { get { return _overviewCameraPosition; } }
	public Transform AirplaneSpawnPoint { get { return _airplaneSpawnPoint; } }
	public Transform EndCutseneCameraPosition { get { return _endCutseneCameraPosition; } }
	public Transform EndCutseneStartPosition { get { return _endCutseneStartPosition; } }
	public Transform EndCutseneEndPosition { get { return _endCutseneEndPosition; } }
	/// <summary>
	/// Null whenever _startInAir is off, even though _airplaneState is always set.
	/// </summary>
	public StartState AirplaneState { get { return _startInAir ? _airplaneState : null; } }
	public bool IsTimedMission { get { return _time > 0; } }
	public float RemaningTime { get; set; }
	public float MaxAllowedAltitude { get { return _maxAllowedAltitude; } }
	/// <summary>
	/// Null unless the intensity is above 0, so a zero or negative intensity means no crosswind;
	/// Turbulence works the same way.
	/// </summary>
	public CrosswindSettings Crosswind { get { return _crosswind.Intensity > 0 ? _crosswind : null; } }
	public TurbulenceSettings Turbulence { get { return _turbulence.Intensity > 0 ? _turbulence : null; } }
	public bool LoudWindSound { get { return _loudWindSound; } }
	public int RadarViewScale { get { return _radarViewScale; } }
	public bool IsRace { get { return _isRace; } }
	public bool IsWingWalking { get { return _isWingWalking; } }
	public float MaxWingAngle { get { return _maxWingAngle; } }

	/// <summary>
	/// Numbers the objectives by their list position from 0. It subscribes only the stars that
	/// FindObjectsOfType returns here, which are the active ones at Awake.
	/// </summary>
	private void Awake()
	{
		// Without a list, the objectives are the ones below this object, in order.
		if (_objectives.Count == 0)
		{
			_objectives.AddRange(GetComponentsInChildren<MissionObjective>(true));
		}
		for (int i = 0; i < _objectives.Count; i++)
		{
			_objectives[i].Number = i;
		}
		foreach (CollectableStar star in FindObjectsOfType<CollectableStar>())
		{
			star.EventCollected += StarCollected;
		}
	}

	public void Init(Airplane airplane)
	{
		_airplane = airplane;
	}

	/// <summary>
	/// Indexes the list directly, so it throws when there are no objectives; the same holds for
	/// GetLastObjective and StartMission.
	/// </summary>
	public MissionObjective GetFirstObjective()
	{
		return _objectives[0];
	}

	public MissionObjective GetLastObjective()
	{
		return _objectives[_objectives.Count - 1];
	}

	public void StartMission()
	{
		RemaningTime = _time;
		_running = true;
		// Only one objective is begun at a time; each later one waits for the previous one to
		// complete.
		Begin(_objectives[0]);
	}

	private void Begin(MissionObjective objective)
	{
		objective.Begin(this, _airplane);
		if (EventObjectiveStarted != null)
		{
			EventObjectiveStarted(objective);
		}
	}

	internal void ObjectiveCompleted(MissionObjective objective)
	{
		int index = _objectives.IndexOf(objective);
		// For example, with 3 objectives, completing index 2 gives next = null, which ends the
		// mission.
		MissionObjective next = index + 1 < _objectives.Count ? _objectives[index + 1] : null;
		if (objective.IsEngineFail)
		{
			// EngineFail is called before the completion event is raised.
			_airplane.EngineFail();
		}
		if (EventObjectiveCompleted != null)
		{
			EventObjectiveCompleted(objective, next);
		}
		if (next != null)
		{
			Begin(next);
			return;
		}
		// Running is cleared before the end events fire, so Update stops its timing and race
		// checks.
		_running = false;
		// A race is won only in first place.
		if (_isRace && _racePosition > 1)
		{
			// _racePosition starts at 0 and changes only in Update, so a race that never got a
			// place is counted as completed. A place of 2 or worse raises the failure with that
			// place.
			if (EventObjectiveFailRace != null) EventObjectiveFailRace(_racePosition);
		}
		else if (EventMissionCompleted != null)
		{
			EventMissionCompleted();
		}
	}

	internal void ObjectiveTimeOut(MissionObjective objective)
	{
		// An objective's time-out ends the whole mission run.
		_running = false;
		if (EventObjectiveTimeOut != null)
		{
			EventObjectiveTimeOut(objective);
		}
	}

	private void StarCollected(CollectableStar star)
	{
		if (EventStarCollected != null)
		{
			EventStarCollected(star);
		}
	}

	private void Update()
	{
		if (!_running || _airplane == null)
		{
			return;
		}
		if (IsTimedMission)
		{
			// The clock uses GameTime.DeltaTime. For example, with _time 60, once 60 seconds of
			// game time have passed, RemaningTime <= 0 and the mission times out; the race and
			// wing checks are skipped on that frame.
			RemaningTime -= GameTime.DeltaTime;
			if (RemaningTime <= 0)
			{
				_running = false;
				if (EventMissionTimeOut != null) EventMissionTimeOut();
				return;
			}
		}
		if (_isRace)
		{
			// Place: one plus the flyers nearer the finish (the last objective) than the airplane.
			Vector3 finish = GetLastObjective().transform.position;
			float distance = Vector3.Distance(_airplane.Position, finish);
			// For example, with the airplane 500 from the finish and racers at 300 and 800, one
			// racer is nearer, so the place is 2. Racers at exactly the same distance do not count
			// as ahead.
			int position = 1 + _racers.FindAll(r => Vector3.Distance(r.position, finish) < distance).Count;
			// The event fires only on a change. Since the place starts at 0, it also fires on the
			// first checked frame.
			if (position != _racePosition)
			{
				_racePosition = position;
				if (EventChangedRacePosition != null) EventChangedRacePosition(position);
			}
		}
		// The limit applies to banking either way. With 30, a bank of 31 or -31 fails, while
		// exactly 30 passes.
		if (_isWingWalking && Mathf.Abs(_airplane.Aircraft.GetBankDegrees()) > _maxWingAngle)
		{
			_running = false;
			if (EventObjectiveFailWing != null) EventObjectiveFailWing();
		}
	}
}
