using System;
using UnityEngine;

/// <summary>
/// A free-flight balloon: the airplane flying through it collects it; it goes away until restarted.
/// </summary>
public class Balloon : MonoBehaviour
{
	/// <summary>
	/// How far from its place in the scene PlaceRandom may put it (metres, level).
	/// </summary>
	[SerializeField]
	private float _placeRadius = 500f;

	public Action<int> EventAquired;

	private Vector3 _origin;
	private bool _originSet;

	public int Id { get; set; }

	public void RestartLoon()
	{
		gameObject.SetActive(true);
	}

	public void PlaceRandom()
	{
		if (!_originSet)
		{
			_origin = transform.position;
			_originSet = true;
		}
		Vector2 offset = UnityEngine.Random.insideUnitCircle * _placeRadius;
		transform.position = _origin + new Vector3(offset.x, 0f, offset.y);
	}

	private void OnTriggerEnter(Collider other)
	{
		if (other.attachedRigidbody != null && other.attachedRigidbody.GetComponent<Airplane>() != null)
		{
			gameObject.SetActive(false);
			if (EventAquired != null)
			{
				EventAquired(Id);
			}
		}
	}
}
