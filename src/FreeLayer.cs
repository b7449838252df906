/*
 * Keeps a layer of freely placed sprites. Each sprite is a GameObject whose local unit square
 * (0,0)–(1,1) is its footprint, and all of them sit under a separate root object that Build
 * creates and hands to PlatformLevelContainer. Initialize or Clear must run before AddSprite,
 * because sprites are parented to that root. Editing, query and delete calls address sprites by
 * their position in __sprites, and deleting shifts later positions down. Each sprite object's name
 * holds its SpriteSet guid, which is how CheckSpriteReferences, CreateCopy and CreateFromCopy link
 * objects back to sprite data.
 */
using UnityEngine;
using System.Collections.Generic;

public class FreeLayer : MonoBehaviour
{
    /// <summary>
    /// Root object that holds the sprite objects. It sits under the level container rather than
    /// under this layer, so Build and UpdatePosition copy this layer's position onto it.
    /// </summary>
    [SerializeField]
    private GameObject __go = null;

    /// <summary>
    /// Source of the sprite meshes and of both shared materials; CheckSpriteReferences,
    /// SetRenderQueue and OnGameViewPresetChanged read it.
    /// </summary>
    public SpriteSet spriteSet = null;
    /// <summary>
    /// Start hides the layer when the current quality level is below this.
    /// </summary>
    public QualityLevel minQualityLevel = QualityLevel.Simple;
    /// <summary>
    /// Bounds that DuplicateSprite tests copies against while repeating; zero-sized until
    /// SetCameraSafeArea is called.
    /// </summary>
    private Rect _cameraSafeArea;
    /// <summary>
    /// Clone of the translucent material carrying this layer's render queue offset; each
    /// SetRenderQueue call destroys the previous clone before making a new one.
    /// </summary>
    private Material _renderQueueMaterial;

    /// <summary>
    /// Sprite objects in creation order; an entry's index is the handle every public sprite method
    /// takes.
    /// </summary>
    [SerializeField]
    private List<GameObject> __sprites = new List<GameObject>();

    /// <summary>
    /// Replaces the root. The old one is destroyed together with everything parented under it, then
    /// a fresh, non-editable "&lt;name&gt;_Mesh" object is made at this layer's position.
    /// </summary>
    private void Build()
    {
        if( __go != null )
            DestroyImmediate( __go );

        __go = new GameObject( name + "_Mesh" );
        __go.hideFlags = HideFlags.NotEditable;
        __go.transform.position = transform.position;
        PlatformLevelContainer.Contain( __go.transform );
        
    }

    /// <summary>
    /// The root is not a child of this transform, so moving the layer does not move the sprites
    /// until this is called.
    /// </summary>
    public void UpdatePosition()
    {
        if( __go != null )
        {
            __go.transform.position = transform.position;
        }
    }

    /// <summary>
    /// Tiles the current sprites to the right, one bounds width per step, until the strip's right
    /// edge reaches __x. With bounds min.x 0, width 4 and __x 10, x starts at 4. The first pass
    /// places copies offset by 4 and x becomes 8; the second places copies offset by 8 and x
    /// becomes 12, so the loop stops. A zero-width set adds nothing.
    /// </summary>
    public void RepeatUntil( float __x )
    {
        Bounds bounds = Support.CalculateBounds( __sprites.ToArray() );

        if( bounds.size.x > 0.0f )
        {
            List<GameObject> newobjs = new List<GameObject>();

            // Right edge of the existing sprites; each pass moves it one width further.
            float x = bounds.min.x + bounds.size.x;

            // Caps the passes at 10000, so a far target or a tiny width cannot loop without end.
            int failsafe = 10000; 
            int i = 0;
            while( x < __x )
            {
                failsafe--;
                if( failsafe <= 0 )
                {
                    Debug.LogWarning( "Very large loop! Breaking out." );
                    break;
                }

                i++;

                // Only the sprites present before the call are copied, since new ones join
                // __sprites after the loop. Pass i therefore offsets each original by i widths
                // instead of copying copies.
                for( int j = 0; j < __sprites.Count; j++ )
                {
                    Vector3 o = __sprites[j].transform.position;
                    o.x += bounds.size.x * i;
                    GameObject obj = Instantiate( __sprites[j], o, __sprites[j].transform.rotation ) as GameObject;
                    obj.name = __sprites[j].name;
                    // Copies share their source's parent and keep its name, so the guid link stays
                    // intact.
                    obj.transform.parent = __sprites[j].transform.parent;
                    newobjs.Add( obj );
                }

                x += bounds.size.x;
            }

            // Appended at the end, so earlier indices keep their meaning.
            __sprites.AddRange( newobjs );
        }

    }

