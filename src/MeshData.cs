/*
 * Vertex, UV and triangle lists for a mesh, whose normalize methods divide pixel coordinates by an
 * image size in place.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class MeshData
{
	public List<Vector3> vertices = new List<Vector3>();
	public List<Vector2> uvs = new List<Vector2>();
	public List<int> triangles = new List<int>();
	
	/// <summary>
	/// Turns pixel x and y into 0..1 of a __width by __height image.
	/// </summary>
	public void NormalizeVertices(int __width, int __height)
	{
		for (int i = 0; i < vertices.Count; i++)
		{
			Vector3 __v = vertices[i];
			__v.x /= (float)__width;
			__v.y /= (float)__height;
			vertices[i] = __v;
		}
	}
	
	/// <summary>
	/// Same as NormalizeVertices, applied to the UVs: for a 128 by 128 image, a UV of (64, 32)
	/// becomes (0.5, 0.25).
	/// </summary>
	public void NormalizeUVs(int __width, int __height)
	{
		for (int i = 0; i < uvs.Count; i++)
		{
			Vector2 __uv = uvs[i];
			__uv.x /= (float)__width;
			__uv.y /= (float)__height;
			uvs[i] = __uv;
		}
	}
}
