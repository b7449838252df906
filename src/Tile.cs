/*
 * Tile set data: a sprite sheet, two materials and a list of packed rectangles, each tagged with a
 * Tile.Type. Lookups take a type and a variation number and return the matching entry, picked by
 * wrapping that number over the entries of that type.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class TileTypeRect
{
    [SerializeField]
    private Tile.Type _type;
    public Tile.Type type { get { return _type; } set { _type = value; } }

    public Rect area;
    public Vector2 drawOffset;
    public string guid;

    /// <summary>
    /// Where the piece lies in the packed sheet; GetSourceRect reads its normalized packedRect.
    /// </summary>
    public PackedTexRect source = new PackedTexRect();
}

public class Tile : ScriptableObject
{
    public enum Type
    {
        TOP_CENTER = 0,
        TOP_LEFT = 1,
        TOP_RIGHT = 2,
        FILL = 3,
        BOTTOM_CENTER = 4,
        BOTTOM_LEFT = 5,
        BOTTOM_RIGHT = 6,
        SIDE_LEFT = 7,
        SIDE_RIGHT = 8,
    }

    public Texture2D spriteSheet;
    public Material opaqueMaterial;
    public Material translucentMaterial;

    /// <summary>
    /// TileLayer uses this as the z offset of its edge and corner meshes.
    /// </summary>
    public float decorationDepth = -0.01f;

    // Padding between each tile.
    public int padding = 4;
    public int maxSheetSize = 1024;

    public List<TileTypeRect> typeRects = new List<TileTypeRect>();

    /// <summary>
    /// Counts the entries of the type, wraps the variation by that count, and returns the packed
    /// rect of the entry at that position among them, in list order. With FILL entries at list
    /// positions 2, 5 and 9, variation 7 gives 7 % 3 = 1, so position 5. A negative variation
    /// leaves a remainder of 0 or less, which picks the first entry. With no entry, the full unit
    /// rect is returned.
    /// </summary>
    public Rect GetSourceRect( Type __type, int __variation )
    {
        Rect result = new Rect( 0.0f, 0.0f, 1.0f, 1.0f );

        int typeCount = 0;

        for( int i = 0; i < typeRects.Count; i++ )
        {
            if( typeRects[i].type == __type )
                typeCount++;
        }

        if( typeCount == 0 )
            return result;

        int var = __variation % typeCount;

        for( int i = 0; i < typeRects.Count; i++ )
        {
            if( typeRects[i].type == __type )
            {
                if( var <= 0 )
                    return typeRects[i].source.packedRect;

                var--;
            }
        }

        return result;
    }

    /// <summary>
    /// Converts the normalized rect to pixels and flips y so it counts from the top of the sheet.
    /// On a 512 by 256 sheet, a rect with y 0 and height 0.25 becomes y 192, height 64.
    /// </summary>
    public Rect GetPixelSourceRect( Type __type, int __variation )
    {
        Rect result = GetSourceRect( __type, __variation );

        result.x *= spriteSheet.width;
        result.y *= spriteSheet.height;
        result.width *= spriteSheet.width;
        result.height *= spriteSheet.height;
        result.y = spriteSheet.height - result.y - result.height;

        return result;
    }

    /// <summary>
    /// Same selection as GetSourceRect, returning the entry's draw offset, or zero.
    /// </summary>
    public Vector2 GetOffset( Type __type, int __variation )
    {
        Vector2 result = Vector2.zero;

        int typeCount = 0;

        for( int i = 0; i < typeRects.Count; i++ )
        {
            if( typeRects[i].type == __type )
                typeCount++;
        }

        if( typeCount == 0 )
            return result;

        int var = __variation % typeCount;

        for( int i = 0; i < typeRects.Count; i++ )
        {
            if( typeRects[i].type == __type )
            {
                if( var <= 0 )
                    return typeRects[i].drawOffset;

                var--;
            }
        }

        return result;
    }

    /// <summary>
    /// Same selection, returning the packed rect's normalized padding, or zero.
    /// </summary>
    public Vector2 GetPadding( Type __type, int __variation )
    {
        Vector2 result = Vector2.zero;

        int typeCount = 0;

        for( int i = 0; i < typeRects.Count; i++ )
        {
            if( typeRects[i].type == __type )
                typeCount++;
        }

        if( typeCount == 0 )
            return result;

        int var = __variation % typeCount;

        for( int i = 0; i < typeRects.Count; i++ )
        {
            if( typeRects[i].type == __type )
            {
                if( var <= 0 )
                    return typeRects[i].source.GetNormalizedPadding();

                var--;
            }
        }

        return result;
    }

    /// <summary>
    /// Same selection, returning the packed rect itself, or null when the type has no entry.
    /// </summary>
    public PackedTexRect GetPackedTexRect( Type __type, int __variation )
    {
        PackedTexRect result = null;

        int typeCount = 0;

        for( int i = 0; i < typeRects.Count; i++ )
        {
            if( typeRects[i].type == __type )
                typeCount++;
        }

        if( typeCount == 0 )
            return result;

        int var = __variation % typeCount;

        for( int i = 0; i < typeRects.Count; i++ )
        {
            if( typeRects[i].type == __type )
            {
                if( var <= 0 )
                    return typeRects[i].source;

                var--;
            }
        }

        return result;
    }
}
