/*
 * Builds and keeps one mesh holding one quad per sprite frame, with four vertices and two
 * triangles per quad. SetSprite works out a frame's local corners from its alignment, padding,
 * pixel snapping and optional low-res halving. It then calls SetSpriteTransform, which moves those
 * corners into place and stores them with UVs and a depth in a parallel DeformedSprite array.
 * UpdateMesh or Apply then sorts that array by depth and copies it into the shared vertex and UV
 * buffers that Setup sized. The color setter and Setup are what write the single tint to every
 * vertex.
 */
using UnityEngine;
using System;

[ExcludeFromHandlerList]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class SpriteStaticImage : SpriteSetMaterial 
{
	[Serializable]
	public class SpriteEntry
	{
		/// <summary>
		/// Outer matrix that is applied after the sprite's own position and rotation.
		/// </summary>
		public Matrix4x4 transform = Matrix4x4.identity;
		public Vector2 position;
		public float rotation = 0;
		/// <summary>
		/// Offset added to every local corner before transforming, so the frame rotates about the
		/// point the pivot moves to the origin.
		/// </summary>
		public Vector2 pivot;
		/// <summary>
		/// Local corners in order bottom-left, top-left, top-right, bottom-right, as filled by
		/// SetSprite; these are kept untransformed.
		/// </summary>
		public Vector3 v0;
		public Vector3 v1;
		public Vector3 v2;
		public Vector3 v3;
		public object userData;
		
		public Matrix4x4 CalculateVertexTransformMatrix ()
		{			
			// Rotates a point about z by rotation degrees, then translates it by position, then
			// applies transform.
			return transform * Matrix4x4.TRS(position, Quaternion.Euler(0, 0, rotation), Vector3.one);
		}
	}
	
	[Serializable]
	private class DeformedSprite : IComparable<DeformedSprite>
	{
		public int zDepth = 0;
		public Vector3 v0;
		public Vector3 v1;
		public Vector3 v2;
		public Vector3 v3;
		public Vector2 uv0;
		public Vector2 uv1;
		public Vector2 uv2;
		public Vector2 uv3;
		
		/// <summary>
		/// Orders by zDepth ascending, so a smaller depth gets earlier vertex slots.
		/// </summary>
		public int CompareTo (DeformedSprite other)
		{
			if (other.zDepth == this.zDepth)
			{
				return 0;
			}
			else if (other.zDepth < this.zDepth)
			{
				return 1;
			}
			return -1;
		}
	}
	
	public enum VerticalAlignment
	{
		Bottom, Center, Top
	}
	
	public enum HorizontalAlignment
	{
		Left, Center, Right
	}
	
	[SerializeField]
	private Color _color = Color.white;
	
	public Color color
	{
		get { return _color; }
		set
		{
			// Channel changes of 0.01 or less are ignored; for example, alpha going from 1 to
			// 0.995 leaves the mesh untouched.
			const float epsilon = 0.01f;
			if (Mathf.Abs(_color.r - value.r) > epsilon ||
			    Mathf.Abs(_color.g - value.g) > epsilon ||
			    Mathf.Abs(_color.b - value.b) > epsilon ||
			    Mathf.Abs(_color.a - value.a) > epsilon)
			{
				_color = value;
				if (_mesh != null)
				{
					// Repaints every vertex with the same colour; the buffer is reallocated only
					// if the sprite count changed its size.
					int vertexCount = _sprites.Length * 4;
					if (_colors == null || _colors.Length != vertexCount)
					{
						_colors = new Color[vertexCount];
					}
					for (int i = 0; i < vertexCount; ++i)
					{
						_colors[i] = _color;
					}
					_mesh.colors = _colors;
				}
			}
		}
	}
	
	[SerializeField]
	private bool _downScaleLowRes = false;
	
	public bool downScaleLowRes
	{
		get { return _downScaleLowRes; }
		set
		{
			if (_downScaleLowRes != value)
			{
				_downScaleLowRes = value;
				// Setup does not rebuild an existing mesh, so the new scale shows only after the
				// frames are set again with SetSprite.
				Setup();
			}
		}
	}
	
	[SerializeField]
	private VerticalAlignment _verticalAlignment;
	
	public VerticalAlignment verticalAlignment
	{
		get { return _verticalAlignment; }
		set
		{
			if (value != _verticalAlignment)
			{
				_verticalAlignment = value;
				Setup();
			}
		}
	}
	
	[SerializeField]
	private HorizontalAlignment _horizontalAlignment;
	
	public HorizontalAlignment horizontalAlignment
	{
		get { return _horizontalAlignment; }
		set
		{
			if (value != _horizontalAlignment)
			{
				_horizontalAlignment = value;
				Setup();
			}
		}
	}
	
	[SerializeField]
	private Vector3[] _vertices;
	
	[SerializeField]
	private Vector2[] _uvs;
	
	[SerializeField]
	private Color[] _colors;
	
	/// <summary>
	/// Parallel to _deformedSprites; both arrays always have the same length because spriteCount
	/// replaces them together.
	/// </summary>
	[SerializeField]
	private SpriteEntry[] _sprites = new SpriteEntry[0];
	
	[SerializeField]
	private DeformedSprite[] _deformedSprites = new DeformedSprite[0];
	
	[SerializeField]
	private Mesh _mesh;
	
	public int spriteCount
	{
		get
		{
			return _sprites.Length;
		}
		set
		{
			if (_sprites.Length != value)
			{
				// Replaces all entries, so previous positions, pivots and frames are discarded;
				// setting the current count does nothing.
				_sprites = new SpriteEntry[value];
				_deformedSprites = new DeformedSprite[value];
				for (int i = 0; i < _sprites.Length; ++i)
				{
					_sprites[i] = new SpriteEntry();
					_deformedSprites[i] = new DeformedSprite();
				}
				// Forces the buffers to be resized to four vertices and six indices per sprite.
				Setup(true);
			}
		}
	}
	
	public SpriteEntry[] sprites
	{
		get
		{
			// Returns the live array; changes to its entries reach the mesh only on the next
			// UpdateMesh.
			return _sprites;
		}
	}
	
	public override void Awake()
	{
		base.Awake();
		Setup();
	}
	
	[SpriteSetUpdateCallback]
	public void Setup ()
	{
		Setup(false);
	}
	
	public bool Validate ()
	{
		bool result = true;
		// When another SpriteStaticImage's MeshFilter holds this same mesh, the reference is
		// dropped so the next Setup makes a fresh one instead of editing both.
		SpriteStaticImage[] images = Resources.FindObjectsOfTypeAll(typeof(SpriteStaticImage)) as SpriteStaticImage[];
		for (int i = 0; i < images.Length; ++i)
		{
			if (images[i] != this)
			{
				MeshFilter meshFilter = images[i].GetComponent<MeshFilter>();
				if (meshFilter != null && meshFilter.sharedMesh == _mesh)
				{
					_mesh = null;
					result = false;
					break;
				}
			}
		}
		return result;
	}
	
	/// <summary>
	/// Resets all quads to zero size with placeholder UVs only when there is no mesh or __clearMesh
	/// is true; otherwise it only reassigns the existing mesh to the filter.
	/// </summary>
	public void Setup (bool __clearMesh)
	{
		Validate();
		if (_mesh == null || __clearMesh)
		{
			if (_mesh != null)
			{
				_mesh.Clear();
			}
			else
			{
				_mesh = new Mesh();
			}
			
			int count = _sprites.Length;
			
			_vertices = new Vector3[count * 4];
			_uvs = new Vector2[count * 4];
			_colors = new Color[count * 4];
			
			for (int i = 0; i < count; ++i)
			{
				_vertices[i * 4] = new Vector3(0, 0, 0);
				_vertices[i * 4 + 1] = new Vector3(0, 0, 0);
				_vertices[i * 4 + 2] = new Vector3(0, 0, 0);
				_vertices[i * 4 + 3] = new Vector3(0, 0, 0);
				
				_uvs[i * 4] = new Vector2(0, 0);
				// Unit-square UVs listed in the same corner order as v0 to v3.
				_uvs[i * 4 + 1] = new Vector2(0, 1);
				_uvs[i * 4 + 2] = new Vector2(1, 1);
				_uvs[i * 4 + 3] = new Vector2(1, 0);
				
				_colors[i * 4] = _color;
				_colors[i * 4 + 1] = _color;
				_colors[i * 4 + 2] = _color;
				_colors[i * 4 + 3] = _color;
			}
			
			int[] triangles = new int[6 * count];
			for (int i = 0; i < count; ++i)
			{
				// Quad i uses vertices 4i to 4i+3 as triangles (0,1,2) and (2,3,0); for i = 1 that
				// gives 4,5,6,6,7,4.
				triangles[i * 6] = i * 4;
				triangles[i * 6 + 1] = i * 4 + 1;
				triangles[i * 6 + 2] = i * 4 + 2;
				triangles[i * 6 + 3] = i * 4 + 2;
				triangles[i * 6 + 4] = i * 4 + 3;
				triangles[i * 6 + 5] = i * 4;
			}
			
			_mesh.vertices = _vertices;
			_mesh.uv = _uvs;
			_mesh.colors = _colors;
			_mesh.triangles = triangles;
		}
		GetComponent<MeshFilter>().sharedMesh = _mesh;
	}
	
	/// <summary>
	/// Works like SetSpriteTransform, except that the right-hand corners have their local x
	/// replaced by __stretch after the pivot is added, so the quad runs from its left edge to x =
	/// __stretch before it is transformed.
	/// </summary>
	public void SetSpriteTransformWithStretchFromPivot (Matrix4x4 __transform, Vector2 __pos, float __rot, float __stretch, int __index)
	{
		if (__index < 0 || __index >= _sprites.Length)
		{
			Debug.LogError("Bad index: " + __index);
			return;
		}
		SpriteEntry sprite = _sprites[__index];
		
		sprite.transform = __transform;
		sprite.position = __pos;
		sprite.rotation = __rot;
		
		Vector3 t = sprite.pivot;
		Matrix4x4 m = sprite.CalculateVertexTransformMatrix();
		
		Vector3 v2 = sprite.v2 + t;
		Vector3 v3 = sprite.v3 + t;
		v2.x = __stretch;
		v3.x = __stretch;
		
		_deformedSprites[__index].v0 = m.MultiplyPoint3x4(sprite.v0 + t);
		_deformedSprites[__index].v1 = m.MultiplyPoint3x4(sprite.v1 + t);
		_deformedSprites[__index].v2 = m.MultiplyPoint3x4(v2);
		_deformedSprites[__index].v3 = m.MultiplyPoint3x4(v3);
	}
	
	public void SetSpriteTransform (Matrix4x4 __transform, Vector2 __pos, float __rot, int __index)
	{
		if (__index < 0 || __index >= _sprites.Length)
		{
			Debug.LogError("Bad index: " + __index);
			return;
		}
		SpriteEntry sprite = _sprites[__index];
		
		sprite.transform = __transform;
		sprite.position = __pos;
		sprite.rotation = __rot;
		
		Vector3 t = sprite.pivot;
		Matrix4x4 m = sprite.CalculateVertexTransformMatrix();
		
		_deformedSprites[__index].v0 = m.MultiplyPoint3x4(sprite.v0 + t);
		_deformedSprites[__index].v1 = m.MultiplyPoint3x4(sprite.v1 + t);
		_deformedSprites[__index].v2 = m.MultiplyPoint3x4(sprite.v2 + t);
		_deformedSprites[__index].v3 = m.MultiplyPoint3x4(sprite.v3 + t);
	}
	
	public void SetSprite (SpriteSet.Sprite __spr, int __index, int __zDepth)
	{
		if (__index < 0 || __index >= _sprites.Length)
		{
			Debug.LogError("Bad index: " + __index);
			return;
		}
		SpriteEntry sprite = _sprites[__index];
		
		if (__spr == null)
		{
			// A null frame collapses the quad to a point at the origin so it draws nothing; its
			// UVs and depth are left unchanged.
			sprite.v0 = sprite.v1 = sprite.v2 = sprite.v3 = Vector3.zero;
			
			_deformedSprites[__index].v0 = Vector3.zero;
			_deformedSprites[__index].v1 = Vector3.zero;
			_deformedSprites[__index].v2 = Vector3.zero;
			_deformedSprites[__index].v3 = Vector3.zero;
			return;
		}
		
		float vOffset = 0;
		float hOffset = 0;
		switch (_verticalAlignment)
		{
		// Moves the frame so its anchor sits at the position; a 32x16 source that is centred on
		// both axes gets hOffset -16 and vOffset -8.
		case VerticalAlignment.Center: vOffset = -__spr.sourcePixelSize.y * 0.5f; break;
		case VerticalAlignment.Top: vOffset = -__spr.sourcePixelSize.y; break;
		}
		
		switch (_horizontalAlignment)
		{
		case HorizontalAlignment.Center: hOffset = -__spr.sourcePixelSize.x * 0.5f; break;
		case HorizontalAlignment.Right: hOffset = -__spr.sourcePixelSize.x; break;
		}
		
		// lowResPlayers is a bit mask indexed by the current player type; for those players,
		// frames larger than 2 pixels pass a step of 2 to Support.Snap.
		if ((spriteSet.lowResPlayers & (1 << (int)PlayerInfo.playerType)) != 0)
		{
			vOffset = Support.Snap(vOffset, __spr.pixelSize.y > 2 ? 2 : 1);
			hOffset = Support.Snap(hOffset, __spr.pixelSize.x > 2 ? 2 : 1);
		}
		else
		{
			vOffset = Support.Snap(vOffset, 1);
			hOffset = Support.Snap(hOffset, 1);
		}
		
		float minX = __spr.padding.x;
		float maxX = minX + __spr.pixelSize.x;
		float minY = __spr.padding.y;
		float maxY = minY + __spr.pixelSize.y;
		
		// Both edges, padding included, and the offsets are halved. With padding 2 and width 30,
		// minX goes from 2 to 1 and maxX from 32 to 16.
		if (downScaleLowRes && spriteSet.isLowResMode)
		{
			minX *= 0.5f;
			minY *= 0.5f;
			maxX *= 0.5f;
			maxY *= 0.5f;
			vOffset *= 0.5f;
			hOffset *= 0.5f;
		}
		
		sprite.v0 = new Vector3(minX + hOffset, minY + vOffset, 0);
		sprite.v1 = new Vector3(minX + hOffset, maxY + vOffset, 0);
		sprite.v2 = new Vector3(maxX + hOffset, maxY + vOffset, 0);
		sprite.v3 = new Vector3(maxX + hOffset, minY + vOffset, 0);
		
		// Reapplies the stored transform so the new corners are placed at once.
		SetSpriteTransform(sprite.transform, sprite.position, sprite.rotation, __index);
		
		// UVs come directly from the frame's source rect, in the same corner order as the
		// vertices.
		Rect r = __spr.source;
		_deformedSprites[__index].uv0 = new Vector2(r.x, r.y);
		_deformedSprites[__index].uv1 = new Vector2(r.x, r.y + r.height);
		_deformedSprites[__index].uv2 = new Vector2(r.x + r.width, r.y + r.height);
		_deformedSprites[__index].uv3 = new Vector2(r.x + r.width, r.y);
		_deformedSprites[__index].zDepth = __zDepth;
	}
	
	private void UpdateMeshData ()
	{
		// Sorts a copy, so each slot stays tied to its sprite index;
		// Array.Sort is unstable, so sprites with equal depth have no fixed order.
		DeformedSprite[] sorted = (DeformedSprite[])_deformedSprites.Clone();
		Array.Sort(sorted);
		for (int i = 0; i < sorted.Length; ++i)
		{
			_vertices[i * 4] = sorted[i].v0;
			_vertices[i * 4 + 1] = sorted[i].v1;
			_vertices[i * 4 + 2] = sorted[i].v2;
			_vertices[i * 4 + 3] = sorted[i].v3;
			
			_uvs[i * 4] = sorted[i].uv0;
			_uvs[i * 4 + 1] = sorted[i].uv1;
			_uvs[i * 4 + 2] = sorted[i].uv2;
			_uvs[i * 4 + 3] = sorted[i].uv3;
		}
	}
	
	public void UpdateMesh ()
	{
		int c = _sprites.Length;
		
		// Recomputes every quad from its SpriteEntry, so edits made through sprites are picked up
		// here.
		for (int i = 0; i < c; ++i)
		{
			SpriteEntry sprite = _sprites[i];
			SetSpriteTransform(sprite.transform, sprite.position, sprite.rotation, i);
		}
		
		if (_mesh == null)
		{
			Setup(false);
		}
		
		UpdateMeshData();
		_mesh.vertices = _vertices;
		_mesh.uv = _uvs;
		// Bounds must be recomputed after the vertices move, or culling uses the old extent.
		_mesh.RecalculateBounds();
	}
	
	/// <summary>
	/// Unlike UpdateMesh, this uses whatever deformed corners were set last and does not recompute
	/// the transforms.
	/// </summary>
	public void Apply ()
	{
		if (_mesh == null)
		{
			Setup(false);
		}
		UpdateMeshData();
		_mesh.vertices = _vertices;
		_mesh.uv = _uvs;
		_mesh.RecalculateBounds();
	}
	
	public override void OnGameViewPresetChanged (int __width, int __height)
	{
		base.OnGameViewPresetChanged(__width, __height);
		// Marks the component, mesh and filter as not saved during the rebuild, then clears the
		// flags so that normal saving resumes.
		hideFlags = HideFlags.DontSave;
		if (_mesh != null)
		{
			_mesh.hideFlags = HideFlags.DontSave;
		}
		MeshFilter meshFilter = GetComponent<MeshFilter>();
		meshFilter.hideFlags = HideFlags.DontSave;
		Setup();
		meshFilter.hideFlags = HideFlags.None;
		if (_mesh != null)
		{
			_mesh.hideFlags = HideFlags.None;
		}
		hideFlags = HideFlags.None;
	}
}
