/*
 * Builds a ribbon mesh behind a moving object from a 16-slot ring buffer of left and right edge
 * samples. Each Plot call drops the sample if the object moved too little and resets the trail on
 * a jump. Otherwise it snaps both edges to the ground by raycast and rebuilds every quad from the
 * oldest to the newest sample. It then uploads the result to one of two meshes in turn. Start must
 * run before Plot or DoReset, because it allocates the arrays and meshes.
 */
using UnityEngine;
 
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class Trail : MonoBehaviour
{
    /// <summary>
    /// A move longer than this between samples counts as a jump and restarts the trail, while a
    /// move shorter than SAMPLE_DIST adds no sample.
    /// </summary>
    private const float RESET_DIST = 4.0f;
    private const float SAMPLE_DIST = 0.2f;
    /// <summary>
    /// One quad joins each pair of neighbouring samples, so 15 quads match the 16 slots of
    /// _samplePoints.
    /// </summary>
    private const int QUADS = 15;
    private const int QUADS_PER_TEXTURE_REPEAT = 4;
    private const float TRAIL_CHECK_HEIGHT = 1.0f;
    private const float TRAIL_GROUND_OFFSET = 0.01f;
	
    private int _curSample;
    private bool _sampleBufferFull;
    private int _uvCounter;
    private float _fade;
	
    private Mesh _mesh;
    private Mesh _mesh2;
    private Mesh _currentMesh;
    private MeshFilter _mf;
    private Vector3[] _vertices;
    private Vector2[] _uvs;
    private Vector3[] _normals;
    private Color[] _colors;
    private int[] _indices;
	
    private SamplePoint[] _samplePoints = new SamplePoint[16];
	
    private Vector3 _prevPos;
	
    struct SamplePoint
    {
        public Vector3 leftPos;
        public Vector3 rightPos;
        public Vector3 leftNormal;
        public Vector3 rightNormal;
		
        public int uvCounter;
        public float fade;
        public float fadeMultiplier;
    }
	
    private int _layerNoSledTrail;
	
    void Start()
    {
        // Lowering the render queue by one draws the trail just before other objects in the
        // material's default queue.
        renderer.material.renderQueue--;
		
        _mf = GetComponent<MeshFilter>();
		
        _mesh = new Mesh();
		
        // Four vertices per quad give 60 vertices, and six indices per quad give 90. Each quad
        // uses triangles (0,2,1) and (2,3,1) of its own four vertices.
        _vertices = new Vector3[QUADS*2*2];
        _uvs = new Vector2[_vertices.Length];
        _colors = new Color[_vertices.Length];
        _normals = new Vector3[_vertices.Length];
		
        _indices = new int[QUADS*2*3];
        for(int i=0; i<QUADS; i++)
        {
            _indices[i*6+0] = i*4+0; _indices[i*6+1] = i*4+2; _indices[i*6+2] = i*4+1;
            _indices[i*6+3] = i*4+2; _indices[i*6+4] = i*4+3; _indices[i*6+5] = i*4+1;
        }
		
        _mesh.name = "Buffer_0";
        _mesh.vertices = _vertices;
        _mesh.colors = _colors;
        _mesh.uv = _uvs;
        _mesh.triangles = _indices;
		
        _mesh2 = new Mesh();
        _mesh2.name = "Buffer_1";
        _mesh2.vertices = _vertices;
        _mesh2.colors = _colors;
        _mesh2.uv = _uvs;
        _mesh2.triangles = _indices;
		
        _currentMesh = _mesh;		
        _mf.mesh = _currentMesh;
		
        // Sample positions are world positions, so the object is detached and placed at the origin
        // with no rotation, which makes mesh space equal world space.
        transform.parent = null;
        transform.position = Vector3.zero;
        transform.rotation = Quaternion.identity;
		
        _layerNoSledTrail = LayerMask.NameToLayer("NoSledTrail");
    }
	
    public void Plot(Vector3 __targetPos, Vector3 __left, Vector3 __right, Vector3 __up, int __trailColliderLayer)
    {
        // _prevPos starts at zero, so the first Plot far from the origin takes the reset branch
        // and only records the position.
        if(Vector3.Distance(_prevPos, __targetPos) < SAMPLE_DIST)
            return;
		
        if(Vector3.Distance(_prevPos, __targetPos) > RESET_DIST)
        {
            _prevPos = __targetPos;
            DoReset();
            return;
        }
		
        _samplePoints[_curSample].leftPos = __left;
        _samplePoints[_curSample].rightPos = __right;

        float __height = 0.5f;
		
        // Each edge is cast down along -__up from 0.5 above it, for up to 1.0. On a hit it moves
        // to the hit point raised 0.01 along the surface normal; otherwise it keeps the given
        // position.
        Ray __r = new Ray(__left+__up*__height, -__up);
        RaycastHit __hit;
		
        int __numRaysHit = 0;
		
        if(Physics.Raycast(__r, out __hit, TRAIL_CHECK_HEIGHT, __trailColliderLayer))
        {
            Collider __coll = __hit.collider;
			
            _samplePoints[_curSample].leftPos = __hit.point + __hit.normal * TRAIL_GROUND_OFFSET;
            _samplePoints[_curSample].leftNormal = __hit.normal;
			
			
            // A hit on the NoSledTrail layer clears the count, so that sample gets zero fade.
            if(__coll.gameObject.layer == _layerNoSledTrail)
            {
                __numRaysHit = 0;
            }
            else
            {
                __numRaysHit++;
            }
        }
		
		
        __r = new Ray(__right+__up*__height, -__up);
        if(Physics.Raycast(__r, out __hit, TRAIL_CHECK_HEIGHT, __trailColliderLayer))
        {
            Collider __coll = __hit.collider;
			
            _samplePoints[_curSample].rightPos = __hit.point + __hit.normal * TRAIL_GROUND_OFFSET;
            _samplePoints[_curSample].rightNormal = __hit.normal;
			
			
            if(__coll.gameObject.layer == _layerNoSledTrail)
            {
                __numRaysHit = 0;
            }
            else
            {
                __numRaysHit++;
            }
        }
		
        // The running fade rises by 0.25 per counted sample, up to 1, so after a gap the samples
        // get alpha 0, 0.25, 0.5, 0.75 and then 1.
        if(__numRaysHit == 0)
        {
            _samplePoints[_curSample].fade = 0;
            _fade = 0;
        }
        else
        {
            _samplePoints[_curSample].fade = _fade;
            _samplePoints[_curSample].fadeMultiplier = 1;
			
            _fade = Mathf.Min(_fade+(1/(float)QUADS_PER_TEXTURE_REPEAT), 1);
        }
		
        _samplePoints[_curSample].uvCounter = _uvCounter;
        _prevPos = __targetPos;
		
        _curSample++;
        _uvCounter++;
        if(_curSample >= _samplePoints.Length)
        {
            _curSample = 0;
            _sampleBufferFull = true;
        }
		
        // Once the buffer has wrapped, _curSample points at the oldest sample, so the loop walks
        // from oldest to newest. Before that it walks slots 0 to _curSample-1.
        int __count = _sampleBufferFull ? _samplePoints.Length : _curSample;
        int __start = _sampleBufferFull ? _curSample : 0;
		
        for(int i=0; i<__count-1; i++)
        {
            int __index = (__start+i) % _samplePoints.Length;
            int __next = (__start+i+1) % _samplePoints.Length;
			
            Debug.DrawLine(_samplePoints[__index].leftPos, _samplePoints[__next].leftPos, Color.red);
            Debug.DrawLine(_samplePoints[__index].rightPos, _samplePoints[__next].rightPos, Color.green);
			
            // The texture repeats every four quads; for example, uvCounter 6 gives V from 0.5 to
            // 0.75.
            float __uvStart = (_samplePoints[__index].uvCounter % QUADS_PER_TEXTURE_REPEAT) / (float)QUADS_PER_TEXTURE_REPEAT;
            float __uvEnd = __uvStart + 1 / (float)QUADS_PER_TEXTURE_REPEAT;
			
            SamplePoint __sp = _samplePoints[__index];
            SamplePoint __spNext = _samplePoints[__next];
			
            _vertices[i*4+0] = __sp.leftPos;
            _vertices[i*4+1] = __sp.rightPos;
            _vertices[i*4+2] = __spNext.leftPos;
            _vertices[i*4+3] = __spNext.rightPos;
			
            _normals[i*4+0] = __sp.leftNormal;
            _normals[i*4+1] = __sp.rightNormal;
            _normals[i*4+2] = __spNext.leftNormal;
            _normals[i*4+3] = __spNext.rightNormal;
			
            _uvs[i*4+0] = new Vector2(0, __uvStart);
            _uvs[i*4+1] = new Vector2(1, __uvStart);
            _uvs[i*4+2] = new Vector2(0, __uvEnd);
            _uvs[i*4+3] = new Vector2(1, __uvEnd);
			
			
            Color __c1 = Color.white;
            Color __c2 = Color.white;
			
            __c1.a = _samplePoints[__index].fade;
            __c2.a = _samplePoints[__next].fade;
			
            // Alpha tapers at both ends, so the first quad starts at 0 and the last ends at 0.
            // With 16 samples, i=14 gives n=1, so its near edge is scaled by 1/3 and its far edge
            // by 0.
            if(i<4)
            {
                __c1.a *= i/3.0f;
                __c2.a *= (i+1)/3.0f;
            }
			
            if(i+4 >= __count)
            {
                int n = __count-(i+1);
                __c1.a *=  n/3.0f;
                __c2.a *= (n-1)/3.0f;
            }

			
            _colors[i*4+0] = __c1;
            _colors[i*4+1] = __c1;
            _colors[i*4+2] = __c2;
            _colors[i*4+3] = __c2;
			
        }
		
        // The two meshes alternate, so the mesh being written is not the one assigned on the
        // previous call. Quads the loop did not reach keep zero vertices and collapse to nothing.
        _currentMesh = (_currentMesh == _mesh) ? _mesh2 : _mesh;
        _currentMesh.vertices = _vertices;
        _currentMesh.normals = _normals;
        _currentMesh.colors = _colors;
        _currentMesh.uv = _uvs;
        _mf.sharedMesh = _currentMesh;
        _currentMesh.RecalculateBounds();
    }
	
    public void DoReset()
    {
        // Zeroing the vertices collapses every quad. Colors, UVs and normals are left as they are
        // until later Plot calls overwrite them.
        _uvCounter = 0;
        _fade = 0;
        _curSample = 0;
        _sampleBufferFull = false;
		
        for(int i=0; i<_vertices.Length; i++)
        {
            _vertices[i] = Vector3.zero;
        }
		
		
        _currentMesh = (_currentMesh == _mesh) ? _mesh2 : _mesh;
        _currentMesh.vertices = _vertices;
        _currentMesh.normals = _normals;
        _currentMesh.colors = _colors;
        _currentMesh.uv = _uvs;
        _mf.sharedMesh = _currentMesh;
    }
}
