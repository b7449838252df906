/*
 * Divides a sprite's pixel buffer into rectangles by recursive halving and emits each finished
 * rectangle as a quad into either an opaque or a translucent mesh. BuildMesh resets the shared
 * static meshes and counters, then builds a root Node covering the whole texture and processes it.
 * Each Node checks its alpha values and then either splits into two child nodes, emits an opaque
 * quad, emits a translucent quad, or emits nothing. Because nodes write into static meshes,
 * overlapping BuildMesh calls would mix their output. Geometry is built in pixel units and is
 * passed the texture size for normalization only after the whole tree is processed.
 */
using UnityEngine;
using System.Collections.Generic;

public struct Vector2I
{
	public int x;
	public int y;
	
	public Vector2I(int __x, int __y)
	{
		x = __x;
		y = __y;
	}
	
	public override string ToString()
	{
		return x + "," + y;
	}
}

public class SpriteMeshBuilder
{
	private Node _root;
	/// <summary>
	/// Reset at the start of each BuildMesh; every emitted quad adds two.
	/// </summary>
	public static int translucentTriangles = 0;
	public static int opaqueTriangles = 0;
	/// <summary>
	/// Static so nested Node instances can append without holding a builder reference; replaced on
	/// every BuildMesh.
	/// </summary>
	private static MeshData translucentMesh;	
	private static MeshData opaqueMesh;
	
	public void BuildMesh(ColorBuffer __sourceTex, out MeshData __opaque, out MeshData __translucent)
	{
		Color[] pixels = __sourceTex.GetPixels();
		translucentMesh = new MeshData();
		opaqueMesh = new MeshData();
		opaqueTriangles = 0;
		translucentTriangles = 0;
		
		// The pitch is the texture width, so pixel (x,y) sits at index x + y*width in the flat
		// array.
		_root = new Node(0, 0, __sourceTex.width, __sourceTex.height, pixels, __sourceTex.width);
		_root.Process();
		
		// Normalization runs once, after every quad from the tree has been added.
		translucentMesh.NormalizeVertices(__sourceTex.width, __sourceTex.height);
		translucentMesh.NormalizeUVs(__sourceTex.width, __sourceTex.height);
		opaqueMesh.NormalizeVertices(__sourceTex.width, __sourceTex.height);
		opaqueMesh.NormalizeUVs(__sourceTex.width, __sourceTex.height);
		
		__opaque = opaqueMesh;
		__translucent = translucentMesh;
	}
	
	private class Node
	{	
		private const int MAX_POLYGON_WIDTH = 128;
		private const int MAX_POLYGON_HEIGHT = 128;		
		
		private const float ALPHA_OFF = 0.01f; // anything less than this alpha is deemed completely transparent		
        private const float ALPHA_ON = 0.8f; // anything greater than or equal to this is deemed completely opaque

		private Node[] children;
		private int startx;
		private int starty;
		private int width;
		private int height;
		/// <summary>
		/// Row stride into the pixels array, which every node in the tree shares.
		/// </summary>
		private int pitch;
		private Color[] pixels;
		
		public Node(int __x, int __y, int __width, int __height, Color[] __pixels, int __pitch)
		{
			startx = __x;
			starty = __y;
			width = __width;
			height = __height;
			pitch = __pitch;
			pixels = __pixels;
		}
		
		public override string ToString()
		{
			return "(" + startx + "," + starty + "," + width + "," + height + ")";
		}
		
