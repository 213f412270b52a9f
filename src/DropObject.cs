using UnityEngine;

/// <summary>
/// What an airplane drops over a drop zone: a copy falls from the drop anchor, or stays hooked to it.
/// </summary>
public class DropObject : MonoBehaviour
{
	[SerializeField]
	private bool _keepAttached;

	[SerializeField]
	private bool _keepVelocity = true;

	public bool KeepAttached { get { return _keepAttached; } }
	public bool KeepVelocity { get { return _keepVelocity; } }
}
