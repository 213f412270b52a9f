using UnityEngine;

/// <summary>
/// A checkpoint of a mission: the airplane passing it saves where a retry starts from.
/// </summary>
public class CheckpointTrigger : MonoBehaviour
{
	private void OnTriggerEnter(Collider other)
	{
		Airplane airplane = other.attachedRigidbody != null ? other.attachedRigidbody.GetComponent<Airplane>() : null;
		if (airplane != null)
		{
			GetComponentInParent<CheckpointController>().Enter(this, airplane);
		}
	}
}
