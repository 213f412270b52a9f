using UnityEngine;

/// <summary>
/// Marks an object the HUD radar shows while this component is enabled.
/// </summary>
public class VisibleOnRadar : MonoBehaviour
{
	[SerializeField]
	private MissionRadar.ItemShape _shape = MissionRadar.ItemShape.Square;

	[SerializeField]
	private MissionRadar.ItemState _state = MissionRadar.ItemState.Coin;

	[SerializeField]
	private bool _visibleOutOfView = true;

	public MissionRadar.ItemShape Shape { get { return _shape; } }
	public MissionRadar.ItemState State { get { return _state; } }
	public bool VisibleOutOfView { get { return _visibleOutOfView; } }
}
