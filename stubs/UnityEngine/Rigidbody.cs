// Stand-in for Unity's Rigidbody: a body that Physics.Simulate moves each fixed step by its forces, torques, gravity and drag.
using System;

namespace UnityEngine
{
	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

	public class Rigidbody : Component
	{
		private float m_Mass = 1f;
		private bool m_IsKinematic;
		private bool m_InertiaSet;
		private Vector3 m_InertiaTensor;
		// What AddForce and AddTorque gathered since the last step: linear acceleration and velocity change, torque and
		// angular impulse (divided by the inertia at the step), angular acceleration and velocity change.
		[NonSerialized] internal Vector3 m_Accel, m_DeltaV, m_Torque, m_AngularImpulse, m_AngularAccel, m_AngularDeltaV;

		[field: NonSerialized] public Vector3 velocity { get; set; }
		[field: NonSerialized] public Vector3 angularVelocity { get; set; }
		public float mass { get { return m_Mass; } set { m_Mass = Mathf.Max(value, 1e-7f); } }
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;
		public bool useGravity { get; set; } = true;
		public bool isKinematic
		{
			get { return m_IsKinematic; }
			set {
				m_IsKinematic = value;
				if (!value) return;
				velocity = angularVelocity = Vector3.zero;
				ClearForces();
			}
		}
		// Local to the body's transform; the body turns around it. Not derived from the colliders: zero unless set.
		public Vector3 centerOfMass { get; set; }
		// Diagonal, in the body's local axes. Unless set, that of a solid box around the body's colliders (a unit cube without any).
		public Vector3 inertiaTensor
		{
			get { return m_InertiaSet ? m_InertiaTensor : BoxInertia(); }
			set { m_InertiaTensor = value; m_InertiaSet = true; }
		}
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			if (m_IsKinematic) return;
			switch (mode) {
				case ForceMode.Force: m_Accel += force / m_Mass; break;
				case ForceMode.Acceleration: m_Accel += force; break;
				case ForceMode.Impulse: m_DeltaV += force / m_Mass; break;
				default: m_DeltaV += force; break;
			}
		}
		public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddForce(new Vector3(x, y, z), mode); }
		public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) { AddForce(transform.TransformDirection(force), mode); }
		public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
		{
			if (m_IsKinematic) return;
			switch (mode) {
				case ForceMode.Force: m_Torque += torque; break;
				case ForceMode.Acceleration: m_AngularAccel += torque; break;
				case ForceMode.Impulse: m_AngularImpulse += torque; break;
				default: m_AngularDeltaV += torque; break;
			}
		}
		public void AddTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddTorque(new Vector3(x, y, z), mode); }
		public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { AddTorque(transform.TransformDirection(torque), mode); }

		internal Vector3 worldCenterOfMass { get { return transform.TransformPoint(centerOfMass); } }
		internal void ClearForces() { m_Accel = m_DeltaV = m_Torque = m_AngularImpulse = m_AngularAccel = m_AngularDeltaV = Vector3.zero; }

		// One semi-implicit Euler step: velocities from forces, gravity and drag (v *= 1 / (1 + drag * dt)), then the pose.
		internal void Integrate(float dt)
		{
			Vector3 v = velocity + m_DeltaV + (m_Accel + (useGravity ? Physics.gravity : Vector3.zero)) * dt;
			Vector3 w = angularVelocity + m_AngularDeltaV + m_AngularAccel * dt;
			if (m_Torque != Vector3.zero || m_AngularImpulse != Vector3.zero) w += ApplyInverseInertia(m_Torque * dt + m_AngularImpulse);
			velocity = v * (1f / (1f + drag * dt));
			angularVelocity = w * (1f / (1f + angularDrag * dt));
			ClearForces();
			Transform t = transform;
			float angle = angularVelocity.magnitude * dt * Mathf.Rad2Deg;
			if (angle > 0f) {
				Vector3 pivot = worldCenterOfMass;
				Quaternion turn = Quaternion.AngleAxis(angle, angularVelocity);
				t.SetPositionAndRotation(pivot + turn * (t.position - pivot), (turn * t.rotation).normalized);
			}
			t.position += velocity * dt;
		}

		private Vector3 ApplyInverseInertia(Vector3 worldValue)
		{
			Quaternion r = transform.rotation;
			Vector3 local = Quaternion.Inverse(r) * worldValue, inertia = inertiaTensor;
			for (int i = 0; i < 3; i++) local[i] = inertia[i] > 1e-9f ? local[i] / inertia[i] : 0f;
			return r * local;
		}

		private Vector3 BoxInertia()
		{
			Vector3 size = Vector3.one;
			Quaternion toLocal = Quaternion.Inverse(transform.rotation);
			Vector3 origin = transform.position, min = Vector3.positiveInfinity, max = -Vector3.positiveInfinity;
			foreach (Collider c in GetComponentsInChildren<Collider>())
				if (c.enabled && !c.isTrigger && !(c is WheelCollider) && c.attachedRigidbody == this) {
					Bounds box = c.LocalBox();
					Matrix4x4 m = c.transform.localToWorldMatrix;
					for (int corner = 0; corner < 8; corner++) {
						Vector3 p = box.center + Vector3.Scale(box.extents, new Vector3((corner & 1) == 0 ? -1 : 1, (corner & 2) == 0 ? -1 : 1, (corner & 4) == 0 ? -1 : 1));
						p = toLocal * (m.MultiplyPoint3x4(p) - origin);
						min = Vector3.Min(min, p);
						max = Vector3.Max(max, p);
					}
				}
			if (min.x <= max.x) size = max - min;
			float k = m_Mass / 12f;
			return new Vector3(k * (size.y * size.y + size.z * size.z), k * (size.x * size.x + size.z * size.z), k * (size.x * size.x + size.y * size.y));
		}
	}
}
