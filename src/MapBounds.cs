using System;
using UnityEngine;

/// <summary>
/// The playable area (this object's collider bounds): tells when the target leaves it and when it comes back.
/// </summary>
public class MapBounds : MonoBehaviour
{
	public Action EventOutOfBounds;
	public Action EventBackToBounds;

	private Transform _target;
	private bool _outside;

	public void SetTarget(Transform target)
	{
		_target = target;
		_outside = false;
	}

	private void Update()
	{
		if (_target == null)
		{
			return;
		}
		bool outside = !GetComponent<Collider>().bounds.Contains(_target.position);
		if (outside != _outside)
		{
			_outside = outside;
			Action handler = outside ? EventOutOfBounds : EventBackToBounds;
			if (handler != null)
			{
				handler();
			}
		}
	}
}
