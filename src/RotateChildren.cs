using UnityEngine;

/// <summary>
/// Spins the children (propellers, wheels) about their own axis at Rotate turns per second.
/// </summary>
public class RotateChildren : MonoBehaviour
{
	[SerializeField]
	private Vector3 _axis = Vector3.forward;

	public float Rotate { get; set; }

	private void Update()
	{
		foreach (Transform child in transform)
		{
			child.Rotate(_axis, Rotate * 360f * GameTime.DeltaTime);
		}
	}
}
