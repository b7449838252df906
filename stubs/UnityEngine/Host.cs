// Stand-in for the Unity engine: the player loop (messages, coroutines, destruction, scenes, Instantiate).
// Host is the one entry the program's start and the tests use: RegisterScene, LoadFirst, RunFrames, Reset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Host
	{
		static List<GameObject> _objects = new List<GameObject>();
		static List<KeyValuePair<Object, float>> _destroyQueue = new List<KeyValuePair<Object, float>>();
		static Dictionary<string, Action> _sceneSetups = new Dictionary<string, Action>();
		static List<string> _sceneOrder = new List<string>();
		static Dictionary<string, Func<Object>> _assetBuilders = new Dictionary<string, Func<Object>>();
		static Dictionary<string, Object> _assets = new Dictionary<string, Object>();
		static Dictionary<string, MethodInfo> _methods = new Dictionary<string, MethodInfo>();
		static List<AsyncOperation> _pendingLoads = new List<AsyncOperation>();
		internal static bool buildingAsset;
		static float _fixedAccumulator;
		/// <summary>Seconds of the fixed frame step (60 frames a second).</summary>
		public const float FrameStep = 1f / 60f;
		public static event Action<string> frameLog;

		/// <summary>Registers the set-up that builds a scene; the order of registration is the build index.</summary>
		public static void RegisterScene(string name, Action setup)
		{
			if (!_sceneSetups.ContainsKey(name)) _sceneOrder.Add(name);
			_sceneSetups[name] = setup;
		}
		public static IList<string> scenes { get { return _sceneOrder; } }
		/// <summary>Registers a builder for what Resources.Load(path) gives (a prefab or another asset).</summary>
		public static void RegisterAsset(string path, Func<Object> builder) { _assetBuilders[path] = builder; _assets.Remove(path); }
		/// <summary>Builds a prefab: objects made inside builder are assets, not scene objects.</summary>
		public static GameObject BuildPrefab(Func<GameObject> builder)
		{
			bool was = buildingAsset;
			buildingAsset = true;
			try { return builder(); } finally { buildingAsset = was; }
		}
		internal static Object LoadAsset(string path)
		{
			Object o;
			if (_assets.TryGetValue(path, out o) && o) return o;
			Func<Object> b;
			if (!_assetBuilders.TryGetValue(path, out b)) return null;
			bool was = buildingAsset;
			buildingAsset = true;
			try { o = b(); } finally { buildingAsset = was; }
			_assets[path] = o;
			return o;
		}

		/// <summary>Loads the named scene (the boot scene) as the first one.</summary>
		public static void LoadFirst(string name)
		{
			LoadSceneNow(name, false);
		}

		/// <summary>Destroys every object and forgets the scenes, assets, input, time and PlayerPrefs file (for tests).</summary>
		public static void Reset()
		{
			foreach (GameObject go in _objects.ToArray()) DestroyNow(go);
			_objects.Clear(); _destroyQueue.Clear(); _pendingLoads.Clear();
			_sceneSetups.Clear(); _sceneOrder.Clear(); _assetBuilders.Clear(); _assets.Clear();
			_fixedAccumulator = 0;
			Time.Reset(); Input.Reset(); GUI.Reset(); Application.Reset(); Screen.SetSize(960, 640); Physics.Reset();
			AudioListener.volume = 1;
			Camera._current = null;
			PlayerPrefs.path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "playerprefs-" + Guid.NewGuid().ToString("N") + ".txt");
		}

		public static void RunFrames(int n) { for (int i = 0; i < n; i++) Frame(); }

		public static void Frame()
		{
			Time.BeginFrame();
			Input.BeginFrame();
			foreach (MonoBehaviour m in Active<MonoBehaviour>()) if (!m._started && m.isActiveAndEnabled) { m._started = true; StartMessage(m); }
			_fixedAccumulator += Time.deltaTime;
			while (_fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0)
			{
				_fixedAccumulator -= Time.fixedDeltaTime;
				Time._fixedTime += Time.fixedDeltaTime;
				Time._inFixedStep = true;
				foreach (MonoBehaviour m in Active<MonoBehaviour>()) if (m._started) Invoke(m, "FixedUpdate", null, false);
				Time._inFixedStep = false;
			}
			// Physics steps once per frame, after the whole FixedUpdate loop, whereas Unity runs
			// its physics step after each fixed step.
			Physics.Step();
			foreach (MonoBehaviour m in Active<MonoBehaviour>()) if (m._started) Invoke(m, "Update", null, false);
			StepCoroutines(false);
			foreach (Animation a in Active<Animation>()) a.Step(Time.deltaTime);
			foreach (AudioSource a in Active<AudioSource>()) a.Step(Time.deltaTime);
			foreach (MonoBehaviour m in Active<MonoBehaviour>()) if (m._started) Invoke(m, "LateUpdate", null, false);
			Render();
			// OnGUI runs once per frame for each script here, while Unity calls it several times a
			// frame, once for each GUI event such as layout and repaint.
			GUI.BeginFrame();
			// each OnGUI starts from the identity matrix, as in the engine
			foreach (MonoBehaviour m in Active<MonoBehaviour>()) if (m._started) { GUI.matrix = Matrix4x4.identity; Invoke(m, "OnGUI", null, false); }
			StepCoroutines(true);
			ProcessDestroyQueue();
			ProcessLoads();
			Time._frameCount++;
		}

		/// <summary>Each enabled camera "renders": its scripts get OnPostRender; Graphics keeps what they drew this frame.</summary>
		static void Render()
		{
			Graphics.drawnMeshes.Clear();
			foreach (Camera c in Active<Camera>())
			{
				Camera._current = c;
				foreach (Component m in c.gameObject._components.ToArray())
					if (m is MonoBehaviour && ((MonoBehaviour)m)._started && ((MonoBehaviour)m)._enabled) Invoke(m, "OnPostRender", null, false);
			}
			Camera._current = null;
		}

		static List<T> Active<T>() where T : Behaviour
		{
			List<T> l = new List<T>();
			foreach (GameObject go in _objects.ToArray())
			{
				if (go._destroyed || !go.activeInHierarchy) continue;
				foreach (Component c in go._components.ToArray())
				{
					T b = c as T;
					if (b != null && !b._destroyed && b._enabled) l.Add(b);
				}
			}
			return l;
		}

		// ---- objects
		internal static void Register(GameObject go) { if (!go._asset) _objects.Add(go); }
		internal static IEnumerable<GameObject> AllGameObjects()
		{
			foreach (GameObject go in _objects.ToArray()) if (!go._destroyed) yield return go;
		}
		internal static Array ToArray<T>(List<T> l, Type t)
		{
			Array a = Array.CreateInstance(t, l.Count);
			for (int i = 0; i < l.Count; i++) a.SetValue(l[i], i);
			return a;
		}
		internal static Component[] ToArray(List<Component> l, Type t) { return (Component[])ToArray<Component>(l, t); }

		internal static Object[] FindObjects(Type t, bool includeInactive)
		{
			List<Object> l = new List<Object>();
			foreach (GameObject go in AllGameObjects())
			{
				if (!includeInactive && !go.activeInHierarchy) continue;
				if (t.IsInstanceOfType(go)) l.Add(go);
				foreach (Component c in go._components)
					if (!c._destroyed && t.IsInstanceOfType(c)) l.Add(c);
			}
			if (includeInactive)
				foreach (Object a in _assets.Values)
				{
					if (!a) continue;
					if (t.IsInstanceOfType(a)) l.Add(a);
					GameObject ag = a as GameObject;
					if (ag != null) foreach (Component c in ag.GetComponentsInChildren(typeof(Component), true)) if (t.IsInstanceOfType(c)) l.Add(c);
				}
			return (Object[])ToArray(l, t);
		}

		public static Type FindType(string name)
		{
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = a.GetType(name);
				if (t != null) return t;
			}
			return null;
		}

		// ---- messages
		internal static MethodInfo FindMethod(Type t, string name, int args)
		{
			string key = t.FullName + ":" + name + ":" + args;
			MethodInfo m;
			if (_methods.TryGetValue(key, out m)) return m;
			for (Type ty = t; ty != null && m == null; ty = ty.BaseType)
				foreach (MethodInfo mi in ty.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (mi.Name == name && mi.GetParameters().Length == args) { m = mi; break; }
			if (m == null && args == 1) m = FindMethod(t, name, 0);
			_methods[key] = m;
			return m;
		}
		/// <summary>Calls a message method by name as the engine does; returns whether one was found.</summary>
		public static bool Invoke(object target, string name, object arg, bool withArg)
		{
			MethodInfo m = FindMethod(target.GetType(), name, withArg ? 1 : 0);
			if (m == null) return false;
			object result;
			try
			{
				result = m.Invoke(target, m.GetParameters().Length == 1 ? new[] { arg } : null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return true;
			}
			IEnumerator routine = result as IEnumerator;
			if (routine != null && target is MonoBehaviour) StartCoroutine((MonoBehaviour)target, routine, null);
			return true;
		}
		static void StartMessage(MonoBehaviour m) { Invoke(m, "Start", null, false); }

		internal static void ComponentAdded(Component c)
		{
			if (c.gameObject._asset) return;
			if (c.gameObject.activeInHierarchy) AwakeAndEnable(c);
		}
		static void AwakeAndEnable(Component c)
		{
			Behaviour b = c as Behaviour;
			if (!c._awoken)
			{
				c._awoken = true;
				if (c is MonoBehaviour) Invoke(c, "Awake", null, false);
			}
			if (b != null && b._enabled && !b._onEnabled && !c._destroyed && c.gameObject.activeInHierarchy)
			{
				b._onEnabled = true;
				if (c is MonoBehaviour) Invoke(c, "OnEnable", null, false);
				if (c is Animation && ((Animation)c).playAutomatically) ((Animation)c).Play();
			}
		}
		static void Disable(Behaviour b)
		{
			if (!b._onEnabled) return;
			b._onEnabled = false;
			// Unlike Unity, setting enabled = false on a script also stops its coroutines here;
			// Unity stops them only when the GameObject is deactivated or the script is destroyed.
			if (b is MonoBehaviour) { Invoke(b, "OnDisable", null, false); ((MonoBehaviour)b).StopAllCoroutines(); }
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (b.gameObject == null || b.gameObject._asset || !b._awoken && !b.gameObject.activeInHierarchy) return;
			if (b._enabled) AwakeAndEnable(b); else Disable(b);
		}
		internal static void SetActive(GameObject go, bool value)
		{
			List<Component> before = new List<Component>();
			Collect(go.transform, before);
			go._activeSelf = value;
			if (go._asset) return;
			RefreshActivity(before);
		}
		internal static void SetActiveRecursive(GameObject go, bool value)
		{
			List<Component> before = new List<Component>();
			Collect(go.transform, before);
			SetAll(go.transform, value);
			if (go._asset) return;
			RefreshActivity(before);
		}
		static void SetAll(Transform t, bool v) { t.gameObject._activeSelf = v; foreach (Transform c in t._children) SetAll(c, v); }
		static void Collect(Transform t, List<Component> l) { l.AddRange(t.gameObject._components); foreach (Transform c in t._children.ToArray()) Collect(c, l); }
		static void RefreshActivity(List<Component> comps)
		{
			foreach (Component c in comps)
			{
				if (c._destroyed) continue;
				bool on = c.gameObject.activeInHierarchy;
				Behaviour b = c as Behaviour;
				if (on) AwakeAndEnable(c);
				else if (b != null) Disable(b);
			}
		}
		internal static void HierarchyChanged(Transform t)
		{
			if (t.gameObject == null || t.gameObject._asset) return;
			List<Component> l = new List<Component>();
			Collect(t, l);
			RefreshActivity(l);
		}

		// ---- destruction
		internal static void DestroyLater(Object o, float delay)
		{
			_destroyQueue.Add(new KeyValuePair<Object, float>(o, Time.time + delay));
		}
		static void ProcessDestroyQueue()
		{
			List<KeyValuePair<Object, float>> due = _destroyQueue.FindAll(p => p.Value <= Time.time);
			_destroyQueue.RemoveAll(p => p.Value <= Time.time);
			foreach (var p in due) if (p.Key) DestroyNow(p.Key);
		}
		internal static void DestroyNow(Object o)
		{
			if (o._destroyed) return;
			GameObject go = o as GameObject;
			if (go != null)
			{
				foreach (Transform c in go.transform._children.ToArray()) DestroyNow(c.gameObject);
				// as the engine does: every component gets OnDisable, then OnDestroy, while its siblings are still there
				Component[] comps = go._components.ToArray();
				foreach (Component c in comps) if (c is Behaviour) Disable((Behaviour)c);
				foreach (Component c in comps) if (c._awoken && c is MonoBehaviour && !c._destroyed) { c._awoken = false; Invoke(c, "OnDestroy", null, false); }
				foreach (Component c in comps) if (!(c is Transform)) DestroyComponent(c);
				go._destroyed = true;
				go.transform._destroyed = true;
				if (go.transform._parent != null) go.transform._parent._children.Remove(go.transform);
				_objects.Remove(go);
				return;
			}
			Component comp = o as Component;
			if (comp != null)
			{
				if (comp is Transform) { DestroyNow(comp.gameObject); return; }
				DestroyComponent(comp);
				return;
			}
			if (!(o is Behaviour)) Invoke(o, "OnDestroy", null, false);
			o._destroyed = true;
		}
		static void DestroyComponent(Component c)
		{
			if (c._destroyed) return;
			Behaviour b = c as Behaviour;
			if (b != null) Disable(b);
			if (c._awoken && c is MonoBehaviour) Invoke(c, "OnDestroy", null, false);
			c._destroyed = true;
			c.gameObject._components.Remove(c);
		}

		// ---- Instantiate
		internal static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			Object copy = Instantiate(original);
			Transform t = copy is GameObject ? ((GameObject)copy).transform : copy is Component ? ((Component)copy).transform : null;
			if (t != null) { t.position = position; t.rotation = rotation; }
			return copy;
		}
		internal static Object Instantiate(Object original)
		{
			GameObject srcGo = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
			if (srcGo == null) return CloneAsset(original);
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			List<Component> created = new List<Component>();
			bool was = buildingAsset;
			buildingAsset = true;
			GameObject copy;
			try { copy = CopyTree(srcGo.transform, null, map, created); }
			finally { buildingAsset = was; }
			foreach (var pair in map)
				if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
			MarkLive(copy.transform);
			copy.name = srcGo.name + "(Clone)";
			RefreshActivity(created);
			return original is GameObject ? (Object)copy : (Object)map[original];
		}
		static void MarkLive(Transform t)
		{
			t.gameObject._asset = false;
			_objects.Add(t.gameObject);
			foreach (Transform c in t._children) MarkLive(c);
		}
		static GameObject CopyTree(Transform src, Transform parent, Dictionary<object, object> map, List<Component> created)
		{
			GameObject go = new GameObject(src.gameObject.name);
			go.tag = src.gameObject.tag;
			go.layer = src.gameObject.layer;
			go._activeSelf = src.gameObject._activeSelf;
			map[src.gameObject] = go;
			map[src] = go.transform;
			if (parent != null) { go.transform._parent = parent; parent._children.Add(go.transform); }
			foreach (Component c in src.gameObject._components)
			{
				if (c is Transform || c._destroyed) continue;
				Component nc = (Component)Activator.CreateInstance(c.GetType(), true);
				nc.Attach(go);
				go._components.Add(nc);
				map[c] = nc;
				created.Add(nc);
			}
			foreach (Transform child in src._children) CopyTree(child, go.transform, map, created);
			return go;
		}
		static bool Serialized(FieldInfo f, Type declaring)
		{
			if (f.IsStatic || f.IsLiteral || f.IsInitOnly || f.IsNotSerialized) return false;
			if (typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
			if (declaring.Assembly == typeof(Host).Assembly) return true;
			return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
		}
		static void CopyFields(object src, object dst, Dictionary<object, object> map)
		{
			if (src is Behaviour) ((Behaviour)dst)._enabled = ((Behaviour)src)._enabled;
			for (Type t = src.GetType(); t != null && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (Serialized(f, t)) f.SetValue(dst, CloneValue(f.GetValue(src), map, 0));
		}
		static object CloneValue(object v, Dictionary<object, object> map, int depth)
		{
			if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
			object m;
			if (v is Object) return map.TryGetValue(v, out m) ? m : v;
			if (depth > 8) return v;
			Type t = v.GetType();
			if (t.IsArray)
			{
				Array a = (Array)v;
				Array n = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) n.SetValue(CloneValue(a.GetValue(i), map, depth + 1), i);
				return n;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList l = (IList)Activator.CreateInstance(t);
				foreach (object o in (IList)v) l.Add(CloneValue(o, map, depth + 1));
				return l;
			}
			if (t.IsValueType || !t.IsSerializable || t.Assembly == typeof(Host).Assembly) return v;
			object c = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
			for (Type ty = t; ty != null && ty != typeof(object); ty = ty.BaseType)
				foreach (FieldInfo f in ty.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsStatic && !f.IsNotSerialized) f.SetValue(c, CloneValue(f.GetValue(v), map, depth + 1));
			return c;
		}
		static Object CloneAsset(Object original)
		{
			Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			for (Type t = original.GetType(); t != null && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsStatic && !f.IsInitOnly) f.SetValue(copy, CloneValue(f.GetValue(original), map, 0));
			copy.name = original.name + "(Clone)";
			return copy;
		}

		// ---- coroutines
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string method)
		{
			if (routine == null) return null;
			Coroutine c = new Coroutine();
			c._owner = owner;
			c._method = method;
			c._stack.Push(routine);
			owner._coroutines.Add(c);
			Advance(c);
			return c;
		}
		static bool Ready(object w, bool endOfFrame)
		{
			if (w == null) return !endOfFrame;
			if (w is WaitForEndOfFrame) return endOfFrame;
			if (endOfFrame) return false;
			WaitForSeconds ws = w as WaitForSeconds;
			if (ws != null) return Time.time >= ws._until;
			AsyncOperation op = w as AsyncOperation;
			if (op != null) return op.isDone;
			WWW www = w as WWW;
			if (www != null) return www.isDone;
			Coroutine co = w as Coroutine;
			if (co != null) return co._done;
			// Any other yield, WaitForFixedUpdate included, counts as ready at the next
			// Update-phase step, whereas Unity resumes after WaitForFixedUpdate only once the next
			// FixedUpdate has run.
			return true;
		}
		static void StepCoroutines(bool endOfFrame)
		{
			foreach (GameObject go in _objects.ToArray())
				foreach (Component comp in go._components.ToArray())
				{
					MonoBehaviour m = comp as MonoBehaviour;
					if (m == null || m._coroutines.Count == 0) continue;
					foreach (Coroutine c in m._coroutines.ToArray())
					{
						if (c._done || m._destroyed || !go.activeInHierarchy) continue;
						if (!endOfFrame && c._stepFrame == Time.frameCount) continue;
						if (!Ready(c._waitFor, endOfFrame)) continue;
						Advance(c);
					}
					m._coroutines.RemoveAll(c => c._done);
				}
		}
		static void Advance(Coroutine c)
		{
			c._stepFrame = Time.frameCount;
			while (c._stack.Count > 0 && !c._done)
			{
				IEnumerator e = c._stack.Peek();
				bool more;
				try { more = e.MoveNext(); }
				catch (Exception ex) { Debug.LogException(ex); c._done = true; break; }
				if (!more) { c._stack.Pop(); c._waitFor = null; continue; }
				object y = e.Current;
				if (y is IEnumerator) { c._stack.Push((IEnumerator)y); continue; }
				c._waitFor = y;
				if (y is WaitForSeconds) ((WaitForSeconds)y).Begin();
				return;
			}
			c._done = true;
		}
		internal static IEnumerator InvokeLater(MonoBehaviour m, string method, float time)
		{
			yield return new WaitForSeconds(time);
			Invoke(m, method, null, false);
		}

		// ---- scenes
		internal static AsyncOperation QueueLoad(string name, bool additive, bool async)
		{
			if (!_sceneSetups.ContainsKey(name))
			{
				Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been added to the build settings.");
				return new AsyncOperation { _done = true };
			}
			AsyncOperation op = new AsyncOperation { _scene = name, _additive = additive };
			_pendingLoads.Add(op);
			return op;
		}
		static void ProcessLoads()
		{
			if (_pendingLoads.Count == 0) return;
			List<AsyncOperation> loads = new List<AsyncOperation>(_pendingLoads);
			_pendingLoads.Clear();
			foreach (AsyncOperation op in loads)
			{
				LoadSceneNow(op._scene, op._additive);
				op._done = true;
			}
		}
		static void LoadSceneNow(string name, bool additive)
		{
			if (!additive)
			{
				foreach (GameObject go in _objects.ToArray())
					if (!go._destroyed && go.transform.parent == null && !go._keep) DestroyNow(go);
				Application._loadedLevelName = name;
				Application._loadedLevel = _sceneOrder.IndexOf(name);
				Time._levelLoadTime = Time.time;
			}
			List<GameObject> kept = new List<GameObject>(_objects);
			Action setup;
			if (_sceneSetups.TryGetValue(name, out setup) && setup != null) setup();
			if (!additive)
				foreach (GameObject go in kept)
					foreach (Component c in go._components.ToArray())
						if (c is MonoBehaviour && !c._destroyed && go.activeInHierarchy) Invoke(c, "OnLevelWasLoaded", Application._loadedLevel, true);
			List<string> made = new List<string>();
			foreach (GameObject go in _objects) if (!kept.Contains(go) && go.transform.parent == null) made.Add(go.name);
			Log("Loaded level " + name + " (" + string.Join(", ", made) + ")");
		}
		internal static void Log(string s) { if (frameLog != null) frameLog(s); }

		/// <summary>Sends OnApplicationQuit to every object (the end of the program).</summary>
		public static void Quit()
		{
			// The run does not end here: frames go on while the host keeps calling Frame, whereas
			// Unity's Application.Quit closes the player; only active, enabled scripts get the
			// message, and PlayerPrefs are then written, as Unity also writes them on quit.
			foreach (MonoBehaviour m in Active<MonoBehaviour>()) Invoke(m, "OnApplicationQuit", null, false);
			PlayerPrefs.Save();
		}
	}

	public class YieldInstruction { }
	public class WaitForEndOfFrame : YieldInstruction { }
	public class WaitForFixedUpdate : YieldInstruction { }
	public class WaitForSeconds : YieldInstruction
	{
		float _seconds;
		internal float _until;
		public WaitForSeconds(float seconds) { _seconds = seconds; }
		internal void Begin() { _until = Time.time + _seconds; }
	}
	public class AsyncOperation : YieldInstruction
	{
		internal bool _done;
		internal string _scene;
		internal bool _additive;
		public bool isDone { get { return _done; } }
		/// <summary>
		/// Unity's async loads span several frames and report partial progress; here progress is
		/// only 0 or 1, and a queued load completes at a single frame end.
		/// </summary>
		public float progress { get { return _done ? 1f : 0f; } }
		/// <summary>
		/// The load ignores this flag, so setting it to false does not hold the load at 0.9
		/// progress as it does in Unity.
		/// </summary>
		public bool allowSceneActivation { get; set; } = true;
	}
}
