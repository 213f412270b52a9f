// Stand-in for Unity's colliders (Box, Sphere, Capsule, Mesh as a plain box, Wheel with a plain suspension) and the 2D BoxCollider2D (state only).
using System;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		// The Rigidbody on this object or the nearest parent that has one.
		public Rigidbody attachedRigidbody
		{
			get {
				for (Transform t = transform; t != null; t = t.parent) {
					Rigidbody rb = t.gameObject.GetComponent<Rigidbody>();
					if (rb != null) return rb;
				}
				return null;
			}
		}
		// The world axis-aligned box of the shape; empty when the collider is disabled or its object inactive, as in Unity.
		public Bounds bounds { get { return IsLive ? WorldBounds() : new Bounds(); } }

		internal bool IsLive { get { return !m_Destroyed && enabled && gameObject.activeInHierarchy; } }
		internal virtual Bounds LocalBox() { return new Bounds(Vector3.zero, Vector3.one); }
		internal virtual Bounds WorldBounds() { return Transformed(transform, LocalBox()); }
		internal float MaxScale { get { Vector3 s = transform.lossyScale; return Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)); } }

		// The world AABB of a local box under the transform's position, rotation and scale.
		internal static Bounds Transformed(Transform t, Bounds local)
		{
			Matrix4x4 m = t.localToWorldMatrix;
			Vector3 e = local.extents, size = Vector3.zero;
			for (int i = 0; i < 3; i++) size[i] = 2f * (Mathf.Abs(m[i, 0]) * e.x + Mathf.Abs(m[i, 1]) * e.y + Mathf.Abs(m[i, 2]) * e.z);
			return new Bounds(m.MultiplyPoint3x4(local.center), size);
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		internal override Bounds LocalBox() { return new Bounds(center, size); }
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		internal override Bounds LocalBox() { return new Bounds(center, Vector3.one * (2f * radius)); }
		internal override Bounds WorldBounds() { return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * radius * MaxScale)); }
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		// The axis of the capsule: 0 X, 1 Y, 2 Z.
		public int direction { get; set; } = 1;
		internal override Bounds LocalBox()
		{
			Vector3 size = Vector3.one * (2f * radius);
			size[Mathf.Clamp(direction, 0, 2)] = Mathf.Max(height, 2f * radius);
			return new Bounds(center, size);
		}
	}

	// A plain box: the mesh is not read, the shape is the settable local bounds.
	public class MeshCollider : Collider
	{
		public Bounds localBounds { get; set; } = new Bounds(Vector3.zero, Vector3.one);
		internal override Bounds LocalBox() { return localBounds; }
	}

	public struct WheelHit
	{
		public Collider collider { get; set; }
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float force { get; set; }
	}

	// A wheel touches the ground when a ray down its suspension (the object's -up) from its centre hits within radius + suspensionDistance.
	// Each fixed step a grounded wheel pushes its body up with a spring-damper sized so that the body's weight, shared between its wheels,
	// rests at half the suspension travel (damping ratio 0.7); the wheel's bounds (a ball of the radius) are the hard stop past full travel.
	public class WheelCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float suspensionDistance { get; set; } = 0.3f;
		// The suspension force of the last fixed step, plus the hard stop's impulse over the step when the wheel bottomed out.
		[NonSerialized] internal float m_Force;

		internal Vector3 WorldCenter { get { return transform.TransformPoint(center); } }
		internal override Bounds LocalBox() { return new Bounds(center, Vector3.one * (2f * radius)); }
		internal override Bounds WorldBounds() { return new Bounds(WorldCenter, Vector3.one * (2f * radius * MaxScale)); }

		public bool GetGroundHit(out WheelHit hit)
		{
			hit = new WheelHit();
			if (!IsLive || !CastDown(out RaycastHit rayHit)) return false;
			hit = new WheelHit { collider = rayHit.collider, point = rayHit.point, normal = rayHit.normal, force = m_Force };
			return true;
		}

		private bool CastDown(out RaycastHit hit)
		{
			return Physics.Cast(WorldCenter, -transform.up, (radius + suspensionDistance) * MaxScale, Physics.DefaultRaycastLayers, false, attachedRigidbody, this, out hit);
		}

		internal void Suspend(Rigidbody body, int wheelCount, float dt)
		{
			m_Force = 0f;
			float travel = suspensionDistance * MaxScale, g = Physics.gravity.magnitude;
			if (body == null || body.isKinematic || travel <= 0f || g <= 0f || !CastDown(out RaycastHit hit)) return;
			float share = body.mass / Mathf.Max(wheelCount, 1);
			float omega = Mathf.Min(Mathf.Sqrt(2f * g / travel), 0.5f / dt);
			float compression = Mathf.Min(radius * MaxScale + travel - hit.distance, travel);
			Vector3 up = transform.up;
			float speed = -Vector3.Dot(body.velocity, up);
			m_Force = Mathf.Max(0f, share * omega * (omega * compression + 1.4f * speed));
			body.m_Accel += up * (m_Force / body.mass);
		}
	}

	public class Collider2D : Behaviour
	{
		public bool isTrigger { get; set; }
		public Vector2 offset { get; set; }
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = Vector2.one;
	}
}
