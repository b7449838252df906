/*
 * Renders a text string as a mesh whose vertices, UVs and vertex colors come from a BitmapFont,
 * and gives the renderer that font's material. Each property setter stores a changed value and
 * calls Setup. Setup picks the normal or low-res font from the parent SpriteCamera, rebuilds the
 * whole mesh and drops the buffers that UpdateTextBuffer keeps. UpdateTextBuffer then rewrites
 * those cached arrays in place and alternates between two meshes, so it needs an earlier Setup
 * that found a font. OnDestroy destroys both meshes.
 */
using UnityEngine;


/// <summary>
/// MeshFilter/MeshRenderer based text label that uses a bitmap font.
/// </summary>
[ExcludeFromHandlerList]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class BitmapText : MonoBehaviour
{
    // Public properties
    
    public bool useTintMaterial = false;
    
    
    // Private properties
    
    [SerializeField]
    private Color _defaultColor = Color.white;
    [SerializeField]
    private string _text = "TestString with newlines\nand ##9009multiple##9909 colors##0009\nand\nand and\nforeign characters ÆæØøÅå! Also with extra long lines that need automatic word-wrapping! A new test. Testing word-wrapping!";
    /// <summary>
    /// Width used for wrapping and clipping, and the length of the gizmo line; the font may receive
    /// half of it, as Setup shows.
    /// </summary>
    [SerializeField]
    private int _lineWidth = 200;
    [SerializeField]
    private int _lineSpacing = 0;
    [SerializeField]
    private HorizontalAlignment _horizontalAlignment = HorizontalAlignment.Left;
    [SerializeField]
    private VerticalAlignment _verticalAlignment = VerticalAlignment.Top;
    [SerializeField]
    private BitmapFont _font;
    [SerializeField]
    private BitmapFont _lowresFont;
    [SerializeField]
    private bool _autoLineBreak = false;
    [SerializeField]
    private bool _clipLine = false;
    
    
    /// <summary>
    /// Font chosen by the last Setup; while it is null no mesh is built and UpdateTextBuffer
    /// refuses to run.
    /// </summary>
    private BitmapFont currentFont;
    /// <summary>
    /// Width actually handed to the font: lineWidth, or lineWidth halved with integer division in
    /// the low-res anchored case.
    /// </summary>
    int _scaledLineWidth = 100;
    
    /// <summary>
    /// Serialized so the built mesh stays with the component; BuildMesh receives it and returns the
    /// mesh to use from then on.
    /// </summary>
    [SerializeField]
    private Mesh mesh;
    /// <summary>
    /// Copy of mesh used as a second buffer; it is null until the first UpdateTextBuffer after each
    /// Setup.
    /// </summary>
    private Mesh mesh2;
    /// <summary>
    /// The mesh of the pair that UpdateTextBuffer wrote last.
    /// </summary>
    private Mesh currentMesh;
    /// <summary>
    /// Cached arrays read from mesh once after each Setup and reused by every later
    /// UpdateTextBuffer.
    /// </summary>
    private Vector3[] _vertices;
    private Vector2[] _uvs;
    private Color[] _colors;
    private MeshFilter mf;
    
    /// <summary>
    /// Scale factor passed to the font: 1, or 2 in the low-res anchored case.
    /// </summary>
    float _meshScale = 1.0f;
    
    
    public Color defaultColor
    {
        get
        {
            return _defaultColor;
        }
        
        set
        {
            // Each channel is compared with a tolerance of 0.01, so changing r from 1.0 to 0.995
            // neither stores the value nor rebuilds.
            if( Mathf.Abs(_defaultColor.r - value.r) > 0.01f ||
                Mathf.Abs(_defaultColor.g - value.g) > 0.01f ||
                Mathf.Abs(_defaultColor.b - value.b) > 0.01f ||
                Mathf.Abs(_defaultColor.a - value.a) > 0.01f  )
            {
                _defaultColor = value;
                Setup();
            }
        }
        
    } // prop defaultColor
    
    public string text
    {
        get
        {
            return _text;
        }
        set
        {
            if(value != _text)
            {
                _text = value;
                Setup();
            }
        }
    }
    
    public int lineWidth
    {
        get
        {
            return _lineWidth;
        }
        set
        {
            if(value != _lineWidth)
            {
                _lineWidth = value;
                Setup();
            }
        }
    }
    
    public int lineSpacing
    {
        get
        {
            return _lineSpacing;
        }
        
        set
        {
            if(value != _lineSpacing)
            {
                _lineSpacing = value;
                Setup();
            }
        }
        
    } // prop lineSpacing
    
    public HorizontalAlignment horizontalAlignment
    {
        get
        {
            return _horizontalAlignment;
        }
        
        set
        {
            if(value != _horizontalAlignment)
            {
                _horizontalAlignment = value;
                Setup();
            }
        }
        
    } // prop horizontalAlignment
    
    public VerticalAlignment verticalAlignment
    {
        get
        {
            return _verticalAlignment;
        }
        
        set
        {
            if(value != _verticalAlignment)
            {
                _verticalAlignment = value;
                Setup();
            }
        }
        
    } // prop verticalAlignment
    
    
    public BitmapFont font
    {
        get
        {
            return _font;
        }
        set
        {
            // Like the other setters, this rebuilds only when the value really changes, which
            // avoids needless mesh rebuilds.
            if(_font != value)
            {
                _font = value;
                Setup();
            }
        }
    }
    
    public BitmapFont lowresFont
    {
        get
        {
            return _lowresFont;
        }
        set
        {
            if(_lowresFont != value)
            {
                _lowresFont = value;
                Setup();
            }
        }
    }
    
    public bool autoLineBreak
    {
        get
        {
            return _autoLineBreak;
        }
        
        set
        {
            if(_autoLineBreak != value)
            {
                _autoLineBreak = value;
                Setup();
            }
        }
        
    } // prop autoLineBreak
    
    public bool clipLine
    {
        get
        {
            return _clipLine;
        }
        set
        {
            if(_clipLine != value)
            {
                _clipLine = value;
                Setup();
            }
        }
    }
    
    void Awake()
    {
        // Adds a MeshRenderer if none is attached, so Setup can assign the material, then builds
        // the first mesh.
        if(renderer == null)
            gameObject.AddComponent<MeshRenderer>();
        
        Setup();
    }
    
    void OnDestroy()
    {
        // Both meshes are destroyed here and their fields cleared.
        if(mesh != null)
        {
            Destroy(mesh);
            mesh = null;
        }
        if(mesh2 != null)
        {
            Destroy(mesh2);
            mesh2 = null;
        }
    }
    
    
    
    public void Setup()
    {
        // These parent lookups decide which font is used and whether the text is scaled.
        SpriteCamera sCamera        = Support.GetComponentInParents<SpriteCamera>(gameObject);
        ScreenAnchor sAnchor        = Support.GetComponentInParents<ScreenAnchor>(gameObject);
        
        _meshScale                  = 1.0f;
        _scaledLineWidth            = lineWidth;
        
        // The low-res font is used under a low-res SpriteCamera; if a ScreenAnchor is also found,
        // lineWidth 200 becomes width 100 with scale 2, and 201 also becomes 100.
        if(sCamera != null && sCamera.isLowRes)
        {
            currentFont = lowresFont;
            if(sAnchor != null)
            {
                _meshScale              = 2.0f;
                _scaledLineWidth        /= 2;
            }
        }
        else
        {
            currentFont = font;
        }
        
        
        MeshFilter mf = GetComponent<MeshFilter>();
        if(mf == null)
            mf = gameObject.AddComponent<MeshFilter>();
        
        // With no font, nothing changes: the old mesh and material stay in place.
        if(currentFont != null)
        {
            mesh        = currentFont.BuildMesh(mesh, text, lineSpacing, _scaledLineWidth, _horizontalAlignment, _verticalAlignment, _autoLineBreak, _clipLine, _defaultColor, _meshScale);
            mf.mesh     = mesh;
            // UpdateTextBuffer's buffers and second mesh hold the old text's vertex count
            _vertices   = null;
            mesh2       = null;
            
            // useTintMaterial has no setter, so a change to it takes effect only at the next
            // Setup.
            renderer.sharedMaterial = (useTintMaterial ? currentFont.tintedMaterial : currentFont.material);
        }
    }
    
    
    /// <summary>
    /// Sets the content of the TextMesh, but only rebuilds the areas changed from last time.
    /// 
    /// Perfect for frequent rebuilds of the TextMesh! Like rolling numbers etc.
    /// 
    /// MUST have been setup with an initial Setup() call
    /// </summary>
    /// <param name='__text'>
    /// Content of the TextMesh
    /// </param>
    public void UpdateTextBuffer(string __text)
    {
        // Without a font there is nothing to rebuild with, so the call logs an error and returns.
        if(currentFont == null)
        {
            Debug.LogError("BitmapText::UpdateTextBuffer: No current font assigned to BitmapText!", gameObject);
            return;
        }
        
        // Identical text leaves the mesh untouched.
        if(__text == _text)
            return;
        
        if(mesh2 == null)
            mesh2   = Support.CopyMesh(mesh);
        
        // Cached in the field here, while Setup uses its own local lookup.
        if(mf == null)
            mf      = GetComponent<MeshFilter>();
        
        // Read from mesh as Setup built it, so the arrays match that build.
        if(_vertices == null)
        {
            _vertices   = mesh.vertices;
            _uvs        = mesh.uv;
            _colors     = mesh.colors;
        }
        
        // The meshes alternate: right after construction currentMesh is null, so the first call
        // writes mesh, the next mesh2, then mesh again.
        currentMesh = (currentMesh == mesh ? mesh2 : mesh);
        
        currentFont.UpdateMeshData(_vertices, _colors, _uvs, __text, lineSpacing, _scaledLineWidth, _horizontalAlignment, _verticalAlignment, _autoLineBreak, _clipLine, _defaultColor, _meshScale);
        
        currentMesh.vertices = _vertices;
        currentMesh.uv = _uvs;
        currentMesh.colors = _colors;
        
        // sharedMesh sets the reference directly instead of going through the instancing mesh
        // property.
        mf.sharedMesh = currentMesh;
        
        // Stored only after the mesh is updated, so the same-text check and any later Setup use
        // this text.
        _text = __text;
        
    } // func UpdateTextBuffer
    
    /// <summary>
    /// Scans every loaded BitmapText, including inactive ones and assets, for a MeshFilter that
    /// shows this component's mesh. If one does, it clears the reference so the next Setup gives
    /// BuildMesh no mesh instead of the shared one, and returns false.
    /// </summary>
    public bool Validate()
    {
        BitmapText[] texts = (Resources.FindObjectsOfTypeAll(typeof(BitmapText)) as BitmapText[]);
        
        for(int i = 0; i < texts.Length; i++)
        {
            if(texts[i] == this)
                continue;
            
            MeshFilter mf = texts[i].GetComponent<MeshFilter>();
            
            if(mf != null && mf.sharedMesh == mesh)
            {
                mesh = null;
                return false;
            }
        }
        
        return (true);
    }
    
    public void OnGameViewPresetChanged(int __width, int __height)
    {
        // The component, transform, renderer, filter and mesh are marked DontSave while Setup runs
        // for the new game-view size. Afterwards all of them are set to None, which also replaces
        // any flags they had before.
        hideFlags                                   = HideFlags.DontSave;
        transform.hideFlags                         = HideFlags.DontSave;
        renderer.hideFlags                          = HideFlags.DontSave;
        MeshFilter mf                               = GetComponent<MeshFilter>();
        mf.hideFlags                                = HideFlags.DontSave;
        if(mesh != null) mesh.hideFlags             = HideFlags.DontSave;
        
        Setup();
        
        if(mesh != null) mesh.hideFlags             = HideFlags.None;
        mf.hideFlags                                = HideFlags.None;
        renderer.hideFlags                          = HideFlags.None;
        transform.hideFlags                         = HideFlags.None;
        hideFlags                                   = HideFlags.None;
    }
    
    protected void OnDrawGizmos()
    {
        Gizmos.matrix   = transform.localToWorldMatrix;
        Gizmos.color    = Color.green;
        
        // A green line in local space shows the wrap or clip width; with Center and width 200 the
        // offset is -100, so the line runs from -100 to 100.
        if(_autoLineBreak || _clipLine)
        {
            float    offset  = 0;
            
            switch(_horizontalAlignment)
            {
                case HorizontalAlignment.Center:
                    // This is integer division, so a width of 201 gives an offset of -100 and a
                    // line from -100 to 101. The unscaled _lineWidth is drawn, not the width
                    // handed to the font.
                    offset = -_lineWidth / 2;
                    break;
                    
                case HorizontalAlignment.Right:
                    offset = -_lineWidth;
                    break;
            }
            
            // Draw line
            Gizmos.DrawLine(Vector3.right * offset, Vector3.right * (offset + _lineWidth));
        }
    }
    
} // class BitmapText
