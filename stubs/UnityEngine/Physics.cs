// Stand-in for the Unity engine: plain physics. Colliders are boxes (axis-aligned for triggers and rays; turned too for
// CharacterController.Move, which stops against them and steps up); triggers report entering and leaving; Raycast hits
// boxes. Rigidbodies keep their state only.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Flags] public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }
	public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

	public struct LayerMask
	{
		static readonly string[] _names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
		static readonly List<string> _user = new List<string>();
		public int value;
		public static implicit operator int(LayerMask m) { return m.value; }
		public static implicit operator LayerMask(int v) { return new LayerMask { value = v }; }
		/// <summary>The built-in layers, then user layers from 8 on in the order they are first named.</summary>
		public static int NameToLayer(string name)
		{
			int i = Array.IndexOf(_names, name);
			if (i >= 0 && name != "") return i;
			// Unlike Unity, whose NameToLayer gives -1 for a name no layer has, this stub turns
			// any unknown name into a new user layer, so a misspelt name still yields a layer
			// number.
			if (!_user.Contains(name)) _user.Add(name);
			return 8 + _user.IndexOf(name);
		}
		public static string LayerToName(int l) { return l < _names.Length ? _names[l] : l - 8 < _user.Count && l >= 8 ? _user[l - 8] : ""; }
	}

	public struct RaycastHit
	{
		public Vector3 point, normal;
		public float distance;
		public Collider collider;
		public Transform transform { get { return collider != null ? collider.transform : null; } }
		public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
	}

	public class Collision
	{
		public Collider collider;
		public Vector3 relativeVelocity;
		public GameObject gameObject { get { return collider.gameObject; } }
		public Transform transform { get { return collider.transform; } }
		public Rigidbody rigidbody { get { return collider.attachedRigidbody; } }
	}

	public class ControllerColliderHit
	{
		public CharacterController controller;
		public Collider collider;
		public Vector3 point, normal, moveDirection;
		public float moveLength;
		public GameObject gameObject { get { return collider.gameObject; } }
		public Transform transform { get { return collider.transform; } }
	}

	public class Collider : Component
	{
		internal bool _enabled = true;
		public bool isTrigger;
		public bool enabled { get { return _enabled; } set { _enabled = value; } }
		public Rigidbody attachedRigidbody
		{
			get { for (Transform t = transform; t != null; t = t.parent) { Rigidbody r = t.GetComponent<Rigidbody>(); if (r != null) return r; } return null; }
		}
		internal virtual Vector3 localCenter { get { return Vector3.zero; } }
		internal virtual Vector3 localSize { get { return Vector3.one; } }
		internal bool live { get { return _enabled && !_destroyed && gameObject.activeInHierarchy; } }
		/// <summary>The world box: the local box's corners through the transform.</summary>
		public Bounds bounds
		{
			get
			{
				Vector3 c = localCenter, h = localSize * 0.5f;
				Bounds b = new Bounds(transform.TransformPoint(c), Vector3.zero);
				for (int i = 0; i < 8; i++)
					b.Encapsulate(transform.TransformPoint(c + new Vector3((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y, (i & 4) == 0 ? -h.z : h.z)));
				return b;
			}
		}
		/// <summary>The eight corners of the box in the world.</summary>
		internal Vector3[] corners
		{
			get
			{
				Vector3 c = localCenter, h = localSize * 0.5f;
				Vector3[] p = new Vector3[8];
				for (int i = 0; i < 8; i++) p[i] = transform.TransformPoint(c + new Vector3((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y, (i & 4) == 0 ? -h.z : h.z));
				return p;
			}
		}
		/// <summary>
		/// Unlike Unity, which tests the collider's own shape, this stub only tests the
		/// world-aligned bounds box, so a sphere or a turned box is hit on its enclosing box. A ray
		/// that starts inside the box gives a hit at distance 0 here, while Unity reports no hit
		/// for a collider that holds the ray's origin.
		/// </summary>
		public bool Raycast(Ray ray, out RaycastHit hit, float distance)
		{
			hit = new RaycastHit();
			Bounds b = bounds;
			float tmin = 0, tmax = distance;
			int axis = -1; float sign = 0;
			for (int a = 0; a < 3; a++)
			{
				float o = ray.origin[a], d = ray.direction[a], lo = b.min[a], hi = b.max[a];
				if (Mathf.Abs(d) < 1e-8f) { if (o < lo || o > hi) return false; continue; }
				float t1 = (lo - o) / d, t2 = (hi - o) / d;
				float s = -1;
				if (t1 > t2) { float x = t1; t1 = t2; t2 = x; s = 1; }
				if (t1 > tmin) { tmin = t1; axis = a; sign = s; }
				if (t2 < tmax) tmax = t2;
				if (tmin > tmax) return false;
			}
			Vector3 n = Vector3.zero;
			if (axis >= 0) n[axis] = sign; else n = -ray.direction;
			hit = new RaycastHit { point = ray.GetPoint(tmin), normal = n, distance = tmin, collider = this };
			return true;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
		internal override Vector3 localCenter { get { return center; } }
		internal override Vector3 localSize { get { return size; } }
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		internal override Vector3 localCenter { get { return center; } }
		internal override Vector3 localSize { get { return Vector3.one * radius * 2; } }
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity, angularVelocity;
		public bool isKinematic, useGravity = true;
		public float mass = 1, drag, angularDrag = 0.05f;
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
		public void AddForce(Vector3 f) { velocity += f / mass * Time.fixedDeltaTime; }
		/// <summary>
		/// In this stub ForceMode.Acceleration is divided by mass like Force. Unity's Acceleration
		/// mode ignores mass.
		/// </summary>
		public void AddForce(Vector3 f, ForceMode m) { velocity += m == ForceMode.VelocityChange ? f : m == ForceMode.Impulse ? f / mass : f / mass * Time.fixedDeltaTime; }
		/// <summary>
		/// This stub sets the position at once. Unity applies MovePosition during the next physics
		/// step.
		/// </summary>
		public void MovePosition(Vector3 p) { transform.position = p; }
		public void Sleep() { velocity = angularVelocity = Vector3.zero; }
	}

	/// <summary>A box (radius wide, height tall) that moves and stops against other colliders, as Unity's capsule does.</summary>
	public class CharacterController : Collider
	{
		public Vector3 center;
		/// <summary>
		/// Move never reads slopeLimit, so this stub handles steep and gentle slopes alike, unlike
		/// Unity's controller.
		/// </summary>
		public float radius = 0.5f, height = 2f, slopeLimit = 45, stepOffset = 0.3f;
		public Vector3 velocity;
		public CollisionFlags collisionFlags;
		public bool isGrounded { get { return (collisionFlags & CollisionFlags.Below) != 0; } }
		internal override Vector3 localCenter { get { return center; } }
		internal override Vector3 localSize { get { return new Vector3(radius * 2, Mathf.Max(height, radius * 2), radius * 2); } }

		/// <summary>Moves in Unity's passes: up by the motion's rise (then by stepOffset when it stood on something and
		/// goes sideways), sideways along x then z, down by the motion's fall and the step lifted. Each pass stops at
		/// the first collider in the way, turned boxes too (a slope is met on its face), and reports it.</summary>
		public CollisionFlags Move(Vector3 motion)
		{
			bool step = isGrounded && (motion.x != 0 || motion.z != 0);
			collisionFlags = CollisionFlags.None;
			Vector3 start = transform.position;
			List<ControllerColliderHit> hits = new List<ControllerColliderHit>();
			Pass(1, Mathf.Max(motion.y, 0), motion, hits);
			float lifted = step ? Pass(1, stepOffset, motion, null) : 0;
			Pass(0, motion.x, motion, hits);
			Pass(2, motion.z, motion, hits);
			Pass(1, Mathf.Min(motion.y, 0) - lifted, motion, hits);
			velocity = Time.deltaTime > 0 ? (transform.position - start) / Time.deltaTime : Vector3.zero;
			foreach (ControllerColliderHit h in hits) gameObject.SendMessage("OnControllerColliderHit", h, SendMessageOptions.DontRequireReceiver);
			return collisionFlags;
		}
		/// <summary>Moves d along axis a up to the first solid collider and returns the distance gone; hits go to
		/// hits (none when null).</summary>
		float Pass(int a, float d, Vector3 motion, List<ControllerColliderHit> hits)
		{
			if (d == 0) return 0;
			float want = d;
			Collider hit = null;
			Vector3 n = Vector3.zero;
			foreach (Collider c in Physics.Solid())
			{
				if (c == this || c.transform.IsChildOf(transform)) continue;
				Vector3 cn;
				float t = Sweep(c, a, d, out cn);
				if (want > 0 ? t < d : t > d) { d = t; hit = c; n = cn; }
			}
			Vector3 step = Vector3.zero; step[a] = d;
			transform.position += step;
			if (hit == null || hits == null) return d;
			collisionFlags |= a != 1 ? CollisionFlags.Sides : want > 0 ? CollisionFlags.Above : CollisionFlags.Below;
			Bounds after = bounds;
			Vector3 p = after.center; p[a] = want > 0 ? after.max[a] : after.min[a];
			hits.Add(new ControllerColliderHit { controller = this, collider = hit, point = p, normal = n, moveDirection = motion.normalized, moveLength = motion.magnitude });
			return d;
		}
		/// <summary>How far this box goes along axis a (d signed) before it touches c, and c's face normal there (the
		/// separating axes are the world's and c's own); d when it stays clear.</summary>
		float Sweep(Collider c, int a, float d, out Vector3 normal)
		{
			normal = Vector3.zero;
			Bounds me = bounds;
			Vector3[] corners = c.corners;
			float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
			foreach (Vector3 ax in new[] { Vector3.right, Vector3.up, Vector3.forward, c.transform.right, c.transform.up, c.transform.forward })
			{
				float r = me.extents.x * Mathf.Abs(ax.x) + me.extents.y * Mathf.Abs(ax.y) + me.extents.z * Mathf.Abs(ax.z);
				float m = Vector3.Dot(me.center, ax), lo = float.PositiveInfinity, hi = float.NegativeInfinity;
				foreach (Vector3 q in corners) { lo = Mathf.Min(lo, Vector3.Dot(q, ax)); hi = Mathf.Max(hi, Vector3.Dot(q, ax)); }
				float v = d * ax[a];
				if (Mathf.Abs(v) < 1e-6f)
				{
					if (m + r <= lo + 1e-4f || m - r >= hi - 1e-4f) return d;
					continue;
				}
				float t0 = v > 0 ? (lo - m - r) / v : (hi - m + r) / v, t1 = v > 0 ? (hi - m + r) / v : (lo - m - r) / v;
				if (t0 > enter) { enter = t0; normal = v > 0 ? -ax : ax; }
				exit = Mathf.Min(exit, t1);
			}
			if (enter > exit || enter >= 1 || enter * Mathf.Abs(d) < -1e-4f) return d;
			return enter * d;
		}
	}

	public static class Physics
	{
		static HashSet<long> _ignored = new HashSet<long>();
		static HashSet<KeyValuePair<Collider, Collider>> _touching = new HashSet<KeyValuePair<Collider, Collider>>();
		public static Vector3 gravity = new Vector3(0, -9.81f, 0);
		internal static List<Collider> All()
		{
			List<Collider> l = new List<Collider>();
			foreach (Object o in Object.FindObjectsOfType(typeof(Collider))) if (((Collider)o).live) l.Add((Collider)o);
			return l;
		}
		internal static IEnumerable<Collider> Solid() { foreach (Collider c in All()) if (!c.isTrigger) yield return c; }
		public static void IgnoreLayerCollision(int a, int b) { IgnoreLayerCollision(a, b, true); }
		public static void IgnoreLayerCollision(int a, int b, bool ignore)
		{
			long k = Math.Min(a, b) * 64L + Math.Max(a, b);
			if (ignore) _ignored.Add(k); else _ignored.Remove(k);
		}
		static bool Ignored(Collider a, Collider b) { int x = a.gameObject.layer, y = b.gameObject.layer; return _ignored.Contains(Math.Min(x, y) * 64L + Math.Max(x, y)); }
		static bool Moves(Collider c) { return c.attachedRigidbody != null || c is CharacterController; }

		/// <summary>Once a frame: OnTriggerEnter/OnTriggerExit for triggers that a moving collider enters or leaves,
		/// OnCollisionEnter for solid boxes that a rigidbody's collider comes to touch.</summary>
		internal static void Step()
		{
			// Unlike Unity, this stub sends no OnCollisionStay, OnCollisionExit or OnTriggerStay
			// messages, and the Collision it sends keeps relativeVelocity at zero.
			List<Collider> all = All();
			HashSet<KeyValuePair<Collider, Collider>> now = new HashSet<KeyValuePair<Collider, Collider>>();
			for (int i = 0; i < all.Count; i++)
				for (int j = i + 1; j < all.Count; j++)
				{
					Collider a = all[i], b = all[j];
					if (!Moves(a) && !Moves(b) || Ignored(a, b) || a.attachedRigidbody != null && a.attachedRigidbody == b.attachedRigidbody) continue;
					if (!a.bounds.Intersects(b.bounds)) continue;
					KeyValuePair<Collider, Collider> k = new KeyValuePair<Collider, Collider>(a, b);
					now.Add(k);
					if (_touching.Contains(k)) continue;
					if (a.isTrigger || b.isTrigger) { Send(a, "OnTriggerEnter", b); Send(b, "OnTriggerEnter", a); }
					else { Send(a, "OnCollisionEnter", new Collision { collider = b }); Send(b, "OnCollisionEnter", new Collision { collider = a }); }
				}
			foreach (KeyValuePair<Collider, Collider> k in _touching)
				if (!now.Contains(k) && k.Key && k.Value && (k.Key.isTrigger || k.Value.isTrigger)) { Send(k.Key, "OnTriggerExit", k.Value); Send(k.Value, "OnTriggerExit", k.Key); }
			_touching = now;
		}
		static void Send(Collider c, string msg, object arg)
		{
			if (!c) return;
			c.gameObject.SendMessage(msg, arg, SendMessageOptions.DontRequireReceiver);
			Rigidbody r = c.attachedRigidbody;
			if (r != null && r.gameObject != c.gameObject) r.gameObject.SendMessage(msg, arg, SendMessageOptions.DontRequireReceiver);
		}
		internal static void Reset() { _ignored.Clear(); _touching.Clear(); }

		public static bool Raycast(Ray ray, out RaycastHit hit) { return Raycast(ray, out hit, Mathf.Infinity, ~4); }
		public static bool Raycast(Ray ray, out RaycastHit hit, float distance) { return Raycast(ray, out hit, distance, ~4); }
		public static bool Raycast(Ray ray, out RaycastHit hit, float distance, int layerMask)
		{
			hit = new RaycastHit();
			bool any = false;
			foreach (Collider c in All())
			{
				// Triggers are always skipped here. Unity's raycasts hit triggers by default
				// (Physics.queriesHitTriggers).
				if (c.isTrigger || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
				RaycastHit h;
				if (c.Raycast(ray, out h, distance) && (!any || h.distance < hit.distance)) { hit = h; any = true; }
			}
			return any;
		}
		public static bool Raycast(Vector3 origin, Vector3 dir, float distance) { RaycastHit h; return Raycast(new Ray(origin, dir), out h, distance, ~4); }
	}
}