    /// <summary>
    /// Gives a sprite object an "Opaque" and/or a "Translucent" child, each only when that part of
    /// the sprite has triangles. Children sit at the identity local transform, so the sprite
    /// object's own position, rotation and scale place the mesh. The names are the keys that
    /// ReplaceSprite, CheckSpriteReferences and SetRenderQueue look up.
    /// </summary>
    private void SetupChildren( SpriteSet.Sprite __sprite, GameObject __spriteContainer )
    {
        if( __sprite.translucentMeshData.triangles.Count > 0 )
        {
            GameObject child = new GameObject( "Translucent" );
            child.AddComponent<MeshRenderer>().sharedMaterial = spriteSet.translucentMaterial;
            child.AddComponent<MeshFilter>().sharedMesh = __sprite.translucentMesh;
            child.transform.parent = __spriteContainer.transform;
            child.transform.localPosition = Vector3.zero;
            child.transform.localScale = Vector3.one;
            child.transform.localRotation = Quaternion.identity;
            child.hideFlags = HideFlags.NotEditable;
        }

        if( __sprite.opaqueMeshData.triangles.Count > 0 )
        {
            GameObject child = new GameObject( "Opaque" );
            child.AddComponent<MeshRenderer>().sharedMaterial = spriteSet.opaqueMaterial;
            child.AddComponent<MeshFilter>().sharedMesh = __sprite.opaqueMesh;
            child.transform.parent = __spriteContainer.transform;
            child.transform.localPosition = Vector3.zero;
            child.transform.localScale = Vector3.one;
            child.transform.localRotation = Quaternion.identity;
            child.hideFlags = HideFlags.NotEditable;
        }
    }

    /// <summary>
    /// Swaps the sprite data of an existing object in place. Its transform stays and its name
    /// becomes the new guid. The old mesh children are destroyed before SetupChildren builds new
    /// ones, so no stale child is left under the same name.
    /// </summary>
    public void ReplaceSprite( SpriteSet.Sprite __sprite, int __toReplace )
    {
        GameObject obj = __sprites[__toReplace];
        obj.name = __sprite.guid;

        Transform opaque = __sprites[__toReplace].transform.FindChild( "Opaque" );
        Transform translucent =  __sprites[__toReplace].transform.FindChild( "Translucent" );

        if( opaque != null )
            DestroyImmediate( opaque.gameObject );

        if( translucent != null )
            DestroyImmediate( translucent.gameObject );

        SetupChildren( __sprite, obj );
    }

