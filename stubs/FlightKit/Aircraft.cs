// Stand-in for the flight kit's Aircraft: instruments read off the airplane's Rigidbody, its cameras, and the airframe's aerodynamics and ground handling each fixed step.
using System;
using UnityEngine;

// Lift along the airplane's up grows with the square of forward airspeed; drag opposes the motion; the nose turns into the flight path;
// turn rates are damped; a sink close to the ground is cushioned. With a wheel on the ground: tyre grip, rolling resistance, level stance.
public class Aircraft : MonoBehaviour
{
	// Forward airspeed (knots) at which lift equals weight with no angle of attack.
	public float takeoffKnots = 55f;
	// Lift = weight * (forward airspeed / takeoff speed)^2 * (1 + liftSlope * angle of attack in radians), the angle held within
	// stallAngle degrees; past it the lift halves.
	public float liftSlope = 8f;
	public float stallAngle = 18f;
	// Drag against the motion, newtons per (m/s)^2.
	public float dragCoefficient = 0.95f;
	// Sideways push back onto the nose's line, m/s^2 per radian of sideslip at takeoff speed (grows with the square of airspeed).
	public float sideForce = 20f;
	// The nose turning into the flight path, rad/s^2 per radian of angle of attack (pitch) or sideslip (yaw) at takeoff speed.
	public float pitchStability = 6f;
	public float yawStability = 4f;
	// Wings back toward level, rad/s^2 per radian of bank at takeoff speed (a dihedral's effect).
	public float rollStability = 1f;
	// Damping of the turn rates, per second at takeoff speed (grows with airspeed).
	public float pitchDamping = 3f;
	public float rollDamping = 4f;
	public float yawDamping = 3f;
	// With a wheel on the ground: how fast sideways sliding stops (per second), rolling resistance (m/s^2), and the spring (rad/s^2
	// per radian) and damping (per second) that hold pitch and roll level; all but the grip follow the load on the wheels.
	public float groundGrip = 10f;
	public float rollingResistance = 0.5f;
	public float groundStiffness = 30f;
	public float groundDamping = 10f;
	// Near the ground, a sink is slowed by groundCushion (per second) times how close the ground below the airplane's pivot is
	// within groundCushionHeight (m): the flare that saves a wheel from bottoming out on touchdown.
	public float groundCushion = 2f;
	public float groundCushionHeight = 6f;
	// GetStopped is true below this speed (m/s).
	public float stoppedSpeed = 0.25f;
	// The cameras ChangeCamera cycles through; empty means every AircraftCamera on this object and below.
	public AircraftCamera[] cameras = new AircraftCamera[0];

	[NonSerialized] private Rigidbody m_Body;
	[NonSerialized] private AircraftCamera[] m_Cameras;
	[NonSerialized] private int m_Camera;
	[NonSerialized] internal bool m_ControlEnabled = true;

	public AircraftCamera AircraftCamera { get { AircraftCamera[] all = Cameras; return all.Length > 0 ? all[m_Camera] : null; } }

	public float GetAirspeedKnots() { return Mathf.Max(0f, ForwardSpeed) * FlightKit.Knots; }
	public float GetRateOfClimbFPM() { Rigidbody rb = Body; return rb != null ? rb.velocity.y * FlightKit.FeetPerMinute : 0f; }
	// Signed Euler angles of the transform, in Unity's sense: attitude > 0 nose down, bank > 0 left wing down.
	public float GetAttitudeDegrees() { return FlightKit.Signed(transform.eulerAngles.x); }
	public float GetBankDegrees() { return FlightKit.Signed(transform.eulerAngles.z); }
	public float GetHeadingDegrees() { return transform.eulerAngles.y; }
	public bool GetStopped() { Rigidbody rb = Body; return rb == null || rb.velocity.magnitude < stoppedSpeed; }
	// While off, the control surfaces and the nose wheel steering ignore their input.
	public void EnableControl(bool enable) { m_ControlEnabled = enable; }

	// Turns on the current camera when none is on, else the next one; the others go off.
	public void ChangeCamera()
	{
		AircraftCamera[] all = Cameras;
		if (all.Length == 0) return;
		if (all[m_Camera] != null && all[m_Camera].enabled) m_Camera = (m_Camera + 1) % all.Length;
		for (int i = 0; i < all.Length; i++) if (all[i] != null && i != m_Camera) all[i].enabled = false;
		if (all[m_Camera] != null) all[m_Camera].enabled = true;
	}
	public void DisableAllCameras()
	{
		foreach (AircraftCamera c in Cameras) if (c != null) c.enabled = false;
	}

