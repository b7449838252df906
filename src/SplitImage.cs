/*
 * Builds a nine-slice quad mesh from a sprite in a sprite set: a 4x4 grid of vertices whose border
 * cells keep the sprite's pixel border sizes while the inner area is sized by width and height.
 * Layout setters call Setup, which builds the mesh and its fixed triangle list only when there is
 * none or a clear is requested, then calls UpdateMesh to recompute positions, UVs, the alignment
 * shift and spriteRect. In play mode UpdateMesh switches between _mesh and a second, unserialized
 * _mesh2 on each call and puts the one just written on the MeshFilter. Per-mesh flags record which
 * buffer still needs the latest colors. Outside play mode only _mesh, the serialized mesh, is
 * edited in place.
 */
using System;
using UnityEngine;

[ExcludeFromHandlerList, RequireComponent(typeof(MeshFilter)), RequireComponent(typeof(MeshRenderer))]
public class SplitImage : SpriteSetMaterial
{
  public enum VerticalAlignment
  {
    Bottom,
    Center,
    Top
  }
  public enum HorizontalAlignment
  {
    Left,
    Center,
    Right
  }

  [SerializeField] private Color _color = Color.white;
	public Color color 
	{ 
		get 
		{ 
			return _color;
		}

		set
		{
			// Changes smaller than 0.01 on every channel are ignored; otherwise all 16 vertices
			// get the same color.
			if (Mathf.Abs(_color.r - value.r) > 0.01f || Mathf.Abs(_color.g - value.g) > 0.01f || Mathf.Abs(_color.b - value.b) > 0.01f || Mathf.Abs(_color.a - value.a) > 0.01f)
			{
				_color = value;
				if (_mesh != null)
				{
          if (_colors == null || _colors.Length != 16)
					{
						_colors = new Color[16];
					}
					for (int i = 0; i < 16; ++i)
					{
						_colors[i] = _color;
					}
          // While playing, the color goes straight to the displayed mesh, and the other buffer is
          // flagged so UpdateMesh copies the colors when it next switches to it.
          if (Application.isPlaying && _currentMesh != null)
					{
						_currentMesh.colors = _colors;
						if (_currentMesh == _mesh)
						{
							_mesh2UpdateColor = true;
						}
						else
						{
							_meshUpdateColor = true;
						}
					}
					else
					{
						_mesh.colors = _colors;
					}
				}
			}
		}
	}

  [SerializeField] private VerticalAlignment _verticalAlignment = VerticalAlignment.Bottom;
	public VerticalAlignment verticalAlignment 
	{ 
		get 
		{ 
			return _verticalAlignment;
		}

		set
		{
			if (value != _verticalAlignment)
			{
				_verticalAlignment = value;
				Setup();
			}
		}
	}

  [SerializeField] private HorizontalAlignment _horizontalAlignment = HorizontalAlignment.Center;
	public HorizontalAlignment horizontalAlignment 
	{ 
		get 
		{ 
			return _horizontalAlignment;
		}

		set
		{
			if (value != _horizontalAlignment)
			{
				_horizontalAlignment = value;
				Setup();
			}
		}
	}

  /// <summary>
  /// When true, alignment measures only the inner area: the grid starts at -offsetMin, so the inner
  /// area begins at the origin, and the aligned size is w by h instead of the full quad.
  /// </summary>
  [SerializeField] private bool _alignCenterAreaOnly = false;
	public bool alignCenterAreaOnly 
	{ 
		get 
		{ 
			return _alignCenterAreaOnly;
		}

		set
		{
			if (_alignCenterAreaOnly != value)
			{
				_alignCenterAreaOnly = value;
				Setup();
			}
		}
	}

