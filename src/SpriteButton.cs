/*
 * A clickable sprite quad. It builds a four-vertex mesh and rewrites the vertices and UVs from a
 * sprite-set entry for the up or the down state. It registers with InputController to receive
 * Down, Up and Hold events with a screen position, and routes each event by button type to a
 * routine that updates the pressed flag, swaps the shown sprite and fires a callback. The callback
 * is either set through SetHandler or resolved at Start by reflection from a dotted handler
 * string, as a parameterless method delegate and/or a bool property setter delegate. Hit testing
 * projects the clickable rectangle through a camera into screen space, cached once per
 * input-controller frame.
 */
using UnityEngine;
using System.Reflection;
using System;

[ExcludeFromHandlerList]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class SpriteButton : SpriteSetMaterial {
	public struct ButtonState {
		public string	name;
		public bool		state;
	}

	/// <summary>
	/// Toggle flips the down state on each press and release inside the button, Repeat fires on
	/// every event while held inside, OneShot fires on release unless cancelled, and
	/// OneShotImmediate fires on press.
	/// </summary>
	public enum ButtonType {
		Toggle,
		Repeat,
		OneShot,
		OneShotImmediate,
	};

	/// <summary>
	/// Three dot-separated tokens name a GameObject, a component type and a member; two tokens name
	/// a type and a static member. Start parses it.
	/// </summary>
	public string	handler = string.Empty;
	public	object	data;
	/// <summary>
	/// Camera used to project the clickable area to the screen. OnEnable picks one, and Start picks
	/// again and replaces it.
	/// </summary>
	private	Camera	__cam = null;

	/// <summary>
	/// Input-controller frame for which _screenBounds was last computed.
	/// </summary>
	private	int		_boundsFrame = 0;

	/// <summary>
	/// Sprite-set GUIDs for the up and down looks. Setup fills an empty one with the first sprite's
	/// GUID.
	/// </summary>
	public	string		defaultGUID;
	public	string		downGUID;
	public	ButtonType	type = ButtonType.Toggle;

	[SerializeField]
	private	Vector3[]	_vertices;
	[SerializeField]
	private	Vector2[]	_uvs;
	[SerializeField]
	private	Mesh		_mesh;
	[SerializeField]
	private	float		_sizeOverride = 1.0f;
	[SerializeField]
	private	bool		_useSizeOverride = false;
	[SerializeField]
	private	Rect		_clickableAreaOverride = new Rect();
	[SerializeField]
	private	bool		_useClickableAreaOverride = false;
	
	/// <summary>
	/// Chooses which GUID UpdateState shows, and is the value passed to a bool property handler.
	/// </summary>
	private	bool		_down = false;
	/// <summary>
	/// Used only by Toggle: a Down landed inside and no Up has followed yet.
	/// </summary>
	private	bool		_isPressing = false;
	
	private	Rect		_screenBounds;
	/// <summary>
	/// Clickable area in local units, written by SetState and projected by IsInsideButton.
	/// </summary>
	private	Vector2		_size = Vector2.one;
	private	Vector2		_offset = Vector2.zero;

	public	bool	useSizeOverride {
		get {
			return _useSizeOverride;
		}
		set {
			// Setup runs only on a real change, so geometry and the clickable area are rebuilt
			// only when needed.
			if (value != _useSizeOverride) {
				_useSizeOverride = value;
				Setup();
			}
		}
	}
	
	public	float	sizeOverride {
		get {
			return _sizeOverride;
		}
		set {
			// The 0.0001 tolerance keeps float noise from triggering a rebuild.
			if (Mathf.Abs(value - _sizeOverride) > 0.0001f) {
				_sizeOverride = value;
				Setup();
			}
		}
	}

	public	bool	useClickableAreaOverride {
		get {
			return _useClickableAreaOverride;
		}
		set {
			if (value != _useClickableAreaOverride) {
				_useClickableAreaOverride = value;
				Setup();
			}
		}
	}
	
	public	Rect	clickableAreaOverride {
		get {
			return _clickableAreaOverride;
		}
		set {
			if (Mathf.Abs(value.x - _clickableAreaOverride.x) > 0.0001f ||
				Mathf.Abs(value.y - _clickableAreaOverride.y) > 0.0001f ||
				Mathf.Abs(value.width - _clickableAreaOverride.width) > 0.0001f ||
				Mathf.Abs(value.height - _clickableAreaOverride.height) > 0.0001f) {
				_clickableAreaOverride = value;
				Setup();
			}
		}
	}

	/// <summary>
	/// Must stay paired with OnDisable, so the controller never holds a callback for a disabled
	/// button.
	/// </summary>
	protected void OnEnable() {
		// Setup handler input
		SpriteCamera cam = Support.GetComponentInParents<SpriteCamera>(gameObject);
		if (cam != null) {
			__cam = cam.camera;
		} else {
			__cam = Camera.main;
		}
		if (__cam == null) {
			Debug.LogWarning("No camera to calculate screenrect: " + gameObject.name);
		}

		Vector3	pos = transform.position;
		if (__cam != null) {
			// The z passed to Register is the button's depth in camera space; a camera at z -10
			// with no rotation or scale and a button at z 0 give 10. Without a camera the world z
			// is used.
			pos = __cam.transform.InverseTransformPoint(transform.position);
		}
		InputController.Instance.Register(HandleInput, pos.z);
	}
	
	protected void OnDisable() {
		// Disable handler input
		InputController.Instance.Deregister(HandleInput);
	}

	/// <summary>
	/// Handler resolution runs before Setup, so a property getter read during resolution already
	/// decides the first sprite shown.
	/// </summary>
	protected void Start() {
		if (spriteSet != null) {
			if (spriteSet.FindByGUID(defaultGUID) == null) {
				Debug.LogWarning("Invalid default button assigned to " + gameObject.name);
			}
			if (spriteSet.FindByGUID(downGUID) == null) {
				Debug.LogWarning("Invalid down button assigned to " + gameObject.name);
			}
		}
		if (handler != null && handler != string.Empty) {
			char[]	seps = { '.' };
			// "Menu.Options.Mute" gives three tokens and an instance handler, and "Audio.Mute"
			// gives two and a static one. "Audio..Mute" also gives two, because empty entries are
			// dropped.
			string[]	tokens = handler.Split(seps, StringSplitOptions.RemoveEmptyEntries);
			if (tokens.Length == 3) {
				string	goName = tokens[0].Trim();
				string	typeName = tokens[1].Trim();
				string	memberName = tokens[2].Trim();

				SetupInstanceHandler(goName, typeName, memberName);
			} else if (tokens.Length == 2) { // static
				string	typeName = tokens[0].Trim();
				string	memberName = tokens[1].Trim();

				SetupStaticHandler(typeName, memberName);
			} else {
				Debug.LogWarning("Handler on " + gameObject.name + " has invalid format.");
			}
		}

		Setup();
		// The camera is searched again here: first the nearest ancestor with a camera, then any
		// SpriteCamera in the scene, then Camera.main.
		for (Transform p = transform.parent; p != null; p=p.parent) {
			if (p.camera != null) {
				__cam = p.camera;
				break;
			}
		}

		if (__cam == null) {
			SpriteCamera spriteCam = FindObjectOfType(typeof(SpriteCamera)) as SpriteCamera;
			if (spriteCam != null) {
				__cam = spriteCam.camera;
			}
		}
		if (__cam == null) {
			__cam = Camera.main;
		}
		if (__cam == null) {
			Debug.LogWarning("No camera to calculate screenrect: " + gameObject.name);
		}
	}

	/// <summary>
	/// Type.GetType resolves the name, and public and non-public static members are searched. A
	/// property counts only if its setter takes exactly one bool, and a method only if it has a
	/// parameterless overload. When both kinds match, both delegates are kept.
	/// </summary>
	private	void	SetupStaticHandler(string __scriptType, string __member) {
		// Script type
		Type	scriptType = Type.GetType(__scriptType);
		if (scriptType == null) {
			Debug.LogWarning("Unable to find script " + __scriptType + " - cannot use handler");
			return;
		}
		MemberInfo[]	members = scriptType.GetMember(__member, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
		if (members.Length == 0) {
			Debug.LogWarning("Unable to find member " + __member + " on " + scriptType + " - cannot use handler.");
			return;
		}

		for (int i=0; i<members.Length; ++i) {
			MemberInfo	mi = members[i];
			if (mi.MemberType == MemberTypes.Property) {
				// Property
				PropertyInfo	pi = scriptType.GetProperty(__member, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
				MethodInfo	pMethodInfo = pi.GetSetMethod(true);
				ParameterInfo[]	parms = pMethodInfo != null ? pMethodInfo.GetParameters() : new ParameterInfo[0];
				if (parms.Length != 1) {
					continue;
				} else {
					if (parms[0].ParameterType != typeof(bool)) {
						continue;
					}
				}

				_propertyHandler = (BoolPropertyDelegate)Delegate.CreateDelegate(typeof(BoolPropertyDelegate), null, pMethodInfo);
				pMethodInfo = pi.GetGetMethod(true);
				if (pMethodInfo != null) {
					// The getter seeds _down, and the setter then receives that same value, so the
					// target and the button start in step.
					_down = (bool)pMethodInfo.Invoke(null, null);
				}
			}
			else if (mi.MemberType == MemberTypes.Method) {
				// The empty Type array selects only the parameterless overload; a name with only
				// parameterised overloads is skipped.
				MethodInfo	methodInfo = scriptType.GetMethod(__member, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[]{}, null);
				if (methodInfo == null) continue;
				_functionHandler = (FunctionDelegate)Delegate.CreateDelegate(typeof(FunctionDelegate), null, methodInfo);
			}
		}

		if (_functionHandler == null && _propertyHandler == null) {
			Debug.LogWarning("Could not find static method or property of type bool with name: " + __member);
		}

		// Update the initial state without playing sounds
		if (_propertyHandler != null) {
			_propertyHandler(_down);
		}
	}

	/// <summary>
	/// Same matching as the static variant, but on a component found by GameObject name and type
	/// name. Lookups here use the default public binding, so non-public members are not found.
	/// </summary>
	private	void	SetupInstanceHandler(string __goName, string __scriptType, string __member) {
		// GameObject
		GameObject	go = GameObject.Find(__goName);
		if (go == null) {
			Debug.LogWarning("Unable to find GameObject: " + __goName + " - cannot use handler.");
			return;
		}

		Component	com = go.GetComponent(__scriptType);
		if (com == null) {
			Debug.LogWarning("Unable to find script on " + __goName + ": " + __scriptType + " - cannot use handler");
			return;
		}

		MemberInfo[]	members = com.GetType().GetMember(__member);
		if (members.Length == 0) {
			Debug.LogWarning("Unable to find member " + handler + " - cannot use handler.");
			return;
		}

		for (int i=0; i<members.Length; ++i) {
			MemberInfo	mi = members[i];
			if (mi.MemberType == MemberTypes.Property) {
				// Property
				PropertyInfo	pi = com.GetType().GetProperty(__member);
				MethodInfo	pMethodInfo = pi.GetSetMethod();
				ParameterInfo[]	parms = pMethodInfo != null ? pMethodInfo.GetParameters() : new ParameterInfo[0];
				if (parms.Length != 1) {
					continue;
				} else {
					if (parms[0].ParameterType != typeof(bool)) {
						continue;
					}
				}

				_propertyHandler = (BoolPropertyDelegate)Delegate.CreateDelegate(typeof(BoolPropertyDelegate), com, pMethodInfo);
				pMethodInfo = pi.GetGetMethod();
				if (pMethodInfo != null) {
					_down = (bool)pMethodInfo.Invoke(com, null);
				}
			}
			else if (mi.MemberType == MemberTypes.Method) {
				MethodInfo	methodInfo = com.GetType().GetMethod(__member, new Type[]{});
				if (methodInfo == null) continue;
				_functionHandler = (FunctionDelegate)Delegate.CreateDelegate(typeof(FunctionDelegate), com, methodInfo);
			}
		}

		if (_functionHandler == null && _propertyHandler == null) {
			Debug.LogWarning("Could not find instance method or property of type bool with name: " + __member);
		}

		// Update the initial state without playing sounds
		if (_propertyHandler != null) {
			_propertyHandler(_down);
		}
	}

	/// <summary>
	/// Resources.FindObjectsOfTypeAll also returns inactive buttons. A duplicated button that
	/// shares this mesh makes it return false after dropping the reference.
	/// </summary>
	public	bool	Validate() {
		SpriteButton[] buttons = Resources.FindObjectsOfTypeAll(typeof(SpriteButton)) as SpriteButton[];
		for (int i=0; i<buttons.Length; ++i) {
			if (buttons[i] == this) continue;

			MeshFilter	mf = buttons[i].GetComponent<MeshFilter>();
			if (mf != null && mf.sharedMesh == _mesh) {
				_mesh = null;
				return false;
			}
		}

		return true;
	}

	[SpriteSetUpdateCallback()]
	public void Setup() {
		if (spriteSet != null) {
			if (string.IsNullOrEmpty(defaultGUID)) {
				defaultGUID = spriteSet.sprites[0].guid;
			}
			if (string.IsNullOrEmpty(downGUID)) {
				downGUID = spriteSet.sprites[0].guid;
			}
		}

		Validate();
		if (_mesh == null) {
			_mesh = new Mesh();

			_vertices = new Vector3[4];
			_uvs = new Vector2[4];

			// A 64-unit placeholder quad ordered bottom-left, top-left, top-right, bottom-right.
			// Triangles 0-1-2 and 2-3-0 wind clockwise when seen from negative z; SetState keeps
			// the same corner order.
			_vertices[0] = new Vector3(0, 0, 0);
			_vertices[1] = new Vector3(0, 64, 0);
			_vertices[2] = new Vector3(64, 64, 0);
			_vertices[3] = new Vector3(64, 0, 0);

			_uvs[0] = new Vector2(0, 0);
			_uvs[1] = new Vector2(0, 1);
			_uvs[2] = new Vector2(1, 1);
			_uvs[3] = new Vector2(1, 0);
				
			int[]	tris = new int[6];
			tris[0] = 0;
			tris[1] = 1;
			tris[2] = 2;
			tris[3] = 2;
			tris[4] = 3;
			tris[5] = 0;
				
			_mesh.vertices = _vertices;
			_mesh.uv = _uvs;
			_mesh.triangles = tris;
		}
		// Without a sprite set or default GUID, the placeholder geometry stays.
		if (spriteSet != null && !string.IsNullOrEmpty(defaultGUID)) {
			UpdateState();	
		}

		GetComponent<MeshFilter>().sharedMesh = _mesh;
	}
	
	private	void	UpdateState() {
		if (_down) {
			SetState(downGUID);
		} else {
			SetState(defaultGUID);
		}
	}

	/// <summary>
	/// The quad spans from the sprite's padding to padding plus pixelSize, times sizeOverride when
	/// enabled. Padding (2,4), pixelSize (32,16) and override 2 give x 4..68 and y 8..40. The
	/// source rect is used directly as UV coordinates.
	/// </summary>
	private	void	SetState(string __guid) {
		if (spriteSet == null) {
			Debug.LogWarning("No SpriteSet on SpriteButton");
			return;
		}

		SpriteSet.Sprite	sprite = spriteSet.FindByGUID(__guid);
		if (sprite != null) {
			float	x0, x1, y0, y1;
			x0 = sprite.padding.x;
			x1 = x0 + sprite.pixelSize.x;
			y0 = sprite.padding.y;
			y1 = y0 + sprite.pixelSize.y;

			if (_useSizeOverride) {
				x0 *= _sizeOverride;
				x1 *= _sizeOverride;
				y0 *= _sizeOverride;
				y1 *= _sizeOverride;
			}

			// Set vertices to padding
			_vertices[0] = new Vector3(x0, y0, 0);
			_vertices[1] = new Vector3(x0, y1, 0);
			_vertices[2] = new Vector3(x1, y1, 0);
			_vertices[3] = new Vector3(x1, y0, 0);

			// Set uvs to source rect
			Rect	rect = sprite.source;			
			_uvs[0] = new Vector2(rect.x, rect.y);
			_uvs[1] = new Vector2(rect.x, rect.y+rect.height);
			_uvs[2] = new Vector2(rect.x+rect.width, rect.y+rect.height);
			_uvs[3] = new Vector2(rect.x+rect.width, rect.y);

			_mesh.vertices = _vertices;
			_mesh.uv = _uvs;

			// Keeps the mesh bounds matching the new vertices for culling.
			_mesh.RecalculateBounds();
			
			// Calculate screen rect
			if (_useClickableAreaOverride) {
				_offset.x = _clickableAreaOverride.x;
				_offset.y = _clickableAreaOverride.y;
				_size.x = _clickableAreaOverride.width;
				_size.y = _clickableAreaOverride.height;
			} else {
				_offset.x = sprite.padding.x;
				_offset.y = sprite.padding.y;
				_size.x = sprite.pixelSize.x;
				_size.y = sprite.pixelSize.y;
			}

			if (_useSizeOverride) {
				_offset.x *= _sizeOverride;
				_offset.y *= _sizeOverride;
				_size.x *= _sizeOverride;
				_size.y *= _sizeOverride;
			}

		} else {
			Debug.LogWarning("Invalid GUID: " + __guid);
		}
	}

	/// <summary>
	/// Clears only the pending Toggle press; _down and the shown sprite are left unchanged.
	/// </summary>
	public void Cancel() {
		_isPressing = false;
	}

	public delegate void BoolPropertyDelegate(bool _value);
	public delegate void FunctionDelegate();
	/// <summary>
	/// The returned flag reports to the input controller whether the event was consumed.
	/// </summary>
	public	bool HandleInput(InputEvent __event, Vector2 __pos) {
		bool	handled = false;

		switch (type) {
			case ButtonType.Toggle			: handled = HandleToggleButton(__event, __pos); break;
			case ButtonType.OneShot			: handled = HandleOneShotButton(__event, __pos); break;
			case ButtonType.OneShotImmediate: handled = HandleOneShotImmediateButton(__event, __pos); break;
			case ButtonType.Repeat			: handled = HandleRepeatButton(__event, __pos); break;
			default							: Debug.LogWarning("Unhandled button type: " + type); break;
		}

		return handled;
	}

	/// <summary>
	/// Both the press and the release must land inside. Any event outside, Hold included, drops a
	/// pending press. _down flips before the handler, so a property handler receives the new state.
	/// </summary>
	private bool	HandleToggleButton(InputEvent __event, Vector2 __pos) {
		bool	handled = false;

		bool	launch = false;

		if (IsInsideButton(__pos)) {
			if (__event == InputEvent.Down) {
				_isPressing = true;
				handled = true;
			}
			else if (__event == InputEvent.Up) {
				if (_isPressing) {
					_isPressing = false;
					launch = true;
					handled = true;
				}
			}
		} else {
			_isPressing = false;
		}

		if (!launch) return handled;

		_down = !_down;

		// Call
		LaunchHandler();
		UpdateState();

		return handled;
	}

	/// <summary>
	/// While down, Hold inside keeps the press. Hold outside, or a second Down, cancels it without
	/// firing. Any other event while down, such as Up, releases with no position check and fires.
	/// LaunchHandler runs before _down is cleared, so a property handler receives true.
	/// </summary>
	private bool	HandleOneShotButton(InputEvent __event, Vector2 __pos) {
		bool	handled = false;
		bool	cancel = false;
		bool	newState = false;

		if (_down) {
			if (__event == InputEvent.Hold) {
				if (IsInsideButton(__pos)) {
					newState = true;
					handled = true;
				} else {
					cancel = true;
				}
			} else if (__event == InputEvent.Down) {
				cancel = true; // another touch came down
			}
		} else {
			if (__event == InputEvent.Down) {
				if (IsInsideButton(__pos)) {
					newState = true;
					handled = true;
				}
			}
		}

		if (newState != _down) {
			if (_down && !newState && !cancel) {
				// Button was pressed and is now released, call handler
				LaunchHandler();
			}
			_down = newState;
			UpdateState();
		}

		return handled;
	}

	/// <summary>
	/// Fires on the transition to down, while _down is still false, so a property handler receives
	/// false. While down, any event other than Hold inside releases it without firing.
	/// </summary>
	private bool	HandleOneShotImmediateButton(InputEvent __event, Vector2 __pos) {
		bool	handled = false;
		bool	newState = false;

		if (_down) {
			if (__event == InputEvent.Hold) {
				if (IsInsideButton(__pos)) {
					newState = true;
					handled = true;
				}
			}
		} else {
			if (__event == InputEvent.Down) {
				if (IsInsideButton(__pos)) {
					newState = true;
					handled = true;
				}
			}
		}

		if (newState != _down) {
			if (!_down && newState) {
				// Button was up and is now pressed, call handler
				LaunchHandler();
			}
			_down = newState;
			UpdateState();
		}

		return handled;
	}

	/// <summary>
	/// Down or Hold inside keeps it pressed. Every event that leaves or finds it pressed fires the
	/// handler, and the release fires once more. Down inside gives true, Hold inside gives true
	/// again, and a following Up fires with false.
	/// </summary>
	private bool	HandleRepeatButton(InputEvent __event, Vector2 __pos) {
		bool	handled = false;
		bool	newState = false;

		if (__event == InputEvent.Hold || __event == InputEvent.Down) {
			if (IsInsideButton(__pos)) {
				newState = true;
				handled = true;
			}
		}

		if (_down != newState) {
			_down = newState;
			UpdateState();
			LaunchHandler();
		} else if (_down) {
			LaunchHandler();
		}

		return handled;
	}

	/// <summary>
	/// While the handlers run, SpriteButton.current names this button. The function handler runs
	/// before the property handler.
	/// </summary>
	public	void	LaunchHandler() {
		_current = this;

		// Call
		if (_functionHandler != null) {
			_functionHandler();
		}
		if (_propertyHandler != null) {
			_propertyHandler(_down);
		}

		_current = null;
	}

	public static SpriteButton current {
		get {
			return _current;
		}
	}

	private	BoolPropertyDelegate	_propertyHandler;
	private	FunctionDelegate		_functionHandler;

	/// <summary>
	/// Projects the four corners of the clickable rect to screen space and takes their min and max,
	/// so a rotated button yields an enclosing box. Without a camera, nothing is ever inside.
	/// </summary>
	private	bool	IsInsideButton(Vector2 __coord) {
		if (__cam == null) return false;
		// Events in the same input frame reuse the box instead of projecting again.
		if (_boundsFrame != InputController.Instance.frame) {
			Vector3	bottomLeft = transform.TransformPoint(_offset);
			Vector3 bottomRight = transform.TransformPoint(_offset + Vector2.right*_size.x);
			Vector3 topLeft = transform.TransformPoint(_offset + Vector2.up*_size.y);
			Vector3 topRight = transform.TransformPoint(_offset + _size);

			bottomLeft = __cam.WorldToScreenPoint(bottomLeft);
			bottomRight = __cam.WorldToScreenPoint(bottomRight);
			topLeft = __cam.WorldToScreenPoint(topLeft);
			topRight = __cam.WorldToScreenPoint(topRight);
	
			_screenBounds.x = Mathf.Min(bottomLeft.x, Mathf.Min(bottomRight.x, Mathf.Min(topLeft.x, topRight.x)));
			_screenBounds.y = Mathf.Min(bottomLeft.y, Mathf.Min(bottomRight.y, Mathf.Min(topLeft.y, topRight.y)));
			_screenBounds.width = Mathf.Max(bottomLeft.x, Mathf.Max(bottomRight.x, Mathf.Max(topLeft.x, topRight.x))) - _screenBounds.x;
			_screenBounds.height = Mathf.Max(bottomLeft.y, Mathf.Max(bottomRight.y, Mathf.Max(topLeft.y, topRight.y))) - _screenBounds.y;
			
			_boundsFrame = InputController.Instance.frame;
		}
		
		if (_screenBounds.Contains(__coord)) {
			return true;
		}

		return false;
	}

	/// <summary>
	/// Mirrors the clickable-area rule in SetState, but always uses the default sprite, so the
	/// outline shows the up-state area. A missing sprite draws a zero-size box.
	/// </summary>
	protected void OnDrawGizmos() {
		Gizmos.color = Color.yellow;
		Vector2	offset = Vector2.zero;
		Vector2	size = Vector2.zero;
		if (_useClickableAreaOverride) {
			offset.x = _clickableAreaOverride.x;
			offset.y = _clickableAreaOverride.y;
			size.x = _clickableAreaOverride.width;
			size.y = _clickableAreaOverride.height;
		} else if (spriteSet != null) {
			SpriteSet.Sprite	sprite = spriteSet.FindByGUID(defaultGUID);
			if (sprite != null) {
				offset.x = sprite.padding.x;
				offset.y = sprite.padding.y;
				size.x = sprite.pixelSize.x;
				size.y = sprite.pixelSize.y;
			}
		}

		if (_useSizeOverride) {
			offset.x *= _sizeOverride;
			offset.y *= _sizeOverride;
			size.x *= _sizeOverride;
			size.y *= _sizeOverride;
		}

		Vector3	bottomLeft = transform.TransformPoint(offset);
		Vector3 bottomRight = transform.TransformPoint(offset + Vector2.right*size.x);
		Vector3 topLeft = transform.TransformPoint(offset + Vector2.up*size.y);
		Vector3 topRight = transform.TransformPoint(offset + size);
		Gizmos.DrawLine(bottomLeft, bottomRight);
		Gizmos.DrawLine(bottomLeft, topLeft);
		Gizmos.DrawLine(topLeft, topRight);
		Gizmos.DrawLine(topRight, bottomRight);
	}

	/// <summary>
	/// Replaces only the function delegate; an existing property handler keeps firing as well.
	/// </summary>
	public void SetHandler(FunctionDelegate __functionHandler) {
		_functionHandler = __functionHandler;
	}

	/// <summary>
	/// Shared by all buttons, and non-null only during LaunchHandler.
	/// </summary>
	private	static	SpriteButton	_current;

	public	bool	down {
		get {
			return _down;
		}
		// Changes the sprite without launching any handler.
		set {
			if (_down != value) {
				_down = value;
				UpdateState();
			}
		}
	}
}
