using UnityEngine;

/// <summary>
/// Follow a target (another airplane) within a distance band for the objective's time; the level's tracker fails it when the
/// airplane stays out of the band too long.
/// </summary>
public class FollowTargetMissionObjective : MissionObjective
{
	[SerializeField]
	private Transform _target;

	[SerializeField]
	private float _minDistance = 20f;

	[SerializeField]
	private float _maxDistance = 200f;

	[SerializeField]
	private float _toleranceNear = 3f;

	[SerializeField]
	private float _toleranceFar = 5f;

	public Transform Target { get { return _target; } }
	public float MinDistance { get { return _minDistance; } }
	public float MaxDistance { get { return _maxDistance; } }
	public float ToleranceNear { get { return _toleranceNear; } }
	public float ToleranceFar { get { return _toleranceFar; } }

	/// <summary>
	/// Keeping up until the time is over completes it.
	/// </summary>
	protected override void TimeUp()
	{
		Complete();
	}

	protected override bool Reached()
	{
		return false;
	}
}