  [SerializeField] private string _guid;
  /// <summary>
  /// The GUID is resolved through spriteSet.FindByGUID; a null or empty value makes UpdateMesh
  /// leave the mesh untouched.
  /// </summary>
  public string spriteGUID { get { return _guid ; } set { if (value != _guid) { _guid = value ; Setup() ; } } }
  [SerializeField] private Vector3[] _vertices;
  [SerializeField] private Vector2[] _uvs;
  [SerializeField] private Color[] _colors;
  [SerializeField] private Mesh _mesh;
  private Mesh _mesh2;
  private MeshFilter _mf;
  /// <summary>
  /// The mesh last assigned to the MeshFilter; UpdateMesh uses it to decide which buffer to write
  /// next.
  /// </summary>
  private Mesh _currentMesh;
  /// <summary>
  /// Stored only while playing, and reused only while its guid still equals _guid.
  /// </summary>
  private SpriteSet.Sprite _cachedSprite;

  /// <summary>
  /// Local-space bounds of the whole quad after alignment, rewritten on every successful
  /// UpdateMesh.
  /// </summary>
  [SerializeField] private Rect _spriteRect;
  public Rect spriteRect { get { return _spriteRect; } }

  /// <summary>
  /// True while that mesh has not yet received the current _colors.
  /// </summary>
  private bool _meshUpdateColor = true;
  private bool _mesh2UpdateColor = true;

  /// <summary>
  /// When true, _width and _height size the inner area only; when false they are the overall size,
  /// and both borders are subtracted to get the inner size.
  /// </summary>
  [SerializeField] private bool _defineInnerArea = true;
  [SerializeField] private int _width = 100;
  [SerializeField] private int _height = 50;
  /// <summary>
  /// Pixel positions inside the sprite where the inner area starts and ends, both measured from the
  /// sprite's lower-left corner, so the right and top borders are pixelSize minus offsetMax.
  /// </summary>
  [SerializeField] private Vector2 _offsetMin = new Vector2(10,20);
  [SerializeField] private Vector2 _offsetMax = new Vector2(280,70);

  public bool defineInnerArea { get { return _defineInnerArea; } set { if (_defineInnerArea != value) { _defineInnerArea = value; Setup(); } } }
  public int width  { get { return _width ; } set { if (value != _width ) { _width = value ; Setup(); } } }
  public int height { get { return _height; } set { if (value != _height) { _height = value; Setup(); } } }

	public Vector2 offsetMin 
	{ 
		get 
		{ 
			return _offsetMin;
		}

		set
		{
			// Changes of 0.001 or less on both axes are treated as no change.
			if (Mathf.Abs(_offsetMin.x - value.x) > 0.001f || Mathf.Abs(_offsetMin.y - value.y) > 0.001f)
			{
				_offsetMin = value;
				Setup();
			}
		}
	}

	public Vector2 offsetMax 
	{ 
		get 
		{ 
			return _offsetMax;
		}

		set
		{
			if (Mathf.Abs(_offsetMax.x - value.x) > 0.001f || Mathf.Abs(_offsetMax.y - value.y) > 0.001f)
			{
				_offsetMax = value;
				Setup();
			}
		}
	}

  public override void Awake()
  {
    base.Awake();

		Setup();
  }

  /// <summary>
  /// Destroys both meshes this component created, so they are not left behind when it goes away.
  /// </summary>
  private void OnDestroy()
  {
    if (_mesh != null)
    {
      UnityEngine.Object.Destroy(_mesh);
      _mesh = null;
    }

    if (_mesh2 != null)
    {
      UnityEngine.Object.Destroy(_mesh2);
      _mesh2 = null;
    }
  }

	/// <summary>
	/// Keeps the existing mesh and only refreshes its contents.
	/// </summary>
	[SpriteSetUpdateCallback]
  public void Setup()
	{
		Setup(false);
	}

  /// <summary>
  /// Scans every loaded SplitImage. If another one's MeshFilter shares _mesh, this one drops its
  /// reference and returns false, so its next Setup builds its own mesh.
  /// </summary>
  public bool Validate()
  {
    SplitImage[] splitImages = Resources.FindObjectsOfTypeAll(typeof(SplitImage)) as SplitImage[];
    for (int i = 0; i < splitImages.Length; i++)
    {
      if (splitImages[i] == this) { continue; }

      MeshFilter mf = splitImages[i].GetComponent<MeshFilter>();
      if (mf != null)
      {
        if (mf.sharedMesh == _mesh)
        {
          _mesh = null;
          return false;
        }
      }
    }

    return true;
  }




