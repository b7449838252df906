/*
 * Draws a frame-time bar graph in a corner viewport after the camera renders. Each column is a
 * vertex pair whose top y is set to deltaTime times heightScale, and a green strip marks the
 * height of a 1/30-second frame. SetupMesh rebuilds the arrays when frames changes, and Update
 * writes the newest sample into the shared vertices array. OnPostRender then draws the mesh in a
 * pixel viewport frames wide and 50 high.
 */
using UnityEngine;

public class Statistics : MonoBehaviour
{
	public float heightScale = 1000;
	public bool heartBeat = true;
	public int frames = 60;
	
	Mesh mesh;
	Vector3[] vertices;
	int curFrame = 0;
	
	Material mat;
	
	static Statistics _instance;
	
	int history = 60;
	
	public static void Init()
	{
		if(_instance != null) return;
	}
	
	protected void Awake()
	{ _instance = this; }
	
	protected void Start()
	{
		mesh = new Mesh();
		SetupMesh();
		
		// The inline shader draws vertex colours with depth testing and writing off, so the graph
		// shows over everything.
		mat = new Material("Shader \"FramerateGraph\" {Properties {}SubShader { Tags {\"Queue\" = \"Overlay\" } Pass {    Blend Off    ZWrite Off ZTest Always Cull Off Fog { Mode Off }    BindChannels {\t\tBind \"Vertex\", vertex\t\tBind \"Color\", color\t}   SetTexture[_Dummy] {      combine primary}} } }");
	}
	
	void OnDestroy()
	{ _instance = null; Destroy(mesh); Destroy(mat); }
	
	void SetupMesh()
	{
		history = frames;
		// Vertices 2x and 2x+1 are the bottom and top of column x, followed by four vertices for
		// the target strip; for example, frames 60 gives 124 vertices.
		vertices = new Vector3[history * 2 + 4];
		
		Color[] lColors = new Color[vertices.Length];
		
		int x = 0;
		for (x = 0; x < history; x++)
		{
			vertices [x * 2] = new Vector3(x, 0, 0);
			vertices [x * 2 + 1] = new Vector3(x, 1, 0);
			
			lColors[x * 2] = Color.red;
			lColors[x * 2 + 1] = Color.red;
		}
		
		// With heightScale 1000, the 1/30-second line sits at about 33.3, with a strip 3 units
		// thick just below it.
		float lFPStargetY = 0.033333f * heightScale;
		
		vertices [x * 2] = new Vector3(0, lFPStargetY - 3, 0);
		vertices [x * 2 + 1] = new Vector3(0, lFPStargetY, 0);	
		vertices [x * 2 + 2] = new Vector3(history, lFPStargetY, 0);
		vertices [x * 2 + 3] = new Vector3(history, lFPStargetY - 3, 0);
		
		lColors[x * 2] = Color.green;
		lColors[x * 2 + 1] = Color.green;
		lColors[x * 2 + 2] = Color.green;
		lColors[x * 2 + 3] = Color.green;
		
		int[] tri = new int[(history * 2 - 2) * 6 + 6];
		
		int i = 0;
		// Each neighbouring pair of columns forms a quad of two triangles; the strip's quad
		// follows after the loop.
		for (i = 0; i < history - 1; i++)
		{
			tri [i * 6 + 0] = i * 2 + 0;
			tri [i * 6 + 1] = i * 2 + 1;
			tri [i * 6 + 2] = i * 2 + 2;
			tri [i * 6 + 3] = i * 2 + 3;
			tri [i * 6 + 4] = i * 2 + 2;
			tri [i * 6 + 5] = i * 2 + 1;
		}
				
		tri [i * 6 + 0] = x * 2 + 0;
		tri [i * 6 + 1] = x * 2 + 1;
		tri [i * 6 + 2] = x * 2 + 2;
		tri [i * 6 + 3] = x * 2 + 2;
		tri [i * 6 + 4] = x * 2 + 3;
		tri [i * 6 + 5] = x * 2 + 0;
		
		mesh.Clear();
		mesh.vertices = vertices;
		
		mesh.uv = new Vector2[vertices.Length];
		mesh.colors = lColors;
		
		mesh.triangles = tri;
	}
	
	protected void Update()
	{
		// Changing frames at runtime rebuilds the mesh; values of 2 or less are ignored.
		if (history != frames && frames > 2)
		{
			SetupMesh();
		}
		
		// Heartbeat mode writes samples into a ring, wrapping from column history-1 back to 0;
		// otherwise every column shifts left and the newest sample goes in the last column.
		if (heartBeat)
		{
			curFrame %= history;
			// Example: at 60 fps with heightScale 1000, a bar is about 16.7 units high.
			vertices [curFrame * 2 + 1].y = Time.deltaTime * heightScale;
			
			curFrame++;
		}
		else
		{
			for (int i = 0; i < history - 1; i++)
			{
				vertices [i * 2 + 1].y = vertices [(i + 1) * 2 + 1].y;
			}
			
			vertices [(history - 1) * 2 + 1].y = Time.deltaTime * heightScale;
		}
		
		mesh.vertices = vertices;
	}
	
	protected void OnPostRender()
	{
		GL.PushMatrix();
		GL.Viewport(new Rect(0, 0, frames, 50));
		GL.LoadIdentity();
		// Maps one pixel to one graph unit, so x spans the columns and anything above 50 is
		// clipped.
		GL.LoadPixelMatrix(0, frames, 0, 50);
		
		mat.SetPass(0);
		Graphics.DrawMeshNow(mesh, transform.position, transform.rotation);
		
		GL.PopMatrix();
	}
}
