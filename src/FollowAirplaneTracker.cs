/*
 * Classifies the distance from an airplane to a target on each Calculate call and fails it once
 * the airplane stays outside the band too long; the out-of-band time grows by GameTime.DeltaTime,
 * so it should be called once per frame.
 */
using UnityEngine;

/// <summary>
/// Keeps an airplane within a distance band of a target: too close or too far for longer than its tolerance (seconds) fails.
/// </summary>
public class FollowAirplaneTracker
{
	public enum State
	{
		Ok,
		TooClose,
		TooFar,
		Fail
	}

	private readonly Transform _airplane;
	private readonly Transform _target;
	private readonly float _minDistance;
	private readonly float _maxDistance;
	private readonly float _toleranceNear;
	private readonly float _toleranceFar;
	private float _outsideTime;

	public FollowAirplaneTracker(Transform airplane, Transform target, float minDistance, float maxDistance, float toleranceNear, float toleranceFar)
	{
		_airplane = airplane;
		_target = target;
		_minDistance = minDistance;
		_maxDistance = maxDistance;
		_toleranceNear = toleranceNear;
		_toleranceFar = toleranceFar;
	}

	public State Calculate(out float distance)
	{
		distance = Vector3.Distance(_airplane.position, _target.position);
		// A distance equal to either limit counts as Ok.
		State state = distance < _minDistance ? State.TooClose : distance > _maxDistance ? State.TooFar : State.Ok;
		_outsideTime = state == State.Ok ? 0f : _outsideTime + GameTime.DeltaTime;
		// Time spent too far and too close adds up, and only the current side's tolerance applies;
		// with toleranceNear 3, a fourth second too close returns Fail.
		if (_outsideTime > (state == State.TooClose ? _toleranceNear : _toleranceFar))
		{
			return State.Fail;
		}
		return state;
	}

	public Vector3 GetTargetPosition()
	{
		return _target.position;
	}
}
