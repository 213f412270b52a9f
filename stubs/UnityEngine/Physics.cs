// Stand-in for Unity's 3D physics: gravity, raycasts against collider bounds, and the fixed step that moves bodies, pushes them out of
// what they overlap and sends the trigger and collision messages (by world-bounds overlap), plus RaycastHit, LayerMask, Collision, ContactPoint.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

	public struct RaycastHit
	{
		internal Collider m_Collider;
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get { return m_Collider; } }
		public Rigidbody rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }
		public Transform transform
		{
			get {
				Rigidbody rb = rigidbody;
				return rb != null ? rb.transform : m_Collider != null ? m_Collider.transform : null;
			}
		}
	}

	[Serializable]
	public struct LayerMask
	{
		[SerializeField] private int m_Mask;
		public int value { get { return m_Mask; } set { m_Mask = value; } }
		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
		public static implicit operator LayerMask(int intVal) { return new LayerMask { m_Mask = intVal }; }
	}

	public struct ContactPoint
	{
		public Vector3 point { get; internal set; }
		// Points from the other collider towards this one.
		public Vector3 normal { get; internal set; }
		public Collider thisCollider { get; internal set; }
		public Collider otherCollider { get; internal set; }
		public float separation { get; internal set; }
	}

	// What one side of a collision receives: the other side's collider and body, and the contacts seen from this side.
	public class Collision
	{
		public Collider collider { get; internal set; }
		public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
		public Transform transform { get { Rigidbody rb = rigidbody; return rb != null ? rb.transform : collider.transform; } }
		public GameObject gameObject { get { Rigidbody rb = rigidbody; return rb != null ? rb.gameObject : collider.gameObject; } }
		// The other body's velocity relative to this one's.
		public Vector3 relativeVelocity { get; internal set; }
		// The impulse the contact applied to this side in the step.
		public Vector3 impulse { get; internal set; }
		public ContactPoint[] contacts { get; internal set; } = new ContactPoint[0];
		public int contactCount { get { return contacts.Length; } }
		public ContactPoint GetContact(int index) { return contacts[index]; }
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);
		private static readonly Vector3 s_DefaultGravity = new Vector3(0f, -9.81f, 0f);
		// Colliders this close count as touching for the messages (Unity's default contact offset).
		private const float ContactOffset = 0.01f;
		private static Dictionary<long, Contact> s_Contacts = new Dictionary<long, Contact>();

		public static Vector3 gravity { get; set; } = s_DefaultGravity;

		// Nearest hit along the ray against the world bounds of active, enabled colliders in the layer mask. A ray that starts inside
		// a collider does not hit it; triggers are hit unless the query ignores them.
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Cast(origin, direction, maxDistance, layerMask, queryTriggerInteraction != QueryTriggerInteraction.Ignore, null, null, out hitInfo);
		}

		internal static void Clear()
		{
			s_Contacts.Clear();
			gravity = s_DefaultGravity;
		}

		internal static bool Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, bool hitTriggers, Rigidbody ignoreBody, Collider ignoreCollider, out RaycastHit hit)
		{
			hit = new RaycastHit();
			if (direction.sqrMagnitude < 1e-12f || maxDistance < 0f) return false;
			direction = direction.normalized;
			bool found = false;
			foreach (Collider c in LiveColliders(Lifecycle.LiveObjects())) {
				if (c == ignoreCollider || (layerMask & (1 << c.gameObject.layer)) == 0 || c.isTrigger && !hitTriggers) continue;
				if (ignoreBody != null && c.attachedRigidbody == ignoreBody) continue;
				if (RayBox(origin, direction, c.WorldBounds(), out float distance, out Vector3 normal) && distance <= maxDistance) {
					hit = new RaycastHit { m_Collider = c, point = origin + direction * distance, normal = normal, distance = distance };
					maxDistance = distance;
					found = true;
				}
			}
			return found;
		}

		// Slab test; false when the origin is strictly inside the box.
		private static bool RayBox(Vector3 o, Vector3 d, Bounds b, out float distance, out Vector3 normal)
		{
			distance = 0f;
			normal = Vector3.zero;
			Vector3 lo = b.min, hi = b.max;
			float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
			int axis = -1;
			for (int i = 0; i < 3; i++) {
				if (Math.Abs(d[i]) < 1e-9f) {
					if (o[i] < lo[i] || o[i] > hi[i]) return false;
					continue;
				}
				float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
				if (t1 > t2) { float swap = t1; t1 = t2; t2 = swap; }
				if (t1 > tMin) { tMin = t1; axis = i; }
				if (t2 < tMax) tMax = t2;
				if (tMin > tMax) return false;
			}
			if (tMin < 0f || axis < 0) return false;
			distance = tMin;
			normal[axis] = d[axis] > 0f ? -1f : 1f;
			return true;
		}

		private static List<Collider> LiveColliders(List<GameObject> objects)
		{
			var result = new List<Collider>();
			foreach (GameObject go in objects)
				if (go.activeInHierarchy)
					foreach (Component c in go.m_Components)
						if (c is Collider col && !col.m_Destroyed && col.enabled) result.Add(col);
			return result;
		}

		private sealed class Entry
		{
			public Collider Collider;
			public Rigidbody Body;
			public Bounds Bounds;
			public bool Dynamic { get { return Body != null && !Body.isKinematic; } }
		}

		// One touching pair, A the collider with the lower instance id; normal from B towards A, relative velocity and impulse as A sees them.
		private sealed class Contact
		{
			public Collider A, B;
			public bool Trigger;
			public Vector3 Point, Normal, RelativeVelocity, Impulse;
			public float Separation;
		}

		// The fixed step: wheel suspensions, body integration, push-out of overlaps, then the enter, stay and exit messages.
		internal static void Simulate(float step)
		{
			if (step <= 0f) return;
			List<GameObject> objects = Lifecycle.LiveObjects().Where(g => g.activeInHierarchy).ToList();
			List<Collider> colliders = LiveColliders(objects);
			foreach (var wheels in colliders.OfType<WheelCollider>().GroupBy(w => w.attachedRigidbody)) {
				int count = wheels.Count();
				foreach (WheelCollider w in wheels) w.Suspend(wheels.Key, count, step);
			}
			foreach (GameObject go in objects)
				foreach (Component c in go.m_Components.ToArray())
					if (c is Rigidbody rb && !rb.m_Destroyed) {
						if (rb.isKinematic) rb.ClearForces();
						else rb.Integrate(step);
					}
			var entries = colliders.Where(c => c.IsLive).Select(c => new Entry { Collider = c, Body = c.attachedRigidbody, Bounds = c.WorldBounds() }).ToList();
			var hits = Resolve(entries, step);
			SendMessages(FindContacts(entries, hits));
		}

		// A dynamic body that overlaps a solid collider of something else moves out along the axis of least penetration (half each
		// when both are dynamic) and loses its relative velocity into that surface (a plastic impulse, no friction).
		private static Dictionary<long, Contact> Resolve(List<Entry> entries, float step)
		{
			var hits = new Dictionary<long, Contact>();
			for (int i = 0; i < entries.Count; i++) {
				Entry a = entries[i];
				if (!a.Dynamic || a.Collider.isTrigger) continue;
				for (int j = 0; j < entries.Count; j++) {
					Entry b = entries[j];
					if (b.Collider.isTrigger || b.Body == a.Body || b.Dynamic && j < i) continue;
					if (!Touch(a.Bounds, b.Bounds, 0f, out Vector3 normal, out float depth, out Vector3 point) || depth <= 0f) continue;
					Vector3 relative = a.Body.velocity - (b.Dynamic ? b.Body.velocity : Vector3.zero);
					if (b.Dynamic) {
						Move(entries, a.Body, normal * (depth * 0.5f));
						Move(entries, b.Body, normal * (-depth * 0.5f));
					} else Move(entries, a.Body, normal * depth);
					float approach = Vector3.Dot(relative, normal), impulse = 0f;
					if (approach < 0f) {
						float inverseA = 1f / a.Body.mass, inverseB = b.Dynamic ? 1f / b.Body.mass : 0f;
						impulse = -approach / (inverseA + inverseB);
						a.Body.velocity += normal * (impulse * inverseA);
						if (b.Dynamic) b.Body.velocity -= normal * (impulse * inverseB);
					}
					if (a.Collider is WheelCollider wa) wa.m_Force += impulse / step;
					if (b.Collider is WheelCollider wb) wb.m_Force += impulse / step;
					hits[Key(a.Collider, b.Collider)] = Oriented(new Contact { A = a.Collider, B = b.Collider, Point = point, Normal = normal, RelativeVelocity = -relative, Impulse = normal * impulse, Separation = -depth });
				}
			}
			return hits;
		}

		private static void Move(List<Entry> entries, Rigidbody body, Vector3 delta)
		{
			body.transform.position += delta;
			foreach (Entry e in entries)
				if (e.Body == body) { Bounds b = e.Bounds; b.center += delta; e.Bounds = b; }
		}

		// Pairs of colliders whose bounds touch (within the contact offset) where one side has a body: triggers with any body,
		// solid pairs only when one body is dynamic.
		private static Dictionary<long, Contact> FindContacts(List<Entry> entries, Dictionary<long, Contact> hits)
		{
			var found = new Dictionary<long, Contact>();
			for (int i = 0; i < entries.Count; i++) {
				Entry a = entries[i];
				if (a.Body == null) continue;
				for (int j = 0; j < entries.Count; j++) {
					Entry b = entries[j];
					if (i == j || b.Body == a.Body || b.Body != null && j < i) continue;
					bool trigger = a.Collider.isTrigger || b.Collider.isTrigger;
					if (!trigger && !a.Dynamic && !b.Dynamic) continue;
					if (!Touch(a.Bounds, b.Bounds, ContactOffset, out Vector3 normal, out float depth, out Vector3 point)) continue;
					long key = Key(a.Collider, b.Collider);
					if (!trigger && hits.TryGetValue(key, out Contact hit)) { found[key] = hit; continue; }
					Vector3 relative = (b.Dynamic ? b.Body.velocity : Vector3.zero) - (a.Dynamic ? a.Body.velocity : Vector3.zero);
					found[key] = Oriented(new Contact { A = a.Collider, B = b.Collider, Trigger = trigger, Point = point, Normal = normal, RelativeVelocity = relative, Separation = -depth });
				}
			}
			return found;
		}

		private static long Key(Collider a, Collider b)
		{
			long x = a.GetInstanceID(), y = b.GetInstanceID();
			return x < y ? (x << 32) | (uint)y : (y << 32) | (uint)x;
		}
		private static Contact Oriented(Contact c)
		{
			if (c.A.GetInstanceID() < c.B.GetInstanceID()) return c;
			return new Contact { A = c.B, B = c.A, Trigger = c.Trigger, Point = c.Point, Normal = -c.Normal, RelativeVelocity = -c.RelativeVelocity, Impulse = -c.Impulse, Separation = c.Separation };
		}

		// Overlap of two boxes grown by skin: the axis of least penetration, the normal along it from b towards a, the depth and the middle of the overlap.
		private static bool Touch(Bounds a, Bounds b, float skin, out Vector3 normal, out float depth, out Vector3 point)
		{
			normal = point = Vector3.zero;
			depth = float.PositiveInfinity;
			Vector3 aMin = a.min, aMax = a.max, bMin = b.min, bMax = b.max;
			int axis = 0;
			for (int i = 0; i < 3; i++) {
				float overlap = Mathf.Min(aMax[i], bMax[i]) - Mathf.Max(aMin[i], bMin[i]);
				if (overlap < -skin) return false;
				if (overlap < depth) { depth = overlap; axis = i; }
			}
			normal[axis] = a.center[axis] >= b.center[axis] ? 1f : -1f;
			point = (Vector3.Max(aMin, bMin) + Vector3.Min(aMax, bMax)) * 0.5f;
			return true;
		}

		// Enter for new pairs, Stay for kept ones, Exit for pairs that stopped touching while both colliders are still live
		// (a collider disabled, deactivated or destroyed ends its pairs without Exit, as in Unity).
		private static void SendMessages(Dictionary<long, Contact> current)
		{
			Dictionary<long, Contact> previous = s_Contacts;
			s_Contacts = current;
			foreach (var pair in current.ToList())
				Send(pair.Value, previous.ContainsKey(pair.Key) ? "Stay" : "Enter");
			foreach (var pair in previous)
				if (!current.ContainsKey(pair.Key) && pair.Value.A.IsLive && pair.Value.B.IsLive) Send(pair.Value, "Exit");
		}

		private static void Send(Contact c, string phase)
		{
			if (!c.A.IsLive || !c.B.IsLive) return;
			string message = (c.Trigger ? "OnTrigger" : "OnCollision") + phase;
			bool exit = phase == "Exit";
			Deliver(c.A, message, c.Trigger ? (object)c.B : Side(c.A, c.B, c.Normal, c.RelativeVelocity, c.Impulse, c, exit));
			if (c.B.IsLive) Deliver(c.B, message, c.Trigger ? (object)c.A : Side(c.B, c.A, -c.Normal, -c.RelativeVelocity, -c.Impulse, c, exit));
		}

		private static Collision Side(Collider self, Collider other, Vector3 normal, Vector3 relative, Vector3 impulse, Contact c, bool exit)
		{
			var contacts = exit ? new ContactPoint[0] : new[] { new ContactPoint { point = c.Point, normal = normal, thisCollider = self, otherCollider = other, separation = c.Separation } };
			return new Collision { collider = other, relativeVelocity = relative, impulse = impulse, contacts = contacts };
		}

		// To the MonoBehaviours of the collider's object and, when it is another object, of its body's object (disabled ones too, as in Unity).
		private static void Deliver(Collider self, string message, object arg)
		{
			Rigidbody rb = self.attachedRigidbody;
			DeliverTo(self.gameObject, message, arg);
			if (rb != null && rb.gameObject != self.gameObject) DeliverTo(rb.gameObject, message, arg);
		}
		private static void DeliverTo(GameObject go, string message, object arg)
		{
			if (go == null || !go.activeInHierarchy) return;
			foreach (Component c in go.m_Components.ToArray())
				if (c is MonoBehaviour mb && !mb.m_Destroyed) Lifecycle.Send(mb, message, arg);
		}
	}
}
