// Stand-in for the flight kit's wheel parts: SteerableNosewheel (turns the airplane on the ground), WheelBrake (slows it on the ground) and LandingGear (lowers and raises the wheels).
using System;
using UnityEngine;

public class SteerableNosewheel : MonoBehaviour
{
	// Wheel angle at full input (degrees) and the turn rate it may give at most (degrees per second).
	public float maxSteerAngle = 30f;
	public float maxTurnRate = 30f;
	// How fast the airplane's turn rate follows the wheel (per second).
	public float steerResponse = 8f;
	// The steered wheel; none: the WheelCollider on this object or below.
	public WheelCollider wheel;

	// -1 full left .. 1 full right.
	[field: NonSerialized] public FlightInput Controller { get; } = new FlightInput();

	[NonSerialized] private Aircraft m_Aircraft;

	private void FixedUpdate()
	{
		if (m_Aircraft == null) m_Aircraft = FlightKit.Find<Aircraft>(this);
		Rigidbody rb = m_Aircraft != null ? m_Aircraft.Body : FlightKit.Find<Rigidbody>(this);
		WheelCollider w = wheel != null ? wheel : GetComponentInChildren<WheelCollider>(true);
		if (rb == null || rb.isKinematic || w == null || !w.GetGroundHit(out WheelHit hit)) return;
		float input = m_Aircraft == null || m_Aircraft.m_ControlEnabled ? Controller.Value : 0f;
		Transform t = rb.transform;
		float wheelbase = Mathf.Max(Mathf.Abs(t.InverseTransformPoint(w.transform.TransformPoint(w.center)).z - rb.centerOfMass.z), 1f);
		float limit = maxTurnRate * Mathf.Deg2Rad;
		float rate = Mathf.Clamp(Vector3.Dot(rb.velocity, t.forward) * Mathf.Tan(input * maxSteerAngle * Mathf.Deg2Rad) / wheelbase, -limit, limit);
		float current = Vector3.Dot(rb.angularVelocity, t.up);
		rb.AddTorque(t.up * ((rate - current) * Mathf.Min(1f, steerResponse * Time.deltaTime)), ForceMode.VelocityChange);
	}
}

public class WheelBrake : MonoBehaviour
{
	// Newtons against the ground speed while the button is held and a braked wheel touches the ground.
	public float brakeForce = 3000f;
	// The braked wheel; none: the WheelColliders on this object and below, or, without any there, all the airplane's wheels.
	public WheelCollider wheel;

	[field: NonSerialized] public FlightInput Controller { get; } = new FlightInput();

	[NonSerialized] private Rigidbody m_Body;

	private void FixedUpdate()
	{
		if (!Controller.GetButton()) return;
		if (m_Body == null) m_Body = FlightKit.Find<Rigidbody>(this);
		Rigidbody rb = m_Body;
		if (rb == null || rb.isKinematic) return;
		WheelCollider[] wheels = wheel != null ? new[] { wheel } : GetComponentsInChildren<WheelCollider>(true);
		if (!FlightKit.Touching(wheels.Length > 0 ? wheels : FlightKit.Wheels(rb), out WheelHit hit)) return;
		Vector3 v = rb.velocity, n = hit.normal.sqrMagnitude > 0f ? hit.normal.normalized : Vector3.up;
		Vector3 ground = v - n * Vector3.Dot(v, n);
		float speed = ground.magnitude;
		if (speed < 1e-4f) return;
		rb.AddForce(ground * (-Mathf.Min(speed, brakeForce / rb.mass * Time.deltaTime) / speed), ForceMode.VelocityChange);
	}
}

public class LandingGear : MonoBehaviour
{
	// The wheels the gear lowers and raises (a raised wheel is disabled); empty means every WheelCollider on this object and below.
	public WheelCollider[] wheels = new WheelCollider[0];
	// Extra drag while the gear is down, newtons per (m/s)^2.
	public float dragCoefficient = 0.1f;

	// Each press (false to true) toggles the gear, which starts down.
	[field: NonSerialized] public FlightInput LandingGearController { get; } = new FlightInput();

	[NonSerialized] private bool m_Raised;
	[NonSerialized] private Rigidbody m_Body;

	internal bool Deployed { get { return !m_Raised; } }

	private void Update() { Poll(); }

	private void FixedUpdate()
	{
		Poll();
		if (m_Body == null) m_Body = FlightKit.Find<Rigidbody>(this);
		if (m_Raised || m_Body == null || m_Body.isKinematic) return;
		Vector3 v = m_Body.velocity;
		m_Body.AddForce(-v * (dragCoefficient * v.magnitude));
	}

	private void Poll()
	{
		if (!LandingGearController.ConsumePress()) return;
		m_Raised = !m_Raised;
		foreach (WheelCollider w in wheels != null && wheels.Length > 0 ? wheels : GetComponentsInChildren<WheelCollider>(true))
			if (w != null) w.enabled = !m_Raised;
	}
}
