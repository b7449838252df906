/*
 * Orders the layers that are direct children of the level. They are sorted by z, renamed with a
 * numeric prefix and, when asked, given render queue offsets through their TileLayer or FreeLayer.
 * A static helper also turns the camera's field of view and the largest TileLayer grid in the
 * scene into a rectangle.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlatformLevel : MonoBehaviour
{
    /// <summary>
    /// Computes a rectangle from camera geometry and tile grid size. The half-height seen at a
    /// distance is tan(fov/2) times that distance; the camera's z gives one pair of values and
    /// -__planeDepth the other. With fov 60, aspect 2, __planeDepth -10 and a largest grid of 40 by
    /// 20, coverage mode gives position (11.55, 5.77) and size (63.09, 31.55), because Sign(-10) is
    /// -1 and the padding is subtracted twice with that sign.
    /// </summary>
    public static Rect CalculateCameraSafeArea( Camera __cam, float __aspect, float __planeDepth, bool __getCoverage )
    {
        float viewDistance = __cam.transform.position.z;
        float halfFov = __cam.fieldOfView / 2.0f;

        float viewableHeight = Mathf.Tan( Mathf.Deg2Rad * halfFov ) * Mathf.Abs( viewDistance );
        float viewableWidth = viewableHeight * __aspect;

        float tilePlaneHeight = Mathf.Tan( Mathf.Deg2Rad * halfFov ) * -__planeDepth;
        float tilePlaneWidth = tilePlaneHeight * __aspect;

        float tilePlaneHeightPadding = tilePlaneHeight;
        float tilePlaneWidthPadding = tilePlaneWidth;

        // The widest and tallest grids are taken separately, possibly from different layers; with
        // no TileLayer both stay 0.
        TileLayer[] layers = FindObjectsOfType( typeof( TileLayer ) ) as TileLayer[];

        float maxTileCountX = 0.0f;
        float maxTileCountY = 0.0f;

        for( int i = 0; i < layers.Length; i++ )
        {
            TileLayer layer = layers[i];
            Vector2 gridSize = layer.GridSize;

            if( maxTileCountX < gridSize.x )
                maxTileCountX = gridSize.x;

            if( maxTileCountY < gridSize.y )
                maxTileCountY = gridSize.y;
        }

        if( __getCoverage )
        {
            float dimX = maxTileCountX - tilePlaneWidthPadding * 2.0f * Mathf.Sign( __planeDepth );
            float dimY = maxTileCountY - tilePlaneHeightPadding * 2.0f * Mathf.Sign( __planeDepth );

            Vector2 pos = new Vector2( tilePlaneWidthPadding, tilePlaneHeightPadding );
            Vector2 dim = new Vector2( dimX, dimY );

            return new Rect( pos.x, pos.y, dim.x, dim.y );
        }

        // Same layout as above, but using the camera's own distance taken as an absolute value.
        return new Rect( viewableWidth, viewableHeight, maxTileCountX - viewableWidth * 2.0f * Mathf.Sign( __planeDepth ), maxTileCountY - viewableHeight * 2.0f * Mathf.Sign( __planeDepth ) );
    }

    /// <summary>
    /// Sorts direct children by world z, largest first, and prefixes each name with its render
    /// queue offset. Offsets step by 20 and count from the first child that has a TileLayer, less
    /// 5. If that child sorts third, the children get -45, -25, -5, 15 and so on; with no TileLayer
    /// the count starts at the first child.
    /// </summary>
    public void SortLayers( bool __setupRenderQueue )
    {
        List<Transform> sortedList = new List<Transform>();

        foreach( Transform t in transform )
        {
            sortedList.Add( t );
        }

        sortedList.Sort( ( x, y ) =>
        {
            if( x == y )
                return 0;

            // A child with lower z sorts after the other, giving descending z.
            if( x.position.z < y.position.z )
                return 1;

            return -1;
        } );

        int firstSortableLayer = 0;
        int renderQueueSeparation = 5;

        for( int i = 0; i < sortedList.Count; i++ )
        {
            TileLayer layer = ( TileLayer ) sortedList[i].GetComponent( typeof( TileLayer ) );

            if( layer != null )
            {
                firstSortableLayer = i;
                break;
            }
        }

        for( int i = 0; i < sortedList.Count; i++ )
        {
            string name = sortedList[i].name;
            // An existing numeric prefix is stripped first so repeated sorts don't stack prefixes:
            // "15 Ground" becomes "Ground" before its new number. "Big Hill" keeps its whole name
            // because "Big" does not parse.
            int k = name.IndexOf( ' ' );
            if( k > 0 )
            {
                string prefix = name.Substring( 0, k );
                try
                {
                    int unused = System.Convert.ToInt32( prefix );
                    name = name.Substring( k + 1 );
                }
                catch { } // Errors don't matter, they just mean the first part wasn't an int. 
            }
            int n = ( i - firstSortableLayer ) * 20 - renderQueueSeparation;

            sortedList[i].name = n + " " + name;

            // With __setupRenderQueue false only the names change.
            if( !__setupRenderQueue )
                continue;
            
            TileLayer tileLayer = ( TileLayer ) sortedList[i].GetComponent( typeof( TileLayer ) );

            if( tileLayer != null )
            {
                tileLayer.SetRenderQueue( n );
            }

            FreeLayer freeLayer = ( FreeLayer )sortedList[ i ].GetComponent( typeof( FreeLayer ) );

            if( freeLayer != null )
            {
                freeLayer.SetRenderQueue( n );
            }
        }
    }

    /// <summary>
    /// Applies the order and render queues when the level starts.
    /// </summary>
    protected void Start()
    {
        SortLayers( true );
    }

    /// <summary>
    /// Works on the first PlatformLevel found in the scene.
    /// </summary>
    public static void Sort( bool __setupRenderQueue )
    {
        PlatformLevel level = FindObjectOfType( typeof( PlatformLevel ) ) as PlatformLevel;

        if( level != null )
        {
            level.SortLayers( __setupRenderQueue );
        }
        else
        {
            Debug.LogWarning( "No PlatformLevel in scene, cannot sort." );
        }
    }
}
