using System;
using UnityEngine;

/// <summary>
/// Drop objects over a zone: while the airplane is over it the HUD offers the drop button; each object dropped there counts,
/// and the objective completes once NumberOfObjects have gone down.
/// </summary>
public class DropMissionObjective : MissionObjective
{
	[Serializable]
	public class DropZone
	{
		[SerializeField]
		private Transform _center;

		[SerializeField]
		private float _radius = 50f;

		public DropZone(Transform center, float radius)
		{
			_center = center;
			_radius = radius;
		}

		public Transform Center { get { return _center; } }
		public float Radius { get { return _radius; } }

		/// <summary>
		/// 0 over the centre, 1 at the rim and beyond.
		/// </summary>
		public float DistanceFactor(Vector2 position)
		{
			return Mathf.Clamp01(Vector2.Distance(position, new Vector2(_center.position.x, _center.position.z)) / _radius);
		}
	}

	[SerializeField]
	private DropObject _dropObject;

	[SerializeField]
	private int _numberOfObjects = 1;

	[SerializeField]
	private float _dropsInterval = 0.5f;

	private DropZone _zone;
	private bool _inside;
	private int _dropped;

	public int NumberOfObjects { get { return _numberOfObjects; } }
	public float DropsInterval { get { return _dropsInterval; } }

	public override bool IsProgressMission { get { return true; } }

	public override float GetProgress()
	{
		return _dropped / (float)_numberOfObjects;
	}

	public override void Begin(MissionController controller, Airplane airplane)
	{
		base.Begin(controller, airplane);
		_zone = new DropZone(transform, GetComponent<Collider>().bounds.extents.x);
		_dropped = 0;
		airplane.EventObjectDropped += ObjectDropped;
	}

	private void ObjectDropped(DropObject dropped)
	{
		if (IsActive && ++_dropped >= _numberOfObjects)
		{
			Airplane.EventObjectDropped -= ObjectDropped;
			Airplane.ExitDropZone();
			Complete();
		}
	}

	protected override bool Reached()
	{
		bool inside = GetComponent<Collider>().bounds.Contains(Airplane.Position);
		if (inside != _inside)
		{
			_inside = inside;
			if (inside) Airplane.EnterDropZone(_dropObject, _zone);
			else Airplane.ExitDropZone();
		}
		return false;
	}
}
