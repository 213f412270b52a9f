using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A step of a mission: reach this object's zone (its collider), or come to a stop in it when it is a landing, within its time
/// when it has one. The MissionController starts the steps in order.
/// </summary>
public class MissionObjective : MonoBehaviour
{
	[SerializeField]
	private string _description;

	[SerializeField]
	private List<RadioMsg> _radioMessages = new List<RadioMsg>();

	/// <summary>
	/// Seconds to reach it; 0 for no limit.
	/// </summary>
	[SerializeField]
	private float _time;

	[SerializeField]
	private bool _landing;

	/// <summary>
	/// Reaching it fails the airplane's engine.
	/// </summary>
	[SerializeField]
	private bool _engineFail;

	protected MissionController Controller { get; private set; }
	protected Airplane Airplane { get; private set; }

	public List<RadioMsg> RadioMessages { get { return _radioMessages; } }
	public string Description { get { return _description; } }
	public bool IsTimedObjective { get { return _time > 0; } }
	public float RemaningTime { get; set; }
	public bool IsEngineFail { get { return _engineFail; } }
	public int Number { get; set; }
	public bool IsActive { get; private set; }
	public bool IsCompleted { get; private set; }

	public virtual bool IsProgressMission { get { return false; } }

	public virtual float GetProgress()
	{
		return 0f;
	}

	public virtual void Begin(MissionController controller, Airplane airplane)
	{
		Controller = controller;
		Airplane = airplane;
		RemaningTime = _time;
		IsActive = true;
	}

	protected void Complete()
	{
		IsActive = false;
		IsCompleted = true;
		Controller.ObjectiveCompleted(this);
	}

	protected virtual void TimeUp()
	{
		IsActive = false;
		Controller.ObjectiveTimeOut(this);
	}

	protected virtual bool Reached()
	{
		Collider zone = GetComponent<Collider>();
		return zone != null && zone.bounds.Contains(Airplane.Position) && (!_landing || Airplane.GetCurrentState() == Airplane.State.Landed);
	}

	protected virtual void Update()
	{
		if (!IsActive)
		{
			return;
		}
		if (IsTimedObjective)
		{
			RemaningTime -= GameTime.DeltaTime;
			if (RemaningTime <= 0)
			{
				TimeUp();
				return;
			}
		}
		if (Reached())
		{
			Complete();
		}
	}
}