  /// <summary>
  /// Topology never changes: 16 vertices and 9 cells of two triangles each, which gives 54 indices.
  /// Only positions, UVs and colors vary.
  /// </summary>
  public void Setup(bool __clearMesh)
	{
		if (_mesh == null || __clearMesh)
		{
			if (_mesh != null)
        _mesh.Clear();
      else
      {
        _mesh = new Mesh();
        _mesh.name = "Mesh0";
        _mf = null;     // a new mesh goes on the filter below
      }

			int count = 16;
			_vertices = new Vector3[count];
			_uvs = new Vector2[count];
			_colors = new Color[count];

			for (int i = 0; i < _colors.Length; ++i)
			{
        _colors[i] = _color;
			}

      // Six indices per cell, for 3 by 3 cells.
      int[] triangles = new int[6 * (3 * 3)];

      int j = 0;
      for (int y = 0; y < (4 - 1); y++)
      {
        for (int x = 0; x < (4 - 1); x++)
        {
          // Vertex index is x + y * 4, in rows of four from the bottom. For example, cell (1,1)
          // gives triangles 5, 9, 10 and 10, 6, 5.
          triangles[j * 6] = x + y * 4;
          triangles[j * 6 + 1] = x + (y + 1) * 4;
          triangles[j * 6 + 2] = x + 1 + (y + 1) * 4;

          triangles[j * 6 + 3] = x + 1 + (y + 1) * 4;
          triangles[j * 6 + 4] = x + 1 + y * 4;
          triangles[j * 6 + 5] = x + y * 4;

          j++;
        }
      }

      _mesh.vertices = _vertices;
      _mesh.uv = _uvs;
      _mesh.colors = _colors;

      _mesh.triangles = triangles;
		}

    // _mf is not serialized, so the filter is fetched and given the mesh after loading or after a
    // new mesh was created above.
    if (_mf == null)
    {
      _mf = GetComponent<MeshFilter>();

      _currentMesh = _mesh;
      _mf.sharedMesh = _currentMesh;
    }

    UpdateMesh();
	}