    /// <summary>
    /// Creates a sprite object under the root at the given local position and returns its index,
    /// which is the last entry. Needs the root from Initialize or Clear.
    /// </summary>
    public int AddSprite( SpriteSet.Sprite __sprite, Vector2 __position )
    {
        GameObject obj = new GameObject( __sprite.guid );

        // Width over height; a 200 by 100 sprite gives 2.
        float aspect = __sprite.pixelSize.x / __sprite.pixelSize.y;

        obj.transform.parent = __go.transform;
        obj.transform.localPosition = __position;

        SetupChildren( __sprite, obj );

        // With a main camera, the scale makes one sprite pixel cover one screen pixel at this
        // layer's depth. The world distance between screen points (0,0) and pixelSize, taken at
        // the layer's z distance from the camera, becomes the unit square's size.
        if( Camera.main != null )
        {
            Camera cam = Camera.main;
            float pixelDepth = transform.position.z - cam.transform.position.z;
            Vector3 corner0 = cam.ScreenToWorldPoint( new Vector3( __sprite.pixelSize.x, __sprite.pixelSize.y, pixelDepth ) );
            Vector3 corner1 = cam.ScreenToWorldPoint( new Vector3( 0.0f, 0.0f, pixelDepth ) );

            Vector3 cornerDelta = corner0 - corner1;

            obj.transform.localScale = new Vector3( cornerDelta.x, cornerDelta.y, 1.0f );
        }
        else
        {
            // Without a camera a fixed height of 10 is used, so the 200 by 100 sprite gets scale
            // (20, 10, 1).
            obj.transform.localScale = new Vector3( aspect * 10.0f, 10.0f, 1.0f );
        }

        obj.hideFlags = HideFlags.NotEditable;
        __sprites.Add( obj );

        return __sprites.Count - 1;
    }

    /// <summary>
    /// Local position is relative to the root; the Vector2 conversion sets local z to 0.
    /// </summary>
    public void MoveSpriteAbsolute( int __index, Vector2 __position )
    {
        __sprites[__index].transform.localPosition = __position;
    }

    public void MoveSpriteDelta( int __index, Vector2 __delta )
    {
        __sprites[ __index ].transform.localPosition += (Vector3) __delta;
    }

    public void MoveAllSpritesDelta( Vector2 __delta )
    {
        for( int i = 0; i < __sprites.Count; i++ )
        {
            __sprites[ i ].transform.localPosition += (Vector3) __delta;
        }
    }

    public void ScaleSprite( int __index, Vector2 __scale )
    {
        __sprites[__index].transform.localScale = __scale;
    }

    public void RotateSprite( int __index, float __rotation )
    {
        // Rotation is about z only, in degrees; any x and y rotation is replaced.
        __sprites[__index].transform.localRotation = Quaternion.Euler( 0.0f, 0.0f, __rotation );
    }

    public Vector2 GetSpritePosition( int __index )
    {
        return __sprites[__index].transform.localPosition;
    }

    public Vector3 GetSpriteWorldPosition( int __index )
    {
        return __sprites[__index].transform.position;
    }

    public Vector2 GetSpriteScale( int __index )
    {
        return __sprites[__index].transform.localScale;
    }

    /// <summary>
    /// Read back through Euler angles, so the result lies in 0..360: a rotation set as -30 returns
    /// 330.
    /// </summary>
    public float GetSpriteRotation( int __index )
    {
        return __sprites[__index].transform.localRotation.eulerAngles.z;
    }

    /// <summary>
    /// The object's name is the sprite guid.
    /// </summary>
    public string GetSpriteGUID( int __index )
    {
        return __sprites[__index].name;
    }

    /// <summary>
    /// Picks the sprite under a point given in the root's local space, cycling through overlaps.
    /// The point goes to world space and then into each sprite's local space, where a hit means
    /// landing inside the unit square. The first hit after __currentIndex wins; failing that, the
    /// lowest hit index; -1 when nothing is hit. With hits at 1, 3 and 5, a current index of 3
    /// gives 5, a current index of 5 wraps to 1, and -1 gives 1.
    /// </summary>
    public int SelectSprite( Vector2 __samplePos, int __currentIndex )
    {
        int index = -1;

        Vector3 samplePos = __go.transform.TransformPoint( __samplePos );
        
        for( int i = 0; i < __sprites.Count; i++ )
        {
            Transform spriteTransform = __sprites[i].transform;

            Vector2 localSamplePos = spriteTransform.InverseTransformPoint( samplePos );

            // allow selection of next sprite in the list
            if( localSamplePos.x >= 0.0f && localSamplePos.x <= 1.0f && localSamplePos.y >= 0.0f && localSamplePos.y <= 1.0f )
            {
                if( __currentIndex < i )
                {
                    return i;
                }
                else if( index == -1 )
                {
                    index = i;
                }
            }
        }

        return index;
    }

