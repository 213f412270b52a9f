using System;
using UnityEngine;

/// <summary>
/// A bonus star in a mission: the airplane flying through it collects it.
/// </summary>
public class CollectableStar : MonoBehaviour
{
	public Action<CollectableStar> EventCollected;

	private void OnTriggerEnter(Collider other)
	{
		if (other.attachedRigidbody != null && other.attachedRigidbody.GetComponent<Airplane>() != null)
		{
			gameObject.SetActive(false);
			if (EventCollected != null)
			{
				EventCollected(this);
			}
		}
	}
}
