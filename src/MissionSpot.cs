using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A free-flight airfield or water spot: coming to a stop in its zone (its collider) is a landing, which pays for the flight
/// (Coin) and offers jobs to the other spots; leaving the zone is a take-off.
/// </summary>
public class MissionSpot : MonoBehaviour
{
	public enum SpotPlaceType
	{
		Ground,
		Water
	}

	public enum MissionType
	{
		None,
		Coin
	}

	[SerializeField] private SpotPlaceType _spotType;
	[SerializeField] private Transform _airplaneSpawnPoint;
	[SerializeField] private MissionType _missionType = MissionType.Coin;
	[SerializeField] private int _offerCount = 2;
	[SerializeField] private float _rewardPerKilometre = 100f;
	[SerializeField] private int _passengers;
	/// <summary>
	/// Seconds per kilometre a job from here may take; 0 for no limit.
	/// </summary>
	[SerializeField] private float _timePerKilometre;

	public Action<MissionSpot> LandedSpotEvent;
	public Action<MissionSpot> LeaveSpotEvent;

	private FreeFlightController _controller;
	private Airplane _airplane;
	private MissionType _currentType;
	private List<FreeFlightObjective> _offer;
	private bool _inside;
	private bool _landed;

	public SpotPlaceType SpotType { get { return _spotType; } }
	public Transform AirplaneSpawnPoint { get { return _airplaneSpawnPoint; } }
	public MissionType CurrentType { get { return _currentType; } }

	private void Awake()
	{
		_currentType = _missionType;
	}

	internal void Init(FreeFlightController controller, Airplane airplane)
	{
		_controller = controller;
		_airplane = airplane;
	}

	/// <summary>
	/// No pay here until the airplane has left.
	/// </summary>
	public void ClearMission()
	{
		_currentType = MissionType.None;
	}

	/// <summary>
	/// The jobs on offer here, to the nearest other spots; kept until the airplane leaves, and saved meanwhile.
	/// </summary>
	public List<FreeFlightObjective> GetObjectives()
	{
		if (_offer == null)
		{
			_offer = _controller.Spots.Where(s => s != this)
				.OrderBy(s => Vector3.Distance(s.transform.position, transform.position)).Take(_offerCount)
				.Select(s => {
					float km = Vector3.Distance(s.transform.position, transform.position) / 1000f;
					return new FreeFlightObjective(this, s, Mathf.RoundToInt(km * _rewardPerKilometre), _passengers, km * _timePerKilometre);
				}).ToList();
		}
		App.SavedObjectives = _offer.Select(o => o.Save()).ToList();
		return _offer;
	}

	/// <summary>
	/// Offers again the saved jobs that came from here.
	/// </summary>
	public List<FreeFlightObjective> RestoreObjectives(List<SavedObjective> saved, FreeFlightController controller)
	{
		_offer = saved.Where(s => s._from == name && controller.GetMissionSpot(s._to) != null)
			.Select(s => new FreeFlightObjective(this, controller.GetMissionSpot(s._to), s._reward, s._passengers, s._time)).ToList();
		return _offer;
	}

	private void Update()
	{
		if (_airplane == null)
		{
			return;
		}
		bool inside = GetComponent<Collider>().bounds.Contains(_airplane.Position);
		bool landed = inside && _airplane.GetCurrentState() == Airplane.State.Landed;
		if (landed && !_landed && LandedSpotEvent != null)
		{
			LandedSpotEvent(this);
		}
		_landed = landed;
		if (_inside && !inside)
		{
			_currentType = _missionType;
			_offer = null;
			if (App.SavedObjectives != null && App.SavedObjectives.Exists(s => s._from == name))
			{
				App.SavedObjectives = null;
			}
			if (LeaveSpotEvent != null)
			{
				LeaveSpotEvent(this);
			}
		}
		_inside = inside;
	}
}