    /// <summary>
    /// Places a copy of a sprite beside it, one sprite size away along the sprite's own axes, and
    /// returns the new index, or -1 for an index outside the list. With __repeat it keeps copying
    /// from the newest copy until a copy lies wholly outside the camera safe area on one side, or
    /// 1000 copies are made. That last copy is still kept.
    /// </summary>
    public int DuplicateSprite( int __index, Direction __direction, bool __repeat )
    {

        if( __index < 0 || __index >= __sprites.Count )
        {
            Debug.LogWarning( "Tried to duplicate invalid index: " + __index );
            return -1;
        }

        int failsafe = 1000;

        do
        {
            failsafe--;

            // Cloned at the source's pose with its name, so scale, rotation and guid carry over;
            // only the position is changed below.
            GameObject newsprite = Instantiate( __sprites[__index], __sprites[__index].transform.position, __sprites[__index].transform.rotation ) as GameObject;
            newsprite.name = __sprites[__index].name;

            // A sprite's footprint is its local unit square, so local (0,1) is where the copy
            // above starts, (1,0) the copy to the right, and so on, whatever the rotation or
            // scale. Any direction not matched goes right.
            switch( __direction )
            {
                case Direction.Up:
                {
                    newsprite.transform.position = __sprites[__index].transform.TransformPoint( new Vector3( 0.0f, 1.0f, 0.0f ) );
                    break;
                }
                case Direction.Down:
                {
                    newsprite.transform.position = __sprites[__index].transform.TransformPoint( new Vector3( 0.0f, -1.0f, 0.0f ) );
                    break;
                }
                case Direction.Left:
                {
                    newsprite.transform.position = __sprites[__index].transform.TransformPoint( new Vector3( -1.0f, 0.0f, 0.0f ) );
                    break;
                }
                default:
                {
                    newsprite.transform.position = __sprites[__index].transform.TransformPoint( new Vector3( 1.0f, 0.0f, 0.0f ) );
                    break;
                }
            }

            // World positions of the copy's four corners, for the safe area test.
            Vector3 p0 = newsprite.transform.TransformPoint( new Vector3( 0.0f, 0.0f, 0.0f ) );
            Vector3 p1 = newsprite.transform.TransformPoint( new Vector3( 1.0f, 0.0f, 0.0f ) );
            Vector3 p2 = newsprite.transform.TransformPoint( new Vector3( 0.0f, 1.0f, 0.0f ) );
            Vector3 p3 = newsprite.transform.TransformPoint( new Vector3( 1.0f, 1.0f, 0.0f ) );

            // Each test stops the repeat only when all four corners are beyond the same side; a
            // copy straddling an edge lets the loop go on.
            if( p0.x < _cameraSafeArea.xMin && p1.x < _cameraSafeArea.xMin && p2.x < _cameraSafeArea.xMin && p3.x < _cameraSafeArea.xMin )
                __repeat = false;

            if( p0.x > _cameraSafeArea.xMax && p1.x > _cameraSafeArea.xMax && p2.x > _cameraSafeArea.xMax && p3.x > _cameraSafeArea.xMax )
                __repeat = false;

            if( p0.y < _cameraSafeArea.yMin && p1.y < _cameraSafeArea.yMin && p2.y < _cameraSafeArea.yMin && p3.y < _cameraSafeArea.yMin )
                __repeat = false;

            if( p0.y > _cameraSafeArea.yMax && p1.y > _cameraSafeArea.yMax && p2.y > _cameraSafeArea.yMax && p3.y > _cameraSafeArea.yMax )
                __repeat = false;

            // Setting the parent keeps the world position computed above.
            newsprite.transform.parent = __sprites[__index].transform.parent;

            __sprites.Add( newsprite );
            // The next pass copies this newest copy, so the chain advances one step each time.
            __index = __sprites.Count - 1;
        }
        while( __repeat && failsafe > 0 );

        return __index;
    }

