/*
 * Shows an image downloaded from pictureURL on a flat quad built at runtime. Start first builds a
 * defaultWidth by defaultHeight quad and then waits for the WWW download. When the download
 * succeeds, it puts the texture on the renderer's material and shrinks the quad so the picture
 * keeps its aspect ratio inside that box. The vertex array is shared between BuildMesh and Start,
 * so BuildMesh must run first for __mesh to exist when the sizes are rewritten. OnDestroy frees
 * the mesh, material and texture created at runtime.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class RemoteImage : MonoBehaviour 
{
	//------------------------------------------------
	public string pictureURL;
	//------------------------------------------------
	
	Mesh __mesh;
	Material __material;
	Vector3[] __vertices = new Vector3[4];
	public float defaultWidth = 50.0f;
	public float defaultHeight = 50.0f;
	
	/// <summary>
	/// Runs as a coroutine; with no URL, no mesh is built and OnDestroy finds nothing to free.
	/// </summary>
	IEnumerator Start()
	{
		if(string.IsNullOrEmpty(pictureURL))
			yield break;
		BuildMesh();

		if(!string.IsNullOrEmpty(pictureURL))
		{
			var __request = new WWW(pictureURL);
		
			// Suspends the coroutine until the download finishes or fails.
			yield return __request;
		
			if(string.IsNullOrEmpty(__request.error))
			{
				var __tex = __request.texture;
				// Reading renderer.material gives this renderer its own material instance, which
				// is why OnDestroy destroys it.
				__material = renderer.material;
				__material.mainTexture = __tex;

				// the picture's aspect, fitted inside the default size
				float __scale = Mathf.Min(defaultWidth / __tex.width, defaultHeight / __tex.height);
				// Example: a 200x100 texture with 50x50 defaults gives scale min(0.25, 0.5) =
				// 0.25, so the quad becomes 50x25, still anchored at the local origin.
				float __width = __tex.width * __scale, __height = __tex.height * __scale;
				__vertices[0] = new Vector3(0.0f,			0.0f, 0);
				__vertices[1] = new Vector3(0.0f,			__height, 0);
				__vertices[2] = new Vector3(__width,	__height, 0);
    			__vertices[3] = new Vector3(__width,	0.0f, 0);
				
				// Only positions change, so the uv, normals and triangles from BuildMesh stay
				// valid; bounds are recomputed so culling uses the new size.
				__mesh.vertices = __vertices;
				__mesh.RecalculateBounds();
			}
			else
				Debug.LogWarning("Failed to load image: " + pictureURL + " Error: " + __request.error);
			// Dispose runs after success and failure alike.
			__request.Dispose();
		}
	}
	
	/// <summary>
	/// Runtime-created meshes and materials are not freed with the GameObject, so they are
	/// destroyed here.
	/// </summary>
	void OnDestroy()
	{
		if(__mesh != null)
			Destroy(__mesh);
		if(__material != null)
		{
			Destroy(__material.mainTexture);
			Destroy(__material);
		}
	}
	
	/// <summary>
	/// Builds a quad in the XY plane with one corner at the local origin and normals facing -Z, and
	/// assigns it through sharedMesh.
	/// </summary>
	void BuildMesh()
	{
		Vector2[] __uv = new Vector2[4];
		Vector3[] __normals = new Vector3[4];
		int[] __triangles = new int[6];
		
		__vertices[0] = new Vector3(0.0f,			0.0f, 0);
		__vertices[1] = new Vector3(0.0f,			defaultHeight, 0);
		__vertices[2] = new Vector3(defaultWidth,	defaultHeight, 0);
    	__vertices[3] = new Vector3(defaultWidth,	0.0f, 0);

		__uv[0] = new Vector2(0, 0);
    	__uv[1] = new Vector2(0, 1);
    	__uv[2] = new Vector2(1, 1);
    	__uv[3] = new Vector2(1, 0);
		
		__normals[0] = new Vector3(0, 0, -1);
		__normals[1] = new Vector3(0, 0, -1);
		__normals[2] = new Vector3(0, 0, -1);
		__normals[3] = new Vector3(0, 0, -1);
					
    	// The two triangles 0-1-2 and 2-3-0 cover the quad, wound clockwise when seen from -Z, the
    	// side the normals face.
    	__triangles[0] = 0;
    	__triangles[1] = 1;
    	__triangles[2] = 2;
    	__triangles[3] = 2;
    	__triangles[4] = 3;
    	__triangles[5] = 0;
		
		__mesh = new Mesh();
		__mesh.vertices = __vertices;
		__mesh.uv = __uv;
		__mesh.normals = __normals;
		__mesh.triangles = __triangles;
		
		gameObject.GetComponent<MeshFilter>().sharedMesh = __mesh;
	}
	
	/// <summary>
	/// Draws the defaultWidth by defaultHeight box in world space, not the fitted image size.
	/// </summary>
	void OnDrawGizmos()
	{
		// debug bounding box
		Gizmos.color = Color.red;
		Gizmos.DrawLine(transform.TransformPoint(new Vector3(0.0f, 			 0.0f, 0)), 	   transform.TransformPoint(new Vector3(0.0f, 		 defaultHeight, 0)));
		Gizmos.DrawLine(transform.TransformPoint(new Vector3(defaultWidth,   defaultHeight, 0)), transform.TransformPoint(new Vector3(0.0f, 		 defaultHeight, 0)));

		Gizmos.DrawLine(transform.TransformPoint(new Vector3(0.0f, 			 0.0f, 0)),     transform.TransformPoint(new Vector3(defaultWidth,  0.0f, 0)));
		Gizmos.DrawLine(transform.TransformPoint(new Vector3(defaultWidth,   defaultHeight, 0)), transform.TransformPoint(new Vector3(defaultWidth,  0.0f, 0)));
	}
}
