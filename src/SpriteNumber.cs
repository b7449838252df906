/*
 * Renders an integer as a row of sprite-sheet glyph quads in a mesh that this component owns.
 * Setup allocates a fixed pool of maxDigits quads and builds one template quad per digit from the
 * sprite set. UpdateMesh then copies templates into the pool from the least significant digit
 * leftward, collapses the unused quads, shifts the row for alignment and moves an anchored
 * transform. Property setters call Setup or UpdateMesh, so the templates and the mesh follow the
 * settings. When watchedValue names an int member, Awake binds a delegate to it and keeps the
 * component enabled so Update polls it every frame; otherwise the component is disabled and
 * redraws only on assignment.
 */
using System;
using System.Reflection;
using UnityEngine;

[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
[ExcludeFromHandlerList]
public class SpriteNumber : SpriteSetMaterial
{
	/// <summary>
	/// Template quad for one glyph: width is the sprite's pixel width, and vertices and uvs are in
	/// slot order, placed relative to the number's right end at x = 0 until UpdateMesh shifts them
	/// left.
	/// </summary>
	[Serializable]
	private class Number
	{
		public string guid;
		public float width;
		public Vector3[] vertices;
		public Vector2[] uvs;
	}

	/// <summary>
	/// Signature of the watched getter or method; it is bound once in Awake and called on every
	/// Update while bound.
	/// </summary>
	public delegate int IntDelegate();

	public enum Alignment
	{
		Right,
		Center,
		Left
	}

	/// <summary>
	/// Exactly ten entries are expected, index k holding the sprite GUID for digit k; any other
	/// count skips rebuilding the digit templates.
	/// </summary>
	public string[] guids;
	public string negPrefixGUID;
	/// <summary>
	/// Either "GameObjectName.ScriptType.member" for a member on a component, or
	/// "ScriptType.member" for a public static one. The text is split on '.', so a dotted type name
	/// changes the part count and is misread or rejected.
	/// </summary>
	public string watchedValue = string.Empty;

	/// <summary>
	/// Number of quads allocated. Higher digits past this count are dropped, and the minus sign
	/// also needs a spare quad.
	/// </summary>
	[SerializeField]
	private int _maxDigits = 7;
	[SerializeField]
	private int _spacing;
	[SerializeField]
	private bool _monoSpace;
	[SerializeField]
	private bool _leadingZeroes;
	[SerializeField]
	private int _number;

	/// <summary>
	/// Working buffers sized 4 * maxDigits and reused by every UpdateMesh; they match the mesh only
	/// after Setup has built them.
	/// </summary>
	[SerializeField]
	private Vector3[] _vertices;
	[SerializeField]
	private Vector2[] _uvs;
	[SerializeField]
	private Color[] _colors;
	[SerializeField]
	private Mesh _mesh;

	[SerializeField]
	private SpriteNumber.Number[] _numbers;
	[SerializeField]
	private SpriteNumber.Number _negPrefix;

	[SerializeField]
	private Color _color = Color.white;
	[SerializeField]
	private HorizontalAlignment _alignment = HorizontalAlignment.Right;

	[SerializeField]
	private Transform _anchored;
	[SerializeField]
	private Vector2 _anchoredOffset;
	[SerializeField]
	private HorizontalAlignment _anchoredAlignment = HorizontalAlignment.Right;

	/// <summary>
	/// Last value drawn by Update.
	/// </summary>
	private int _updatedNumber = -1;
	private SpriteNumber.IntDelegate _valueDelegate;
	/// <summary>
	/// Total drawn width in mesh units from the last UpdateMesh, exposed through left.
	/// </summary>
	private float _width;

	public int number
	{
		get
		{
			return this._number;
		}
		set
		{
			if (value != this._number)
			{
				// Assigning a value stops watching, because the next Update poll would otherwise
				// overwrite it.
				if (this._valueDelegate != null)
				{
					Debug.LogWarning("Set value on SpriteNumber (" + base.gameObject.name + ") which is already watching another variable");
					this._valueDelegate = null;
					base.enabled = false;
				}
				this._number = value;
				this.UpdateMesh();
			}
		}
	}

	public int spacing
	{
		get
		{
			return this._spacing;
		}
		set
		{
			if (value != this._spacing)
			{
				// Spacing changes both the monospace template offsets and the gaps between quads,
				// so the templates and buffers are rebuilt.
				this._spacing = value;
				this.Setup(true);
			}
		}
	}

	public bool monoSpace
	{
		get
		{
			return this._monoSpace;
		}
		set
		{
			if (value != this._monoSpace)
			{
				this._monoSpace = value;
				this.Setup(true);
			}
		}
	}

	public bool leadingZeroes
	{
		get
		{
			return this._leadingZeroes;
		}
		set
		{
			if (value != this._leadingZeroes)
			{
				this._leadingZeroes = value;
				this.Setup(true);
			}
		}
	}

	public int maxDigits
	{
		get
		{
			return this._maxDigits;
		}
		set
		{
			if (value != this._maxDigits)
			{
				// Clamped to at least 1 so the quad pool is never empty. The comparison uses the
				// unclamped value, so setting 0 when it is already 1 still runs Setup.
				this._maxDigits = Mathf.Max(value, 1);
				this.Setup(true);
			}
		}
	}

	public HorizontalAlignment alignment
	{
		get
		{
			return this._alignment;
		}
		set
		{
			if (value != this._alignment)
			{
				this._alignment = value;
				this.Setup(true);
			}
		}
	}

	public Transform anchored
	{
		get
		{
			return this._anchored;
		}
		set
		{
			if (value != this._anchored)
			{
				this._anchored = value;
				// Anchor settings only move the anchored transform, so Setup runs without clearing
				// the mesh.
				this.Setup();
			}
		}
	}

	public Vector2 anchoredOffset
	{
		get
		{
			return this._anchoredOffset;
		}
		set
		{
			// Changes shorter than about 0.003 units (squared length 1e-5) are ignored, which
			// avoids needless rebuilds.
			if ((this._anchoredOffset - value).sqrMagnitude > 1E-05f)
			{
				this._anchoredOffset = value;
				this.Setup();
			}
		}
	}

	public HorizontalAlignment anchoredAlignment
	{
		get
		{
			return this._anchoredAlignment;
		}
		set
		{
			if (value != this._anchoredAlignment)
			{
				this._anchoredAlignment = value;
				this.Setup();
			}
		}
	}

	public Color color
	{
		get
		{
			return this._color;
		}
		set
		{
			Color color = value;
			// A colour counts as unchanged when every channel is within 0.001, and then the mesh
			// is not written.
			if (Mathf.Abs(color.r - this._color.r) <= 0.001f && Mathf.Abs(color.g - this._color.g) <= 0.001f && Mathf.Abs(color.b - this._color.b) <= 0.001f && Mathf.Abs(color.a - this._color.a) <= 0.001f)
			{
				return;
			}
			this._color = color;
			if (this._mesh != null)
			{
				// The array is recreated if maxDigits changed since it was built, so its length
				// matches the 4 * maxDigits vertex count.
				if (this._colors == null || this._colors.Length != 4 * this.maxDigits)
				{
					this._colors = new Color[4 * this.maxDigits];
				}
				for (int i = 0; i < 4 * this.maxDigits; i++)
				{
					this._colors[i] = this._color;
				}
				this._mesh.colors = this._colors;
			}
		}
	}

	public override void Awake()
	{
		base.Awake();
		// Seeded to differ from _number, so the first polled value redraws even when it is
		// unchanged.
		this._updatedNumber = this._number - 1;
		// Disabled by default so Update does no work; the handler setup re-enables it only after
		// binding a delegate.
		base.enabled = false;
		if (!string.IsNullOrEmpty(this.watchedValue))
		{
			// For example "Hud.Counter.points" gives three parts and an instance binding, while
			// "Counter.total" gives two parts and a static binding.
			string[] __parts = this.watchedValue.Split(new char[]
			{
				'.'
			}, StringSplitOptions.RemoveEmptyEntries);
			if (__parts.Length == 3)
			{
				string __goName = __parts[0].Trim();
				string __scriptType = __parts[1].Trim();
				string __member = __parts[2].Trim();
				this.SetupInstanceHandler(__goName, __scriptType, __member);
			}
			else if (__parts.Length == 2)
			{
				string __scriptType = __parts[0].Trim();
				string __member = __parts[1].Trim();
				this.SetupStaticHandler(__scriptType, __member);
			}
			else
			{
				Debug.LogWarning("Handler on " + base.gameObject.name + " has invalid format.");
			}
		}
		// Runs after binding, so the first draw already uses the value read into _number.
		this.Setup();
	}

	private void SetupStaticHandler(string __scriptType, string __member)
	{
		// A bare type name is found only in the calling assembly or mscorlib; other assemblies
		// need an assembly-qualified name.
		Type type = Type.GetType(__scriptType);
		if (type == null)
		{
			Debug.LogWarning("Unable to find script " + __scriptType + " - cannot use handler");
			return;
		}
		MemberInfo[] members = type.GetMember(__member, BindingFlags.Static | BindingFlags.Public);
		if (members.Length == 0)
		{
			Debug.LogWarning("Unable to find member " + this.watchedValue + " - cannot watch.");
			return;
		}
		// Every public static member with this name is checked. The last one returning int wins,
		// and each match reads the current value at once.
		for (int i = 0; i < members.Length; i++)
		{
			MemberInfo memberInfo = members[i];
			if (memberInfo.MemberType == MemberTypes.Property)
			{
				PropertyInfo property = type.GetProperty(__member);
				MethodInfo getMethod = property.GetGetMethod();
				if (getMethod.ReturnType != typeof(int))
				{
					continue;
				}
				// A null target binds the static getter as an IntDelegate.
				this._valueDelegate = (SpriteNumber.IntDelegate)Delegate.CreateDelegate(typeof(SpriteNumber.IntDelegate), null, getMethod);
				this._number = this._valueDelegate();
			}
			else if (memberInfo.MemberType == MemberTypes.Method)
			{
				MethodInfo method = (MethodInfo)memberInfo;
				if (method.ReturnType != typeof(int) || method.GetParameters().Length != 0)
				{
					continue;
				}
				this._valueDelegate = (SpriteNumber.IntDelegate)Delegate.CreateDelegate(typeof(SpriteNumber.IntDelegate), null, method);
				this._number = this._valueDelegate();
			}
		}
		if (this._valueDelegate == null)
		{
			Debug.LogWarning("Could not find method or property of type int with name: " + __member);
		}
		else
		{
			base.enabled = true;
		}
	}

	private void SetupInstanceHandler(string __goName, string __scriptType, string __member)
	{
		// GameObject.Find sees only active objects, and it runs once in Awake, so the target must
		// exist and be active at that moment.
		GameObject watchedObject = GameObject.Find(__goName);
		if (watchedObject == null)
		{
			Debug.LogWarning("Unable to find GameObject: " + __goName + " - cannot watch member.");
			return;
		}
		Component script = watchedObject.GetComponent(__scriptType);
		if (script == null)
		{
			Debug.LogWarning(string.Concat(new string[]
			{
				"Unable to find script on ",
				__goName,
				": ",
				__scriptType,
				" - cannot watch member"
			}));
			return;
		}
		// Without binding flags, GetMember searches both public instance and public static
		// members.
		MemberInfo[] members = script.GetType().GetMember(__member);
		if (members.Length == 0)
		{
			Debug.LogWarning("Unable to find member " + this.watchedValue + " - cannot watch.");
			return;
		}
		for (int i = 0; i < members.Length; i++)
		{
			MemberInfo memberInfo = members[i];
			if (memberInfo.MemberType == MemberTypes.Property)
			{
				PropertyInfo property = script.GetType().GetProperty(__member);
				MethodInfo getMethod = property.GetGetMethod();
				if (getMethod.ReturnType != typeof(int))
				{
					continue;
				}
				// Binds the getter to this component instance, so later polls read that component.
				this._valueDelegate = (SpriteNumber.IntDelegate)Delegate.CreateDelegate(typeof(SpriteNumber.IntDelegate), script, getMethod);
				this._number = this._valueDelegate();
			}
			else if (memberInfo.MemberType == MemberTypes.Method)
			{
				MethodInfo method = (MethodInfo)memberInfo;
				if (method.ReturnType != typeof(int) || method.GetParameters().Length != 0)
				{
					continue;
				}
				this._valueDelegate = (SpriteNumber.IntDelegate)Delegate.CreateDelegate(typeof(SpriteNumber.IntDelegate), script, method);
				this._number = this._valueDelegate();
			}
		}
		if (this._valueDelegate == null)
		{
			Debug.LogWarning("Could not find method or property of type int with name: " + __member);
		}
		else
		{
			base.enabled = true;
		}
	}

	[SpriteSetUpdateCallback]
	public void Setup()
	{
		this.Setup(false);
	}

	/// <summary>
	/// Scans every loaded SpriteNumber, including inactive ones. If another one's MeshFilter
	/// already uses this mesh, the reference is dropped so Setup creates a fresh mesh and the two
	/// never draw into the same one. Setup ignores the return value.
	/// </summary>
	public bool Validate()
	{
		SpriteNumber[] spriteNumbers = Resources.FindObjectsOfTypeAll(typeof(SpriteNumber)) as SpriteNumber[];
		for (int i = 0; i < spriteNumbers.Length; i++)
		{
			if (spriteNumbers[i] != this)
			{
				MeshFilter meshFilter = spriteNumbers[i].GetComponent<MeshFilter>();
				if (meshFilter != null && meshFilter.sharedMesh == this._mesh)
				{
					this._mesh = null;
					return false;
				}
			}
		}
		return true;
	}

	public void Setup(bool __clearMesh)
	{
		this.Validate();
		// Buffers are rebuilt when there is no mesh or the caller asks for it; otherwise the
		// existing buffers are reused.
		if (this._mesh == null || __clearMesh)
		{
			if (this._mesh != null)
			{
				this._mesh.Clear();
			}
			else
			{
				this._mesh = new Mesh();
			}
			// Each slot has four vertices ordered bottom-left, top-left, top-right, bottom-right,
			// matching the order of BuildNumber's templates.
			this._vertices = new Vector3[4 * this.maxDigits];
			this._uvs = new Vector2[4 * this.maxDigits];
			this._colors = new Color[4 * this.maxDigits];
			for (int i = 0; i < this.maxDigits; i++)
			{
				this._vertices[i * 4] = new Vector3(0f, 0f, 0f);
				this._vertices[i * 4 + 1] = new Vector3(0f, 0f, 0f);
				this._vertices[i * 4 + 2] = new Vector3(0f, 0f, 0f);
				this._vertices[i * 4 + 3] = new Vector3(0f, 0f, 0f);
				this._uvs[i * 4] = new Vector2(0f, 0f);
				this._uvs[i * 4 + 1] = new Vector2(0f, 1f);
				this._uvs[i * 4 + 2] = new Vector2(1f, 1f);
				this._uvs[i * 4 + 3] = new Vector2(1f, 0f);
				this._colors[i * 4] = this._color;
				this._colors[i * 4 + 1] = this._color;
				this._colors[i * 4 + 2] = this._color;
				this._colors[i * 4 + 3] = this._color;
			}
			// Two triangles per quad, 0-1-2 and 2-3-0, which wind clockwise seen looking along +z,
			// the side Unity renders as the front face.
			int[] triangles = new int[6 * this.maxDigits];
			for (int j = 0; j < this.maxDigits; j++)
			{
				triangles[j * 6] = j * 4;
				triangles[j * 6 + 1] = j * 4 + 1;
				triangles[j * 6 + 2] = j * 4 + 2;
				triangles[j * 6 + 3] = j * 4 + 2;
				triangles[j * 6 + 4] = j * 4 + 3;
				triangles[j * 6 + 5] = j * 4;
			}
			// Vertices are assigned before triangles so every index is within range when the
			// triangles are set.
			this._mesh.vertices = this._vertices;
			this._mesh.uv = this._uvs;
			this._mesh.colors = this._colors;
			this._mesh.triangles = triangles;
		}
		// Templates are rebuilt on every Setup because their offsets depend on spacing and
		// monoSpace.
		if (this.guids != null && this.guids.Length == 10)
		{
			this._numbers = new SpriteNumber.Number[10];
			for (int k = 0; k < this._numbers.Length; k++)
			{
				SpriteNumber.Number template = this.BuildNumber(this.guids[k]);
				if (template == null)
				{
					Debug.Log(string.Concat(new object[]
					{
						"Please assign GUID for number ",
						k,
						": ",
						this.guids[k]
					}));
					// Stops at the first GUID missing from the sprite set and drops the templates, so
					// UpdateMesh draws nothing.
					this._numbers = null;
					break;
				}
				this._numbers[k] = template;
			}
		}
		if (!string.IsNullOrEmpty(this.negPrefixGUID))
		{
			this._negPrefix = this.BuildNumber(this.negPrefixGUID);
		}
		else
		{
			this._negPrefix = null;
		}
		this.UpdateMesh();
		base.GetComponent<MeshFilter>().sharedMesh = this._mesh;
	}

	private SpriteNumber.Number BuildNumber(string __guid)
	{
		SpriteSet.Sprite sprite = this.spriteSet.FindByGUID(__guid);
		if (sprite == null)
		{
			return null;
		}
		float width = sprite.pixelSize.x;
		SpriteNumber.Number template = new SpriteNumber.Number();
		template.guid = __guid;
		template.width = width;
		// Proportional glyphs span [-w, 0]. A monospace glyph is centred in a cell ending at 0: w
		// = 20 and spacing = 4 give left = round(-10 + 2) - 4 = -12 and right = 8, so the centre
		// is -2. spacing / 2 is integer division, so spacing 5 contributes 2.
		float left = (!this._monoSpace) ? (-width) : ((float)Mathf.RoundToInt(-width * 0.5f + (float)(this._spacing / 2)) - this._spacing);
		float right = left + sprite.pixelSize.x;
		// The vertical extent runs from padding.y up by the sprite's pixel height.
		float bottom = sprite.padding.y;
		float top = bottom + sprite.pixelSize.y;
		template.vertices = new Vector3[4];
		template.vertices[0] = new Vector3(left, bottom, 0f);
		template.vertices[1] = new Vector3(left, top, 0f);
		template.vertices[2] = new Vector3(right, top, 0f);
		template.vertices[3] = new Vector3(right, bottom, 0f);
		Rect source = sprite.source;
		template.uvs = new Vector2[4];
		// The sprite's source rect is used as UV coordinates as is.
		template.uvs[0] = new Vector2(source.x, source.y);
		template.uvs[1] = new Vector2(source.x, source.y + source.height);
		template.uvs[2] = new Vector2(source.x + source.width, source.y + source.height);
		template.uvs[3] = new Vector2(source.x + source.width, source.y);
		return template;
	}

	private void UpdateMesh()
	{
		// Nothing is drawn until all ten digit templates exist.
		if (this._numbers == null || this._numbers.Length != 10)
		{
			return;
		}
		// The digits come from the absolute value; the sign is drawn separately by the prefix.
		int remaining = Mathf.Abs(this._number);
		float offset = 0f;
		int digitCount = 0;
		// Digits are placed right to left, each offset further leftward. Example: 305, glyphs
		// 10 wide, spacing 2, proportional: 5 at offset 0, 0 at 12, 3 at 24, ending with offset =
		// 34.
		for (int i = 0; i < this.maxDigits; i++)
		{
			digitCount = i + 1;
			if (i > 0)
			{
				offset += this.spacing;
			}
			int digit = remaining % 10;
			SpriteNumber.Number template = this._numbers[digit];
			for (int j = 0; j < 4; j++)
			{
				this._vertices[i * 4 + j] = template.vertices[j] - Vector3.right * offset;
				this._uvs[i * 4 + j] = template.uvs[j];
			}
			remaining /= 10;
			if (!this._monoSpace)
			{
				offset += template.width;
			}
			// The digit is written before this test, so 0 still shows a single "0". Quads after
			// the last digit collapse to the origin with zero area and draw nothing; their UVs are
			// left as they are.
			if (remaining == 0 && !this._leadingZeroes)
			{
				for (int k = (i + 1) * 4; k < this._vertices.Length; k++)
				{
					this._vertices[k] = Vector3.zero;
				}
				break;
			}
		}
		// The minus sign needs a spare quad, so it never shows when leadingZeroes fills every slot
		// or the digits use all maxDigits.
		if (this._number < 0 && this._negPrefix != null && digitCount < this.maxDigits)
		{
			offset += this.spacing;
			SpriteNumber.Number negPrefix = this._negPrefix;
			for (int l = 0; l < 4; l++)
			{
				this._vertices[digitCount * 4 + l] = negPrefix.vertices[l] - Vector3.right * offset;
				this._uvs[digitCount * 4 + l] = negPrefix.uvs[l];
			}
			remaining /= 10;
			if (!this._monoSpace)
			{
				offset += negPrefix.width;
			}
		}
		// In monospace only spacing advances the offset, and this final step closes the last cell,
		// so width = digit count × spacing.
		if (this._monoSpace)
		{
			offset += this.spacing;
		}
		this._width = offset;
		float shift = 0f;
		// The row spans [-width, 0] by default (Right). Left shifts by width, and Center by half
		// the width rounded; the 305 example shifts by 34 or 17.
		if (this.alignment == HorizontalAlignment.Left)
		{
			shift = this._width;
			for (int m = 0; m < this.maxDigits; m++)
			{
				for (int n = 0; n < 4; n++)
				{
					this._vertices[m * 4 + n].x = this._vertices[m * 4 + n].x + shift;
				}
			}
		}
		else if (this.alignment == HorizontalAlignment.Center)
		{
			shift = Mathf.Round(this._width / 2f);
			for (int m = 0; m < this.maxDigits; m++)
			{
				for (int n = 0; n < 4; n++)
				{
					this._vertices[m * 4 + n].x = this._vertices[m * 4 + n].x + shift;
				}
			}
		}
		// Places the anchored transform at the chosen edge of the drawn row plus the offset,
		// measured along this transform's right and up axes from its local position.
		if (this._anchored != null)
		{
			Vector3 right = base.transform.right;
			Vector3 up = base.transform.up;
			float anchorX = this._anchoredOffset.x + shift;
			float anchorY = this._anchoredOffset.y;
			switch (this._anchoredAlignment)
			{
			case HorizontalAlignment.Left:
				this._anchored.transform.localPosition = base.transform.localPosition + right * (anchorX - this._width) + up * anchorY;
				break;
			case HorizontalAlignment.Center:
				this._anchored.transform.localPosition = base.transform.localPosition + right * (anchorX - this._width * 0.5f) + up * anchorY;
				break;
			case HorizontalAlignment.Right:
			default:
				this._anchored.transform.localPosition = base.transform.localPosition + right * anchorX + up * anchorY;
				break;
			}
		}
		this._mesh.vertices = this._vertices;
		this._mesh.uv = this._uvs;
		// Bounds are recalculated so culling uses the new extents.
		this._mesh.RecalculateBounds();
	}

	protected void Update()
	{
		// Update runs only while enabled, which happens only after a delegate was bound; the mesh
		// is rebuilt only when the polled value changes.
		if (this._valueDelegate != null)
		{
			this._number = this._valueDelegate();
			if (this._updatedNumber != this._number)
			{
				this.UpdateMesh();
				this._updatedNumber = this._number;
			}
		}
	}

	/// <summary>
	/// Unity calls this after a scene load; it rebuilds the templates and redraws.
	/// </summary>
	protected void OnLevelWasLoaded()
	{
		this.Setup();
	}

	protected float left
	{
		get
		{
			return this._width;
		}
	}
}
