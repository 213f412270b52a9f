// Stand-in for the flight kit's ControlSurface (aileron, elevator or rudder): turns the airplane's Rigidbody in proportion to its input and to the square of forward airspeed.
using System;
using UnityEngine;

public enum ControlSurfaceType { Aileron = 0, Elevator = 1, Rudder = 2 }

// Input < 0: an aileron rolls left, an elevator pitches the nose up, a rudder yaws left (as Airplane.SetAerofoils documents).
public class ControlSurface : MonoBehaviour
{
	public ControlSurfaceType type = ControlSurfaceType.Aileron;
	// rad/s^2 at full input and takeoff airspeed. 0 or less: the type's default (aileron 4, elevator 0.6, rudder 0.6) shared evenly
	// among the airplane's surfaces of this type.
	public float strength;

	[field: NonSerialized] public FlightInput Controller { get; } = new FlightInput();

	[NonSerialized] private Aircraft m_Aircraft;

	private void FixedUpdate()
	{
		if (m_Aircraft == null) m_Aircraft = FlightKit.Find<Aircraft>(this);
		Rigidbody rb = m_Aircraft != null ? m_Aircraft.Body : null;
		float input = Controller.Value;
		if (rb == null || rb.isKinematic || !m_Aircraft.m_ControlEnabled || input == 0f) return;
		float accel = Strength() * m_Aircraft.DynamicPressure * input;
		Transform t = rb.transform;
		Vector3 torque = type == ControlSurfaceType.Aileron ? t.forward * -accel : type == ControlSurfaceType.Elevator ? t.right * accel : t.up * accel;
		rb.AddTorque(torque, ForceMode.Acceleration);
	}

	private float Strength()
	{
		if (strength > 0f) return strength;
		int count = 0;
		foreach (ControlSurface s in m_Aircraft.GetComponentsInChildren<ControlSurface>())
			if (s.enabled && s.type == type && s.strength <= 0f) count++;
		float standard = type == ControlSurfaceType.Aileron ? 4f : 0.6f;
		return standard / Mathf.Max(count, 1);
	}
}