    /// <summary>
    /// Deletes several sprites by index. The first pass destroys and nulls each listed entry
    /// without removing it, so the other listed indices still point at the right objects. The
    /// second pass removes null entries, which also drops entries whose object was destroyed
    /// elsewhere. Deleting [1, 3] from five sprites leaves the old 0, 2 and 4 at 0, 1 and 2.
    /// </summary>
    public void DeleteSprites( List<int> __indices )
    {
        for( int i = 0; i < __indices.Count; i++ )
        {
            int index = __indices[i];
            DestroyImmediate( __sprites[index] );
            __sprites[index] = null;
        }

        for( int i = 0; i < __sprites.Count; i++ )
        {
            if( __sprites[i] == null )
            {
                __sprites.RemoveAt( i );
                i--;
            }
        }
    }

    /// <summary>
    /// Removes one entry; every later sprite's index drops by one.
    /// </summary>
    public void DeleteSprite( int __index )
    {
        GameObject obj = __sprites[__index];
        __sprites.RemoveAt( __index );
        DestroyImmediate( obj );
    }

    /// <summary>
    /// Corners (0,0), (1,0), (1,1) and (0,1) of the sprite's unit square, in that order, in world
    /// space.
    /// </summary>
    public void CopySpriteCorners( int __index, out Vector3 __p0, out Vector3 __p1, out Vector3 __p2, out Vector3 __p3 )
    {
        Transform spriteTransform = __sprites[__index].transform;
        
        __p0 = spriteTransform.TransformPoint( Vector3.zero );
        __p1 = spriteTransform.TransformPoint( new Vector3( 1.0f, 0.0f, 0.0f ) );
        __p2 = spriteTransform.TransformPoint( new Vector3( 1.0f, 1.0f, 0.0f ) );
        __p3 = spriteTransform.TransformPoint( new Vector3( 0.0f, 1.0f, 0.0f ) );
    }

    public int GetSpriteCount()
    {
        return __sprites.Count;
    }

    /// <summary>
    /// Stored for DuplicateSprite's repeat test; existing sprites are not rechecked when it
    /// changes.
    /// </summary>
    public void SetCameraSafeArea( Rect __cameraSafeArea )
    {
        _cameraSafeArea = __cameraSafeArea;
    }

    /// <summary>
    /// Repairs the sprite list against the SpriteSet. Entries that are gone or have no children are
    /// removed first. Then empty material slots are refilled, each object's name is looked up as a
    /// guid, and meshes are reassigned where they differ. Indices of names with no matching sprite
    /// go into __badReferences, which may be null; they refer to the list after removals.
    /// </summary>
    public void CheckSpriteReferences( List<int> __badReferences )
    {
        // Delete invalid sprites straight away.
        if( spriteSet == null )
        {
            Debug.LogWarning( "FreeLayer missing SpriteSet: " + gameObject.name );
            return;
        }

        // Unity reports a destroyed object as null, so this also catches objects deleted by hand;
        // i-- revisits the slot the removal shifted into.
        for( int i = 0; i < __sprites.Count; i++ )
        {
            if( __sprites[ i ] == null || __sprites[ i ].transform.childCount == 0 )
            {
                Debug.LogWarning( "Sprite deleted outside FreeLayer editor" );
                if( __sprites[ i ] != null )
                    DestroyImmediate( __sprites[ i ] );
                __sprites.RemoveAt( i );
                i--;
            }
        }

        if( __badReferences != null )
        {
            __badReferences.Clear();
        }

        for( int i = 0; i < __sprites.Count; i++ )
        {
            Transform opaque = __sprites[i].transform.FindChild( "Opaque" );
            Transform translucent = __sprites[i].transform.FindChild( "Translucent" );

            // Only empty material slots are filled, so a render-queue clone already set by
            // SetRenderQueue stays.
            if( opaque != null && opaque.renderer.sharedMaterial == null )
            {
                opaque.renderer.sharedMaterial = spriteSet.opaqueMaterial;
            }

            if( translucent != null && translucent.renderer.sharedMaterial == null )
            {
                translucent.renderer.sharedMaterial = spriteSet.translucentMaterial;
            }

            // Linear search; the first sprite whose guid equals the object name wins.
            SpriteSet.Sprite sprite = spriteSet.sprites.Find( ( SpriteSet.Sprite spr ) =>
            {
                if( spr.guid == __sprites[i].name )
                    return true;

                return false;
            } );

            // An unmatched object keeps its current meshes and stays in the list.
            if( sprite == null )
            {
                if( __badReferences != null )
                {
                    __badReferences.Add( i );
                }

                continue;
            }

            if( opaque != null )
            {
                MeshFilter filter = opaque.GetComponent<MeshFilter>();

                if( filter.sharedMesh != sprite.opaqueMesh )
                {
                    filter.sharedMesh = sprite.opaqueMesh;
                }
            }

            if( translucent != null )
            {
                MeshFilter filter = translucent.GetComponent<MeshFilter>();

                if( filter.sharedMesh != sprite.translucentMesh )
                {
                    filter.sharedMesh = sprite.translucentMesh;
                }
            }
        }
    }

