using UnityEngine;

[System.Serializable]
public class Cell
{
    public TileLayer.FillType fillType = TileLayer.FillType.NONE;
    public CellFlag flags = 0;
    public bool lethal = false;
    public int variation = 0;
    public int extended = -1;
    public int itemIndex = -1;

    public bool filled
    {
        get { return fillType != TileLayer.FillType.NONE; }
    }
}

[System.Serializable]
public class Item
{
    public GameObject prefab = null;
    public Color color = new Color( 1.00f, 1.00f, 0.00f, 0.2f );
}

public partial class TileLayer
{
    // The quad of a decoration piece for cell (x, y) in grid units: one cell is 1, y points down,
    // x0 < x1 and y0 (top) < y1 (bottom). Each piece's source image is one cell in size; the quad
    // covers the part of it that was packed (its padding and packed size), moved by __offset (in
    // cells, y up) and by the piece's drawOffset (in source pixels, y up). uv is the packed rect of
    // the piece variation picked by the cell.
    void BuildTileData(Tile.Type __type, int __x, int __y, Vector2 __offset, out float __x0, out float __x1, out float __y0, out float __y1, out Rect __uv)
    {
        // Callers also ask for pieces one step outside the grid; those take the first variation.
        int __variation = 0;
        if (__x >= 0 && __x < _gridWidth && __y >= 0 && __y < _gridHeight)
            __variation = _grid[__x + __y * _gridWidth].variation;

        __uv = _tile.GetSourceRect(__type, __variation);

        // Packed area inside the source image, as fractions of it, texture space (y up).
        float __left = 0.0f;
        float __right = 1.0f;
        float __bottom = 0.0f;
        float __top = 1.0f;

        PackedTexRect __packed = _tile.GetPackedTexRect(__type, __variation);
        if (__packed != null)
        {
            Vector2 __padding = _tile.GetPadding(__type, __variation);
            __left = __padding.x;
            __bottom = __padding.y;
            __right = __left + (float)__packed.width / (float)__packed.sourceWidth;
            __top = __bottom + (float)__packed.height / (float)__packed.sourceHeight;

            Vector2 __drawOffset = _tile.GetOffset(__type, __variation);
            __offset.x += __drawOffset.x / (float)__packed.sourceWidth;
            __offset.y += __drawOffset.y / (float)__packed.sourceHeight;
        }

        __x0 = __x + __offset.x + __left;
        __x1 = __x + __offset.x + __right;
        __y0 = __y - __offset.y + (1.0f - __top);
        __y1 = __y - __offset.y + (1.0f - __bottom);
    }
}
