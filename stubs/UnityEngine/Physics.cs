// Stand-in for the Unity engine: plain physics. Colliders are axis-aligned boxes; CharacterController.Move stops
// against them; triggers report entering and leaving; Raycast hits boxes. Rigidbodies keep their state only.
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
		public void AddForce(Vector3 f, ForceMode m) { velocity += m == ForceMode.VelocityChange ? f : m == ForceMode.Impulse ? f / mass : f / mass * Time.fixedDeltaTime; }
		public void MovePosition(Vector3 p) { transform.position = p; }
		public void Sleep() { velocity = angularVelocity = Vector3.zero; }
	}

	/// <summary>A box (radius wide, height tall) that moves and stops against other colliders, as Unity's capsule does on flat faces.</summary>
	public class CharacterController : Collider
	{
		public Vector3 center;
		public float radius = 0.5f, height = 2f, slopeLimit = 45, stepOffset = 0.3f;
		public Vector3 velocity;
		public CollisionFlags collisionFlags;
		public bool isGrounded { get { return (collisionFlags & CollisionFlags.Below) != 0; } }
		internal override Vector3 localCenter { get { return center; } }
		internal override Vector3 localSize { get { return new Vector3(radius * 2, Mathf.Max(height, radius * 2), radius * 2); } }

		public CollisionFlags Move(Vector3 motion)
		{
			collisionFlags = CollisionFlags.None;
			Vector3 start = transform.position;
			List<ControllerColliderHit> hits = new List<ControllerColliderHit>();
			for (int a = 1; a != 3; a = a == 1 ? 0 : a == 0 ? 2 : 3)	// y, then x, then z
			{
				if (motion[a] == 0) continue;
				Bounds me = bounds;
				float d = motion[a];
				Collider hit = null;
				foreach (Collider c in Physics.Solid())
				{
					if (c == this || c.transform.IsChildOf(transform)) continue;
					Bounds o = c.bounds;
					if (!Overlap(me, o, a)) continue;
					float gap = d > 0 ? o.min[a] - me.max[a] : o.max[a] - me.min[a];
					if (d > 0 ? gap >= -1e-4f && gap < d : gap <= 1e-4f && gap > d) { d = gap; hit = c; }
				}
				Vector3 step = Vector3.zero; step[a] = d;
				transform.position += step;
				if (hit == null) continue;
				Vector3 n = Vector3.zero; n[a] = motion[a] > 0 ? -1 : 1;
				collisionFlags |= a != 1 ? CollisionFlags.Sides : motion[a] > 0 ? CollisionFlags.Above : CollisionFlags.Below;
				Bounds after = bounds;
				Vector3 p = after.center; p[a] = motion[a] > 0 ? after.max[a] : after.min[a];
				hits.Add(new ControllerColliderHit { controller = this, collider = hit, point = p, normal = n, moveDirection = motion.normalized, moveLength = motion.magnitude });
			}
			velocity = Time.deltaTime > 0 ? (transform.position - start) / Time.deltaTime : Vector3.zero;
			foreach (ControllerColliderHit h in hits) gameObject.SendMessage("OnControllerColliderHit", h, SendMessageOptions.DontRequireReceiver);
			return collisionFlags;
		}
		static bool Overlap(Bounds a, Bounds b, int skip)
		{
			for (int i = 0; i < 3; i++)
				if (i != skip && (a.max[i] <= b.min[i] + 1e-4f || a.min[i] >= b.max[i] - 1e-4f)) return false;
			return true;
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
				if (c.isTrigger || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
				RaycastHit h;
				if (c.Raycast(ray, out h, distance) && (!any || h.distance < hit.distance)) { hit = h; any = true; }
			}
			return any;
		}
		public static bool Raycast(Vector3 origin, Vector3 dir, float distance) { RaycastHit h; return Raycast(new Ray(origin, dir), out h, distance, ~4); }
	}
}