    /// <summary>
    /// Sets the sprite source and starts over with an empty layer and a new root.
    /// </summary>
    public void Initialize( SpriteSet __spriteSet )
    {
        spriteSet = __spriteSet;

        Clear();
    }

    /// <summary>
    /// Empties the list and rebuilds the root; sprite objects under the old root are destroyed with
    /// it.
    /// </summary>
    public void Clear()
    {
        __sprites.Clear();
        Build();
    }

    /// <summary>
    /// Removes the root first, since it is not under this object and would otherwise stay in the
    /// scene.
    /// </summary>
    public void Destroy()
    {
        if( __go != null )
            DestroyImmediate( __go );

        DestroyImmediate( gameObject );
    }

    /// <summary>
    /// Turns the layer into plain scene objects. Hide flags under the root are cleared via
    /// Support.SetHideFlagsRecursively, the root leaves the container, and this component's object
    /// is destroyed, leaving the sprite objects behind.
    /// </summary>
    public void ConvertToGameObjects()
    {
        Support.SetHideFlagsRecursively( __go.transform, HideFlags.None );

        __go.transform.parent = null;

        DestroyImmediate( gameObject );
    }

    public bool hidden //Hide the FreeLayer's mesh from appearing in the scene.
    {
        // Deactivates or activates the whole root; without a root the value is dropped.
        set 
        {
            if( __go != null )
            {
                __go.SetActiveRecursively( !value );
            }
        }

        // A missing root reads as hidden.
        get
        {
            if( __go != null && __go.active )
                return false;
            else
                return true;
        }
    }

    /// <summary>
    /// Gives the layer's translucent meshes their own material whose render queue is the shared
    /// translucent queue plus the offset; a base of 3000 with offset -25 gives 2975. Opaque
    /// children get the shared opaque material back. PlatformLevel.SortLayers passes the offset.
    /// </summary>
    public void SetRenderQueue( int queue )
    {
        if( _renderQueueMaterial != null )
            Destroy( _renderQueueMaterial );

        Material mat = _renderQueueMaterial = Instantiate( spriteSet.translucentMaterial ) as Material;

        mat.renderQueue += queue;

        for( int i = 0; i < __sprites.Count; i++ )
        {
            Transform translucent =  __sprites[i].transform.FindChild( "Translucent" );

            if( translucent != null )
            {
                translucent.renderer.sharedMaterial = mat;
            }

            Transform opaque =  __sprites[i].transform.FindChild( "Opaque" );

            if( opaque != null )
            {
                opaque.renderer.sharedMaterial = spriteSet.opaqueMaterial;
            }
        }
    }

