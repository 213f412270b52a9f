using System;
using UnityEngine;

/// <summary>
/// A rising air current for gliders: while an airplane is in its zone it is pushed up.
/// </summary>
public class PushUpAirTrigger : MonoBehaviour
{
	/// <summary>
	/// Upward acceleration in m/s^2.
	/// </summary>
	[SerializeField]
	private float _lift = 15f;

	[SerializeField]
	private float _placeRadius = 1000f;

	public Action EventEnterAirCurrent;
	public Action EventExitAirCurrent;

	private Rigidbody _body;
	private int _colliders;
	private Vector3 _origin;
	private bool _originSet;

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

	// The airplane's colliders enter one by one: the current counts it in from the first and out after the last.
	private void OnTriggerEnter(Collider other)
	{
		if (other.attachedRigidbody == null || other.attachedRigidbody.GetComponent<Airplane>() == null)
		{
			return;
		}
		_body = other.attachedRigidbody;
		if (_colliders++ == 0 && EventEnterAirCurrent != null)
		{
			EventEnterAirCurrent();
		}
	}

	private void OnTriggerExit(Collider other)
	{
		if (other.attachedRigidbody != _body || _colliders == 0)
		{
			return;
		}
		if (--_colliders == 0)
		{
			_body = null;
			if (EventExitAirCurrent != null)
			{
				EventExitAirCurrent();
			}
		}
	}

	private void FixedUpdate()
	{
		if (_body != null && !_body.isKinematic)
		{
			_body.AddForce(Vector3.up * _lift, ForceMode.Acceleration);
		}
	}
}