  private void UpdateMesh()
  {
    if (spriteSet != null && !string.IsNullOrEmpty(_guid))
    {
      SpriteSet.Sprite sprite = null;

      if (_cachedSprite != null && _cachedSprite.guid == _guid)
      {
        sprite = _cachedSprite;
      }
      else
      {
        sprite = spriteSet.FindByGUID(_guid);
      }

      if (Application.isPlaying)
      {
        _cachedSprite = sprite;
      }
      
      Vector2 offsetMin = this._offsetMin;
      Vector2 offsetMax = this._offsetMax;

      // Logs and returns before any vertex is written when the GUID matches no sprite.
      if (sprite == null) { Debug.LogError("Invalid sprite: " + Support.BuildFullName(this.transform, "/"), this.gameObject) ; return ; }

      // sizeMin is the right and top border in pixels. With pixelSize (300,100) and offsetMax
      // (280,70) it is (20,30). With offsetMin (10,20), width 100 and height 50, defineInnerArea
      // true gives maxs (130,100). When false, w = 70 and h = 0, so maxs is (100,50).
      Vector2 sizeMin = sprite.pixelSize - offsetMax;
      var w = (_defineInnerArea) ? _width : _width - (offsetMin.x + sizeMin.x);
      var h = (_defineInnerArea) ? _height : _height - (offsetMin.y + sizeMin.y);

      Vector2 maxs = offsetMin + new Vector2(w, h) + sizeMin;

      var startx = (_alignCenterAreaOnly) ? -_offsetMin.x : 0;
      var starty = (_alignCenterAreaOnly) ? -_offsetMin.y : 0;

      var widthx = (_alignCenterAreaOnly) ? w : maxs.x;
      var widthy = (_alignCenterAreaOnly) ? h : maxs.y;

      // Columns sit at 0, offsetMin.x, offsetMin.x + w and maxs.x, and rows follow the same
      // pattern on y, all shifted by startx and starty.
      _vertices[0] = new Vector2(startx, starty); //0
      _vertices[1] = new Vector2(startx + offsetMin.x, starty); //1
      _vertices[2] = new Vector2(startx + offsetMin.x + w, starty); //2
      _vertices[3] = new Vector2(startx + maxs.x, starty); //3

      _vertices[4] = new Vector2(startx, starty + offsetMin.y); //4
      _vertices[5] = new Vector2(startx + offsetMin.x, starty + offsetMin.y); //5
      _vertices[6] = new Vector2(startx + offsetMin.x + w, starty + offsetMin.y); //6
      _vertices[7] = new Vector2(startx + maxs.x, starty + offsetMin.y); //7

      _vertices[8] = new Vector2(startx, starty + offsetMin.y + h); //8
      _vertices[9] = new Vector2(startx + offsetMin.x, starty + offsetMin.y + h); //9
      _vertices[10] = new Vector2(startx + offsetMin.x + w, starty + offsetMin.y + h); //10
      _vertices[11] = new Vector2(startx + maxs.x, starty + offsetMin.y + h); //11

      _vertices[12] = new Vector2(startx, starty + maxs.y); //12
      _vertices[13] = new Vector2(startx + offsetMin.x, starty + maxs.y); //13
      _vertices[14] = new Vector2(startx + offsetMin.x + w, starty + maxs.y); //14
      _vertices[15] = new Vector2(startx + maxs.x, starty + maxs.y); //15


      // Pixel offsets are divided by the sheet size so they can be added to the sprite.source
      // coordinates used for the UVs below.
      offsetMin.x /= spriteSet.sheetWidth;
      offsetMin.y /= spriteSet.sheetHeight;
      offsetMax.x /= spriteSet.sheetWidth;
      offsetMax.y /= spriteSet.sheetHeight;

      // The source rect is used as is: it references the corners of the pixels, not their centres,
      // so no half pixel is taken off the borders
      float cMinX = sprite.source.xMin;
      float cMinY = sprite.source.yMin;
      float cMaxX = sprite.source.xMax;
      float cMaxY = sprite.source.yMax;

      // The UV grid mirrors the vertex grid, with inner lines at offsetMin and offsetMax, so only
      // the middle cells stretch when w or h differs from the sprite's inner size.
      _uvs[0] = new Vector2(cMinX,       cMinY                );
      _uvs[1] = new Vector2(cMinX + offsetMin.x, cMinY                );
      _uvs[2] = new Vector2(cMinX + offsetMax.x, cMinY                );
      _uvs[3] = new Vector2(cMaxX,               cMinY                );

      _uvs[4] = new Vector2(cMinX,       cMinY + offsetMin.y  );
      _uvs[5] = new Vector2(cMinX + offsetMin.x, cMinY + offsetMin.y  );
      _uvs[6] = new Vector2(cMinX + offsetMax.x, cMinY + offsetMin.y  );
      _uvs[7] = new Vector2(cMaxX,               cMinY + offsetMin.y  );

      _uvs[8] = new Vector2(cMinX,       cMinY + offsetMax.y  );
      _uvs[9] = new Vector2(cMinX + offsetMin.x, cMinY + offsetMax.y  );
      _uvs[10] = new Vector2(cMinX + offsetMax.x, cMinY + offsetMax.y  );
      _uvs[11] = new Vector2(cMaxX,               cMinY + offsetMax.y  );

      _uvs[12] = new Vector2(cMinX,       cMaxY);
      _uvs[13] = new Vector2(cMinX + offsetMin.x, cMaxY);
      _uvs[14] = new Vector2(cMinX + offsetMax.x, cMaxY);
      _uvs[15] = new Vector2(cMaxX,               cMaxY);

      float xOffset = 0;
      float yOffset = 0;
      // For example, Center with widthx 130 asks for a shift of 65 before snapping; Left and
      // Bottom ask for none.
      switch(horizontalAlignment)
      {
        case HorizontalAlignment.Left: xOffset = 0; break;
        case HorizontalAlignment.Center: xOffset = (widthx / 2); break;
        case HorizontalAlignment.Right: xOffset = widthx; break;
      }

      switch(verticalAlignment)
      {
        case VerticalAlignment.Top: yOffset = widthy; break;
        case VerticalAlignment.Center: yOffset = (widthy / 2); break;
        case VerticalAlignment.Bottom: yOffset = 0; break;
      }

      xOffset = Support.Snap(xOffset, 2.0f);
      yOffset = Support.Snap(yOffset, 2.0f);

      // Shifts every vertex so the chosen anchor point lands on the local origin.
      for (int i = 0 ; i < _vertices.Length ; i++)
      {
        _vertices[i] -= new Vector3(xOffset, yOffset, 0.0f);
      }

      // The same shift is applied here, so spriteRect matches the vertices just written.
      _spriteRect.xMin = startx           - xOffset;
      _spriteRect.xMax = startx + maxs.x  - xOffset;
      _spriteRect.yMin = starty           - yOffset;
      _spriteRect.yMax = starty + maxs.y  - yOffset;

      // In the editor the current mesh, normally _mesh, is rewritten in place.
      if (!Application.isPlaying)
      {
        _currentMesh.vertices = _vertices;
        _currentMesh.uv = _uvs;

        _currentMesh.RecalculateBounds();
      }
      else
      {
        // Switches to the other buffer on each call while playing, starting with _mesh when
        // nothing is current yet.
        if (_currentMesh == null || _currentMesh == _mesh2)
        {
          _currentMesh = _mesh;
          if (_meshUpdateColor)
          {
            _currentMesh.colors = _colors;
            _meshUpdateColor = false;
          }
        }
        else
        {
          // _mesh2 is made on first use and copies the triangles of _mesh; OnDestroy destroys it.
          if (_mesh2 == null)
          {
            _mesh2 = new Mesh();
            _mesh2.name = "Mesh1";
            _mesh2.vertices = _vertices;
            _mesh2.uv = _uvs;
            _mesh2.colors = _colors;
            _mesh2.triangles = _mesh.triangles;
          }
          _currentMesh = _mesh2;
          if (_mesh2UpdateColor)
          {
            _currentMesh.colors = _colors;
            _mesh2UpdateColor = false;
          }
        }

        _currentMesh.vertices = _vertices;
        _currentMesh.uv = _uvs;

        _currentMesh.RecalculateBounds();

        // _mf is only set by Setup, so a warning is logged here instead of assigning the mesh.
        if (_mf != null)
        {
          _mf.sharedMesh = _currentMesh;
        }
        else
        {
          Debug.LogWarning("No MeshFilter stored on splitimage", gameObject);
        }
      }
    }
  }

  /// <summary>
  /// Setup runs on the new preset while this component, _mesh and the filter are marked DontSave.
  /// Afterwards all three are set back to None, whatever flags they had before.
  /// </summary>
  public override void OnGameViewPresetChanged(int __width, int __height)
  {
    base.OnGameViewPresetChanged(__width, __height);

    hideFlags = HideFlags.DontSave;
    if (_mesh != null)
      _mesh.hideFlags = HideFlags.DontSave;

    MeshFilter mf = GetComponent<MeshFilter>();
    mf.hideFlags = HideFlags.DontSave;
    Setup();
    mf.hideFlags = HideFlags.None;

    if (_mesh != null)
      _mesh.hideFlags = HideFlags.None;

    hideFlags = HideFlags.None;
  }

}