    /// <summary>
    /// Snapshots the layer as data. Of the layer position only z is kept; per sprite, the guid,
    /// local position, z rotation and local scale are kept.
    /// </summary>
    public FreeLayerCopy CreateCopy()
    {
        FreeLayerCopy copy = new FreeLayerCopy();
        copy.name = name;
        copy.spriteSet = spriteSet;
        copy.depth = transform.position.z;

        for( int i = 0; i < __sprites.Count; i++ )
        {
            GameObject spriteObject = __sprites[i];

            FreeLayerCopy.SpriteInstance sprite = new FreeLayerCopy.SpriteInstance();

            sprite.guid = spriteObject.name;
            sprite.localPosition = spriteObject.transform.localPosition;
            sprite.localRotation = spriteObject.transform.localRotation.eulerAngles.z;
            sprite.localScale = spriteObject.transform.localScale;

            copy.sprites.Add( sprite );
        }

        return copy;
    }

    /// <summary>
    /// Rebuilds a layer from a snapshot under __level and returns its object, or null when the copy
    /// has no SpriteSet. Guids not found in the set are skipped with a warning, so sprite indices
    /// can differ from the copy's order.
    /// </summary>
    public static GameObject CreateFromCopy( FreeLayerCopy __copy, PlatformLevel __level )
    {
        if( __copy.spriteSet == null )
        {
            Debug.LogError( "Unable to create layer, invalid SpriteSet reference: " + __copy.name );
            return null;
        }

        GameObject result = new GameObject( __copy.name );
        FreeLayer freeLayer = result.AddComponent<FreeLayer>();
        // Position is set before Initialize so that Build places the root at the stored depth.
        result.transform.position = new Vector3( 0.0f, 0.0f, __copy.depth );
        result.transform.parent = __level.transform;

        freeLayer.Initialize( __copy.spriteSet );

        for( int i = 0; i < __copy.sprites.Count; i++ )
        {
            FreeLayerCopy.SpriteInstance spriteInstance = __copy.sprites[i];

            SpriteSet.Sprite sprite = __copy.spriteSet.FindByGUID( spriteInstance.guid );

            if( sprite == null )
            {
                Debug.LogWarning( "Unable to spawn sprite with GUID: " + spriteInstance.guid );
                continue;
            }

            // Each sprite is added, then rotated and scaled, which overrides the camera-based
            // scale AddSprite set.
            int spriteIndex = freeLayer.AddSprite( sprite, spriteInstance.localPosition );

            freeLayer.RotateSprite( spriteIndex, spriteInstance.localRotation );
            freeLayer.ScaleSprite( spriteIndex, spriteInstance.localScale );
        }

        return result;
    }

    /// <summary>
    /// Compares against the quality level current when the layer starts.
    /// </summary>
    protected void Start()
    {
        if( minQualityLevel > QualitySettings.currentLevel )
            hidden = true;
    }

    /// <summary>
    /// Reassigns the shared base materials to every sprite's mesh children. Each assignment is made
    /// while the renderer's hide flags are DontSave, and the flags are set back to None afterwards.
    /// A render-queue clone from SetRenderQueue is replaced by the plain translucent material here.
    /// </summary>
    private void OnGameViewPresetChanged( int width, int height )
    {
        for( int i = 0; i < __sprites.Count; i++ )
        {
            Transform translucent =  __sprites[i].transform.FindChild( "Translucent" );

            if( translucent != null )
            {
                translucent.renderer.hideFlags = HideFlags.DontSave;
                translucent.renderer.sharedMaterial = spriteSet.translucentMaterial;
                translucent.renderer.hideFlags = HideFlags.None;
            }

            Transform opaque =  __sprites[i].transform.FindChild( "Opaque" );

            if( opaque != null )
            {
                opaque.renderer.hideFlags = HideFlags.DontSave;
                opaque.renderer.sharedMaterial = spriteSet.opaqueMaterial;
                opaque.renderer.hideFlags = HideFlags.None;
            }
        }
    }
}
