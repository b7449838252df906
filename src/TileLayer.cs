/*
 * Editable tile terrain on a grid of Cells stored row-major at x + y * width, with y growing
 * downward; geometry puts row y at height gridHeight - y. Each cell has a FillType, and a slope or
 * ceiling type can cover a neighbouring cell, which then keeps NONE and stores its owner's index
 * in extended for ResolveCell to follow. Editing calls change the grid, refresh neighbour types
 * through UpdateCell and set dirty. BuildMesh turns the grid into opaque fill meshes in 5 by 5
 * batches plus translucent edge meshes per connected island, and BuildColliders makes thin box
 * colliders along edges and slopes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public partial class TileLayer : MonoBehaviour
{
  public enum FillType
  {
    NONE, CENTER, SLOPE_STEEP_UP, SLOPE_STEEP_DOWN, SLOPE_UP, SLOPE_DOWN, CEIL_STEEP_UP, CEIL_STEEP_DOWN, CEIL_UP, CEIL_DOWN
  }
  
  /// <summary>
  /// Bit values kept per cell in BuildColliders, so each edge run becomes one collider.
  /// </summary>
  public enum Side
  {
    Left = 1,
    Right = 2,
    Up = 4,
    Down = 8,
  }
  
  /// <summary>
  /// Generated meshes of one fill region or one island, and the object that renders them.
  /// </summary>
  [System.Serializable]
  class Batch
  {
    public Mesh mesh;
    public Mesh translucentMesh;
    public GameObject meshContainer;
    
    public bool dirty = true;
  }
  
  /// <summary>
  /// Collects vertices, UVs and triangle indices for one mesh before it is built; zOffset is added
  /// along +z to every vertex.
  /// </summary>
  class MeshProxy
  {
    List<Vector3> __vertices = new List<Vector3>();
    List<Vector2> __uvs = new List<Vector2>();
    List<int> __triangles = new List<int>();
    
    public float zOffset;
    
    public List<Vector3> vertices
    {
      get{ return __vertices; }
    }
    
    public List<Vector2> uvs
    {
      get{ return __uvs; }
    }
    
    /// <summary>
    /// Adds four vertices and the triangles (2,1,0) and (2,0,3). The rect is mapped so p0 gets
    /// (xMin, yMax), p1 (xMin, yMin), p2 (xMax, yMin) and p3 (xMax, yMax); passing top-left,
    /// bottom-left, bottom-right, top-right shows the rect upright.
    /// </summary>
    public void AddQuad(Vector3 __p0, Vector3 __p1, Vector3 __p2, Vector3 __p3, Rect __uv)
    {
      int __idx = __vertices.Count;
     
      __vertices.Add(__p0 + Vector3.forward * zOffset);
      __vertices.Add(__p1 + Vector3.forward * zOffset);
      __vertices.Add(__p2 + Vector3.forward * zOffset);
      __vertices.Add(__p3 + Vector3.forward * zOffset);
      
      __uvs.Add(new Vector2(__uv.xMin, __uv.yMax));
      __uvs.Add(new Vector2(__uv.xMin, __uv.yMin));
      __uvs.Add(new Vector2(__uv.xMax, __uv.yMin));
      __uvs.Add(new Vector2(__uv.xMax, __uv.yMax));
      
      __triangles.Add(__idx + 2);
      __triangles.Add(__idx + 1);
      __triangles.Add(__idx);
      __triangles.Add(__idx + 2);
      __triangles.Add(__idx);
      __triangles.Add(__idx + 3);
    }
    
    /// <summary>
    /// Same winding as the rect overload, with a UV per corner, so callers can map part of a rect
    /// onto a sloped quad.
    /// </summary>
    public void AddQuad(Vector3 __p0, Vector3 __p1, Vector3 __p2, Vector3 __p3, Vector2 __uv0, Vector2 __uv1, Vector2 __uv2, Vector2 __uv3)
    {
      int __idx = __vertices.Count;
     
      __vertices.Add(__p0 + Vector3.forward * zOffset);
      __vertices.Add(__p1 + Vector3.forward * zOffset);
      __vertices.Add(__p2 + Vector3.forward * zOffset);
      __vertices.Add(__p3 + Vector3.forward * zOffset);
      
      __uvs.Add(__uv0);
      __uvs.Add(__uv1);
      __uvs.Add(__uv2);
      __uvs.Add(__uv3);
      
      __triangles.Add(__idx + 2);
      __triangles.Add(__idx + 1);
      __triangles.Add(__idx);
      __triangles.Add(__idx + 2);
      __triangles.Add(__idx);
      __triangles.Add(__idx + 3);
    }
    
    /// <summary>
    /// One triangle with winding (2,1,0), matching the quads.
    /// </summary>
    public void AddTriangle(Vector3 __p0, Vector3 __p1, Vector3 __p2,  Vector2 __uv0, Vector2 __uv1, Vector2 __uv2)
    {
      int __idx = __vertices.Count;
      
      __vertices.Add(__p0 + Vector3.forward * zOffset);
      __vertices.Add(__p1 + Vector3.forward * zOffset);
      __vertices.Add(__p2 + Vector3.forward * zOffset);
      
      __uvs.Add(__uv0);
      __uvs.Add(__uv1);
      __uvs.Add(__uv2);
      
      __triangles.Add(__idx + 2);
      __triangles.Add(__idx + 1);
      __triangles.Add(__idx);
    }
    
    /// <summary>
    /// Returns a mesh holding the collected data, reusing __existing after clearing it. With no
    /// triangles it destroys __existing and returns null, so callers must store the result.
    /// </summary>
    public Mesh BuildMesh(Mesh __existing)
    {
      if (__triangles.Count == 0)
      {
        if (__existing != null)
          Object.DestroyImmediate(__existing);
        
        return null;
      }
      
      Mesh __m = null;
      
      if (__existing != null)
      {
        __m = __existing;
        // Clearing first lets the new vertex array be smaller than the old one; Unity rejects
        // vertex arrays that existing triangle indices point past.
        __m.Clear();
      }
      else
      {
        __m = new Mesh();
      }
      
      __m.vertices = __vertices.ToArray();
      __m.uv = __uvs.ToArray();
      __m.triangles = __triangles.ToArray();
      
      return __m;
    }
    
    public int triangleCount
    {
      get{ return __triangles.Count / 3; }
    }
  }
  
  /// <summary>
  /// Prefabs placed by Awake; a cell's itemIndex points into this list.
  /// </summary>
  public List<Item> items = new List<Item>();
  /// <summary>
  /// When true, the collider root is put under the container.
  /// </summary>
  public bool hideColliders = true;
  /// <summary>
  /// hideFill and hideExterior leave out the renderer objects of fill batches and edge batches; the
  /// meshes are still built.
  /// </summary>
  public bool hideFill = false;
  public bool hideExterior = false;
  
  [SerializeField]
  int _gridWidth = 1;
  [SerializeField]
  int _gridHeight = 1;
  /// <summary>
  /// Row-major, with length _gridWidth * _gridHeight.
  /// </summary>
  [SerializeField]
  Cell[] _grid;
  [SerializeField]
  Tile _tile;
  /// <summary>
  /// Parent of the generated batch objects. It lives in the level container, so AlignContainer
  /// copies this layer's position onto it.
  /// </summary>
  [SerializeField]
  GameObject _container;
  /// <summary>
  /// Collider root from the last BuildColliders call; replaced on each call.
  /// </summary>
  [SerializeField]
  GameObject _colliderContainer;
  /// <summary>
  /// Fill batches first, then one per island, in BuildMesh order.
  /// </summary>
  [SerializeField]
  Batch[] _batches;
  /// <summary>
  /// Index of the selected cell, an owner cell whenever Fill or SetActiveTile sets it; -1 means
  /// none.
  /// </summary>
  int _activeCell = -1;
  /// <summary>
  /// Side length in cells of each fill batch.
  /// </summary>
  int _batchSize = 5;
  /// <summary>
  /// Side length in cells of the blocks that share one fill texture piece.
  /// </summary>
  [SerializeField]
  int _fillScale = 3;
  /// <summary>
  /// One source rect per fill block, row-major with _fillMapWidth columns.
  /// </summary>
  Rect[] _fillMap;
  int _fillMapWidth;
  int _fillMapHeight;
  bool _didShowError;
  Material _renderQueueMaterial;
  
  /// <summary>
  /// Values below 1, or equal to the current one, are ignored; any other value rebuilds the mesh.
  /// </summary>
  public int fillScale
  {
    get
    {
      return _fillScale;
    }
    
    set
    {
      if (value >= 1 && _fillScale != value)
      {
        _fillScale = value;
        BuildMesh();
      }
    }
  }
  
  /// <summary>
  /// Set by edits that change geometry and cleared by BuildColliders; true means the colliders are
  /// behind the grid.
  /// </summary>
  public bool dirty = false;
  
  /// <summary>
  /// Destroys both meshes and the render object of every batch, then drops the array.
  /// </summary>
  void CleanupBatches()
  {
    if (_batches != null)
    {
      for (int i = 0; i < _batches.Length; i++)
      {
        Batch __batch = _batches[i];
        
        if (__batch.mesh != null)
          DestroyImmediate(__batch.mesh);
        
        if (__batch.translucentMesh != null)
          DestroyImmediate(__batch.translucentMesh);
        
        if (__batch.meshContainer != null)
          DestroyImmediate(__batch.meshContainer);
      }
    }

    _batches = null;
  }
  
  /// <summary>
  /// Starts a fresh grid of empty cells with the given tile set, drops old batches and builds the
  /// mesh.
  /// </summary>
  public void Setup(Tile __tile, int __width, int __height)
  {
    _tile = __tile;
    _gridWidth = __width;
    _gridHeight = __height;
    
    _grid = new Cell[_gridWidth * _gridHeight];
    for (int i = 0; i < _gridWidth; i++)
    {
      for (int j = 0; j < _gridHeight; j++)
      {
        _grid[i + j * _gridWidth] = new Cell();
      }
    }
    
    CleanupBatches();
    
    BuildMesh();
  }
  
  /// <summary>
  /// Gives each cell a random non-negative variation and rebuilds. A seed of 0 or more repeats the
  /// same values; a negative seed gives new ones each time.
  /// </summary>
  public void RecalculateVariation(int __seed)
  {
    System.Random __random = (__seed >= 0) ? new System.Random(__seed) : new System.Random();
    
    for (int i = 0; i < _gridHeight * _gridWidth; i++)
    {
      _grid[i].variation = __random.Next(int.MaxValue);
    }
    
    BuildMesh();
  }
  
  /// <summary>
  /// Changes the grid size, keeping content aligned to the bottom and left. Columns beyond the new
  /// width are dropped on the right, and rows are matched from the bottom. Fill types are reapplied
  /// through SetTileType so coverage is rebuilt, while lethal and item are copied; covered cells
  /// hold NONE and are not reapplied.
  /// </summary>
  public void Resize(int __newWidth, int __newHeight)
  {
    Cell[] __oldGrid = _grid;
    int __oldWidth = _gridWidth;
    int __oldHeight = _gridHeight;
    
    _gridWidth = __newWidth;
    _gridHeight = __newHeight;
    
    _grid = new Cell[_gridWidth * _gridHeight];
    for (int i = 0; i < _grid.Length; i++)
      _grid[i] = new Cell();
    
    // Shrinking from 10 to 8 rows gives __oldDy 2, so new row 0 reads old row 2 and old rows 0 and
    // 1 are lost. Growing from 8 to 10 gives __newDy 2, so old row 0 lands in new row 2 and the
    // two top rows start empty.
    int __oldDy = Mathf.Max(__oldHeight - __newHeight, 0);
    int __newDy = Mathf.Max(__newHeight - __oldHeight, 0);
    
    for (int j = 0; j < __newHeight && j < __oldHeight; j++)
    {
      for (int i = 0; i < __newWidth && i < __oldWidth; i++)
      {
        int __yo = j + __oldDy;
        int __yn = j + __newDy;
        
        Cell __cOld = __oldGrid[i + __yo * __oldWidth];
        Cell __cNew = _grid[i + __yn * __newWidth];
        
        __cNew.lethal = __cOld.lethal;
        __cNew.itemIndex = __cOld.itemIndex;
        
        if (__cOld.fillType != FillType.NONE)
          SetTileType(i, __yn, __cOld.fillType);
      }
    }
    
    // The batch count depends on size, so old batches are dropped before rebuilding.
    CleanupBatches();
    
    BuildMesh();
    
    dirty = true;
  }
  
  public void SetTile(Tile __tile)
  {
    _tile = __tile;
    BuildMesh();
  }
  
  public Vector2 GridSize
  {
    get{ return new Vector2(_gridWidth, _gridHeight); }
  }
  
  public int gridWidth
  {
    get{ return _gridWidth; }
  }
  
  public int gridHeight
  {
    get{ return _gridHeight; }
  }
  
  public int batchSize
  {
    get{ return _batchSize; }
  }
  
  public int batches
  {
    get
    {
      return (_batches == null) ? 0 : _batches.Length;
    }
  }
  
  public Tile Tile
  {
    get{ return _tile; }
  }
  
  /// <summary>
  /// Splits the active index back into x and y; gives 0,0 when nothing is active.
  /// </summary>
  public void GetActiveTile(out int __x, out int __y)
  {
    __x = 0;
    __y = 0;
    
    if (_activeCell < 0)
      return;
    
    __x = _activeCell % _gridWidth;
    __y = _activeCell / _gridWidth;
  }
  
  /// <summary>
  /// Floors a grid position, ignores it when off the grid, and selects the owner when the cell is
  /// covered by a neighbour's slope.
  /// </summary>
  public void SetActiveTile(Vector2 __position)
  {
    int __x = Mathf.FloorToInt(__position.x);
    int __y = Mathf.FloorToInt(__position.y);
    
    if (__x < 0 || __x >= _gridWidth || __y < 0 || __y >= _gridHeight)
      return;
    
    _activeCell = __x + __y * _gridWidth;
    
    Cell __c = _grid[_activeCell];
    if (__c.extended >= 0)
      _activeCell = __c.extended;
  }
  
  /// <summary>
  /// Changes the type of the active cell, only when it is filled. The old coverage is cleared
  /// before the new type is set, and SetExtended then claims the cells the new type covers.
  /// </summary>
  public void SetActiveType(FillType __type)
  {
    if (_activeCell < 0)
      return;
    
    if (_grid[_activeCell].fillType == FillType.NONE)
      return;
    
    Clear(_activeCell);
    _grid[_activeCell].fillType = __type;
    
    int __x = _activeCell % _gridWidth;
    int __y = _activeCell / _gridWidth;
    SetExtended(__x, __y);
  }
  
  /// <summary>
  /// Reports the active cell's type; returns false, with CENTER, when nothing is active or the cell
  /// is empty.
  /// </summary>
  public bool GetActiveType(out FillType __type)
  {
    __type = FillType.CENTER;
    
    if (_activeCell < 0)
      return false;
    
    if (_grid[_activeCell].fillType == FillType.NONE)
      return false;
    
    __type = _grid[_activeCell].fillType;
    
    return true;
  }
  
  /// <summary>
  /// Same clear, set and claim sequence for any cell; off-grid coordinates are ignored.
  /// </summary>
  public void SetTileType(int __x, int __y, FillType __type)
  {
    if (__x < 0 || __x >= _gridWidth || __y < 0 || __y >= _gridHeight)
      return;
    
    int __index = __x + __y * _gridWidth;
    Clear(__index);
    _grid[__index].fillType = __type;
    SetExtended(__x, __y);
  }
  
  public void SetLethal(int __x, int __y, bool __lethal)
  {
    if (__x < 0 || __x >= _gridWidth || __y < 0 || __y >= _gridHeight)
      return;
    
    _grid[__x + __y * _gridWidth].lethal = __lethal;
  }
  
  /// <summary>
  /// Stores an index into items; Awake places nothing for -1 or any other out-of-range value.
  /// </summary>
  public void SetItem(int __x, int __y, int __item)
  {
    if (__x < 0 || __x >= _gridWidth || __y < 0 || __y >= _gridHeight)
      return;
    
    _grid[__x + __y * _gridWidth].itemIndex = __item;
  }
  
  /// <summary>
  /// Claims the cells a slope or ceiling type covers. GetTileCoverage gives the far corner as an
  /// offset whose sign sets the walk direction. Every cell of that rectangle except the origin is
  /// cleared, set to NONE and pointed at the origin; the cells just outside each side are refreshed
  /// with UpdateCell afterwards. For SLOPE_DOWN at (3,2), the offset is (1,0): cell (4,2) becomes
  /// covered, and (2,2), (5,2), (3,1), (4,1), (3,3) and (4,3) are refreshed.
  /// </summary>
  void SetExtended(int __x, int __y)
  {
    int __index = __x + __y * _gridWidth;
    int __extWidth;
    int __extHeight;
    GetTileCoverage(_grid[__index].fillType, out __extWidth, out __extHeight);
    
    // Single-cell types cover nothing, so their neighbours are not refreshed here either.
    if (__extWidth == 0 && __extHeight == 0)
      return;
    
    // A zero extent still walks one cell, with direction +1.
    int __dx = (__extWidth < 0) ? -1 : 1;
    int __dy = (__extHeight < 0) ? -1 : 1;
    
    List<int> __changed = new List<int>();
    
    int __j = __y;
    for (int j = 0; j <= Mathf.Abs(__extHeight); j++)
    {
      int __i = __x;
      for (int i = 0; i <= Mathf.Abs(__extWidth); i++)
      {
        if (i == 0)
          __changed.Add(__i - __dx + __j * _gridWidth);
        if (i == Mathf.Abs(__extWidth))
          __changed.Add(__i + __dx + __j * _gridWidth);
        if (j == 0)
          __changed.Add(__i + (__j - __dy) * _gridWidth);
        if (j == Mathf.Abs(__extHeight))
          __changed.Add(__i + (__j + __dy) * _gridWidth);
        
        if (__i != __x || __j != __y)
        {
          if (__j >= 0 && __j < _gridHeight && __i >= 0 && __i < _gridWidth)
          {
            Clear(__i, __j);
            _grid[__i + __j * _gridWidth].extended = __index;
            _grid[__i + __j * _gridWidth].fillType = FillType.NONE;
          }
        }
        
        __i += __dx;
      }
      
      __j += __dy;
    }
    
    for (int i = 0; i < __changed.Count; i++)
    {
      UpdateCell(__changed[i]);
    }
    
    dirty = true;
  }
  
  void Clear(int __index)
  {
    Clear(__index % _gridWidth, __index / _gridWidth);
  }
  
  /// <summary>
  /// Empties a cell and whatever it shares. A covered cell clears its owner, which resets every
  /// cell the owner covers. A filled owner resets its whole coverage rectangle and refreshes the
  /// cells around it. An empty, uncovered cell is left alone.
  /// </summary>
  void Clear(int __x, int __y)
  {
    int __index = __x + __y * _gridWidth;
    
    if (_grid[__index].extended >= 0)
    {
      int __ex = _grid[__index].extended % _gridWidth;
      int __ey = _grid[__index].extended / _gridWidth;
      Clear(__ex, __ey);
      
      _grid[__index].extended = -1;
      _grid[__index].fillType = FillType.NONE;
      return;
    }
    
    if (_grid[__index].fillType == FillType.NONE)
      return;  
    
    int __extWidth;
    int __extHeight;
    GetTileCoverage(_grid[__index].fillType, out __extWidth, out __extHeight);
    
    int __dx = (__extWidth < 0) ? -1 : 1;
    int __dy = (__extHeight < 0) ? -1 : 1;
    
    List<int> __changed = new List<int>();
    
    int __j = __y;
    for (int j = 0; j <= Mathf.Abs(__extHeight); j++)
    {
      int __i = __x;
      for (int i = 0; i <= Mathf.Abs(__extWidth); i++)
      {
        if (i == 0)
          __changed.Add(__i - __dx + __j * _gridWidth);
        if (i == Mathf.Abs(__extWidth))
          __changed.Add(__i + __dx + __j * _gridWidth);
        if (j == 0)
          __changed.Add(__i + (__j - __dy) * _gridWidth);
        if (j == Mathf.Abs(__extHeight))
          __changed.Add(__i + (__j + __dy) * _gridWidth);
        
        if (__j >= 0 && __j < _gridHeight && __i >= 0 && __i < _gridWidth)
        {
          _grid[__i + __j * _gridWidth].extended = -1;
          _grid[__i + __j * _gridWidth].fillType = FillType.NONE;
        }
        
        __i += __dx;
      }
      
      __j += __dy;
    }
    
    for (int i = 0; i < __changed.Count; i++)
    {
      UpdateCell(__changed[i]);
    }
    
    dirty = true;
  }
  
  /// <summary>
  /// Erases at a floored grid position; off-grid points are ignored.
  /// </summary>
  public void Erase(Vector2 __position)
  {
    int __x = Mathf.FloorToInt(__position.x);
    int __y = Mathf.FloorToInt(__position.y);
    
    if (__x < 0 || __x >= _gridWidth || __y < 0 || __y >= _gridHeight)
      return;
    
    Clear(__x, __y);
  }
  
  public void Erase(int __x, int __y)
  {
    if (__x < 0 || __x >= _gridWidth || __y < 0 || __y >= _gridHeight)
      return;
    
    Clear(__x, __y);
  }
  
  /// <summary>
  /// Floors the point; Fill(int, int) rejects off-grid cells.
  /// </summary>
  public void Fill(Vector2 __position)
  {
    int __x = Mathf.FloorToInt(__position.x);
    int __y = Mathf.FloorToInt(__position.y);
    
    Fill(__x, __y);
  }
  
  /// <summary>
  /// Selects the clicked cell, or its owner when covered, and fills it with CENTER only when it is
  /// empty. The cell and its four neighbours are then refreshed so flat cells recompute their type.
  /// A filled cell is only selected.
  /// </summary>
  public void Fill(int __x, int __y)
  {
    if (__x < 0 || __x >= _gridWidth || __y < 0 || __y >= _gridHeight)
      return;
    
    Cell __cell = _grid[__x + __y * _gridWidth];
    
    if (__cell.extended >= 0)
    {
      _activeCell = __cell.extended;
      return;
    }
    
    _activeCell = __x + __y * _gridWidth;
    if (__cell.fillType != FillType.NONE)
      return;
    
    __cell.fillType = FillType.CENTER;
    
    UpdateCell(__x, __y);
    UpdateCell(__x - 1, __y);
    UpdateCell(__x + 1, __y);
    UpdateCell(__x, __y + 1);
    UpdateCell(__x, __y - 1);
    
    dirty = true;
  }
  
  /// <summary>
  /// Refreshes the active cell and its four neighbours, when the active cell is filled.
  /// </summary>
  public void UpdateActiveCell()
  {
    if (_activeCell < 0)
      return;
    
    int __x = _activeCell % _gridWidth;
    int __y = _activeCell / _gridWidth;
    
    if (_grid[_activeCell].fillType == FillType.NONE)
      return;
    
    UpdateCell(__x, __y);
    UpdateCell(__x - 1, __y);
    UpdateCell(__x + 1, __y);
    UpdateCell(__x, __y + 1);
    UpdateCell(__x, __y - 1);
  }
  
  void UpdateCell(int __index)
  {
    UpdateCell(__index % _gridWidth, __index / _gridWidth);
  }
  
  /// <summary>
  /// Recomputes the type of a flat filled cell. Empty, off-grid, slope and ceiling cells are left
  /// as they are, so slopes set by hand survive neighbour edits.
  /// </summary>
  void UpdateCell(int __x, int __y)
  {
    if (__x < 0 || __x >= _gridWidth || __y < 0 || __y >= _gridHeight)
      return;
    
    Cell __cell = _grid[__x + __y * _gridWidth];
    
    if (__cell.fillType == FillType.NONE)
      return;
    
    if (__cell.fillType == FillType.SLOPE_STEEP_DOWN || __cell.fillType == FillType.SLOPE_STEEP_UP ||
      __cell.fillType == FillType.SLOPE_DOWN || __cell.fillType == FillType.SLOPE_UP ||
      __cell.fillType == FillType.CEIL_STEEP_DOWN || __cell.fillType == FillType.CEIL_STEEP_UP ||
      __cell.fillType == FillType.CEIL_DOWN || __cell.fillType == FillType.CEIL_UP)
    {
      return;
    }
    
    // DetermineFillTileType returns CENTER, so this keeps flat cells CENTER.
    __cell.fillType = DetermineFillTileType(__x, __y);
  }
  
  /// <summary>
  /// True when the cell, or its owner when covered, is filled; off-grid counts as empty.
  /// </summary>
  bool GetTile(int x, int y)
  {
    if (x < 0 || x >= _gridWidth || y < 0 || y >= _gridHeight)
      return false;
    
    Cell __cell = _grid[x + y * _gridWidth];
    if (__cell.extended >= 0)
      return (_grid[__cell.extended].fillType != FillType.NONE);
    
    return (__cell.fillType != FillType.NONE);
  }
  
  /// <summary>
  /// Coverage offset for each type: -1 on x means one more cell to the left, and 1 one more to the
  /// right. SLOPE_UP and CEIL_DOWN reach left, SLOPE_DOWN and CEIL_UP reach right, and every other
  /// type covers only its own cell.
  /// </summary>
  void GetTileCoverage(FillType __fillType, out int __coveredX, out int __coveredY)
  {
    switch (__fillType)
    {
      case FillType.CENTER:
      case FillType.NONE:
        __coveredX = 0;
        __coveredY = 0;
        break;
      case FillType.CEIL_DOWN:
        __coveredX = -1;
        __coveredY = 0;
        break;
      case FillType.CEIL_UP:
        __coveredX = 1;
        __coveredY = 0;
        break;
      case FillType.CEIL_STEEP_UP:
      case FillType.CEIL_STEEP_DOWN:
        __coveredX = 0;
        __coveredY = 0;
        break;
      case FillType.SLOPE_UP:
        __coveredX = -1;
        __coveredY = 0;
        break;
      case FillType.SLOPE_DOWN:
        __coveredX = 1;
        __coveredY = 0;
        break;
      case FillType.SLOPE_STEEP_UP:
      case FillType.SLOPE_STEEP_DOWN:
        __coveredX = 0;
        __coveredY = 0;
        break;
      default:
        __coveredX = 0;
        __coveredY = 0;
        break;
    }
  }
  
  /// <summary>
  /// Decides whether a cell is a top boundary and which top piece it takes. It returns false when
  /// the cell above (y - 1) has the same filled state. Otherwise, a side neighbour in the same
  /// state whose own upper neighbour differs marks that side as continuing. Both sides continuing
  /// gives TOP_CENTER, only the left TOP_RIGHT, only the right TOP_LEFT, and neither TOP_CENTER.
  /// </summary>
  bool DetermineTopTileType(int x, int y, out Tile.Type __type)
  {
    Cell __cell = _grid[x + y * _gridWidth];
    bool __tile = (__cell.fillType != FillType.NONE);
    __type = Tile.Type.TOP_CENTER;
    
    if (GetTile(x, y - 1) == __tile)
      return false;
    
    // check east / west edges
    bool __edgeLeft = false;
    bool __edgeRight = false;
    if (GetTile(x - 1, y) == __tile && GetTile(x - 1, y - 1) != __tile)
      __edgeLeft = true;
    if (GetTile(x + 1, y) == __tile && GetTile(x + 1, y - 1) != __tile)
      __edgeRight = true;
    
    if (__edgeLeft && __edgeRight)
      __type = Tile.Type.TOP_CENTER;
    else if (__edgeLeft)
      __type = Tile.Type.TOP_RIGHT;
    else if (__edgeRight)
      __type = Tile.Type.TOP_LEFT;
    else
      __type = Tile.Type.TOP_CENTER;
    
    return true;
  }
  
  int VerticalTileType(int x, int y)
  {
    return 0;
  }
  
  FillType DetermineFillTileType(int x, int y)
  {
    return FillType.CENTER;
  }
  
  /// <summary>
  /// Cell at (x, y) or, when covered, its owner cell; null off the grid. The same object comes back
  /// for an owner and its covered cells, so callers compare references to spot the owner.
  /// </summary>
  Cell ResolveCell(int __x, int __y)
  {
    if (__x < 0 || __x >= _gridWidth || __y < 0 || __y >= _gridHeight)
      return null;
    
    int __index = _grid[__x + __y * _gridWidth].extended;
    if (__index >= 0)
      return _grid[__index];
    
    return _grid[__x + __y * _gridWidth];
  }
  
  /// <summary>
  /// Index form of ResolveCell; -1 off the grid.
  /// </summary>
  int ResolveCellIndex(int __x, int __y)
  {
    if (__x < 0 || __x >= _gridWidth || __y < 0 || __y >= _gridHeight)
      return -1;
    
    int __index = _grid[__x + __y * _gridWidth].extended;
    if (__index >= 0)
      return __index;
    
    return __x + __y * _gridWidth;
  }
  
  bool IsTopLeftEdge(int __x, int __y)
  {
    if (__x < 0 || __x >= _gridWidth || __y < 0 || __y >= _gridHeight)
      return false;
    
    return false;
  }
  
  /// <summary>
  /// True when the resolved cell is one of the four SLOPE types.
  /// </summary>
  bool IsSlope(int __x, int __y)
  {
    if (__x < 0 || __x >= _gridWidth || __y < 0 || __y >= _gridHeight)
      return false;
    
    Cell __c = ResolveCell(__x, __y);
    if (__c.fillType == FillType.NONE)
      return false;
      
    if (__c.fillType == FillType.SLOPE_STEEP_UP ||
      __c.fillType == FillType.SLOPE_UP ||
      __c.fillType == FillType.SLOPE_DOWN ||
      __c.fillType == FillType.SLOPE_STEEP_DOWN)
    {
      
      return true;
    }
    
    return false;
  }
  
  /// <summary>
  /// True when the cell's right side is an open edge. The cell must be CENTER or a type whose right
  /// side is full height, and the cell to its right must be empty or a type open on its left. A
  /// cell in the last column never has a right edge, and the two cells of one two-cell slope never
  /// form an edge between them.
  /// </summary>
  bool IsRightEdge(int __x, int __y)
  {
    if (__x < 0 || __x >= _gridWidth || __y < 0 || __y >= _gridHeight)
      return false;
    
    int __x2 = __x + 1;
    if (__x2 >= _gridWidth)
      return false;
    
    Cell __righta = ResolveCell(__x2, __y);
    if (
      __righta.fillType != FillType.NONE &&
      __righta.fillType != FillType.SLOPE_STEEP_UP && 
      __righta.fillType != FillType.SLOPE_UP && 
      __righta.fillType != FillType.CEIL_DOWN && 
      __righta.fillType != FillType.CEIL_STEEP_DOWN
    )
      return false;
    
    Cell __c = ResolveCell(__x, __y);
    
    if (__c == __righta)
      return false;
    
    if (__c.fillType == FillType.NONE)
      return false;
    
    if (__c.fillType == FillType.CENTER ||
      __c.fillType == FillType.SLOPE_STEEP_UP ||
      __c.fillType == FillType.SLOPE_UP ||
      __c.fillType == FillType.CEIL_DOWN ||
      __c.fillType == FillType.CEIL_STEEP_DOWN)
    {
      
      return true;
    }
    
    return false;
  }
  
  /// <summary>
  /// Mirror of IsRightEdge for the left side; the first column never has a left edge.
  /// </summary>
  bool IsLeftEdge(int __x, int __y)
  {
    if (__x < 0 || __x >= _gridWidth || __y < 0 || __y >= _gridHeight)
      return false;
    
    int __x2 = __x - 1;
    if (__x2 < 0)
      return false;
    
    Cell __lefta = ResolveCell(__x2, __y);
    if (
      __lefta.fillType != FillType.NONE &&
      __lefta.fillType != FillType.SLOPE_STEEP_DOWN &&
      __lefta.fillType != FillType.SLOPE_DOWN &&
      __lefta.fillType != FillType.CEIL_UP &&
      __lefta.fillType != FillType.CEIL_STEEP_UP
    )
      return false;
    
    Cell __c = ResolveCell(__x, __y);
    
    if (__c == __lefta)
      return false;
    
    if (!__c.filled)
      return false;
    
    if (__c.fillType == FillType.CENTER ||
      __c.fillType == FillType.SLOPE_STEEP_DOWN ||
      __c.fillType == FillType.SLOPE_DOWN ||
      __c.fillType == FillType.CEIL_UP ||
      __c.fillType == FillType.CEIL_STEEP_UP)
    {
      return true;
    }
    
    return false;
  }
  
  /// <summary>
  /// A flat top edge, or any SLOPE type regardless of neighbours.
  /// </summary>
  bool IsTopEdge(int __x, int __y)
  {
    if (__x < 0 || __x >= _gridWidth || __y < 0 || __y >= _gridHeight)
      return false;
    
    if (IsTopFlatEdge(__x, __y))
      return true;
    
    Cell __c = ResolveCell(__x, __y);
    
    if (!__c.filled)
      return false;
    
    if (__c.fillType == FillType.SLOPE_DOWN ||
      __c.fillType == FillType.SLOPE_STEEP_DOWN ||
      __c.fillType == FillType.SLOPE_UP ||
      __c.fillType == FillType.SLOPE_STEEP_UP)
    {
      return true;
    }
    
    return false;
  }
  
  /// <summary>
  /// True for a CENTER or ceiling cell whose upper neighbour (y - 1) is empty or a ceiling type.
  /// Row 0 never qualifies, because it has no row above.
  /// </summary>
  bool IsTopFlatEdge(int __x, int __y)
  {
    if (__x < 0 || __x >= _gridWidth || __y < 0 || __y >= _gridHeight)
      return false;
    
    int __y2 = __y - 1;
    if (__y2 < 0 || __y2 >= _gridHeight)
      return false;

    Cell __c = ResolveCell(__x, __y);
    if (!__c.filled)
      return false;
    
    if (__c.fillType != FillType.CENTER &&
      __c.fillType != FillType.CEIL_UP &&
      __c.fillType != FillType.CEIL_STEEP_UP &&
      __c.fillType != FillType.CEIL_DOWN &&
      __c.fillType != FillType.CEIL_STEEP_DOWN)
      return false;
    
    Cell __cu = ResolveCell(__x, __y2);
    if (!__cu.filled)
      return true;
    
    if (__cu.fillType == FillType.CEIL_DOWN ||
      __cu.fillType == FillType.CEIL_STEEP_DOWN ||
      __cu.fillType == FillType.CEIL_UP ||
      __cu.fillType == FillType.CEIL_STEEP_UP)
    {
      return true;
    }
    
    return false;
  }
  
  /// <summary>
  /// True for a CENTER or slope cell whose lower neighbour (y + 1) is empty or a slope type. The
  /// last row never qualifies.
  /// </summary>
  bool IsBottomFlatEdge(int __x, int __y)
  {
    if (__x < 0 || __x >= _gridWidth || __y < 0 || __y >= _gridHeight)
      return false;
    
    int __y2 = __y + 1;
    if (__y2 < 0 || __y2 >= _gridHeight)
      return false;

    Cell __c = ResolveCell(__x, __y);
    if (!__c.filled)
      return false;
    
    if (__c.fillType != FillType.CENTER &&
      __c.fillType != FillType.SLOPE_UP &&
      __c.fillType != FillType.SLOPE_STEEP_UP &&
      __c.fillType != FillType.SLOPE_DOWN &&
      __c.fillType != FillType.SLOPE_STEEP_DOWN)
      return false;
    
    Cell __cd = ResolveCell(__x, __y2);
    if (!__cd.filled)
      return true;
    
    if (__cd.fillType == FillType.SLOPE_DOWN ||
      __cd.fillType == FillType.SLOPE_STEEP_DOWN ||
      __cd.fillType == FillType.SLOPE_UP ||
      __cd.fillType == FillType.SLOPE_STEEP_UP)
    {
      return true;
    }
    
    return false;
  }
  
  /// <summary>
  /// The container is not a child of this layer, so it follows only when this is called.
  /// </summary>
  public void AlignContainer()
  {
    if (_container != null)
    {
      _container.transform.position = transform.position;
    }
  }
  
  /// <summary>
  /// Creates the container on first need and hands it to PlatformLevelContainer.
  /// </summary>
  void BuildContainer()
  {
    if (_container == null)
    {
      _container = new GameObject("TileLayerContainer");
      _container.transform.position = transform.position;
      PlatformLevelContainer.Contain(_container.transform);
    }
  }
  
  /// <summary>
  /// A BoxCollider object at world (x, y, 0). The parent is set before the position, so the given
  /// point is in world space.
  /// </summary>
  GameObject AddCollider(float __x, float __y, GameObject __parent)
  {
    GameObject __g = new GameObject("BoxCollider", typeof(BoxCollider))
    {
      transform = { parent = __parent.transform, position = new Vector3(__x, __y, 0) },
    };
    
    return __g;
  }
  
  /// <summary>
  /// Replaces the layer's colliders with thin boxes: one per vertical run of left or right edges,
  /// one per horizontal run of flat top or bottom edges, and a rotated box per slope or ceiling
  /// owner cell. Grid row j maps to world height _gridHeight - j.
  /// </summary>
  public void BuildColliders()
  {
    GameObject __colliderContainer = new GameObject("Colliders");
    // Per-cell Side bits mark edges already covered by a run, so a run that started higher up is
    // not rebuilt from a cell inside it.
    int[] __sideTraversed = new int[_gridWidth * _gridHeight];
    
    // build sides
    for (int i = 0; i < _gridWidth; i++)
    {
      for (int j = 0; j < _gridHeight; j++)
      {
        Cell __cell = ResolveCell(i, j);
        
        if (!__cell.filled)
          continue;
        
        if ((__sideTraversed[i + j * _gridWidth] & (int)Side.Left) == 0)
        {
          int __y2 = j;
          int __steps = 0;
          // Walks down the column (y growing) while the left edge continues.
          while (__y2 < _gridHeight)
          {
            if (IsLeftEdge(i, __y2))
            {
              __steps++;
              __sideTraversed[i + __y2 * _gridWidth] |= (int)Side.Left;
            }
            else
            {
              break;
            }
            
            __y2++;
          }
          
          if (__steps > 0)
          {
            // A 0.1-wide strip inside the cell's left side. With height 10, j 2 and 3 steps, its
            // centre is at 10 - (2 + 0.1 + 1.5) = 6.4, and it spans 4.9 to 7.9.
            GameObject __side = AddCollider(i + 0.05f, _gridHeight - (j + 0.1f + (__steps * 0.5f)), __colliderContainer);
            __side.transform.localScale = new Vector3(0.1f, __steps, 1);
          }
        }
        
        if ((__sideTraversed[i + j * _gridWidth] & (int)Side.Right) == 0)
        {
          int __y2 = j;
          int __steps = 0;
          while (__y2 < _gridHeight)
          {
            if (IsRightEdge(i, __y2))
            {
              __steps++;
              __sideTraversed[i + __y2 * _gridWidth] |= (int)Side.Right;
            }
            else
            {
              break;
            }
            
            __y2++;
          }
          
          if (__steps > 0)
          {
            GameObject __side = AddCollider(i + 1 - 0.05f, _gridHeight - (j + 0.1f + (__steps * 0.5f)), __colliderContainer);
            __side.transform.localScale = new Vector3(0.1f, __steps, 1);
          }
        }
      }
    }
    
    // build top and bottom edges
    for (int j = 0; j < _gridHeight; j++)
    {
      for (int i = 0; i < _gridWidth; i++)
      {
        Cell __cell = ResolveCell(i, j);
        
        if (!__cell.filled)
          continue;
        
        if ((__sideTraversed[i + j * _gridWidth] & (int)Side.Up) == 0)
        {
          int __x2 = i;
          int __steps = 0;
          while (__x2 < _gridWidth)
          {
            if (IsTopFlatEdge(__x2, j))
            {
              __steps++;
              __sideTraversed[__x2 + j * _gridWidth] |= (int)Side.Up;
            }
            else
            {
              break;
            }
            
            __x2++;
          }
          
          if (__steps > 0)
          {
            // A 0.1-high strip just under the row's top. A 4-cell run starting at i 2 gets centre
            // x 4 and length 4, covering 2 to 6.
            GameObject __side = AddCollider(i + __steps * 0.5f, _gridHeight - (j + 0.05f), __colliderContainer);
            __side.transform.localScale = new Vector3(__steps, 0.1f, 1);
          }
        }
        
        if ((__sideTraversed[i + j * _gridWidth] & (int)Side.Down) == 0)
        {
          int __x2 = i;
          int __steps = 0;
          while (__x2 < _gridWidth)
          {
            if (IsBottomFlatEdge(__x2, j))
            {
              __steps++;
              __sideTraversed[__x2 + j * _gridWidth] |= (int)Side.Down;
            }
            else
            {
              break;
            }
            
            __x2++;
          }
          
          if (__steps > 0)
          {
            // The bottom strip is centred 0.05 below the row's lower boundary at _gridHeight - (j
            // + 1).
            GameObject __side = AddCollider(i + __steps * 0.5f, _gridHeight - (j + 1 + 0.05f), __colliderContainer);
            __side.transform.localScale = new Vector3(__steps, 0.1f, 1);      
          }
        }
        
        // Slope boxes use the unresolved cell: covered cells hold NONE, so only the owner makes
        // one.
        __cell = _grid[i + j * _gridWidth];
        
        if (!__cell.filled)
          continue;
        
        // A 45-degree box crosses one cell diagonally, with length sqrt 2. The shallow slopes rise
        // one over two cells, with length sqrt 5 at about 26.6 degrees.
        float __sqrt2 = Mathf.Sqrt(2);
        float __sqrt5 = Mathf.Sqrt(5);
        // Extra shifts for steep ceilings: cos 45 * 0.1 sideways and (1 - sin 45) * 0.1 down.
        float __relief = Mathf.Cos(45 * Mathf.Deg2Rad) * 0.1f;
        float __stairHeight = (1 - Mathf.Sin(45 * Mathf.Deg2Rad)) * 0.1f;
        
        if (__cell.fillType == FillType.SLOPE_STEEP_DOWN)
        {
          GameObject __g = AddCollider(i + 0.5f, _gridHeight - (j + 0.5f), __colliderContainer);
          __g.transform.localRotation = Quaternion.Euler(0, 0, -45);
          __g.transform.localScale = new Vector3(__sqrt2, 0.1f, 1);
          // Moving back half the thickness along the box's up axis puts its upper face on the line
          // through the anchor point.
          __g.transform.position -= __g.transform.up * __g.transform.localScale.y * 0.5f;
        }
        else if (__cell.fillType == FillType.SLOPE_STEEP_UP)
        {
          GameObject __g = AddCollider(i + 0.5f, _gridHeight - (j + 0.5f), __colliderContainer);
          __g.transform.localRotation = Quaternion.Euler(0, 0, 45);
          __g.transform.localScale = new Vector3(__sqrt2, 0.1f, 1);
          __g.transform.position -= __g.transform.up * __g.transform.localScale.y * 0.5f;
        }
        else if (__cell.fillType == FillType.CEIL_STEEP_UP)
        {
          GameObject __g = AddCollider(i + 0.5f, _gridHeight - (j + 0.5f), __colliderContainer);
          __g.transform.localRotation = Quaternion.Euler(0, 0, 45);
          __g.transform.localScale = new Vector3(__sqrt2, 0.1f, 1);
          __g.transform.position -= __g.transform.up * __g.transform.localScale.y * 0.5f;
          __g.transform.position -= Vector3.right * __relief;
          __g.transform.position += Vector3.down * __stairHeight;
        }
        else if (__cell.fillType == FillType.CEIL_STEEP_DOWN)
        {
          GameObject __g = AddCollider(i + 0.5f, _gridHeight - (j + 0.5f), __colliderContainer);
          __g.transform.localRotation = Quaternion.Euler(0, 0, -45);
          __g.transform.localScale = new Vector3(__sqrt2, 0.1f, 1);
          __g.transform.position -= __g.transform.up * __g.transform.localScale.y * 0.5f;
          __g.transform.position += Vector3.right * __relief;
          __g.transform.position += Vector3.down * __stairHeight;
        }
        else if (__cell.fillType == FillType.SLOPE_DOWN)
        {
          // Shallow slopes and ceilings are anchored at the corner between their two cells: x i +
          // 1 for types that reach right, and x i for types that reach left.
          GameObject __g = AddCollider(i + 1, _gridHeight - (j + 0.5f), __colliderContainer);
          __g.transform.localRotation = Quaternion.Euler(0, 0, -26.58f);
          __g.transform.localScale = new Vector3(__sqrt5, 0.1f, 1);
          __g.transform.position -= __g.transform.up * __g.transform.localScale.y * 0.5f;
        }
        else if (__cell.fillType == FillType.SLOPE_UP)
        {
          GameObject __g = AddCollider(i, _gridHeight - (j + 0.5f), __colliderContainer);
          __g.transform.localRotation = Quaternion.Euler(0, 0, 26.58f);
          __g.transform.localScale = new Vector3(__sqrt5, 0.1f, 1);
          __g.transform.position -= __g.transform.up * __g.transform.localScale.y * 0.5f;
        }
        else if (__cell.fillType == FillType.CEIL_DOWN)
        {
          GameObject __g = AddCollider(i, _gridHeight - (j + 0.5f), __colliderContainer);
          __g.transform.localRotation = Quaternion.Euler(0, 0, -26.58f);
          __g.transform.localScale = new Vector3(__sqrt5, 0.1f, 1);
          __g.transform.position -= __g.transform.up * __g.transform.localScale.y * 0.5f;
        }
        else if (__cell.fillType == FillType.CEIL_UP)
        {
          GameObject __g = AddCollider(i + 1, _gridHeight - (j + 0.5f), __colliderContainer);
          __g.transform.localRotation = Quaternion.Euler(0, 0, 26.58f);
          __g.transform.localScale = new Vector3(__sqrt5, 0.1f, 1);
          __g.transform.position -= __g.transform.up * __g.transform.localScale.y * 0.5f;
        }
      }
    }
    
    BuildContainer();
    
    // The old collider root is destroyed only after the new one is complete.
    if (_colliderContainer != null)
      DestroyImmediate(_colliderContainer);
    _colliderContainer = __colliderContainer;
    
    // Otherwise the colliders stay at the scene root.
    if (hideColliders)
      _colliderContainer.transform.parent = _container.transform;
    
    dirty = false;
  }
  
  /// <summary>
  /// Off-grid cells are ignored, so callers can flag neighbours without checking bounds.
  /// </summary>
  void FlagCell(int __x, int __y, CellFlag __flag)
  {
    if (__x < 0 || __x >= _gridWidth || __y < 0 || __y >= _gridHeight)
      return;
    
    Cell __c = _grid[__x + __y * _gridWidth];
    __c.flags |= __flag;
  }
  
  CellFlag GetFlags(int __x, int __y)
  {
    if (__x < 0 || __x >= _gridWidth || __y < 0 || __y >= _gridHeight)
      return CellFlag.None;
    
    return _grid[__x + __y * _gridWidth].flags;
  }
  
  /// <summary>
  /// Off the grid it returns false, so the corner tests treat off-grid cells as unflagged.
  /// </summary>
  bool HasFlags(int __x, int __y, CellFlag __flag)
  {
    if (__x < 0 || __x >= _gridWidth || __y < 0 || __y >= _gridHeight)
      return false;
    
    return ((_grid[__x + __y * _gridWidth].flags & __flag) != 0);
  }
  
  /// <summary>
  /// Picks one random FILL source rect per fill block. The map is width / scale + width % scale
  /// blocks across, so width 10 with scale 3 gives 3 + 1 = 4. The generator is unseeded, so the
  /// pieces change on each build.
  /// </summary>
  void BuildScaledFillMap()
  {
    _fillMapWidth = _gridWidth / _fillScale + _gridWidth % _fillScale;
    _fillMapHeight = _gridHeight / _fillScale + _gridHeight % _fillScale;
    _fillMap = new Rect[_fillMapWidth * _fillMapHeight];
    
    System.Random __random = new System.Random();
    
    for (int i = 0; i < _fillMap.Length; i++)
    {
      _fillMap[i] = _tile.GetSourceRect(Tile.Type.FILL, __random.Next());
    }
  }
  
  /// <summary>
  /// Returns the part of a block's source rect that falls on cell (x, y). With scale 3 and x 4, the
  /// block is 1 and the cell covers 1/3 to 2/3 of it, giving the middle third of the rect's width.
  /// The y fractions are swapped between yMin and yMax because grid y grows down while UV v grows
  /// up.
  /// </summary>
  Rect GetScaledFillUV(int x, int y)
  {
    int __fx = x / _fillScale;
    int __fy = y / _fillScale;
    
    // Halves that run off the grid take the piece at the fill map's edge.
    Rect __r = _fillMap[Mathf.Clamp(__fx, 0, _fillMapWidth - 1) + __fy * _fillMapWidth];
    float __sx = Mathf.InverseLerp(__fx * _fillScale, (__fx + 1) * _fillScale, x);
    float __sy = Mathf.InverseLerp(__fy * _fillScale, (__fy + 1) * _fillScale, y);
    
    float __ex = Mathf.InverseLerp(__fx * _fillScale, (__fx + 1) * _fillScale, x + 1);
    float __ey = Mathf.InverseLerp(__fy * _fillScale, (__fy + 1) * _fillScale, y + 1);
    
    return new Rect()
    {
      xMin = Mathf.Lerp(__r.xMin, __r.xMax, __sx),
      xMax = Mathf.Lerp(__r.xMin, __r.xMax, __ex),
      yMin = Mathf.Lerp(__r.yMin, __r.yMax, __ey),
      yMax = Mathf.Lerp(__r.yMin, __r.yMax, __sy),
    };
  }
  
  /// <summary>
  /// Rebuilds all render geometry from the grid. It recomputes corner flags, finds the islands and
  /// discards old batches. Each batch region then gets an opaque fill mesh, and each island a
  /// translucent mesh of edges and corner pieces at the tile set's decoration depth.
  /// </summary>
  [TileSetUpdateCallback]
  public void BuildMesh()
  {
    BuildContainer();
    Transform __batchParent = _container.transform;

    // Build flags
    for (int j = 0; j < _gridHeight; j++)
    {
      for (int i = 0; i < _gridWidth; i++)
      {
        // Flags are reset here because every pass below only adds bits.
        _grid[i + j * _gridWidth].flags = CellFlag.None;
      }
    }
    
    for (int j = 0; j < _gridHeight; j++)
    {
      for (int i = 0; i < _gridWidth; i++)
      {
        Cell __c = ResolveCell(i, j);
        Cell __refCell = _grid[i + j * _gridWidth];
        
        if (!__c.filled)
          continue;
        
        // Corner flags mark where top edges start and end, including points on neighbouring cells
        // that slopes meet. The relief passes later compare the flags of adjacent cells to place
        // corner pieces.
        if (__c.fillType == FillType.SLOPE_STEEP_UP)
        {
          FlagCell(i, j + 1, CellFlag.TopLeftCorner);
          FlagCell(i, j, CellFlag.TopRightCorner);
        }
        else if (__c.fillType == FillType.SLOPE_UP)
        {
          // Only the owner of a two-cell slope sets flags, so the covered half does not flag a
          // second time.
          if (__c == __refCell)
          {
            FlagCell(i - 1, j + 1, CellFlag.TopLeftCorner);
            FlagCell(i, j, CellFlag.TopRightCorner);
          }
        }
        else if (__c.fillType == FillType.SLOPE_STEEP_DOWN)
        {
          FlagCell(i, j, CellFlag.TopLeftCorner);
          FlagCell(i, j + 1, CellFlag.TopRightCorner);
        }
        else if (__c.fillType == FillType.SLOPE_DOWN)
        {
          if (__c == __refCell)
          {
            FlagCell(i, j, CellFlag.TopLeftCorner);
            FlagCell(i + 1, j + 1, CellFlag.TopRightCorner);
          }
        }
        else if (IsTopFlatEdge(i, j))
        {
          FlagCell(i, j, CellFlag.TopLeftCorner);
          FlagCell(i, j, CellFlag.TopRightCorner);
        }
        
        
        if (__c.fillType == FillType.CEIL_STEEP_UP)
        {
          FlagCell(i, j - 1, CellFlag.BottomRightCorner);
          FlagCell(i, j, CellFlag.BottomLeftCorner);
        }
        else if (__c.fillType == FillType.CEIL_UP)
        {
          // A covered half skips the rest of this iteration, which holds nothing after this chain.
          if (__c != __refCell)
            continue;
          FlagCell(i + 1, j - 1, CellFlag.BottomRightCorner);
          FlagCell(i, j, CellFlag.BottomLeftCorner);
        }
        else if (__c.fillType == FillType.CEIL_STEEP_DOWN)
        {
          FlagCell(i, j - 1, CellFlag.BottomLeftCorner);
          FlagCell(i, j, CellFlag.BottomRightCorner);
        }
        else if (__c.fillType == FillType.CEIL_DOWN)
        {
          if (__c != __refCell)
            continue;
          
          FlagCell(i - 1, j - 1, CellFlag.BottomLeftCorner);
          FlagCell(i, j, CellFlag.BottomRightCorner);
        }
        else if (IsBottomFlatEdge(i, j))
        {
          FlagCell(i, j, CellFlag.BottomLeftCorner);
          FlagCell(i, j, CellFlag.BottomRightCorner);
        }
      }
    }
    
    _didShowError = false;

    List<List<int>> __islands = BuildMeshIslands();
    
    CleanupBatches();
    
    List<Batch> __batches = new List<Batch>();
    
    // Ceiling division: width 12 with batches of 5 gives 3 columns covering 0-4, 5-9 and 10-11.
    int __batchColumns = (_gridWidth + _batchSize - 1) / _batchSize;
    int __batchRows = (_gridHeight + _batchSize - 1) / _batchSize;
    
    // Build fill map.
    BuildScaledFillMap();
    
    for (int j = 0; j < __batchRows; j++)
    {
      for (int i = 0; i < __batchColumns; i++)
      {
        int __sx = i * _batchSize;
        int __sy = j * _batchSize;
        
        int __ex = Mathf.Min(__sx + _batchSize, _gridWidth);
        int __ey = Mathf.Min(__sy + _batchSize, _gridHeight);
        
        Batch __b = new Batch();
        
        MeshProxy __p = new MeshProxy();
        
        for (int b = __sy; b < __ey; b++)
        {
          for (int a = __sx; a < __ex; a++)
          {
            // Unresolved cell: covered cells hold NONE and match no case below; their owner draws
            // into them.
            Cell __cell = _grid[a + b * _gridWidth];
            
            if (!__cell.filled)
              continue;
            
            // Quad corners run top-left, bottom-left, bottom-right, top-right in mesh space, where
            // row b spans heights _gridHeight - b down to _gridHeight - (b + 1).
            if (__cell.fillType == FillType.CENTER)
            {
              // build default tile
              __p.AddQuad(new Vector2(a, _gridHeight - b), new Vector2(a, _gridHeight - (b + 1)),
                new Vector2(a + 1, _gridHeight - (b + 1)), new Vector2(a + 1, _gridHeight - b),
                GetScaledFillUV(a, b));
              
              continue;
            }
            
            if (__cell.fillType == FillType.SLOPE_STEEP_UP)
            {
              Rect __uv = GetScaledFillUV(a, b);
              __p.AddTriangle(new Vector2(a, _gridHeight - (b + 1)), new Vector2(a + 1, _gridHeight - (b + 1)),
                new Vector2(a + 1, _gridHeight - b),  new Vector2(__uv.xMin, __uv.yMin), new Vector2(__uv.xMax, __uv.yMin),
                new Vector2(__uv.xMax, __uv.yMax));
              
              continue;
            }
            
            // A shallow slope draws a triangle in the cell it covers (a - 1), rising to half
            // height, then a quad from half to full height in its own cell. The UVs use the
            // half-height point of each cell's rect to match.
            if (__cell.fillType == FillType.SLOPE_UP)
            {
              Rect __uv;
              __uv = GetScaledFillUV(a - 1, b);
              
              __p.AddTriangle(new Vector2(a - 1, _gridHeight - (b + 1)), new Vector2(a, _gridHeight - (b + 1)),
                new Vector2(a, _gridHeight - (b + 0.5f)), new Vector2(__uv.xMin, __uv.yMin), new Vector2(__uv.xMax, __uv.yMin),
                new Vector2(__uv.xMax, (__uv.yMax + __uv.yMin) * 0.5f));
              
              __uv = GetScaledFillUV(a, b);
              
              __p.AddQuad(new Vector2(a, _gridHeight - (b + 0.5f)), new Vector2(a, _gridHeight - (b + 1)),
                new Vector2(a + 1, _gridHeight - (b + 1)), new Vector2(a + 1, _gridHeight - b),
                new Vector2(__uv.xMin, (__uv.yMax + __uv.yMin) * 0.5f), new Vector2(__uv.xMin, __uv.yMin), new Vector2(__uv.xMax, __uv.yMin),
                new Vector2(__uv.xMax, __uv.yMax));
              
              continue;
            }
            
            if (__cell.fillType == FillType.SLOPE_STEEP_DOWN)
            {
              Rect __uv = GetScaledFillUV(a, b);
              
              __p.AddTriangle(new Vector2(a, _gridHeight - b), new Vector2(a, _gridHeight - (b + 1)),
                new Vector2(a + 1, _gridHeight - (b + 1)), new Vector2(__uv.xMin, __uv.yMax), new Vector2(__uv.xMin, __uv.yMin),
                new Vector2(__uv.xMax, __uv.yMin));
              
              continue;
            }
            
            // Mirror of SLOPE_UP, reaching right into a + 1.
            if (__cell.fillType == FillType.SLOPE_DOWN)
            {
              Rect __uv;
              __uv = GetScaledFillUV(a + 1, b);
              
              __p.AddTriangle(new Vector2(a + 1, _gridHeight - (b + 0.5f)), new Vector2(a + 1, _gridHeight - (b + 1)),
                new Vector2(a + 2, _gridHeight - (b + 1)), new Vector2(__uv.xMin, (__uv.yMax + __uv.yMin) * 0.5f), new Vector2(__uv.xMin, __uv.yMin),
                new Vector2(__uv.xMax, __uv.yMin));
              
              __uv = GetScaledFillUV(a, b);
              
              __p.AddQuad(new Vector2(a, _gridHeight - (b + 1)), new Vector2(a + 1, _gridHeight - (b + 1)),
                new Vector2(a + 1, _gridHeight - (b + 0.5f)), new Vector2(a, _gridHeight - b),
                new Vector2(__uv.xMin, __uv.yMin), new Vector2(__uv.xMax, __uv.yMin), new Vector2(__uv.xMax, (__uv.yMax + __uv.yMin) * 0.5f), new Vector2(__uv.xMin, __uv.yMax));
              
              continue;
            }
            
            // Ceilings hang from the top of the row: the same shapes as the slopes, flipped.
            if (__cell.fillType == FillType.CEIL_DOWN)
            {
              Rect __uv;
              __uv = GetScaledFillUV(a - 1, b);
              
              __p.AddTriangle(new Vector2(a - 1, _gridHeight - b), new Vector2(a, _gridHeight - (b + 0.5f)),
                new Vector2(a, _gridHeight - b), new Vector2(__uv.xMin, __uv.yMax), new Vector2(__uv.xMax, (__uv.yMax + __uv.yMin) * 0.5f),
                new Vector2(__uv.xMax, __uv.yMax));

              __uv = GetScaledFillUV(a, b);
              
              __p.AddQuad(new Vector2(a, _gridHeight - b), new Vector2(a, _gridHeight - (b + 0.5f)),
                new Vector2(a + 1, _gridHeight - (b + 1)), new Vector2(a + 1, _gridHeight - b),
                new Vector2(__uv.xMin, __uv.yMax), new Vector2(__uv.xMin, (__uv.yMax + __uv.yMin) * 0.5f), new Vector2(__uv.xMax, __uv.yMin),
                new Vector2(__uv.xMax, __uv.yMax));
              
              continue;
            }
            
            if (__cell.fillType == FillType.CEIL_STEEP_DOWN)
            {
              Rect __uv = GetScaledFillUV(a, b);
              
              __p.AddTriangle(new Vector2(a, _gridHeight - b), new Vector2(a + 1, _gridHeight - (b + 1)),
                new Vector2(a + 1, _gridHeight - b), new Vector2(__uv.xMin, __uv.yMax), new Vector2(__uv.xMax, __uv.yMin),
                new Vector2(__uv.xMax, __uv.yMax));
              
              continue;
            }
            
            if (__cell.fillType == FillType.CEIL_UP)
            {
              Rect __uv;
              __uv = GetScaledFillUV(a, b);
              
              __p.AddQuad(new Vector2(a, _gridHeight - b), new Vector2(a, _gridHeight - (b + 1)),
                new Vector2(a + 1, _gridHeight - (b + 0.5f)), new Vector2(a + 1, _gridHeight - b),
                new Vector2(__uv.xMin, __uv.yMax), new Vector2(__uv.xMin, __uv.yMin), new Vector2(__uv.xMax, (__uv.yMax + __uv.yMin) * 0.5f),
                new Vector2(__uv.xMax, __uv.yMax));
              
              __uv = GetScaledFillUV(a + 1, b);
              __p.AddTriangle(new Vector2(a + 1, _gridHeight - b), new Vector2(a + 1, _gridHeight - (b + 0.5f)),
                new Vector2(a + 2, _gridHeight - b), new Vector2(__uv.xMin, __uv.yMax), new Vector2(__uv.xMin, (__uv.yMax + __uv.yMin) * 0.5f),
                new Vector2(__uv.xMax, __uv.yMax));
              continue;
            }
            
            if (__cell.fillType == FillType.CEIL_STEEP_UP)
            {
              Rect __uv = GetScaledFillUV(a, b);
              
              __p.AddTriangle(new Vector2(a, _gridHeight - b), new Vector2(a, _gridHeight - (b + 1)),
                new Vector2(a + 1, _gridHeight - b), new Vector2(__uv.xMin, __uv.yMax), new Vector2(__uv.xMin, __uv.yMin),
                new Vector2(__uv.xMax, __uv.yMax));
              
              continue;
            }
          }
        }
        
        // Regions with no filled geometry get no batch and no object.
        if (__p.triangleCount == 0)
          continue;
        
        __b.mesh = __p.BuildMesh(__b.mesh);
        
        if (__b.meshContainer != null)
        {
          DestroyImmediate(__b.meshContainer);
          __b.meshContainer = null;
        }
        
        GameObject __container = new GameObject("TileMesh_" + i + "_" + j);
        
        // With hideFill set, the container is still made, without a renderer.
        if (!hideFill)
        {
          if (__b.mesh != null)
          {
            GameObject __opaqueGeom = new GameObject("Opaque");
            MeshRenderer __renderer = __opaqueGeom.AddComponent<MeshRenderer>();
            __renderer.sharedMaterial = _tile.opaqueMaterial;
            MeshFilter __filter = __opaqueGeom.AddComponent<MeshFilter>();
            __filter.sharedMesh = __b.mesh;
            
            __opaqueGeom.transform.parent = __container.transform;
          }
        }
        
        __container.transform.parent = __batchParent;
        
        __b.meshContainer = __container;
        
        __batches.Add(__b);
      }
    }
    
    
    
    // One translucent batch per island; all its pieces use the tile set's decoration depth as
    // their z offset.
    for (int i = 0; i < __islands.Count; i++)
    {
      List<int> __island = __islands[i];
      
      Batch __b = new Batch();
      
      MeshProxy __p = new MeshProxy();
      __p.zOffset = Tile.decorationDepth;
      // build left side
      for (int j = 0; j < __island.Count; j++)
      {
        int __coord = __island[j];
        int __x = __coord % _gridWidth;
        int __y = __coord / _gridWidth;
        
        if (IsLeftEdge(__x, __y))
        {
          float __x0, __x1, __y0, __y1;
          Rect __uv;
          
          // BuildTileData fills in the quad bounds and UV for the piece type at the given cell and
          // offset; the right side is built at x + 1.
          BuildTileData(Tile.Type.SIDE_LEFT, __x, __y, new Vector2(-0.5f, 0), out __x0, out __x1, out __y0, out __y1, out __uv);
          __p.AddQuad(new Vector2(__x0, _gridHeight - __y0), new Vector2(__x0, _gridHeight - __y1), new Vector2(__x1, _gridHeight - __y1),
            new Vector2(__x1, _gridHeight - __y0), __uv);
        }
        
        if (IsRightEdge(__x, __y))
        {
          float __x0, __x1, __y0, __y1;
          Rect __uv;
          
          BuildTileData(Tile.Type.SIDE_RIGHT, __x + 1, __y, new Vector2(-0.5f, 0), out __x0, out __x1, out __y0, out __y1, out __uv);
          __p.AddQuad(new Vector2(__x0, _gridHeight - __y0), new Vector2(__x0, _gridHeight - __y1), new Vector2(__x1, _gridHeight - __y1),
            new Vector2(__x1, _gridHeight - __y0), __uv);
        }
      }
      
      // build bottom edges
      for (int j = 0; j < __island.Count; j++)
      {
        int __coord = __island[j];
        int __x = __coord % _gridWidth;
        int __y = __coord / _gridWidth;
        Cell __cell = ResolveCell(__x, __y);
        Cell __refCell = _grid[__x + __y * _gridWidth];
        
        if (!__cell.filled)
          continue;
        
        float __x0, __x1, __y0, __y1;
        Rect __uv;
        Vector2 __offset = new Vector2(0, -0.5f);
        BuildTileData(Tile.Type.BOTTOM_CENTER, __x, __y, __offset, out __x0, out __x1, out __y0, out __y1, out __uv);
        
        // Steep ceilings get a quad slanted one unit across the cell; shallow ones slant half a
        // unit per cell over both cells. Covered halves are skipped, so only the owner draws.
        if (__cell.fillType == FillType.CEIL_STEEP_UP)
        {
          __p.AddQuad(new Vector2(__x0, _gridHeight - __y0), new Vector2(__x0, _gridHeight - __y1), new Vector2(__x1, _gridHeight - (__y1 - 1)),
            new Vector2(__x1, _gridHeight - (__y0 - 1)), __uv);
        }
        else if (__cell.fillType == FillType.CEIL_UP)
        {
          if (__cell != __refCell)
            continue;
          __p.AddQuad(new Vector2(__x0, _gridHeight - __y0), new Vector2(__x0, _gridHeight - __y1), new Vector2(__x1, _gridHeight - (__y1 - 0.5f)),
            new Vector2(__x1, _gridHeight - (__y0 - 0.5f)), __uv);
          
          BuildTileData(Tile.Type.BOTTOM_CENTER, __x + 1, __y, __offset, out __x0, out __x1, out __y0, out __y1, out __uv);
          __p.AddQuad(new Vector2(__x0, _gridHeight - (__y0 - 0.5f)), new Vector2(__x0, _gridHeight - (__y1 - 0.5f)), new Vector2(__x1, _gridHeight - (__y1 - 1)),
            new Vector2(__x1, _gridHeight - (__y0 - 1)), __uv);
        }
        else if (__cell.fillType == FillType.CEIL_STEEP_DOWN)
        {
          __p.AddQuad(new Vector2(__x0, _gridHeight - (__y0 - 1)), new Vector2(__x0, _gridHeight - (__y1 - 1)), new Vector2(__x1, _gridHeight - (__y1)),
            new Vector2(__x1, _gridHeight - (__y0)), __uv);
        }
        else if (__cell.fillType == FillType.CEIL_DOWN)
        {
          if (__cell != __refCell)
            continue;
          
          __p.AddQuad(new Vector2(__x0, _gridHeight - (__y0 - 0.5f)), new Vector2(__x0, _gridHeight - (__y1 - 0.5f)), new Vector2(__x1, _gridHeight - (__y1)),
            new Vector2(__x1, _gridHeight - (__y0)), __uv);
          
          BuildTileData(Tile.Type.BOTTOM_CENTER, __x - 1, __y, __offset, out __x0, out __x1, out __y0, out __y1, out __uv);
          __p.AddQuad(new Vector2(__x0, _gridHeight - (__y0 - 1)), new Vector2(__x0, _gridHeight - (__y1 - 1)), new Vector2(__x1, _gridHeight - (__y1 - 0.5f)),
            new Vector2(__x1, _gridHeight - (__y0 - 0.5f)), __uv);
        }
        else if (IsBottomFlatEdge(__x, __y))
        {
          __p.AddQuad(new Vector2(__x0, _gridHeight - __y0), new Vector2(__x0, _gridHeight - __y1), new Vector2(__x1, _gridHeight - __y1),
            new Vector2(__x1, _gridHeight - __y0), __uv);
        }
      }
      
      
      
      
      
      
      
      
      // build bottom inner corner relief
      for (int j = 0; j < __island.Count; j ++)
      {
        int __coord = __island[j];
        int __x = __coord % _gridWidth;
        int __y = __coord / _gridWidth;
        // Shifts to the left neighbour. A bottom-left corner piece goes where a cell has
        // BottomLeftCorner but its left neighbour lacks BottomRightCorner, which is where a bottom
        // edge begins.
        __x--;
        
        if (!HasFlags(__x, __y, CellFlag.BottomRightCorner) && HasFlags(__x + 1, __y, CellFlag.BottomLeftCorner))
        {
          float __x0, __x1, __y0, __y1;
          Rect __uv;
          BuildTileData(Tile.Type.BOTTOM_LEFT, __x + 1, __y, new Vector2(-0.5f, -0.5f), out __x0, out __x1, out __y0, out __y1, out __uv);
          __p.AddQuad(new Vector2(__x0, _gridHeight - __y0), new Vector2(__x0, _gridHeight - __y1), new Vector2(__x1, _gridHeight - __y1),
            new Vector2(__x1, _gridHeight - __y0), __uv);
        }
      }
      
      for (int j = 0; j < __island.Count; j ++)
      {
        int __coord = __island[j];
        int __x = __coord % _gridWidth;
        int __y = __coord / _gridWidth;
        // Mirror for the end of a bottom edge.
        __x++;
        
        if (!HasFlags(__x, __y, CellFlag.BottomLeftCorner) && HasFlags(__x - 1, __y, CellFlag.BottomRightCorner))
        {
          float __x0, __x1, __y0, __y1;
          Rect __uv;
          BuildTileData(Tile.Type.BOTTOM_RIGHT, __x, __y, new Vector2(-0.5f, -0.5f), out __x0, out __x1, out __y0, out __y1, out __uv);
          __p.AddQuad(new Vector2(__x0, _gridHeight - __y0), new Vector2(__x0, _gridHeight - __y1), new Vector2(__x1, _gridHeight - __y1),
            new Vector2(__x1, _gridHeight - __y0), __uv);
        }
      }
      
      // build top edges
      for (int j = 0; j < __island.Count; j++)
      {
        int __coord = __island[j];
        int __x = __coord % _gridWidth;
        int __y = __coord / _gridWidth;
        
        Cell __cell = ResolveCell(__x, __y);
        Cell __refCell = _grid[__x + __y * _gridWidth];
        
        if (!__cell.filled)
          continue;
        
        float __x0, __x1, __y0, __y1;
        Rect __uv;
        Vector2 __offset = new Vector2(0, -0.5f);
        BuildTileData(Tile.Type.TOP_CENTER, __x, __y, __offset, out __x0, out __x1, out __y0, out __y1, out __uv);
        // Top pieces are lifted one unit, so they sit on top of the row rather than inside it.
        __y1--;
        __y0--;
        
        if (__cell.fillType == FillType.SLOPE_STEEP_UP)
        {
          __p.AddQuad(new Vector2(__x0, _gridHeight - (__y0 + 1)), new Vector2(__x0, _gridHeight - (__y1 + 1)), new Vector2(__x1, _gridHeight - (__y1)),
            new Vector2(__x1, _gridHeight - (__y0)), __uv);
        }
        else if (__cell.fillType == FillType.SLOPE_UP)
        {
          if (__cell != __refCell)
            continue;
          
          __p.AddQuad(new Vector2(__x0, _gridHeight - (__y0 + 0.5f)), new Vector2(__x0, _gridHeight - (__y1 + 0.5f)), new Vector2(__x1, _gridHeight - (__y1)),
            new Vector2(__x1, _gridHeight - (__y0)), __uv);
          
          BuildTileData(Tile.Type.TOP_CENTER, __x - 1, __y, __offset, out __x0, out __x1, out __y0, out __y1, out __uv);
          __y1--;
          __y0--;
          
          __p.AddQuad(new Vector2(__x0, _gridHeight - (__y0 + 1)), new Vector2(__x0, _gridHeight - (__y1 + 1)), new Vector2(__x1, _gridHeight - (__y1 + 0.5f)),
            new Vector2(__x1, _gridHeight - (__y0 + 0.5f)), __uv);
        }
        else if (__cell.fillType == FillType.SLOPE_STEEP_DOWN)
        {
          __p.AddQuad(new Vector2(__x0, _gridHeight - (__y0)), new Vector2(__x0, _gridHeight - (__y1)), new Vector2(__x1, _gridHeight - (__y1 + 1)),
            new Vector2(__x1, _gridHeight - (__y0 + 1)), __uv);
        }
        else if (__cell.fillType == FillType.SLOPE_DOWN)
        {
          if (__cell != __refCell)
            continue;
          __p.AddQuad(new Vector2(__x0, _gridHeight - (__y0)), new Vector2(__x0, _gridHeight - (__y1)), new Vector2(__x1, _gridHeight - (__y1 + 0.5f)),
            new Vector2(__x1, _gridHeight - (__y0 + 0.5f)), __uv);
          
          BuildTileData(Tile.Type.TOP_CENTER, __x + 1, __y, __offset, out __x0, out __x1, out __y0, out __y1, out __uv);
          __y1--;
          __y0--;
          
          __p.AddQuad(new Vector2(__x0, _gridHeight - (__y0 + 0.5f)), new Vector2(__x0, _gridHeight - (__y1 + 0.5f)), new Vector2(__x1, _gridHeight - (__y1 + 1)),
            new Vector2(__x1, _gridHeight - (__y0 + 1)), __uv);
        }
        else if (IsTopFlatEdge(__x, __y))
        {
          __p.AddQuad(new Vector2(__x0, _gridHeight - (__y0)), new Vector2(__x0, _gridHeight - (__y1)), new Vector2(__x1, _gridHeight - (__y1)),
            new Vector2(__x1, _gridHeight - (__y0)), __uv);
        }
      }
      
      // build left inner corner relief
      for (int j = 0; j < __island.Count; j ++)
      {
        int __coord = __island[j];
        int __x = __coord % _gridWidth;
        int __y = __coord / _gridWidth;
        __x--;
        
        
        // Two rows are checked because slope corners are flagged on row j + 1 as well as on j; the
        // piece goes one row up, at __yo - 1.
        for (int i_ = 0; i_ < 2; i_++)
        {
          int __yo = __y + i_;
          if (!HasFlags(__x, __yo, CellFlag.TopRightCorner) && HasFlags(__x + 1, __yo, CellFlag.TopLeftCorner))
          {
            float __x0, __x1, __y0, __y1;
            Rect __uv;
            BuildTileData(Tile.Type.TOP_LEFT, __x + 1, __yo - 1, new Vector2(-0.5f, -0.5f), out __x0, out __x1, out __y0, out __y1, out __uv);
            __p.AddQuad(new Vector2(__x0, _gridHeight - __y0), new Vector2(__x0, _gridHeight - __y1), new Vector2(__x1, _gridHeight - __y1),
              new Vector2(__x1, _gridHeight - __y0), __uv);
          }
        }
      }
      
      // build right inner corner relief
      for (int j = 0; j < __island.Count; j ++)
      {
        int __coord = __island[j];
        int __x = __coord % _gridWidth;
        int __y = __coord / _gridWidth;
        __x++;
        
        for (int i_ = 0; i_ < 2; i_++)
        {
          int __yo = __y + i_;
          if (!HasFlags(__x, __yo, CellFlag.TopLeftCorner) && HasFlags(__x - 1, __yo, CellFlag.TopRightCorner))
          {
            float __x0, __x1, __y0, __y1;
            Rect __uv;
            BuildTileData(Tile.Type.TOP_RIGHT, __x, __yo - 1, new Vector2(-0.5f, -0.5f), out __x0, out __x1, out __y0, out __y1, out __uv);
            __p.AddQuad(new Vector2(__x0, _gridHeight - __y0), new Vector2(__x0, _gridHeight - __y1), new Vector2(__x1, _gridHeight - __y1),
              new Vector2(__x1, _gridHeight - __y0), __uv);
          }
        }
      }
      
      // Islands with no edge pieces get no batch.
      if (__p.triangleCount == 0)
        continue;
      
      __b.translucentMesh = __p.BuildMesh(__b.translucentMesh);
      
      if (__b.meshContainer != null)
      {
        DestroyImmediate(__b.meshContainer);
        __b.meshContainer = null;
      }
      
      GameObject __container = new GameObject("TileMesh_" + i);
      
      if (!hideExterior)
      {
        if (__b.translucentMesh != null)
        {
          GameObject __translucentGeom = new GameObject("Translucent");
          MeshRenderer __renderer = __translucentGeom.AddComponent<MeshRenderer>();
          __renderer.sharedMaterial = _tile.translucentMaterial;
          MeshFilter __filter = __translucentGeom.AddComponent<MeshFilter>();
          __filter.sharedMesh = __b.translucentMesh;
          
          __translucentGeom.transform.parent = __container.transform;
        }
      }
      
      __container.transform.parent = __batchParent;
      
      __b.meshContainer = __container;
      
      __batches.Add(__b);
    }
    
    // Replaces the batch array: fill batches first, then island batches.
    _batches = __batches.ToArray();
  }
  
  /// <summary>
  /// Returns the live array, not a copy; changes made through it skip dirty and mesh rebuilding.
  /// </summary>
  public Cell[] GetCells()
  {
    return _grid;
  }
  
  /// <summary>
  /// Removes the batches and the container first, since neither is under this object.
  /// </summary>
  public void Destroy()
  {
    CleanupBatches();
    
    if (_container != null)
      DestroyImmediate(_container);
    DestroyImmediate(gameObject);
  }
  
  /// <summary>
  /// At runtime, spawns each cell's item prefab at the cell's centre: x i + 0.5 and y gridHeight -
  /// 1 - j + 0.5, so with height 10, row 0 is at 9.5. Only z is taken from the layer's position.
  /// Cells with an out-of-range index or no prefab are skipped.
  /// </summary>
  protected void Awake()
  {
    GameObject __itemContainer = new GameObject("Items");
    for (int j = 0; j < _gridHeight; j++)
    {
      for (int i = 0; i < _gridWidth; i++)
      {
        Cell __c = _grid[i + j * _gridWidth];
        if (__c.itemIndex < 0 || __c.itemIndex >= items.Count)
          continue;
        
        if (items[__c.itemIndex] == null || items[__c.itemIndex].prefab == null)
          continue;
        
        Vector3 __position = new Vector3(i + 0.5f, gridHeight - 1 - j + 0.5f, transform.position.z);
        GameObject __item = Instantiate(items[__c.itemIndex].prefab, __position, items[__c.itemIndex].prefab.transform.rotation) as GameObject;
        __item.transform.parent = __itemContainer.transform;
      }
    }
  }
  
  /// <summary>
  /// Inserts empty columns after column __x. Resize adds them on the right. Columns beyond __x +
  /// __columns then take the contents from __columns to their left, walking right to left so no
  /// source is overwritten before it is read, and the gap is erased. Width 6 with 2 columns at x 1
  /// gives width 8: old columns 2-5 move to 4-7, and columns 2 and 3 end empty.
  /// </summary>
  public void InsertColumns(int __x, int __columns)
  {
    if (__x < 0 || __x >= _gridWidth)
      return;
    
    Resize(_gridWidth + __columns, _gridHeight);
    
    for (int i = _gridWidth - 1; i > __x + __columns; i--)
    {
      for (int j = 0; j < _gridHeight; j++)
      {
        Cell __cOld = _grid[i - __columns + j * _gridWidth];
        Cell __cNew = _grid[i + j * _gridWidth];
        
        // Fill types go through SetTileType so coverage is rebuilt. A cell is erased only when
        // neither side is covered, so cells just claimed by a moved slope are left alone.
        if (__cOld.filled)
        {
          SetTileType(i, j, __cOld.fillType);
        }
        else if (__cOld.extended < 0 && __cNew.extended < 0)
        {
          Erase(i, j);
        }
        
        __cNew.itemIndex = __cOld.itemIndex;
        __cNew.lethal = __cOld.lethal;
      }
    }
    
    for (int i = __x + __columns; i > __x; i--)
    {
      for (int j = 0; j < _gridHeight; j++)
      {
        Erase(i, j);
        Cell __cNew = _grid[i + j * _gridWidth];
        __cNew.itemIndex = -1;
        __cNew.lethal = false;
      }
    }
    
    dirty = true;
  }
  
  /// <summary>
  /// Shifts the columns right of __x one step to the left, working left to right, then Resize drops
  /// the last column.
  /// </summary>
  public void DeleteColumn(int __x)
  {
    if (__x < 0 || __x >= _gridWidth)
      return;
    
    for (int i = __x; i < _gridWidth - 1; i++)
    {
      for (int j = 0; j < _gridHeight; j++)
      {
        Cell __cOld = _grid[i + 1 + j * _gridWidth];
        Cell __cNew = _grid[i + j * _gridWidth];
        
        if (__cOld.filled)
        {
          SetTileType(i, j, __cOld.fillType);
        }
        else if (__cOld.extended < 0 && __cNew.extended < 0)
        {
          Erase(i, j);
        }
        
        __cNew.itemIndex = __cOld.itemIndex;
        __cNew.lethal = __cOld.lethal;
      }
    }
    
    Resize(_gridWidth - 1, _gridHeight);
    
    dirty = true;
  }
  
  /// <summary>
  /// Shifts the rows above __y (lower indices) down by one, walking upward so each source is read
  /// before it is overwritten, then Resize removes a row. Since Resize keeps the bottom aligned,
  /// the dropped row is row 0, whose content already sits in row 1.
  /// </summary>
  public void DeleteRow(int __y)
  {
    if (__y < 0 || __y >= _gridHeight)
      return;
    
    for (int j = __y; j > 0; j--)
    {
      for (int i = 0; i < _gridWidth; i++)
      {
        Cell __cOld = _grid[i + (j - 1) * _gridWidth];
        Cell __cNew = _grid[i + j * _gridWidth];
        
        if (__cOld.filled)
        {
          SetTileType(i, j, __cOld.fillType);
        }
        else if (__cOld.extended < 0 && __cNew.extended < 0)
        {
          Erase(i, j);
        }
        
        __cNew.itemIndex = __cOld.itemIndex;
        __cNew.lethal = __cOld.lethal;
      }
    }
    
    Resize(_gridWidth, _gridHeight - 1);
    
    dirty = true;
  }
  
  /// <summary>
  /// Inserts empty rows at __y; -1 is accepted. Resize adds the rows at the top, pushing everything
  /// down by __rows, so rows above __y are copied back up from __rows below and the new gap is
  /// erased. Height 5 with 2 rows at y 2: old rows 0 and 1 stay, rows 2 and 3 are empty, and old
  /// rows 2-4 end at 4-6.
  /// </summary>
  public void InsertRows(int __y, int __rows)
  {
    if (__y < -1 || __y >= _gridHeight)
      return;
    
    Resize(_gridWidth, _gridHeight + __rows);
    
    for (int j = 0; j < __y; j++)
    {
      for (int i = 0; i < _gridWidth; i++)
      {
        Cell __cOld = _grid[i + (j + __rows) * _gridWidth];
        Cell __cNew = _grid[i + j * _gridWidth];
        
        if (__cOld.filled)
        {
          SetTileType(i, j, __cOld.fillType);
        }
        else if (__cOld.extended < 0)
        {
          Erase(i, j);
        }
        
        __cNew.itemIndex = __cOld.itemIndex;
        __cNew.lethal = __cOld.lethal;
      }
    }
    
    for (int j = Mathf.Max(__y, 0); j < __y + __rows; j++)
    {
      for (int i = 0; i < _gridWidth; i++)
      {
        Erase(i, j);
        
        Cell __cNew = _grid[i + j * _gridWidth];
        __cNew.itemIndex = -1;
        __cNew.lethal = false;
      }
    }
    
    dirty = true;
  }
  
  /// <summary>
  /// No bounds check is made here.
  /// </summary>
  int CoordToIndex(int __x, int __y)
  {
    return (__x + __y * _gridWidth);
  }
  
  bool ValidCoord(int __x, int __y)
  {
    if (__x < 0 || __x >= _gridWidth || __y < 0 || __y >= _gridHeight)
      return false;
    
    return true;
  }
  
  /// <summary>
  /// Orders island cells by column or row so the cell furthest in the move direction comes first:
  /// Right and Down reverse the ascending order. Cells in the same column or row keep no set order.
  /// </summary>
  void SortCoordinates(List<int> __coords, Direction __dir)
  {
    if (__dir == Direction.Left || __dir == Direction.Right)
    {
      __coords.Sort((p0, p1) =>
      {
        int __x0 = p0 % _gridWidth;
        int __x1 = p1 % _gridWidth;
        if (__x0 == __x1)
          return 0;
        if (__x0 > __x1)
          return 1;
        
        return -1;
      });
      
      if (__dir == Direction.Right) // reverse order
        __coords.Reverse();
    }
    else
    {
      __coords.Sort((p0, p1) =>
      {
        int __y0 = p0 / _gridWidth;
        int __y1 = p1 / _gridWidth;
        if (__y0 == __y1)
          return 0;
        if (__y0 > __y1)
          return 1;
        
        return -1;
      });
      
      if (__dir == Direction.Down) // reverse order
        __coords.Reverse();
    }
  }
  
  /// <summary>
  /// Moves the filled region containing (x, y) one cell in a direction. A 4-way flood fill gathers
  /// every cell whose resolved cell is filled, covered cells included. After sorting, only the
  /// leading cell is tested against the border. Each cell's data then moves one step, with its
  /// extended link shifted by the same step, and its old slot gets a fresh Cell before the mesh is
  /// rebuilt.
  /// </summary>
  public void MoveIsland(int __x, int __y, Direction __dir)
  {
    List<int> __island = null;

    if (!ValidCoord(__x, __y))
      return;
    
    Cell __cell = ResolveCell(__x, __y);
    if (!__cell.filled)
      return;
    
    __island = new List<int>();

    List<int> __traversalQueue = new List<int>();
    __traversalQueue.Add(__x + __y * _gridWidth);

    // flood fill to whole island
    while (__traversalQueue.Count > 0)
    {
      // The list is used as a stack, taking the last entry.
      int __tileCoord = __traversalQueue[__traversalQueue.Count - 1];
      __traversalQueue.RemoveAt(__traversalQueue.Count - 1);
      
      __island.Add(__tileCoord);
      
      int __cx = __tileCoord % _gridWidth;
      int __cy = __tileCoord / _gridWidth;
      
      int __uid = CoordToIndex(__cx, __cy - 1);
      int __lid = CoordToIndex(__cx - 1, __cy);
      int __rid = CoordToIndex(__cx + 1, __cy);
      int __did = CoordToIndex(__cx, __cy + 1);
      
      Cell __uc = ResolveCell(__cx, __cy - 1);
      Cell __lc = ResolveCell(__cx - 1, __cy);
      Cell __rc = ResolveCell(__cx + 1, __cy);
      Cell __dc = ResolveCell(__cx, __cy + 1);
      
      if (__uc != null && __uc.filled)
      {
        if (!__island.Contains(__uid) && !__traversalQueue.Contains(__uid))
          __traversalQueue.Add(__uid);
      }
      
      if (__lc != null && __lc.filled)
      {
        if (!__island.Contains(__lid) && !__traversalQueue.Contains(__lid))
          __traversalQueue.Add(__lid);
      }
      
      if (__rc != null && __rc.filled)
      {
        if (!__island.Contains(__rid) && !__traversalQueue.Contains(__rid))
          __traversalQueue.Add(__rid);
      }
      
      if (__dc != null && __dc.filled)
      {
        if (!__island.Contains(__did) && !__traversalQueue.Contains(__did))
          __traversalQueue.Add(__did);
      }
    }

    if (__island.Count > 0)
    {
      SortCoordinates(__island, __dir);
      
      int __fdx = 0;
      int __fdy = 0;
      
      if (__dir == Direction.Left)
      {
        __fdx = -1;
        if (__island[0] % _gridWidth <= 0) // first check if we can move any tiles left
          return;
      }
      else if (__dir == Direction.Right)
      {
        __fdx = 1;
        if (__island[0] % _gridWidth >= _gridWidth - 1) // first check if we can move any tiles right
          return;
      }
      else if (__dir == Direction.Up)
      {
        __fdy = -1;
        if (__island[0] / _gridWidth <= 0) // first check if we can move any tiles up
          return;
      }
      else
      {
        __fdy = 1;
        if (__island[0] / _gridWidth >= _gridHeight - 1) // first check if we can move any tiles down
          return;
      }
      
      // move tiles
      for (int i = 0; i < __island.Count; i++)
      {
        int __t = __island[i];
        int __sx = __t % _gridWidth;
        int __sy = __t / _gridWidth;
        
        int __tx = __sx + __fdx;
        int __ty = __sy + __fdy;
        
        Cell __sc = _grid[__sx + __sy * _gridWidth];
        Cell __dc = _grid[__tx + __ty * _gridWidth];
        
        __dc.fillType = __sc.fillType;
        __dc.flags = __sc.flags;
        __dc.itemIndex = __sc.itemIndex;
        __dc.lethal = __sc.lethal;
        __dc.extended = __sc.extended;
        
        if (__dc.extended >= 0)
        {
          int __ex = __dc.extended % _gridWidth;
          int __ey = __dc.extended / _gridWidth;
          
          __ex += __fdx;
          __ey += __fdy;
          
          __dc.extended = __ex + __ey * _gridWidth;
        }
        
        _grid[__sx + __sy * _gridWidth] = new Cell();
      }
      
      BuildMesh();
      dirty = true;
    }
  }
  
  /// <summary>
  /// Gives the translucent batches a clone of the tile set's translucent material with its render
  /// queue raised by the offset, destroying the previous clone first. PlatformLevel.SortLayers
  /// supplies the offset.
  /// </summary>
  public void SetRenderQueue(int queue)
  {
    if (_renderQueueMaterial != null)
      Destroy(_renderQueueMaterial);
    
    Material __material = _renderQueueMaterial = Instantiate(_tile.translucentMaterial) as Material;
    __material.renderQueue += queue;
    if (_batches != null)
    {
      for (int i = 0; i < _batches.Length; i++)
      {
        Batch __batch = _batches[i];
        // Only island batches have a Translucent child; fill batches return null and are skipped.
        Transform __translucent = __batch.meshContainer.transform.FindChild("Translucent");
        
        if (__translucent != null)
        {
          __translucent.renderer.sharedMaterial = __material;
        }
      }
    }
  }
  
  /// <summary>
  /// Groups filled cells into islands in row order; cells already reached by an earlier island are
  /// skipped.
  /// </summary>
  List<List<int>> BuildMeshIslands()
  {
    int[] __visited = new int[_grid.Length];
    List<List<int>> __islands = new List<List<int>>();
    
    for (int j = 0; j < _gridHeight; j++)
    {
      for (int i = 0; i < _gridWidth; i++)
      {
        int __index = i + j * _gridWidth;
        List<int> __island;
        
        if (__visited[__index] != 0)
          continue;
        
        if (BuildMeshIsland(__visited, i, j, out __island))
          __islands.Add(__island);
      }
    }
    
    return __islands;
  }
  
  /// <summary>
  /// Depth-first walk over the 8 neighbours from (x, y), marking cells in __visitedGrid and
  /// collecting those whose resolved cell is filled. Diagonal contact joins islands, unlike
  /// MoveIsland's 4-way fill. Returns false, with a null list, when the start cell is empty.
  /// </summary>
  bool BuildMeshIsland(int[] __visitedGrid, int __x, int __y, out List<int> __island)
  {
    __island = null;
    
    Cell __cc = ResolveCell(__x, __y);
    if (__cc == null || !__cc.filled)
      return false;
    
    int __start = __x + __y * _gridWidth;
    
    Stack<int> __traverser = new Stack<int>();
    __traverser.Push(__start);
    
    int[] __edgeBuffer = new int[8];
    
    while (__traverser.Count > 0)
    {
      int __tile = __traverser.Pop();
      
      // A cell can be pushed more than once; the visited mark makes later pops do nothing.
      if (__visitedGrid[__tile] > 0)
        continue;
      
      __visitedGrid[__tile]++;
      
      int __sx = __tile % _gridWidth;
      int __sy = __tile / _gridWidth;
      
      int __ri = ResolveCellIndex(__sx, __sy);
      
      if (_grid[__ri].filled)
      {
        if (__island == null)
          __island = new List<int>();
        
        __island.Add(__tile);
      }
      
      int __edgeBufferCount = 0;
      
      if (__sy + 1 < _gridHeight)
        __edgeBuffer[__edgeBufferCount++] = __sx + (__sy + 1) * _gridWidth;
      
      if (__sx + 1 < _gridWidth && __sy + 1 < _gridHeight)
        __edgeBuffer[__edgeBufferCount++] = (__sx + 1) + (__sy + 1) * _gridWidth;
      
      if (__sx + 1 < _gridWidth)
        __edgeBuffer[__edgeBufferCount++] = (__sx + 1) + __sy * _gridWidth;
      
      if (__sx + 1 < _gridWidth && __sy - 1 >= 0)
        __edgeBuffer[__edgeBufferCount++] = (__sx + 1) + (__sy - 1) * _gridWidth;
      
      if (__sy - 1 >= 0)
        __edgeBuffer[__edgeBufferCount++] = __sx + (__sy - 1) * _gridWidth;
      
      if (__sx - 1 >= 0 && __sy - 1 >= 0)
        __edgeBuffer[__edgeBufferCount++] = (__sx - 1) + (__sy - 1) * _gridWidth;
      
      if (__sx - 1 >= 0)
        __edgeBuffer[__edgeBufferCount++] = (__sx - 1) + (__sy) * _gridWidth;
      
      if (__sx - 1 >= 0 && __sy + 1 < _gridHeight)
        __edgeBuffer[__edgeBufferCount++] = (__sx - 1) + (__sy + 1) * _gridWidth;
      
      for (int i = 0; i < __edgeBufferCount; i++)
      {
        int __ox = __edgeBuffer[i];
        int __vx = __ox % _gridWidth;
        int __vy = __ox / _gridWidth;
        
        Cell __cell = ResolveCell(__vx, __vy);
        if (__cell != null && __cell.filled)
          __traverser.Push(__ox);
      }
    }
    
    return (__island != null);
  }
  
  /// <summary>
  /// Removes an item type and fixes cell references: cells using it get -1, and higher indices drop
  /// by one. Removing 2 turns 2 into -1 and 5 into 4.
  /// </summary>
  public void RemoveItemIndex(int __remove)
  {
    if (__remove < 0 || __remove >= items.Count)
      return;
    
    items.RemoveAt(__remove);
    
    for (int i = 0; i < _grid.Length; i++)
    {
      if (_grid[i].itemIndex == __remove)
      {
        _grid[i].itemIndex = -1;
      }
      else if (_grid[i].itemIndex > __remove)
      {
        _grid[i].itemIndex--;
      }
    }
  }
}
