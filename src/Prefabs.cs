using UnityEngine;

/// <summary>
/// The views and assets the game loads by path with Resources.Load (prefabs in the engine's editor): each builder
/// makes just the objects, components and children that their code looks up, with the values it reads.
/// </summary>
public static class Prefabs
{
	/// <summary>Registers every builder under its Resources path.</summary>
	public static void Register()
	{
		// sprites and text
		
		// race
		
		// audio
		
		// screens
		
		// services
		
	}
	
	// ---- sprites and text
	
	/// <summary>The menu font: Resources/Fonts/Menu.fnt (BMFont text) read onto its sheet Fonts/Menu.png. Each call builds a new one.</summary>
	public static BitmapFont Font()
	{
		BitmapFont font = ScriptableObject.CreateInstance<BitmapFont>();
		font.name = "Menu";
		font.sheetPath = "Fonts/Menu";
		TextAsset definition = Resources.Load(font.sheetPath, typeof(TextAsset)) as TextAsset;
		font.BuildCharacters(definition.text, Resources.Load(font.sheetPath, typeof(Texture2D)) as Texture2D);
		return font;
	}
	
	/// <summary>
	/// The menu sprites on the placeholder sheet Sprites/Menu.png (Sprites/Menu_Low.png for low-res players): "button"
	/// (first: what a SpriteImage without animations shows), "button_down", "panel", the digits "0".."9" and "minus";
	/// each guid is "menu." + id. Each call builds a new one.
	/// </summary>
	public static SpriteSet SpriteSet()
	{
		SpriteSet set = ScriptableObject.CreateInstance<SpriteSet>();
		set.name = "Menu";
		set.sheetPath = "Sprites/Menu";
		set.lowResSheetPath = "Sprites/Menu_Low";
		set.sheetWidth = set.sheetHeight = 128;
		set.translucentShader = Shader.Find("Unlit/Transparent");
		set.opaqueShader = Shader.Find("Unlit/Texture");
		AddSprite(set, "button", 0, 96, 64, 32);
		AddSprite(set, "button_down", 0, 64, 64, 32);
		AddSprite(set, "panel", 64, 96, 32, 32);
		for (int i = 0; i < 10; i++)
			AddSprite(set, i.ToString(), i * 10, 0, 10, 16);
		AddSprite(set, "minus", 100, 0, 10, 16);
		return set;
	}
	
	static void AddSprite(SpriteSet __set, string __id, int __x, int __y, int __width, int __height)
	{
		SpriteSet.Sprite sprite = new SpriteSet.Sprite();
		sprite.id = __id;
		sprite.guid = "menu." + __id;
		sprite.source = new Rect(__x / (float)__set.sheetWidth, __y / (float)__set.sheetHeight, __width / (float)__set.sheetWidth, __height / (float)__set.sheetHeight);
		sprite.sourcePixelSize = sprite.pixelSize = new Vector2(__width, __height);
		__set.sprites.Add(sprite);
	}
	
	// ---- race
	
	// ---- audio
	
	// ---- screens
	
	// ---- services
	
	// ---- levels

	/// <summary>The tile set of the level scenes: one 16-pixel piece of each Tile.Type (the fill too) on the
	/// placeholder sheet Resources/Levels/Tiles.</summary>
	public static Tile LevelTile()
	{
		Tile tile = ScriptableObject.CreateInstance<Tile>();
		tile.name = "LevelTile";
		tile.spriteSheet = Resources.Load("Levels/Tiles", typeof(Texture2D)) as Texture2D;
		tile.opaqueMaterial = new Material(Shader.Find("Unlit/Texture")) { mainTexture = tile.spriteSheet };
		tile.translucentMaterial = new Material(Shader.Find("Unlit/Transparent")) { mainTexture = tile.spriteSheet, renderQueue = 3000 };
		foreach (Tile.Type type in System.Enum.GetValues(typeof(Tile.Type)))
		{
			TileTypeRect piece = new TileTypeRect();
			piece.type = type;
			piece.guid = type.ToString();
			piece.source.packedRect = new Rect((int)type % 4 * 0.25f, (int)type / 4 * 0.25f, 0.25f, 0.25f);
			piece.source.width = piece.source.height = piece.source.sourceWidth = piece.source.sourceHeight = 16;
			tile.typeRects.Add(piece);
		}
		return tile;
	}

	/// <summary>The sprite set of the level scenes (Resources/Levels/Sprites, 32-pixel cells): scenery for the
	/// free layers, and the player's frames. Each sprite has its one-quad translucent mesh, 0..1 as FreeLayer
	/// scales it.</summary>
	public static SpriteSet LevelSprites()
	{
		SpriteSet set = ScriptableObject.CreateInstance<SpriteSet>();
		set.name = "LevelSprites";
		set.sheetPath = "Levels/Sprites";
		set.sheetWidth = set.sheetHeight = 128;
		set.translucentShader = Shader.Find("Unlit/Transparent");
		set.opaqueShader = Shader.Find("Unlit/Texture");
		string[] ids = { "tree", "bush", "cloud", "rock", "player_idle", "player_walk1", "player_walk2", "player_run1",
			"player_run2", "player_jump", "player_doublejump" };
		for (int i = 0; i < ids.Length; i++)
		{
			SpriteSet.Sprite sprite = new SpriteSet.Sprite();
			sprite.id = sprite.guid = ids[i];
			sprite.source = new Rect(i % 4 * 0.25f, i / 4 * 0.25f, 0.25f, 0.25f);
			sprite.sourcePixelSize = sprite.pixelSize = new Vector2(32, 32);
			sprite.opaqueMeshData = new MeshData();
			sprite.translucentMeshData = new MeshData();
			sprite.translucentMeshData.vertices.AddRange(new[] { new Vector3(0, 0, 0), new Vector3(0, 1, 0), new Vector3(1, 1, 0), new Vector3(1, 0, 0) });
			sprite.translucentMeshData.uvs.AddRange(new[] { new Vector2(sprite.source.xMin, sprite.source.yMin), new Vector2(sprite.source.xMin, sprite.source.yMax),
				new Vector2(sprite.source.xMax, sprite.source.yMax), new Vector2(sprite.source.xMax, sprite.source.yMin) });
			sprite.translucentMeshData.triangles.AddRange(new[] { 0, 1, 2, 2, 3, 0 });
			sprite.translucentMesh = new Mesh();
			sprite.translucentMesh.vertices = sprite.translucentMeshData.vertices.ToArray();
			sprite.translucentMesh.uv = sprite.translucentMeshData.uvs.ToArray();
			sprite.translucentMesh.triangles = sprite.translucentMeshData.triangles.ToArray();
			set.sprites.Add(sprite);
		}
		return set;
	}
}
