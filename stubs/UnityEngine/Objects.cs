// Stand-in for the Unity engine: Object, GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject, attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSave = 4, NotEditable = 8, HideAndDontSave = 13 }
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
	public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane }

	[AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public class AddComponentMenu : Attribute { public AddComponentMenu(string m) { } }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1, m_Type2;
		public RequireComponent(Type t) { m_Type0 = t; }
		public RequireComponent(Type t, Type t1) { m_Type0 = t; m_Type1 = t1; }
		public RequireComponent(Type t, Type t1, Type t2) { m_Type0 = t; m_Type1 = t1; m_Type2 = t2; }
	}

	public class Object
	{
		[NonSerialized] internal bool _destroyed;
		[NonSerialized] string _name = "";
		[NonSerialized] HideFlags _hideFlags;

		public virtual string name { get { return _name; } set { _name = value; } }
		public HideFlags hideFlags { get { return _hideFlags; } set { _hideFlags = value; } }
		/// <summary>
		/// Built from the runtime's identity hash code, which two live objects can share, so unlike
		/// Unity's instance IDs these are not guaranteed to be unique.
		/// </summary>
		public int GetInstanceID() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o._destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public override bool Equals(object o) { return o is Object ? this == (Object)o : (o == null && IsNull(this)); }
		public override int GetHashCode() { return GetInstanceID(); }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		public static void Destroy(Object o) { Destroy(o, 0f); }
		public static void Destroy(Object o, float delay) { if (!IsNull(o)) Host.DestroyLater(o, delay); }
		public static void DestroyImmediate(Object o) { if (!IsNull(o)) Host.DestroyNow(o); }
		/// <summary>
		/// allowAssets is ignored and an asset is destroyed like any other object, whereas Unity
		/// refuses to destroy assets unless it is true.
		/// </summary>
		public static void DestroyImmediate(Object o, bool allowAssets) { DestroyImmediate(o); }
		public static void DontDestroyOnLoad(Object o)
		{
			GameObject go = o as GameObject ?? (o is Component ? ((Component)o).gameObject : null);
			if (go != null) go.transform.root.gameObject._keep = true;
		}
		public static Object Instantiate(Object original) { return Host.Instantiate(original); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Host.Instantiate(original, position, rotation);
		}
		public static T Instantiate<T>(T original) where T : Object { return (T)Host.Instantiate(original); }
		public static Object FindObjectOfType(Type t)
		{
			Object[] all = FindObjectsOfType(t);
			return all.Length > 0 ? all[0] : null;
		}
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object[] FindObjectsOfType(Type t) { return Host.FindObjects(t, false); }
		public static T[] FindObjectsOfType<T>() where T : Object { return (T[])FindObjectsOfType(typeof(T)); }
	}

	public class GameObject : Object
	{
		[NonSerialized] internal List<Component> _components = new List<Component>();
		[NonSerialized] internal bool _activeSelf = true;
		[NonSerialized] internal bool _keep;
		[NonSerialized] internal bool _asset;
		[NonSerialized] string _tag = "Untagged";
		[NonSerialized] int _layer;
		[NonSerialized] Transform _transform;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			_asset = Host.buildingAsset;
			_transform = new Transform();
			_transform.Attach(this);
			_components.Add(_transform);
			Host.Register(this);
			foreach (Type t in components) AddComponent(t);
		}

		public Transform transform { get { return _transform; } }
		public GameObject gameObject { get { return this; } }
		public string tag { get { return _tag; } set { _tag = value; } }
		public int layer { get { return _layer; } set { _layer = value; } }
		public bool CompareTag(string t) { return _tag == t; }
		public bool activeSelf { get { return _activeSelf; } }
		public bool activeInHierarchy
		{
			get
			{
				if (_asset) return false;
				for (Transform t = _transform; t != null; t = t.parent) if (!t.gameObject._activeSelf) return false;
				return true;
			}
		}
		public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
		public void SetActive(bool value)
		{
			if (_activeSelf == value) return;
			Host.SetActive(this, value);
		}
		public void SetActiveRecursively(bool value)
		{
			Host.SetActiveRecursive(this, value);
		}

		public Component AddComponent(Type t)
		{
			if (t == typeof(Transform)) return _transform;
			foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type rt in new[] { r.m_Type0, r.m_Type1, r.m_Type2 }) if (rt != null && GetComponent(rt) == null) AddComponent(rt);
			Component c = (Component)Activator.CreateInstance(t, true);
			c.Attach(this);
			_components.Add(c);
			Host.ComponentAdded(c);
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(string className) { return AddComponent(Host.FindType(className)); }

		public Component GetComponent(Type t)
		{
			foreach (Component c in _components) if (!c._destroyed && t.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }
		public Component GetComponent(string typeName)
		{
			foreach (Component c in _components) if (!c._destroyed && c.GetType().Name == typeName) return c;
			return null;
		}
		public Component[] GetComponents(Type t)
		{
			List<Component> l = new List<Component>();
			foreach (Component c in _components) if (!c._destroyed && t.IsInstanceOfType(c)) l.Add(c);
			return Host.ToArray(l, t);
		}
		public T[] GetComponents<T>() where T : Component { return (T[])GetComponents(typeof(T)); }
		public Component GetComponentInChildren(Type t)
		{
			Component[] all = GetComponentsInChildren(t, false);
			return all.Length > 0 ? all[0] : null;
		}
		public T GetComponentInChildren<T>() where T : Component { return (T)GetComponentInChildren(typeof(T)); }
		public Component[] GetComponentsInChildren(Type t) { return GetComponentsInChildren(t, false); }
		public Component[] GetComponentsInChildren(Type t, bool includeInactive)
		{
			List<Component> l = new List<Component>();
			Collect(_transform, t, includeInactive, l);
			return Host.ToArray(l, t);
		}
		static void Collect(Transform tr, Type t, bool includeInactive, List<Component> l)
		{
			if (!includeInactive && !tr.gameObject.activeInHierarchy && !tr.gameObject._asset) return;
			foreach (Component c in tr.gameObject._components) if (!c._destroyed && t.IsInstanceOfType(c)) l.Add(c);
			foreach (Transform child in tr._children.ToArray()) Collect(child, t, includeInactive, l);
		}
		public T[] GetComponentsInChildren<T>() where T : Component { return (T[])GetComponentsInChildren(typeof(T), false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component { return (T[])GetComponentsInChildren(typeof(T), includeInactive); }

		public void SendMessage(string method) { SendMessage(method, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string method, object value) { SendMessage(method, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string method, SendMessageOptions options) { SendMessage(method, null, options); }
		public void SendMessage(string method, object value, SendMessageOptions options)
		{
			bool found = false;
			foreach (Component c in _components.ToArray())
				if (c is MonoBehaviour && !c._destroyed) found |= Host.Invoke(c, method, value, true);
			if (!found && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + method + " has no receiver!");
		}
		/// <summary>
		/// The options are ignored, so no error is logged when nothing receives the message, unlike
		/// Unity with RequireReceiver.
		/// </summary>
		public void BroadcastMessage(string method, object value, SendMessageOptions options)
		{
			foreach (MonoBehaviour m in GetComponentsInChildren<MonoBehaviour>()) Host.Invoke(m, method, value, true);
		}

		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				string[] parts = name.Trim('/').Split(new[] { '/' }, 2);
				foreach (GameObject go in Host.AllGameObjects())
					if (go.transform.parent == null && go.name == parts[0] && go.activeInHierarchy)
					{
						Transform t = go.transform.Find(parts[1]);
						if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
					}
				return null;
			}
			foreach (GameObject go in Host.AllGameObjects()) if (go.name == name && go.activeInHierarchy) return go;
			return null;
		}
		public static GameObject FindWithTag(string tag)
		{
			foreach (GameObject go in Host.AllGameObjects()) if (go.tag == tag && go.activeInHierarchy) return go;
			return null;
		}
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> l = new List<GameObject>();
			foreach (GameObject go in Host.AllGameObjects()) if (go.tag == tag && go.activeInHierarchy) l.Add(go);
			return l.ToArray();
		}
		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString());
			go.AddComponent<MeshFilter>().sharedMesh = new Mesh();
			go.AddComponent<MeshRenderer>();
			go.AddComponent<BoxCollider>();
			return go;
		}

		// Legacy shortcuts.
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
	}

	public class Component : Object
	{
		[NonSerialized] GameObject _gameObject;
		[NonSerialized] internal bool _awoken;
		internal virtual void Attach(GameObject go) { _gameObject = go; }
		public GameObject gameObject { get { return _gameObject; } }
		public Transform transform { get { return _gameObject == null ? null : _gameObject.transform; } }
		public override string name { get { return _gameObject == null ? base.name : _gameObject.name; } set { if (_gameObject != null) _gameObject.name = value; } }
		public string tag { get { return _gameObject.tag; } set { _gameObject.tag = value; } }
		public bool CompareTag(string t) { return _gameObject.CompareTag(t); }
		public Component GetComponent(Type t) { return _gameObject.GetComponent(t); }
		public T GetComponent<T>() where T : Component { return _gameObject.GetComponent<T>(); }
		public Component GetComponent(string t) { return _gameObject.GetComponent(t); }
		public Component[] GetComponents(Type t) { return _gameObject.GetComponents(t); }
		public T[] GetComponents<T>() where T : Component { return _gameObject.GetComponents<T>(); }
		public Component GetComponentInChildren(Type t) { return _gameObject.GetComponentInChildren(t); }
		public T GetComponentInChildren<T>() where T : Component { return _gameObject.GetComponentInChildren<T>(); }
		public Component[] GetComponentsInChildren(Type t) { return _gameObject.GetComponentsInChildren(t); }
		public Component[] GetComponentsInChildren(Type t, bool includeInactive) { return _gameObject.GetComponentsInChildren(t, includeInactive); }
		public T[] GetComponentsInChildren<T>() where T : Component { return _gameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component { return _gameObject.GetComponentsInChildren<T>(includeInactive); }
		public void SendMessage(string method) { _gameObject.SendMessage(method); }
		public void SendMessage(string method, object value) { _gameObject.SendMessage(method, value); }
		public void SendMessage(string method, object value, SendMessageOptions o) { _gameObject.SendMessage(method, value, o); }
		public void BroadcastMessage(string method, object value, SendMessageOptions o) { _gameObject.BroadcastMessage(method, value, o); }

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }
	}

	public class Behaviour : Component
	{
		[NonSerialized] internal bool _enabled = true;
		[NonSerialized] internal bool _onEnabled;
		public bool enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled == value) return;
				_enabled = value;
				Host.EnabledChanged(this);
			}
		}
		public bool isActiveAndEnabled { get { return _enabled && gameObject != null && gameObject.activeInHierarchy; } }
	}

	public class Coroutine : YieldInstruction
	{
		[NonSerialized] internal bool _done;
		[NonSerialized] internal string _method;
		[NonSerialized] internal Stack<IEnumerator> _stack = new Stack<IEnumerator>();
		[NonSerialized] internal object _waitFor;
		[NonSerialized] internal MonoBehaviour _owner;
		[NonSerialized] internal int _stepFrame = -1;
	}

	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal List<Coroutine> _coroutines = new List<Coroutine>();
		[NonSerialized] internal bool _started;
		[NonSerialized] bool _useGUILayout = true;
		public bool useGUILayout { get { return _useGUILayout; } set { _useGUILayout = value; } }

		public Coroutine StartCoroutine(IEnumerator routine) { return Host.StartCoroutine(this, routine, null); }
		public Coroutine StartCoroutine(string method) { return StartCoroutine(method, null); }
		public Coroutine StartCoroutine(string method, object value)
		{
			MethodInfo m = Host.FindMethod(GetType(), method, value == null ? 0 : 1);
			if (m == null) { Debug.LogError("Coroutine '" + method + "' couldn't be started!"); return null; }
			IEnumerator e = (IEnumerator)m.Invoke(this, value == null ? null : new[] { value });
			return Host.StartCoroutine(this, e, method);
		}
		public void StopCoroutine(string method)
		{
			foreach (Coroutine c in _coroutines) if (c._method == method) c._done = true;
		}
		public void StopCoroutine(Coroutine c) { if (c != null) c._done = true; }
		public void StopAllCoroutines() { foreach (Coroutine c in _coroutines) c._done = true; }
		public void Invoke(string method, float time) { Host.StartCoroutine(this, Host.InvokeLater(this, method, time), method); }
		/// <summary>
		/// This also stops every coroutine, including ones started with StartCoroutine, whereas
		/// Unity's CancelInvoke cancels only pending Invoke calls.
		/// </summary>
		public void CancelInvoke() { StopAllCoroutines(); }
		public static void print(object o) { Debug.Log(o); }
	}

	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type t)
		{
			ScriptableObject o = (ScriptableObject)Activator.CreateInstance(t, true);
			Host.Invoke(o, "Awake", null, false);
			Host.Invoke(o, "OnEnable", null, false);
			return o;
		}
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
	}
}