		public void Process()
		{
			int left = startx;
			int right = startx + width - 1;
			int top = starty;
			int bottom = starty + height - 1;
			
			// Corner alphas give a cheap first guess: corners 1,1,0,0 average 0.5, which lies
			// between the thresholds, so the node splits without scanning its pixels.
			float tlalpha = pixels[left + (top * pitch)].a;
			float tralpha = pixels[right + (top * pitch)].a;
			float bralpha = pixels[right + (bottom * pitch)].a;
			float blalpha = pixels[left + (bottom * pitch)].a;
			
			float average = (tlalpha + tralpha + bralpha + blalpha) / 4.0f;
						
			// if not (all transparent or all opaque), split it
			if (average > ALPHA_OFF && average < ALPHA_ON)
			{
				Split();
			}
			else if (average >= ALPHA_ON)
			{				
				float minAlpha = float.MaxValue;
				// Corners alone can mislead, so every pixel is checked, and any pixel below
				// ALPHA_ON forces a split.
				for (int y = top; y <= bottom; y++)
				{					
					for (int x = left; x <= right; x++)
					{
						float alpha = pixels[x + (y * pitch)].a;
						minAlpha = Mathf.Min(minAlpha, alpha);
						if (alpha < ALPHA_ON)
						{
							Split();
							return;
						}
					}
				}
				
				// A fully opaque region wider or taller than 128 still splits, which caps the size
				// of an opaque quad.
				if (width > MAX_POLYGON_WIDTH || height > MAX_POLYGON_HEIGHT)
				{
					Split();
					return;
				}
				
				// all "opaque"
				CreateOpaquePoly();
			}
			else // all "transparent"
			{
				// If every pixel is at or below ALPHA_OFF, nothing is emitted and the region is
				// left out of both meshes.
				float maxAlpha = float.MinValue;
    			for (int y = top; y <= bottom; y++)
    			{
    				for (int x = left; x <= right; x++)
    				{
    					float alpha = pixels[x + (y * pitch)].a;
    					maxAlpha = Mathf.Max(maxAlpha, alpha);
    					if (alpha > ALPHA_OFF)
    					{
    						// partially transparent pixel, we want to rebuild it into a full poly
							Split();
    						return;
    					}
    				}
    			}
			}
		}

		
		private void Split()
		{
			// A split happens only when both halves stay at least this size. For example, width
			// 100 and height 70 skips the width split because 100 < 128, then splits the height
			// into 35 and 35. Width 100 and height 40 fails both checks and becomes one
			// translucent quad.
			const int MIN_POLYGON_WIDTH = 64;
			const int MIN_POLYGON_HEIGHT = 32;
			
			// split it along the major axis if we can
			if (width > height && width >= MIN_POLYGON_WIDTH * 2)
			{
				children = new Node[2];				
				int leftWidth = width / 2;
				int rightWidth = width - leftWidth;
				children[0] = new Node(startx, starty, leftWidth, height, pixels, pitch);
				children[1] = new Node(startx + leftWidth, starty, rightWidth, height, pixels, pitch);

				children[0].Process();
				children[1].Process();
			}
			else if (height >= MIN_POLYGON_HEIGHT * 2)
			{
				children = new Node[2];
				int topHeight = height / 2;
				int botHeight = height - topHeight;
				children[0] = new Node(startx, starty, width, topHeight, pixels, pitch);
				children[1] = new Node(startx, starty + topHeight, width, botHeight, pixels, pitch);
				
				children[0].Process();
				children[1].Process();
			}
			else
			{
				CreateTranslucentPoly();
			}
		}
		
		private void CreateTranslucentPoly()
		{
			translucentTriangles += 2;
			
			List<Vector3> vertices = translucentMesh.vertices;
			List<Vector2> uvs = translucentMesh.uvs;
			List<int> triangles = translucentMesh.triangles;
			
			// The index of the first new vertex, because triangle indices point into the shared
			// vertex list.
			int tri = vertices.Count;
			
			// Corners run (x,y), (x,y+h), (x+w,y+h), (x+w,y). The UVs repeat the positions in
			// pixel units until they are normalized.
			vertices.Add(new Vector3(startx, starty, 0));
			vertices.Add(new Vector3(startx, starty + height, 0));
			vertices.Add(new Vector3(startx + width, starty + height, 0));
			vertices.Add(new Vector3(startx + width, starty, 0));
			uvs.Add(new Vector2(startx, starty));
			uvs.Add(new Vector2(startx, starty + height));        
			uvs.Add(new Vector2(startx + width, starty + height));
			uvs.Add(new Vector2(startx + width, starty));

			// Triangles 0-1-2 and 2-3-0 cover the rectangle with the same winding.
			triangles.Add(tri + 0);
			triangles.Add(tri + 1);
			triangles.Add(tri + 2);
			triangles.Add(tri + 2);
			triangles.Add(tri + 3);
			triangles.Add(tri + 0);
		}
		
		/// <summary>
		/// Uses the same quad layout as CreateTranslucentPoly, but writes into the opaque mesh.
		/// </summary>
		private void CreateOpaquePoly()
		{
			opaqueTriangles += 2;
			
			List<Vector3> vertices = opaqueMesh.vertices;
			List<Vector2> uvs = opaqueMesh.uvs;
			List<int> triangles = opaqueMesh.triangles;
			
			int tri = vertices.Count;
			
			vertices.Add(new Vector3(startx, starty, 0));
			vertices.Add(new Vector3(startx, starty + height, 0));
			vertices.Add(new Vector3(startx + width, starty + height, 0));
			vertices.Add(new Vector3(startx + width, starty, 0));
			uvs.Add(new Vector2(startx, starty));
			uvs.Add(new Vector2(startx, starty + height));        
			uvs.Add(new Vector2(startx + width, starty + height));
			uvs.Add(new Vector2(startx + width, starty));

			triangles.Add(tri + 0);
			triangles.Add(tri + 1);
			triangles.Add(tri + 2);
			triangles.Add(tri + 2);
			triangles.Add(tri + 3);
			triangles.Add(tri + 0);
		}		
	}
}
