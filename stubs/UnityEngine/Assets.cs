// Stand-in for the Unity engine: Resources, textures (real pixels, PNG read and write), meshes, materials, shaders,
// renderers, cameras, GUI/GL/Graphics/Gizmos as plain records. No renderer: nothing reaches a screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
	public enum TextureWrapMode { Repeat, Clamp }
	public enum FilterMode { Point, Bilinear, Trilinear }

	public static class Resources
	{
		static string _root;
		/// <summary>The Resources folder: UNITY_RESOURCES names it, else the first Resources/ found upwards from the program or the working folder.</summary>
		public static string root
		{
			get
			{
				if (_root != null) return _root;
				_root = Environment.GetEnvironmentVariable("UNITY_RESOURCES");
				foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
					for (DirectoryInfo d = new DirectoryInfo(start); _root == null && d != null; d = d.Parent)
						if (Directory.Exists(Path.Combine(d.FullName, "Resources"))) _root = Path.Combine(d.FullName, "Resources");
				return _root ?? "Resources";
			}
			set { _root = value; }
		}
		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static Object Load(string path, Type type)
		{
			Object o = Host.LoadAsset(path);
			if (o == null) o = LoadFile(path, type);
			if (o == null) return null;
			if (type.IsInstanceOfType(o)) return o;
			GameObject go = o as GameObject;
			if (go != null && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
			return null;
		}
		static Object LoadFile(string path, Type type)
		{
			string dir = Path.Combine(root, Path.GetDirectoryName(path) ?? "");
			if (!Directory.Exists(dir)) return null;
			// Any file that is not a PNG becomes a TextAsset here, whatever its extension. Unity
			// makes TextAssets only of text and .bytes files.
			foreach (string f in Directory.GetFiles(dir, Path.GetFileName(path) + ".*"))
			{
				string ext = Path.GetExtension(f).ToLowerInvariant();
				if (ext == ".png" && !typeof(TextAsset).IsAssignableFrom(type))
				{
					Texture2D t = Texture2D.FromPNG(File.ReadAllBytes(f));
					t.name = Path.GetFileName(path);
					return t;
				}
				if (ext == ".png" || type == typeof(Texture2D)) continue;
				TextAsset a = new TextAsset(File.ReadAllBytes(f));
				a.name = Path.GetFileName(path);
				return a;
			}
			return null;
		}
		public static Object[] FindObjectsOfTypeAll(Type t) { return Object.FindObjectsOfType(t); }
		public static AsyncOperation UnloadUnusedAssets() { GC.Collect(); return new AsyncOperation { _done = true }; }
	}

	public class TextAsset : Object
	{
		byte[] _bytes;
		public TextAsset() { _bytes = new byte[0]; }
		public TextAsset(string text) { _bytes = Encoding.UTF8.GetBytes(text); }
		internal TextAsset(byte[] b) { _bytes = b; }
		public string text { get { return Encoding.UTF8.GetString(_bytes); } }
		public byte[] bytes { get { return _bytes; } }
	}

	public class Texture : Object
	{
		protected int _width, _height;
		public virtual int width { get { return _width; } set { _width = value; } }
		public virtual int height { get { return _height; } set { _height = value; } }
		public TextureWrapMode wrapMode;
		public FilterMode filterMode = FilterMode.Bilinear;
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active;
		internal Color[] _pixels;
		public RenderTexture(int w, int h, int depth) { _width = w; _height = h; _pixels = new Color[w * h]; }
	}

	public class Texture2D : Texture
	{
		Color[] _pixels;
		public TextureFormat format;
		public Texture2D(int w, int h) : this(w, h, TextureFormat.ARGB32, true) { }
		public Texture2D(int w, int h, TextureFormat f, bool mipmap) { _width = w; _height = h; format = f; _pixels = new Color[w * h]; }
		public override int width { get { return _width; } set { } }
		public override int height { get { return _height; } set { } }

		public Color GetPixel(int x, int y)
		{
			if (wrapMode == TextureWrapMode.Clamp) { x = Mathf.Clamp(x, 0, _width - 1); y = Mathf.Clamp(y, 0, _height - 1); }
			else { x = ((x % _width) + _width) % _width; y = ((y % _height) + _height) % _height; }
			return _pixels[y * _width + x];
		}
		public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < _width && y < _height) _pixels[y * _width + x] = c; }
		public Color[] GetPixels() { return (Color[])_pixels.Clone(); }
		/// <summary>
		/// The block is not checked against the texture here. A block outside it throws
		/// IndexOutOfRangeException, or, when only x runs past the width, reads on into the next
		/// row. Unity rejects any block out of bounds.
		/// </summary>
		public Color[] GetPixels(int x, int y, int w, int h)
		{
			Color[] r = new Color[w * h];
			for (int j = 0; j < h; j++) for (int i = 0; i < w; i++) r[j * w + i] = _pixels[(y + j) * _width + x + i];
			return r;
		}
		public Color32[] GetPixels32()
		{
			Color32[] r = new Color32[_pixels.Length];
			for (int i = 0; i < r.Length; i++) r[i] = _pixels[i];
			return r;
		}
		/// <summary>
		/// An array of the wrong length is copied as far as it goes here, where Unity's SetPixels
		/// rejects it.
		/// </summary>
		public void SetPixels(Color[] c) { Array.Copy(c, _pixels, Math.Min(c.Length, _pixels.Length)); }
		public void SetPixels(int x, int y, int w, int h, Color[] c)
		{
			for (int j = 0; j < h; j++) for (int i = 0; i < w; i++) _pixels[(y + j) * _width + x + i] = c[j * w + i];
		}
		/// <summary>UV (0,0) is the bottom-left texel, UV (i/width) texel i, as in the engine.</summary>
		public Color GetPixelBilinear(float u, float v) { return Bilinear(u * _width, v * _height); }
		/// <summary>Blends the four texels about a point in texels (texel i at i).</summary>
		internal Color Bilinear(float x, float y)
		{
			int x0 = Mathf.FloorToInt(x), y0 = Mathf.FloorToInt(y);
			float fx = x - x0, fy = y - y0;
			Color a = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
			Color b = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
			return Color.Lerp(a, b, fy);
		}
		/// <summary>Copies from the active RenderTexture (the screen, blank, when none is active).</summary>
		public void ReadPixels(Rect r, int dx, int dy, bool mip = false)
		{
			RenderTexture src = RenderTexture.active;
			for (int j = 0; j < (int)r.height; j++)
				for (int i = 0; i < (int)r.width; i++)
				{
					int sx = (int)r.x + i, sy = (int)r.y + j;
					Color c = src != null && sx < src.width && sy < src.height ? src._pixels[sy * src.width + sx] : Color.black;
					SetPixel(dx + i, dy + j, c);
				}
		}
		/// <summary>
		/// Apply does nothing here, while Unity uploads the changed pixels to the GPU. GetPixel
		/// sees a SetPixel at once here, with or without Apply.
		/// </summary>
		public void Apply() { }
		public void Apply(bool mip) { }
		/// <summary>
		/// Resize clears every pixel to an all-zero colour and keeps the format, while Unity leaves
		/// the content undefined.
		/// </summary>
		public bool Resize(int w, int h) { _width = w; _height = h; _pixels = new Color[w * h]; return true; }

		/// <summary>A PNG (8-bit RGBA, rows bottom-up as Unity keeps them).</summary>
		public byte[] EncodeToPNG()
		{
			MemoryStream raw = new MemoryStream();
			for (int y = _height - 1; y >= 0; y--)
			{
				raw.WriteByte(0);
				for (int x = 0; x < _width; x++)
				{
					Color32 c = _pixels[y * _width + x];
					raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b); raw.WriteByte(c.a);
				}
			}
			MemoryStream z = new MemoryStream();
			using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Optimal, true)) raw.WriteTo(zs);
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			byte[] ihdr = new byte[13];
			BE(ihdr, 0, _width); BE(ihdr, 4, _height); ihdr[8] = 8; ihdr[9] = 6;
			Chunk(png, "IHDR", ihdr); Chunk(png, "IDAT", z.ToArray()); Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}
		static void BE(byte[] b, int o, int v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }
		static void Chunk(Stream s, string type, byte[] data)
		{
			byte[] len = new byte[4]; BE(len, 0, data.Length); s.Write(len, 0, 4);
			byte[] td = new byte[4 + data.Length];
			Encoding.ASCII.GetBytes(type).CopyTo(td, 0); data.CopyTo(td, 4);
			s.Write(td, 0, td.Length);
			byte[] crc = new byte[4]; BE(crc, 0, (int)Crc(td)); s.Write(crc, 0, 4);
		}

		/// <summary>Reads a non-interlaced 8-bit PNG (grey, RGB, palette, grey+alpha, RGBA).</summary>
		public bool LoadImage(byte[] data)
		{
			// Only PNG is read here: a JPG gives false, where Unity's LoadImage reads it. The
			// texture's format field is left as it was.
			Texture2D t = FromPNG(data);
			if (t == null) return false;
			_width = t._width; _height = t._height; _pixels = t._pixels;
			return true;
		}
		internal static Texture2D FromPNG(byte[] d)
		{
			if (d == null || d.Length < 8 || d[0] != 137 || d[1] != 80) return null;
			int w = 0, h = 0, depth = 8, ct = 6;
			byte[] pal = null, trns = null;
			MemoryStream idat = new MemoryStream();
			for (int p = 8; p + 8 <= d.Length;)
			{
				int len = d[p] << 24 | d[p + 1] << 16 | d[p + 2] << 8 | d[p + 3];
				string type = Encoding.ASCII.GetString(d, p + 4, 4);
				int o = p + 8;
				if (type == "IHDR") { w = d[o] << 24 | d[o + 1] << 16 | d[o + 2] << 8 | d[o + 3]; h = d[o + 4] << 24 | d[o + 5] << 16 | d[o + 6] << 8 | d[o + 7]; depth = d[o + 8]; ct = d[o + 9]; }
				else if (type == "PLTE") { pal = new byte[len]; Array.Copy(d, o, pal, 0, len); }
				else if (type == "tRNS") { trns = new byte[len]; Array.Copy(d, o, trns, 0, len); }
				else if (type == "IDAT") idat.Write(d, o, len);
				p = o + len + 4;
			}
			if (depth != 8) throw new NotSupportedException("PNG bit depth " + depth);
			int bpp = ct == 0 || ct == 3 ? 1 : ct == 4 ? 2 : ct == 2 ? 3 : 4;
			idat.Position = 0;
			MemoryStream raw = new MemoryStream();
			using (ZLibStream zs = new ZLibStream(idat, CompressionMode.Decompress)) zs.CopyTo(raw);
			byte[] r = raw.ToArray();
			int stride = w * bpp;
			byte[] prev = new byte[stride], cur = new byte[stride];
			Texture2D t = new Texture2D(w, h);
			for (int y = 0; y < h; y++)
			{
				int f = r[y * (stride + 1)];
				Array.Copy(r, y * (stride + 1) + 1, cur, 0, stride);
				for (int i = 0; i < stride; i++)
				{
					int a = i >= bpp ? cur[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0;
					int pr = f == 1 ? a : f == 2 ? b : f == 3 ? (a + b) / 2 : f == 4 ? Paeth(a, b, c) : 0;
					cur[i] = (byte)(cur[i] + pr);
				}
				for (int x = 0; x < w; x++)
				{
					int i = x * bpp;
					Color32 c;
					if (ct == 0) c = new Color32(cur[i], cur[i], cur[i], 255);
					else if (ct == 4) c = new Color32(cur[i], cur[i], cur[i], cur[i + 1]);
					else if (ct == 2) c = new Color32(cur[i], cur[i + 1], cur[i + 2], 255);
					else if (ct == 3) c = new Color32(pal[cur[i] * 3], pal[cur[i] * 3 + 1], pal[cur[i] * 3 + 2], trns != null && cur[i] < trns.Length ? trns[cur[i]] : (byte)255);
					else c = new Color32(cur[i], cur[i + 1], cur[i + 2], cur[i + 3]);
					t._pixels[(h - 1 - y) * w + x] = c;
				}
				byte[] s = prev; prev = cur; cur = s;
			}
			return t;
		}
		static uint Crc(byte[] b)
		{
			uint c = 0xffffffff;
			foreach (byte x in b) { c ^= x; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xedb88320 ^ (c >> 1) : c >> 1; }
			return ~c;
		}
		static int Paeth(int a, int b, int c)
		{
			int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
			return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
		}
	}

	public struct BoneWeight
	{
		public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
		public float weight0, weight1, weight2, weight3;
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public Vector3[] normals = new Vector3[0];
		public Vector4[] tangents = new Vector4[0];
		public Vector2[] uv = new Vector2[0];
		public Vector2[] uv2 = new Vector2[0];
		public Color[] colors = new Color[0];
		public int[] triangles = new int[0];
		public Matrix4x4[] bindposes = new Matrix4x4[0];
		public BoneWeight[] boneWeights = new BoneWeight[0];
		public Bounds bounds;
		public int vertexCount { get { return vertices.Length; } }
		public void Clear()
		{
			vertices = new Vector3[0]; normals = new Vector3[0]; tangents = new Vector4[0]; uv = new Vector2[0]; uv2 = new Vector2[0];
			colors = new Color[0]; triangles = new int[0];
		}
		public void RecalculateBounds()
		{
			if (vertices.Length == 0) { bounds = new Bounds(); return; }
			Bounds b = new Bounds(vertices[0], Vector3.zero);
			foreach (Vector3 v in vertices) b.Encapsulate(v);
			bounds = b;
		}
		public void RecalculateNormals()
		{
			normals = new Vector3[vertices.Length];
			// Every normal is set to Vector3.back whatever the triangles are, while Unity works
			// the normals out from the triangles.
			for (int i = 0; i < normals.Length; i++) normals[i] = Vector3.back;
		}
	}

	public class Shader : Object
	{
		static Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();
		/// <summary>A shader object for any name (there is no renderer to compile it).</summary>
		public static Shader Find(string name)
		{
			Shader s;
			if (!_shaders.TryGetValue(name, out s)) { s = new Shader(); s.name = name; _shaders[name] = s; }
			return s;
		}
	}

	public class Material : Object
	{
		public Shader shader;
		public Texture mainTexture;
		public Vector2 mainTextureOffset;
		public Vector2 mainTextureScale = Vector2.one;
		public Color color = Color.white;
		int _renderQueue = -1;
		/// <summary>
		/// Unset, the queue is 2000 here whatever the shader is, while Unity takes it from the
		/// shader, such as 3000 for a transparent one.
		/// </summary>
		public int renderQueue { get { return _renderQueue >= 0 ? _renderQueue : 2000; } set { _renderQueue = value; } }
		Material() { }	// for Instantiate
		public Material(Shader s) { shader = s; if (s != null) name = s.name; }
		public Material(Material m) { shader = m.shader; mainTexture = m.mainTexture; mainTextureOffset = m.mainTextureOffset; mainTextureScale = m.mainTextureScale; color = m.color; _renderQueue = m._renderQueue; name = m.name; }
		/// <summary>
		/// Unity compiles this string as shader source, while here it is only used as a name for
		/// Shader.Find.
		/// </summary>
		public Material(string source) { shader = Shader.Find(source); }
		public bool SetPass(int pass) { return true; }
		/// <summary>
		/// Only the main colour is kept here: other property names are ignored, and GetColor gives
		/// the main colour for any name. Unity keeps each property apart.
		/// </summary>
		public void SetColor(string n, Color c) { if (n == "_Color" || n == "_TintColor") color = c; }
		public Color GetColor(string n) { return color; }
		public void SetTexture(string n, Texture t) { if (n == "_MainTex") mainTexture = t; }
	}

	public class Renderer : Component
	{
		internal bool _enabled = true;
		public Material sharedMaterial;
		/// <summary>
		/// Only the first material is kept here, while Unity keeps the whole array, one per
		/// submesh.
		/// </summary>
		public Material[] sharedMaterials { get { return sharedMaterial == null ? new Material[0] : new[] { sharedMaterial }; } set { sharedMaterial = value != null && value.Length > 0 ? value[0] : null; } }
		public bool enabled { get { return _enabled; } set { _enabled = value; } }
		/// <summary>
		/// Unity's isVisible means seen by some camera, while here it only checks that the renderer
		/// is enabled and its object active.
		/// </summary>
		public bool isVisible { get { return _enabled && gameObject.activeInHierarchy; } }
		public bool castShadows, receiveShadows;
		/// <summary>The renderer's own material: the shared one is copied on first use, as Unity does.</summary>
		public Material material
		{
			get
			{
				if (sharedMaterial != null && !_ownMaterial) { sharedMaterial = new Material(sharedMaterial); _ownMaterial = true; }
				return sharedMaterial;
			}
			set { sharedMaterial = value; _ownMaterial = true; }
		}
		[NonSerialized] bool _ownMaterial;
		public virtual Bounds bounds
		{
			get
			{
				// A SkinnedMeshRenderer has no MeshFilter, so its bounds here are an empty box at
				// its position, where Unity gives the skinned mesh's bounds. Unity's box is also
				// built around the mesh's local bounds, which can make it larger than this box
				// around the transformed vertices.
				MeshFilter f = GetComponent<MeshFilter>();
				if (f == null || f.sharedMesh == null || f.sharedMesh.vertices.Length == 0) return new Bounds(transform.position, Vector3.zero);
				Bounds b = new Bounds(transform.TransformPoint(f.sharedMesh.vertices[0]), Vector3.zero);
				foreach (Vector3 v in f.sharedMesh.vertices) b.Encapsulate(transform.TransformPoint(v));
				return b;
			}
		}
	}
	public class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh; public Transform[] bones = new Transform[0]; }

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
		/// <summary>The filter's own mesh (a copy of a shared one on first use, a new one when there is none).</summary>
		public Mesh mesh
		{
			get
			{
				if (sharedMesh == null) { sharedMesh = new Mesh(); _own = true; }
				else if (!_own) { Mesh m = new Mesh(); CopyMesh(sharedMesh, m); sharedMesh = m; _own = true; }
				return sharedMesh;
			}
			set { sharedMesh = value; _own = true; }
		}
		[NonSerialized] bool _own;
		/// <summary>
		/// Bind poses and bone weights are not copied, so the filter's own mesh starts with none of
		/// them, unlike Unity's copy.
		/// </summary>
		static void CopyMesh(Mesh a, Mesh b)
		{
			b.name = a.name; b.vertices = (Vector3[])a.vertices.Clone(); b.normals = (Vector3[])a.normals.Clone(); b.uv = (Vector2[])a.uv.Clone();
			b.uv2 = (Vector2[])a.uv2.Clone(); b.colors = (Color[])a.colors.Clone(); b.triangles = (int[])a.triangles.Clone(); b.tangents = (Vector4[])a.tangents.Clone(); b.bounds = a.bounds;
		}
	}

	public enum CameraClearFlags { Skybox = 1, Color = 2, Depth = 3, Nothing = 4 }

	public class Camera : Behaviour
	{
		internal static Camera _current;
		public static Camera current { get { return _current; } }
		/// <summary>The first enabled camera tagged MainCamera.</summary>
		public static Camera main
		{
			get
			{
				foreach (Object o in FindObjectsOfType(typeof(Camera)))
				{
					Camera c = (Camera)o;
					if (c.enabled && c.gameObject.tag == "MainCamera") return c;
				}
				return null;
			}
		}
		public bool orthographic;
		public bool isOrthoGraphic { get { return orthographic; } set { orthographic = value; } }
		public float orthographicSize = 5;
		public float fieldOfView = 60;
		public float nearClipPlane = 0.3f, farClipPlane = 1000f;
		public float near { get { return nearClipPlane; } set { nearClipPlane = value; } }
		public float far { get { return farClipPlane; } set { farClipPlane = value; } }
		public float depth;
		public int cullingMask = -1;
		public Color backgroundColor = Color.black;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public Rect rect = new Rect(0, 0, 1, 1);
		public RenderTexture targetTexture;
		[NonSerialized] bool _customProjection;
		[NonSerialized] Matrix4x4 _projection;
		/// <summary>
		/// Unity sizes pixelRect from targetTexture when one is set, while here it always uses the
		/// screen.
		/// </summary>
		public Rect pixelRect { get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); } }
		public float pixelWidth { get { return pixelRect.width; } }
		public float pixelHeight { get { return pixelRect.height; } }
		public float aspect { get { return pixelHeight > 0 ? pixelWidth / pixelHeight : 1; } }
		public Matrix4x4 projectionMatrix
		{
			get
			{
				if (_customProjection) return _projection;
				if (orthographic) return Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane);
				return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
			}
			set { _projection = value; _customProjection = true; }
		}
		public void ResetProjectionMatrix() { _customProjection = false; }
		/// <summary>World to camera space: the camera looks down its -z in camera space (z forward in the world).</summary>
		public Matrix4x4 worldToCameraMatrix
		{
			get
			{
				Matrix4x4 flip = Matrix4x4.identity; flip[2, 2] = -1;
				return flip * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
			}
		}
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 cam = worldToCameraMatrix.MultiplyPoint3x4(p);
			Vector4 clip = projectionMatrix * new Vector4(cam.x, cam.y, cam.z, 1);
			float w = clip.w == 0 ? 1 : clip.w;
			Rect r = pixelRect;
			return new Vector3(r.x + (clip.x / w + 1) * 0.5f * r.width, r.y + (clip.y / w + 1) * 0.5f * r.height, -cam.z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 s)
		{
			Rect r = pixelRect;
			float nx = (s.x - r.x) / r.width * 2 - 1, ny = (s.y - r.y) / r.height * 2 - 1;
			Matrix4x4 inv = projectionMatrix.inverse;
			// the point at camera depth s.z along the ray through (nx, ny)
			Vector4 a = inv * new Vector4(nx, ny, -1, 1), b = inv * new Vector4(nx, ny, 1, 1);
			Vector3 pa = new Vector3(a.x, a.y, a.z) / a.w, pb = new Vector3(b.x, b.y, b.z) / b.w;
			float t = Mathf.Approximately(pb.z, pa.z) ? 0 : (-s.z - pa.z) / (pb.z - pa.z);
			Vector3 cam = pa + (pb - pa) * t;
			return worldToCameraMatrix.inverse.MultiplyPoint3x4(cam);
		}
		public Ray ScreenPointToRay(Vector3 s)
		{
			Vector3 a = ScreenToWorldPoint(new Vector3(s.x, s.y, nearClipPlane)), b = ScreenToWorldPoint(new Vector3(s.x, s.y, nearClipPlane + 1));
			return new Ray(a, b - a);
		}
		/// <summary>
		/// Render draws nothing here, so a targetTexture's pixels stay as they were.
		/// </summary>
		public void Render() { }
	}

	/// <summary>What the GUI drew and wrote this frame (plain records), and the host's taps that its buttons answer.</summary>
	public static class GUI
	{
		public class Drawn { public Rect rect; public Texture texture; public string text; public Color color; public Matrix4x4 matrix; }
		public static Color color = Color.white;
		public static Matrix4x4 matrix = Matrix4x4.identity;
		public static bool changed;
		public static readonly List<Drawn> drawn = new List<Drawn>();
		static List<Drawn> _last = new List<Drawn>();
		static Vector2? _click, _clickNow;
		/// <summary>What was drawn in the last whole frame.</summary>
		public static IList<Drawn> lastFrame { get { return _last; } }
		/// <summary>A click at a GUI point (top-left origin, pixels) that the next OnGUI pass answers.</summary>
		public static void Click(Vector2 guiPoint) { _click = guiPoint; }
		/// <summary>Typed text for the next TextArea/TextField drawn.</summary>
		public static string typed;
		internal static void BeginFrame()
		{
			_last = new List<Drawn>(drawn);
			drawn.Clear();
			_clickNow = _click; _click = null;
		}
		internal static void Reset() { drawn.Clear(); _last.Clear(); _click = _clickNow = null; typed = null; color = Color.white; matrix = Matrix4x4.identity; }
		static Drawn Record(Rect r, Texture t, string s)
		{
			Drawn d = new Drawn { rect = r, texture = t, text = s, color = color, matrix = matrix };
			drawn.Add(d);
			return d;
		}
		public static void DrawTexture(Rect r, Texture t) { Record(r, t, null); }
		public static void DrawTexture(Rect r, Texture t, ScaleMode m) { Record(r, t, null); }
		public static void Label(Rect r, string s) { Record(r, null, s); }
		public static void Box(Rect r, string s) { Record(r, null, s); }
		public static bool Button(Rect r, string s)
		{
			Record(r, null, s);
			// Every button drawn this pass whose rectangle holds the click answers true,
			// overlapping ones included, while in Unity only one control takes the click.
			if (_clickNow == null) return false;
			Vector3 p = matrix.inverse.MultiplyPoint3x4(new Vector3(_clickNow.Value.x, _clickNow.Value.y, 0));
			return r.Contains(new Vector2(p.x, p.y));
		}
		public static string TextArea(Rect r, string s) { string v = typed ?? s; typed = null; Record(r, null, v); return v; }
		public static string TextField(Rect r, string s) { return TextArea(r, s); }
	}
	public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

	public static class GL
	{
		public static void PushMatrix() { }
		public static void PopMatrix() { }
		public static void LoadIdentity() { }
		public static void LoadPixelMatrix() { }
		public static void LoadPixelMatrix(float left, float right, float bottom, float top) { }
		public static void LoadOrtho() { }
		public static void Viewport(Rect r) { }
	}

	/// <summary>Records what was drawn (no renderer).</summary>
	public static class Graphics
	{
		public static readonly List<Mesh> drawnMeshes = new List<Mesh>();
		public static void DrawMeshNow(Mesh m, Vector3 p, Quaternion r) { drawnMeshes.Add(m); }
		public static void DrawMeshNow(Mesh m, Matrix4x4 t) { drawnMeshes.Add(m); }
		public static void Blit(Texture src, RenderTexture dst) { Blit(src, dst, null); }
		/// <summary>
		/// The material is ignored here, and only a Texture2D source is copied; any other source
		/// leaves dst as it was. Unity draws through the material's shader.
		/// </summary>
		public static void Blit(Texture src, RenderTexture dst, Material m)
		{
			Texture2D t = src as Texture2D;
			if (t == null || dst == null) return;
			for (int y = 0; y < dst.height; y++)
				for (int x = 0; x < dst.width; x++)
					dst._pixels[y * dst.width + x] = t.Bilinear((x + 0.5f) / dst.width * t.width - 0.5f, (y + 0.5f) / dst.height * t.height - 0.5f);
		}
	}

	public static class Gizmos
	{
		public static Color color;
		public static Matrix4x4 matrix = Matrix4x4.identity;
		public static void DrawLine(Vector3 a, Vector3 b) { }
		public static void DrawCube(Vector3 c, Vector3 s) { }
		public static void DrawWireCube(Vector3 c, Vector3 s) { }
		public static void DrawSphere(Vector3 c, float r) { }
		public static void DrawWireSphere(Vector3 c, float r) { }
		public static void DrawIcon(Vector3 c, string n) { }
	}
}