	internal Rigidbody Body { get { if (m_Body == null) m_Body = FlightKit.Find<Rigidbody>(this); return m_Body; } }
	internal float TakeoffSpeed { get { return Mathf.Max(takeoffKnots, 1f) / FlightKit.Knots; } }
	internal float ForwardSpeed { get { Rigidbody rb = Body; return rb != null ? Vector3.Dot(rb.velocity, rb.transform.forward) : 0f; } }
	// (forward airspeed / takeoff speed)^2: what lift and the control surfaces grow with.
	internal float DynamicPressure { get { float s = Mathf.Max(0f, ForwardSpeed) / TakeoffSpeed; return s * s; } }

	private AircraftCamera[] Cameras
	{
		get {
			if (m_Cameras == null) m_Cameras = cameras != null && cameras.Length > 0 ? cameras : GetComponentsInChildren<AircraftCamera>(true);
			return m_Cameras;
		}
	}

	// The cameras start off; the game turns one on with ChangeCamera when the flight starts.
	private void Awake() { DisableAllCameras(); }

	private void FixedUpdate()
	{
		Rigidbody rb = Body;
		if (rb == null || rb.isKinematic) return;
		Transform t = rb.transform;
		float dt = Time.deltaTime, vto = TakeoffSpeed, weight = rb.mass * Physics.gravity.magnitude;
		Vector3 v = rb.velocity, u = t.InverseTransformDirection(v), w = t.InverseTransformDirection(rb.angularVelocity);
		float f = Mathf.Max(0f, u.z), s = f / vto, q = s * s;
		float alpha = f > 1f ? Mathf.Atan2(-u.y, u.z) : 0f, beta = f > 1f ? Mathf.Atan2(u.x, u.z) : 0f, stall = stallAngle * Mathf.Deg2Rad;
		float lift = weight * q * (1f + liftSlope * Mathf.Clamp(alpha, -stall, stall)) * (Mathf.Abs(alpha) > stall ? 0.5f : 1f);
		rb.AddForce(t.up * lift);
		rb.AddForce(-v * (dragCoefficient * v.magnitude));
		rb.AddForce(-t.right * (sideForce * q * beta), ForceMode.Acceleration);
		// Local angular acceleration: x pitch (> 0 nose down), y yaw (> 0 right), z roll (> 0 left wing down).
		float pitch = Mathf.Asin(Mathf.Clamp(t.forward.y, -1f, 1f)), roll = Mathf.Asin(Mathf.Clamp(t.right.y, -1f, 1f));
		var turn = new Vector3(pitchStability * q * alpha - pitchDamping * s * w.x, yawStability * q * beta - yawDamping * s * w.y, -rollStability * q * roll - rollDamping * s * w.z);
		bool touching = false;
		float wheelForce = 0f;
		foreach (WheelCollider wheel in FlightKit.Wheels(rb))
			if (wheel.GetGroundHit(out WheelHit hit)) { touching = true; wheelForce += hit.force; }
		if (touching) {
			float load = weight > 0f ? Mathf.Clamp01(wheelForce / weight) : 0f;
			rb.AddForce(-t.right * (Vector3.Dot(v, t.right) * Mathf.Min(1f, groundGrip * dt)), ForceMode.VelocityChange);
			float rolling = Vector3.Dot(v, t.forward);
			rb.AddForce(-t.forward * (Mathf.Sign(rolling) * Mathf.Min(Mathf.Abs(rolling), rollingResistance * load * dt)), ForceMode.VelocityChange);
			turn.x += load * (groundStiffness * pitch - groundDamping * w.x);
			turn.z += load * (-groundStiffness * roll - groundDamping * w.z);
		} else if (groundCushion > 0f && v.y < 0f && groundCushionHeight > 0f && Physics.Cast(t.position, Vector3.down, groundCushionHeight, Physics.DefaultRaycastLayers, false, rb, null, out RaycastHit below)) {
			rb.AddForce(Vector3.up * (-v.y * groundCushion * (1f - below.distance / groundCushionHeight)), ForceMode.Acceleration);
		}
		rb.AddTorque(t.TransformDirection(turn), ForceMode.Acceleration);
	}
}

// What the kit's parts share: units, finding the airplane's body and Aircraft above a part, and the wheels' ground contact.
internal static class FlightKit
{
	internal const float Knots = 1.943844f;
	internal const float FeetPerMinute = 196.8504f;

	internal static float Signed(float degrees) { return degrees > 180f ? degrees - 360f : degrees; }

	// The component on this object or the nearest parent that has one.
	internal static T Find<T>(Component part) where T : Component
	{
		for (Transform t = part.transform; t != null; t = t.parent) {
			T found = t.GetComponent<T>();
			if (found != null) return found;
		}
		return null;
	}

	internal static WheelCollider[] Wheels(Rigidbody body) { return Array.FindAll(body.GetComponentsInChildren<WheelCollider>(true), w => w.attachedRigidbody == body); }

	internal static bool Touching(WheelCollider[] wheels, out WheelHit hit)
	{
		hit = new WheelHit();
		foreach (WheelCollider w in wheels) if (w != null && w.GetGroundHit(out hit)) return true;
		return false;
	}
}
