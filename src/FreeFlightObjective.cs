using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A free-flight job offered at a spot: fly to another spot (MissionSpot) and land there, within a time when it has one; with
/// passengers, carry them there in as many trips as the airplane's seats need (ProgressPartial of ProgressTotal delivered).
/// </summary>
public class FreeFlightObjective
{
	private readonly int _reward;

	public FreeFlightObjective(MissionSpot from, MissionSpot to, int reward, int passengers, float time)
	{
		From = from;
		MissionSpot = to;
		_reward = reward;
		ProgressTotal = passengers;
		Time = time;
	}

	public MissionSpot From { get; private set; }
	public MissionSpot MissionSpot { get; private set; }
	public int ProgressTotal { get; private set; }
	public int ProgressPartial { get; set; }
	public float Time { get; private set; }
	public float RemaningTime { get; set; }

	public bool IsProgressMission { get { return ProgressTotal > 0; } }

	public string Description
	{
		get { return string.Format(Localization.Get(IsProgressMission ? "FreeFlightObjectivePassengers" : "FreeFlightObjectiveFly"), MissionSpot.name, ProgressTotal); }
	}

	public int GetReward()
	{
		return _reward;
	}

	public IEnumerable<RadioMsg> RadioMessages()
	{
		RadioMsg msg = ScriptableObject.CreateInstance<RadioMsg>();
		msg.Init(Description, 10, false, true, false, false);
		yield return msg;
	}

	public SavedObjective Save()
	{
		return new SavedObjective { _from = From.name, _to = MissionSpot.name, _reward = _reward, _passengers = ProgressTotal, _time = Time };
	}
}
