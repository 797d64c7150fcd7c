// Stands in for the Unity engine: physics over collider bounds. Colliders are axis-aligned boxes (a
// terrain collider follows the terrain's heights); rays, sphere overlaps (against the box as it is
// turned) and sweeps test the enabled colliders of active objects; rigidbodies integrate velocity and
// gravity; spring joints pull their connected body; there is no collision response except that a
// character controller stands on what is under it, steps onto low colliders and is stopped by
// higher solid colliders at its sides, and a rigidbody rests on the terrain.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Physics
	{
		internal const int DefaultRaycastLayers = ~(1 << 2);

		internal static readonly Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		internal static readonly List<Collider> s_colliders = new List<Collider>();
		internal static readonly List<Rigidbody> s_bodies = new List<Rigidbody>();
		internal static readonly List<SpringJoint> s_springs = new List<SpringJoint>();

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance) { return Raycast(new Ray(origin, direction), out hitInfo, distance, DefaultRaycastLayers); }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance) { return Raycast(ray, out hitInfo, distance, DefaultRaycastLayers); }
		/// The nearest hit.
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask)
		{
			hitInfo = new RaycastHit();
			bool found = false;
			foreach (RaycastHit h in RaycastAll(ray, distance, layerMask))
				if (!found || h.distance < hitInfo.distance) { hitInfo = h; found = true; }
			return found;
		}

		public static RaycastHit[] RaycastAll(Ray ray, float distance) { return RaycastAll(ray, distance, DefaultRaycastLayers); }
		/// Every collider the ray enters within distance (a ray that starts inside a collider does not
		/// hit it), in no particular order.
		public static RaycastHit[] RaycastAll(Ray ray, float distance, int layerMask)
		{
			List<RaycastHit> r = new List<RaycastHit>();
			foreach (Collider c in s_colliders.ToArray())
			{
				if (!c.live || (layerMask & (1 << c.m_gameObject.layer)) == 0) continue;
				float d;
				if (c.raycast(ray, distance, out d)) r.Add(new RaycastHit(c, ray.GetPoint(d), d));
			}
			return r.ToArray();
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius)
		{
			List<Collider> r = new List<Collider>();
			foreach (Collider c in s_colliders.ToArray())
				if (c.live && c.overlapsSphere(position, radius)) r.Add(c);
			return r.ToArray();
		}

		internal static void step(float dt)
		{
			foreach (SpringJoint j in s_springs.ToArray()) j.pull();
			foreach (Rigidbody b in s_bodies.ToArray()) b.step(dt);
		}

		internal static void compact()
		{
			s_colliders.RemoveAll(delegate (Collider c) { return c.m_destroyed; });
			s_bodies.RemoveAll(delegate (Rigidbody b) { return b.m_destroyed; });
			s_springs.RemoveAll(delegate (SpringJoint j) { return j.m_destroyed; });
		}

		internal static void reset()
		{
			s_colliders.Clear();
			s_bodies.Clear();
			s_springs.Clear();
		}
	}

	public struct RaycastHit
	{
		Collider m_collider;
		Vector3 m_point;
		float m_distance;

		internal RaycastHit(Collider c, Vector3 point, float distance) { m_collider = c; m_point = point; m_distance = distance; }

		public Collider collider { get { return m_collider; } }
		public Vector3 point { get { return m_point; } set { m_point = value; } }
		public float distance { get { return m_distance; } set { m_distance = value; } }
		public Transform transform { get { return m_collider == null ? null : m_collider.transform; } }
		public Rigidbody rigidbody { get { return m_collider == null ? null : m_collider.attachedRigidbody; } }
	}

	public class Collider : Component
	{
		internal bool m_enabled = true;
		public bool isTrigger;

		public bool enabled { get { return m_enabled; } set { m_enabled = value; } }

		internal bool live { get { return m_enabled && !m_destroyed && m_gameObject.activeInHierarchy; } }

		/// The rigidbody on this object or the nearest parent.
		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.m_parent)
				{
					Rigidbody b = t.m_gameObject.GetComponent<Rigidbody>();
					if (b != null) return b;
				}
				return null;
			}
		}

		/// World-space axis-aligned box around the collider.
		public Bounds bounds
		{
			get
			{
				Bounds local = localBox();
				Vector3 c = local.center, e = local.extents;
				Transform t = transform;
				Bounds b = new Bounds(t.TransformPoint(c), Vector3.zero);
				for (int i = 0; i < 8; i++)
					b.Encapsulate(t.TransformPoint(c + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z)));
				return b;
			}
		}

		internal virtual Bounds localBox() { return new Bounds(Vector3.zero, Vector3.zero); }

		internal virtual bool raycast(Ray ray, float maxDistance, out float distance)
		{
			return bounds.IntersectRay(ray, out distance) && distance >= 0f && distance <= maxDistance;
		}

		/// The sphere against the box as it is turned: the box's point nearest the centre, found in the collider's own space.
		internal virtual bool overlapsSphere(Vector3 p, float r)
		{
			Bounds b = localBox();
			Vector3 q = Vector3.Max(b.min, Vector3.Min(b.max, transform.InverseTransformPoint(p)));
			return (transform.TransformPoint(q) - p).sqrMagnitude <= r * r;
		}

		internal override void attached() { Physics.s_colliders.Add(this); }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		internal override Bounds localBox() { return new Bounds(center, size); }
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;

		internal override Bounds localBox() { return new Bounds(center, Vector3.one * radius * 2f); }
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		public float height = 2f;
		/// The axis of the capsule: 0 x, 1 y, 2 z.
		public int direction = 1;

		internal override Bounds localBox() { return capsuleBox(center, radius, height, direction); }

		internal static Bounds capsuleBox(Vector3 center, float radius, float height, int direction)
		{
			Vector3 s = Vector3.one * radius * 2f;
			s[direction] = Math.Max(height, radius * 2f);
			return new Bounds(center, s);
		}
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;
		public bool convex;

		internal override Bounds localBox() { return sharedMesh != null ? sharedMesh.bounds : base.localBox(); }

		/// Like Unity, a new mesh collider takes the mesh of the object's MeshFilter.
		internal override void attached()
		{
			base.attached();
			MeshFilter f = GetComponent<MeshFilter>();
			if (sharedMesh == null && f != null) sharedMesh = f.sharedMesh;
		}
	}

	/// The ground of a Terrain on the same object: hit from above, at the height the TerrainData gives.
	public class TerrainCollider : Collider
	{
		public TerrainData terrainData;

		TerrainData data
		{
			get
			{
				if (terrainData != null) return terrainData;
				Terrain t = GetComponent<Terrain>();
				return t != null ? t.terrainData : null;
			}
		}

		internal override Bounds localBox()
		{
			TerrainData d = data;
			if (d == null) return base.localBox();
			Vector3 s = d.size;
			return new Bounds(new Vector3(s.x / 2f, s.y / 2f, s.z / 2f), s);
		}

		float groundAt(Vector3 p, TerrainData d)
		{
			Vector3 o = transform.position;
			return o.y + d.heightAtLocal(p.x - o.x, p.z - o.z);
		}

		internal override bool raycast(Ray ray, float maxDistance, out float distance)
		{
			distance = 0f;
			TerrainData d = data;
			if (d == null) return false;
			Bounds b = bounds;
			b.Encapsulate(b.min - Vector3.up * 0.01f);
			float enter, exit;
			if (!b.slab(ray, out enter, out exit)) return false;
			enter = Math.Max(enter, 0f);
			exit = Math.Min(exit, maxDistance);
			if (enter > exit || ray.GetPoint(enter).y < groundAt(ray.GetPoint(enter), d)) return false;
			Vector3 hs = d.heightmapScale;
			float stepLen = Math.Max(0.05f, Math.Min(hs.x, hs.z) * 0.5f);
			float prev = enter;
			for (float t = enter; t <= exit + stepLen; t += stepLen)
			{
				float tt = Math.Min(t, exit);
				Vector3 p = ray.GetPoint(tt);
				if (p.y <= groundAt(p, d))
				{
					float lo = prev, hi = tt;
					for (int i = 0; i < 20; i++)
					{
						float mid = (lo + hi) * 0.5f;
						Vector3 m = ray.GetPoint(mid);
						if (m.y <= groundAt(m, d)) hi = mid; else lo = mid;
					}
					distance = hi;
					return true;
				}
				prev = tt;
				if (tt >= exit) break;
			}
			return false;
		}

		/// The ground height under p, when p is over the terrain.
		internal bool groundUnder(Vector3 p, out float y)
		{
			y = 0f;
			TerrainData d = data;
			if (d == null || !live) return false;
			Bounds b = bounds;
			if (p.x < b.min.x || p.x > b.max.x || p.z < b.min.z || p.z > b.max.z) return false;
			y = groundAt(p, d);
			return true;
		}

		internal override bool overlapsSphere(Vector3 p, float r)
		{
			TerrainData d = data;
			if (d == null) return false;
			Bounds b = bounds;
			if (p.x < b.min.x - r || p.x > b.max.x + r || p.z < b.min.z - r || p.z > b.max.z + r) return false;
			return p.y - groundAt(p, d) <= r;
		}
	}

	[Flags]
	public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

	public class ControllerColliderHit
	{
		internal CharacterController m_controller;
		internal Collider m_collider;
		internal Vector3 m_point;
		internal Vector3 m_moveDirection;

		public CharacterController controller { get { return m_controller; } }
		public Collider collider { get { return m_collider; } }
		public Rigidbody rigidbody { get { return m_collider.attachedRigidbody; } }
		public GameObject gameObject { get { return m_collider.gameObject; } }
		public Transform transform { get { return m_collider.transform; } }
		public Vector3 point { get { return m_point; } }
		public Vector3 moveDirection { get { return m_moveDirection; } }
	}

	/// Move() moves the transform and stands the capsule on the ground under it; other colliders its
	/// box touches are reported (CollisionFlags.Sides, OnControllerColliderHit). A solid collider it
	/// newly meets at its sides undoes the move's horizontal part, unless its top is within stepOffset
	/// of the controller's bottom: then the controller steps up onto it. Triggers are passed through.
	public class CharacterController : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		public float height = 2f;
		internal float stepOffset = 0.3f;
		internal float skinWidth = 0.08f;
		public bool detectCollisions = true;
		Vector3 m_velocity;
		bool m_isGrounded;
		float m_fallSpeed;

		public Vector3 velocity { get { return m_velocity; } }

		internal override Bounds localBox() { return CapsuleCollider.capsuleBox(center, radius, height, 1); }

		public CollisionFlags Move(Vector3 motion)
		{
			if (!live) return CollisionFlags.None;
			Transform t = transform;
			Vector3 before = t.position;
			t.position = before + motion;
			CollisionFlags flags = CollisionFlags.None;
			List<ControllerColliderHit> hits = new List<ControllerColliderHit>();
			Vector3 dir = motion.normalized;

			Bounds box = bounds;
			Vector3 c = box.center;
			float half = box.extents.y, bottom = c.y - half;
			RaycastHit ground = new RaycastHit();
			bool onGround = false;
			foreach (RaycastHit h in Physics.RaycastAll(new Ray(c, Vector3.down), half + skinWidth, Physics.DefaultRaycastLayers))
				if (!isOwn(h.collider) && !h.collider.isTrigger && (!onGround || h.distance < ground.distance)) { ground = h; onGround = true; }
			if (onGround)
			{
				float lift = ground.point.y - bottom;
				if (lift > 0f && lift <= stepOffset + Math.Max(0f, -motion.y) + skinWidth) t.position += Vector3.up * lift;
				flags |= CollisionFlags.Below;
				hits.Add(makeHit(ground.collider, ground.point, dir));
			}

			box = bounds;
			Bounds start = box;
			start.center += before - t.position;
			bool blocked = false;
			float step = 0f;
			foreach (Collider other in Physics.s_colliders.ToArray())
			{
				if (!other.live || other.isTrigger || other is TerrainCollider || isOwn(other) || (onGround && ReferenceEquals(other, ground.collider))) continue;
				Bounds ob = other.bounds;
				if (!box.Intersects(ob)) continue;
				CollisionFlags side = ob.max.y <= box.min.y + skinWidth ? CollisionFlags.Below : ob.min.y >= box.max.y - skinWidth ? CollisionFlags.Above : CollisionFlags.Sides;
				flags |= side;
				// One it newly meets whose top is within stepOffset of the bottom is stepped onto.
				float rise = ob.max.y - box.min.y;
				if (side == CollisionFlags.Sides && !start.Intersects(ob))
				{
					if (rise <= stepOffset) step = Math.Max(step, rise);
					else blocked = true;
				}
				Vector3 p = new Vector3(Mathf.Clamp(box.center.x, ob.min.x, ob.max.x), Mathf.Clamp(box.center.y, ob.min.y, ob.max.y), Mathf.Clamp(box.center.z, ob.min.z, ob.max.z));
				hits.Add(makeHit(other, p, dir));
			}
			if (blocked) t.position = new Vector3(before.x, t.position.y, before.z);
			else t.position += Vector3.up * step;

			float dt = Time.deltaTime;
			m_velocity = dt > 0f ? (t.position - before) / dt : Vector3.zero;
			m_isGrounded = (flags & CollisionFlags.Below) != 0;
			foreach (ControllerColliderHit hit in hits)
				foreach (Component comp in m_gameObject.m_components.ToArray())
				{
					MonoBehaviour mb = comp as MonoBehaviour;
					if (mb != null && mb.m_enabled && !mb.m_destroyed && m_gameObject.activeInHierarchy) PlayerLoop.send(mb, "OnControllerColliderHit", new object[] { hit });
				}
			return flags;
		}

		/// Moves at speed (its y ignored) with gravity pulling; true when grounded.
		public bool SimpleMove(Vector3 speed)
		{
			float dt = Time.deltaTime;
			m_fallSpeed = m_isGrounded ? 0f : m_fallSpeed;
			m_fallSpeed += Physics.gravity.y * dt;
			Move(new Vector3(speed.x * dt, m_fallSpeed * dt, speed.z * dt));
			if (m_isGrounded) m_fallSpeed = 0f;
			return m_isGrounded;
		}

		bool isOwn(Collider c) { return c.transform.IsChildOf(transform); }

		ControllerColliderHit makeHit(Collider c, Vector3 p, Vector3 dir)
		{
			ControllerColliderHit h = new ControllerColliderHit();
			h.m_controller = this;
			h.m_collider = c;
			h.m_point = p;
			h.m_moveDirection = dir;
			return h;
		}
	}

	/// Integrates velocity, forces, drag and gravity each fixed step unless kinematic; nothing collides.
	/// A body at rest (with gravity, only on the terrain) sleeps until a force is added or its velocity, angular velocity or gravity is set.
	public class Rigidbody : Component
	{
		Vector3 m_velocity;
		Vector3 m_angularVelocity;
		bool m_useGravity = true;
		public float mass = 1f;
		public float drag;
		public float angularDrag = 0.05f;
		public bool isKinematic;
		public bool detectCollisions = true;
		Vector3 m_force;
		bool m_sleeping;

		public Vector3 velocity { get { return m_velocity; } set { m_velocity = value; m_sleeping = false; } }
		public Vector3 angularVelocity { get { return m_angularVelocity; } set { m_angularVelocity = value; m_sleeping = false; } }
		public bool useGravity { get { return m_useGravity; } set { m_useGravity = value; m_sleeping = false; } }
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

		public void AddForce(Vector3 force)
		{
			m_sleeping = false;
			m_force += force;
		}

		public bool IsSleeping() { return m_sleeping; }

		internal override void attached() { Physics.s_bodies.Add(this); }

		internal void step(float dt)
		{
			if (m_destroyed || !m_gameObject.activeInHierarchy) return;
			Vector3 force = m_force;
			m_force = Vector3.zero;
			if (isKinematic || (m_sleeping && force == Vector3.zero)) return;
			m_velocity += force / mass * dt;
			if (m_useGravity) m_velocity += Physics.gravity * dt;
			m_velocity *= Mathf.Clamp01(1f - drag * dt);
			m_angularVelocity *= Mathf.Clamp01(1f - angularDrag * dt);
			Transform t = transform;
			t.position += m_velocity * dt;
			if (m_angularVelocity.sqrMagnitude > 0f)
				t.rotation = Quaternion.AngleAxis(m_angularVelocity.magnitude * dt * Mathf.Rad2Deg, m_angularVelocity) * t.rotation;
			bool grounded = restOnTerrain();
			m_sleeping = (grounded || !m_useGravity) && m_velocity.magnitude < 0.14f && m_angularVelocity.magnitude < 0.14f;
		}

		/// A body whose colliders reach below the terrain is put back on top of it and stops there; true when it was.
		bool restOnTerrain()
		{
			if (!detectCollisions) return false;
			bool any = false;
			Bounds box = new Bounds();
			foreach (Collider c in m_gameObject.GetComponentsInChildren<Collider>())
			{
				if (!c.live || !ReferenceEquals(c.attachedRigidbody, this)) continue;
				if (!any) box = c.bounds; else { box.Encapsulate(c.bounds.min); box.Encapsulate(c.bounds.max); }
				any = true;
			}
			if (!any) return false;
			foreach (Collider other in Physics.s_colliders.ToArray())
			{
				TerrainCollider tc = other as TerrainCollider;
				float ground;
				if (tc == null || !tc.groundUnder(box.center, out ground) || box.min.y >= ground) continue;
				transform.position += Vector3.up * (ground - box.min.y);
				m_velocity = Vector3.zero;
				m_angularVelocity = Vector3.zero;
				return true;
			}
			return false;
		}

		/// Sweeps the box around this body's colliders along direction; the nearest other collider hit.
		public bool SweepTest(Vector3 direction, out RaycastHit hitInfo, float distance)
		{
			hitInfo = new RaycastHit();
			List<Collider> own = new List<Collider>();
			foreach (Collider c in m_gameObject.GetComponentsInChildren<Collider>())
				if (c.live && ReferenceEquals(c.attachedRigidbody, this)) own.Add(c);
			if (own.Count == 0) return false;
			Bounds box = own[0].bounds;
			foreach (Collider c in own) { Bounds cb = c.bounds; box.Encapsulate(cb.min); box.Encapsulate(cb.max); }
			Vector3 dir = direction.normalized, e = box.extents;
			bool found = false;
			foreach (Collider other in Physics.s_colliders.ToArray())
			{
				if (!other.live || own.Contains(other)) continue;
				float d;
				Ray ray;
				if (other is TerrainCollider)
				{
					// The leading point of the box meets the ground first.
					ray = new Ray(box.center + new Vector3(e.x * Math.Sign(dir.x), e.y * Math.Sign(dir.y), e.z * Math.Sign(dir.z)), dir);
					if (!other.raycast(ray, distance, out d)) continue;
				}
				else
				{
					Bounds grown = other.bounds;
					grown.extents += e;
					ray = new Ray(box.center, dir);
					if (!grown.IntersectRay(ray, out d) || d < 0f || d > distance) continue;
				}
				if (!found || d < hitInfo.distance)
				{
					hitInfo = new RaycastHit(other, ray.GetPoint(d), d);
					found = true;
				}
			}
			return found;
		}
	}

	public class Joint : Component
	{
		public Rigidbody connectedBody;
		public Vector3 anchor;
		public Vector3 axis = Vector3.right;
		public float breakForce = Mathf.Infinity;
		public float breakTorque = Mathf.Infinity;
	}

	public class SpringJoint : Joint
	{
		public float spring = 2f;
		public float damper = 0.2f;
		public float minDistance;
		public float maxDistance;

		internal override void attached() { Physics.s_springs.Add(this); }

		/// Each fixed step pulls the connected body toward the anchor: spring times the stretch past
		/// maxDistance, less damper times the body's velocity.
		internal void pull()
		{
			if (connectedBody == null || !m_gameObject.activeInHierarchy) return;
			Vector3 d = transform.TransformPoint(anchor) - connectedBody.position;
			float stretch = d.magnitude - maxDistance;
			if (stretch > 0f) connectedBody.AddForce(d.normalized * (spring * stretch) - connectedBody.velocity * damper);
		}
	}
}
