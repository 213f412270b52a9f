using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The HUD radar's contents: the mission's objectives, the free-flight objective's spots and the objects marked VisibleOnRadar,
/// placed around the airplane north up within the radar's range; the ones beyond it sit on the rim, pointing at them.
/// </summary>
public class MissionRadar : MonoBehaviour
{
	public enum ItemShape
	{
		Square,
		Cross,
		None,
		Circle
	}

	public enum ItemState
	{
		Active,
		Completed,
		Deactive,
		Drop,
		Passengers,
		Rescue,
		Coin
	}

	public class RadarItem
	{
		public int Number;
		public Vector2 Position;
		public bool OutOfView;
		public float Angle;
		public ItemShape Shape;
		public ItemState State;
		public bool VisibleOutOfView;
	}

	[SerializeField]
	private RadarUIController _radarUI;

	/// <summary>
	/// The radar's rim in UI units.
	/// </summary>
	[SerializeField]
	private float _radius = 60f;

	private List<MissionObjective> _objectives = new List<MissionObjective>();
	private List<VisibleOnRadar> _visible = new List<VisibleOnRadar>();
	private readonly List<Transform> _targets = new List<Transform>();
	private float _range = 1000f;

	/// <summary>
	/// The scale is the range the rim stands for, in kilometres.
	/// </summary>
	public void Setup(List<MissionObjective> objectives, List<VisibleOnRadar> visible, int scale)
	{
		_objectives = objectives ?? new List<MissionObjective>();
		_visible = visible ?? new List<VisibleOnRadar>();
		_range = scale * 1000f;
		_radarUI.UpdateScaleLabel(scale);
	}

	public void AddTarget(Transform target)
	{
		_targets.Add(target);
	}

	public void ClearTargets()
	{
		_targets.Clear();
	}

	public void PlayAlert()
	{
		_radarUI.PlayRadarAlert();
	}

	public void UpdateRadar(Vector2 position, float headingDegrees)
	{
		var items = new List<RadarItem>();
		foreach (MissionObjective objective in _objectives)
		{
			ItemState state = objective.IsCompleted ? ItemState.Completed : objective.IsActive ? ItemState.Active : ItemState.Deactive;
			items.Add(Place(objective.transform, position, ItemShape.Circle, state, objective.IsActive));
		}
		foreach (Transform target in _targets)
		{
			items.Add(Place(target, position, ItemShape.Square, ItemState.Passengers, true));
		}
		foreach (VisibleOnRadar visible in _visible)
		{
			if (visible != null && visible.enabled)
			{
				items.Add(Place(visible.transform, position, visible.Shape, visible.State, visible.VisibleOutOfView));
			}
		}
		for (int i = 0; i < items.Count; i++)
		{
			items[i].Number = i;
		}
		_radarUI.UpdateRadar(items, headingDegrees);
	}

	private RadarItem Place(Transform target, Vector2 position, ItemShape shape, ItemState state, bool visibleOutOfView)
	{
		Vector2 offset = new Vector2(target.position.x, target.position.z) - position;
		var item = new RadarItem { Shape = shape, State = state, VisibleOutOfView = visibleOutOfView };
		item.OutOfView = offset.magnitude > _range;
		item.Angle = Mathf.Atan2(offset.x, offset.y);
		item.Position = (item.OutOfView ? offset.normalized * _range : offset) * (_radius / _range);
		return item;
	}
}
