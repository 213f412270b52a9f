using UnityEngine;

/// <summary>
/// A point a track passes through, with the speed factor and bank angle an AI flyer takes there.
/// </summary>
public class TrackControlPoint : MonoBehaviour
{
	[SerializeField]
	private float _speedFactor = 1f;

	[SerializeField]
	private float _angle;

	public float SpeedFactor { get { return _speedFactor; } }
	public float Angle { get { return _angle; } }
}
