/*
 * Asset holding the sprite entries of one sheet and lazily creating its shared opaque and
 * translucent materials. Both materials take their texture from Resources at sheetPath, or at
 * lowResSheetPath when the bit for the current PlayerInfo.playerType is set in lowResPlayers.
 * UpdateMaterials repeats that choice for materials that already exist. The lookup helpers return
 * the first sprite matching a GUID or ID, or null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SpriteSet : ScriptableObject
{
	[Serializable]
	public class Sprite
	{
		public string id = string.Empty;
		public float scale = 1f;
		public Rect source;
		public string guid;
		public Vector2 sourcePixelSize;
		public Vector2 pixelSize;
		public Vector2 padding;
		public MeshData opaqueMeshData;
		public MeshData translucentMeshData;
		public Mesh opaqueMesh;
		public Mesh translucentMesh;
	}

	public List<SpriteSet.Sprite> sprites = new List<SpriteSet.Sprite>();

	public int padding = 4;
	public int maxSize = 1024;
	public bool shrinkWrapInput = true;
	public int shrinkWrapInterval = 1;
	public float scale = 1f;

	public int shapeHint;
	public bool readable;
	public bool mipMap;
	/// <summary>
	/// Bitmask where bit n selects the low-res sheet when PlayerInfo.playerType is n; for example,
	/// 5 selects types 0 and 2.
	/// </summary>
	public int lowResPlayers;
	public int importerFormat = -3;
	public Texture2D spriteSheet;
	public Shader translucentShader;
	public Shader opaqueShader;

	public int sheetWidth = 1024;
	public int sheetHeight = 1024;
	public string lowResSheetPath = string.Empty;
	public string sheetPath = string.Empty;

	/// <summary>
	/// Cached per asset and created on first access.
	/// </summary>
	private Material _translucentMaterial;
	private Material _opaqueMaterial;

	public Material translucentMaterial
	{
		get
		{
			if (this._translucentMaterial == null)
			{
				this._translucentMaterial = new Material(this.translucentShader);
				// In edit mode the material is hidden and never saved, so it is not written into
				// scenes or assets.
				if (Application.isEditor && !Application.isPlaying)
				{
					this._translucentMaterial.hideFlags = HideFlags.HideAndDontSave;
				}
				this.UpdateMaterialTexture(this._translucentMaterial);
			}

			return _translucentMaterial;
		}
	}

	public Material opaqueMaterial
	{
		get
		{
			if (this._opaqueMaterial == null)
			{
				this._opaqueMaterial = new Material(this.opaqueShader);
				if (Application.isEditor && !Application.isPlaying)
				{
					this._opaqueMaterial.hideFlags = HideFlags.HideAndDontSave;
				}
				this.UpdateMaterialTexture(this._opaqueMaterial);
			}

			return _opaqueMaterial;
		}
	}

	private void UpdateMaterialTexture(Material __mat)
	{
		if ((this.lowResPlayers & 1 << (int)PlayerInfo.playerType) != 0)
		{
			// Resources.Load returns null when the path holds no texture, which leaves the
			// material untextured.
			__mat.mainTexture = (Resources.Load(this.lowResSheetPath, typeof(Texture2D)) as Texture2D);
			__mat.name = "LOWRES";
		}
		else
		{
			__mat.mainTexture = (Resources.Load(this.sheetPath, typeof(Texture2D)) as Texture2D);
			__mat.name = "FULLRES";
		}
	}

	public void UpdateMaterials()
	{
		if (this._opaqueMaterial != null)
		{
			this.UpdateMaterialTexture(this._opaqueMaterial);
		}
		if (this._translucentMaterial != null)
		{
			this.UpdateMaterialTexture(this._translucentMaterial);
		}
	}

	public bool isLowResMode
	{
		get
		{
			return (this.lowResPlayers & 1 << (int)PlayerInfo.playerType) != 0;
		}
	}

	public float resolutionScale
	{
		get
		{
			// Sizes are halved in low-res mode and unchanged otherwise.
			return ((this.lowResPlayers & 1 << (int)PlayerInfo.playerType) == 0) ? 1f : 0.5f;
		}
	}

	public Texture2D LoadSheet()
	{
		if ((this.lowResPlayers & 1 << (int)PlayerInfo.playerType) != 0)
		{
			return (Resources.Load(this.lowResSheetPath, typeof(Texture2D)) as Texture2D);
		}
		return (Resources.Load(this.sheetPath, typeof(Texture2D)) as Texture2D);
	}

	public SpriteSet.Sprite FindByGUID(string __guid)
	{
		// Returns the first sprite with this GUID, or null.
		return this.sprites.Find((SpriteSet.Sprite spr) => spr.guid == __guid);
	}

	public SpriteSet.Sprite FindByID(string __id)
	{
		for (int i = 0; i < this.sprites.Count; i++)
		{
			if (this.sprites[i].id == __id)
			{
				return this.sprites[i];
			}
		}
		return null;
	}
}
