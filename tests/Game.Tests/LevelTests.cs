/*
 * Checks level building and play: TileLayer meshes, merged colliders, grid edits and item
 * spawning, FreeLayer sprite editing and copies, PlatformLevel layer order and camera safe areas,
 * and the player moving through the Forest and Cave levels. Layer writes text rows into a
 * TileLayer, Load starts one scene from a reset host and runs two frames, and Frames holds a key
 * while the loop runs. Cells are kept row by row, so cell (x, y) is at x + y * gridWidth, with y
 * counting rows as Layer wrote them.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class LevelTests
{
	static void Load(string scene)
	{
		Host.Reset();
		Scenes.Register();
		Host.LoadFirst(scene);
		Host.RunFrames(2);
	}

	/// <summary>A TileLayer on an inactive object (as a scene holds it before Awake), filled from rows seen from the
	/// top: '#' fill, '/' steep slope up, 'd' two-cell slope down.</summary>
	static TileLayer Layer(params string[] rows)
	{
		GameObject go = new GameObject("Tiles");
		go.SetActive(false);
		TileLayer layer = go.AddComponent<TileLayer>();
		// The width comes from the first row, so every row is expected to be as long.
		layer.Setup(Prefabs.LevelTile(), rows[0].Length, rows.Length);
		for (int j = 0; j < rows.Length; j++)
			for (int i = 0; i < rows[j].Length; i++)
			{
				if (rows[j][i] == '.') continue;
				layer.Fill(i, j);
				// Any character other than '.', '#' and '/' becomes SLOPE_DOWN, not only 'd'.
				if (rows[j][i] != '#') layer.SetTileType(i, j, rows[j][i] == '/' ? TileLayer.FillType.SLOPE_STEEP_UP : TileLayer.FillType.SLOPE_DOWN);
			}
		return layer;
	}
	static Mesh MeshOf(string container, string part)
	{
		GameObject go = GameObject.Find(container);
		return go == null ? null : go.transform.Find(part).GetComponent<MeshFilter>().sharedMesh;
	}
	static TileLayer.FillType At(TileLayer layer, int x, int y) { return layer.GetCells()[x + y * layer.gridWidth].fillType; }
	static Player Player() { return Object.FindObjectOfType<Player>(); }
	static void Frames(int n, KeyCode key) { Input.Hold(key, n); Host.RunFrames(n); }

	[Fact]
	public void TileLayerBuildsFillBatchesEdgeMeshAndMergedColliders()
	{
		Host.Reset();
		TileLayer layer = Layer(
			"......",
			".../##",
			"######");
		layer.BuildMesh();
		// 5x5-cell fill batches: the first holds 6 quads and the slope's triangle, the partial one beside it 2 quads.
		Assert.Equal(13 * 3, MeshOf("TileMesh_0_0", "Opaque").triangles.Length);
		Assert.Equal(4 * 3, MeshOf("TileMesh_1_0", "Opaque").triangles.Length);
		// One island: 6 top edges (3 flat on the ground, the slope, 2 on the step) and the outer corner at each end.
		Mesh edges = MeshOf("TileMesh_0", "Translucent");
		Assert.Equal(8 * 6, edges.triangles.Length);
		Tile tile = layer.Tile;
		Rect top = tile.GetSourceRect(Tile.Type.TOP_CENTER, 0);
		// The ground's first top edge straddles its top (y 1) with the TOP_CENTER piece's rect.
		int q = System.Array.IndexOf(edges.vertices, new Vector3(0, 1.5f, tile.decorationDepth));
		Assert.True(q >= 0);
		Assert.Equal(new Vector3(1, 0.5f, tile.decorationDepth), edges.vertices[q + 2]);
		Assert.Equal(new Vector2(top.xMin, top.yMax), edges.uv[q]);
		Assert.Equal(new Rect(0, 48, 16, 16), tile.GetPixelSourceRect(Tile.Type.TOP_CENTER, 5));
		// A cell's variation picks among the rects of its type, in turn.
		TileTypeRect other = new TileTypeRect { type = Tile.Type.TOP_CENTER, drawOffset = new Vector2(0, 2) };
		tile.typeRects.Add(other);
		Assert.Equal(other.drawOffset, tile.GetOffset(Tile.Type.TOP_CENTER, 3));
		// With two TOP_CENTER rects the variation alternates: 3 picks the added one, 4 the first.
		Assert.Equal(top, tile.GetSourceRect(Tile.Type.TOP_CENTER, 4));

		// Colliders are boxes 0.1 tall with their top on the surface: y 0.95 for the ground's top
		// at 1. Neighbouring open tops merge, giving one box 3 wide at x 1.5 for the ground and
		// one 2 wide at x 5 for the step; the slope gets a box turned 45 degrees.
		layer.BuildColliders();
		List<BoxCollider> boxes = new List<BoxCollider>(Object.FindObjectsOfType<BoxCollider>());
		Assert.Equal(3, boxes.Count);
		Assert.Contains(boxes, b => b.transform.position == new Vector3(1.5f, 0.95f, 0) && b.transform.localScale == new Vector3(3, 0.1f, 1));
		Assert.Contains(boxes, b => b.transform.position == new Vector3(5, 1.95f, 0) && b.transform.localScale == new Vector3(2, 0.1f, 1));
		Assert.Contains(boxes, b => Mathf.Abs(b.transform.eulerAngles.z - 45) < 0.01f);
	}

	[Fact]
	public void TileLayerBuildsATwoCellSlopeInTheLastColumn()
	{
		Host.Reset();
		TileLayer layer = Layer(
			"......",
			"......",
			".....d");
		// The 'd' in the last column spans two cells, so its second cell falls past the 6-column
		// grid.
		layer.BuildMesh();
		// The slope's quad and, off the grid, its triangle.
		Assert.Equal(3 * 3, MeshOf("TileMesh_1_0", "Opaque").triangles.Length);
	}

	[Fact]
	public void TileLayerGridEditsMoveTheCellsAndAnEmptyGridKeepsNoMesh()
	{
		Host.Reset();
		TileLayer layer = Layer(
			"....",
			"....",
			".d..");
		// The second cell of a two-cell slope keeps the index of its first: cell (2, 2) holds 1 +
		// 2 * 4, the slope's own index.
		Assert.Equal(1 + 2 * 4, layer.GetCells()[2 + 2 * 4].extended);
		layer.MoveIsland(1, 2, Direction.Right);
		Assert.Equal(TileLayer.FillType.SLOPE_DOWN, At(layer, 2, 2));
		// Moving right carries the index along, now 2 + 2 * 4, and empties the old cell.
		Assert.Equal(2 + 2 * 4, layer.GetCells()[3 + 2 * 4].extended);
		Assert.Equal(TileLayer.FillType.NONE, At(layer, 1, 2));
		// Moving through the slope's second cell moves the whole slope up a row.
		layer.MoveIsland(3, 2, Direction.Up);
		Assert.Equal(TileLayer.FillType.SLOPE_DOWN, At(layer, 2, 1));

		layer.InsertRows(1, 1);
		Assert.Equal(new Vector2(4, 4), layer.GridSize);
		Assert.Equal(TileLayer.FillType.SLOPE_DOWN, At(layer, 2, 2));
		layer.InsertRows(-1, 1);
		Assert.Equal(TileLayer.FillType.SLOPE_DOWN, At(layer, 2, 3));
		layer.DeleteRow(0);
		layer.DeleteColumn(0);
		Assert.Equal(TileLayer.FillType.SLOPE_DOWN, At(layer, 1, 2));
		// With a row and a column deleted the grid is 3 wide, so the stored index is rewritten for
		// that width as 1 + 2 * 3.
		Assert.Equal(1 + 2 * 3, layer.GetCells()[2 + 2 * 3].extended);
		layer.Resize(5, 2);
		Assert.Equal(TileLayer.FillType.SLOPE_DOWN, At(layer, 1, 0));

		Assert.NotEqual(0, GameObject.Find("TileLayerContainer").transform.childCount);
		// Erasing the only filled cell and rebuilding leaves the container with no mesh objects.
		layer.Erase(1, 0);
		layer.BuildMesh();
		Assert.Equal(0, GameObject.Find("TileLayerContainer").transform.childCount);
	}

	[Fact]
	public void TileLayerSpawnsEachItemAtItsCellOnAwake()
	{
		Host.Reset();
		TileLayer layer = Layer("....", "####");
		layer.transform.position = new Vector3(0, 0, 3);
		// Item 0 has no prefab, so the one placed at (0, 0) spawns nothing. The gem at (2, 0)
		// appears at its cell's centre, x 2.5 and y 1.5 in the 2-row grid, at the layer's z of 3.
		layer.items.Add(new Item());
		layer.items.Add(new Item { prefab = Host.BuildPrefab(() => new GameObject("Gem")) });
		layer.SetItem(2, 0, 1);
		layer.SetItem(0, 0, 0);
		// Activating the object runs Awake, which is when the items are spawned.
		layer.gameObject.SetActive(true);
		Transform items = GameObject.Find("Items").transform;
		Assert.Equal(1, items.childCount);
		Assert.Equal("Gem(Clone)", items.GetChild(0).name);
		Assert.Equal(new Vector3(2.5f, 1.5f, 3), items.GetChild(0).position);
	}

	[Fact]
	public void FreeLayerPlacesDuplicatesSelectsDeletesAndRestoresSprites()
	{
		Host.Reset();
		SpriteSet set = Prefabs.LevelSprites();
		GameObject cam = new GameObject("Main Camera", typeof(Camera));
		cam.tag = "MainCamera";
		cam.transform.position = new Vector3(0, 0, -10);
		GameObject level = new GameObject("Level", typeof(PlatformLevel));
		FreeLayer layer = new GameObject("Scenery").AddComponent<FreeLayer>();
		layer.Initialize(set);
		int tree = layer.AddSprite(set.FindByID("tree"), new Vector2(1, 1));
		// 32 pixels at 10 units from a 60-degree camera on a 640-pixel screen.
		float size = 32 * 2 * Mathf.Tan(30 * Mathf.Deg2Rad) * 10 / 640;
		Assert.Equal(size, layer.GetSpriteScale(tree).x, 3);
		Assert.Equal("tree", layer.GetSpriteGUID(tree));
		layer.MoveSpriteDelta(tree, new Vector2(1, 0));
		int above = layer.DuplicateSprite(tree, Direction.Up, false);
		Assert.Equal(2, layer.GetSpriteCount());
		// Duplicating up puts the copy one sprite height above, at 1 + size.
		Assert.Equal(1 + size, layer.GetSpritePosition(above).y, 3);
		// SelectSprite with -1 picks a sprite under the point; given the current selection it
		// moves on to another one under it, and it returns -1 when nothing is hit.
		Assert.Equal(above, layer.SelectSprite(new Vector2(2.1f, 1.1f + size), -1));
		Assert.Equal(tree, layer.SelectSprite(new Vector2(2.1f, 1.1f), above));
		Assert.Equal(-1, layer.SelectSprite(new Vector2(0.5f, 0.5f), -1));

		// Repeat goes on while the copy still reaches into the camera's safe area.
		layer.SetCameraSafeArea(new Rect(0, 0, 4, 4));
		// With size near 0.577, copies land at x 2 + size up to 2 + 4 * size, about 4.31, the
		// first past 4; so four copies are made and the count reaches 6.
		int last = layer.DuplicateSprite(tree, Direction.Right, true);
		Assert.Equal(6, layer.GetSpriteCount());
		Assert.True(layer.GetSpritePosition(last).x > 4);
		// Clicks on a spot under three sprites go through each of them in turn.
		layer.MoveSpriteAbsolute(above, new Vector2(2, 1));
		layer.MoveSpriteAbsolute(2, new Vector2(2, 1));
		// With three sprites stacked at (2, 1), selection passes from above to sprite 2 and then
		// to the tree.
		Assert.Equal(2, layer.SelectSprite(new Vector2(2.1f, 1.1f), above));
		Assert.Equal(tree, layer.SelectSprite(new Vector2(2.1f, 1.1f), 2));

		// The copy taken before the deletions lets CreateFromCopy rebuild all six sprites under
		// the level, the last still at 2 + 4 * size.
		FreeLayerCopy copy = layer.CreateCopy();
		layer.DeleteSprites(new List<int> { 2, 3, 4, 5 });
		layer.DeleteSprite(tree);
		Assert.Equal(1, layer.GetSpriteCount());
		FreeLayer restored = FreeLayer.CreateFromCopy(copy, level.GetComponent<PlatformLevel>()).GetComponent<FreeLayer>();
		Assert.Equal(6, restored.GetSpriteCount());
		Assert.Equal(level.transform, restored.transform.parent);
		Assert.Equal(new Vector2(2 + 4 * size, 1), restored.GetSpritePosition(5));
	}

	[Fact]
	public void PlatformLevelSortsItsLayersSetsRenderQueuesAndGivesTheCameraSafeArea()
	{
		Load("level_Forest");
		Transform level = GameObject.Find("Level").transform;
		// Layers are ordered by the number their names start with, -5 before -25, and each layer
		// mesh's render queue is its material's queue plus that number.
		Assert.Equal("-25 Scenery", level.GetChild(1).name);
		Assert.Equal("-5 Tiles", level.GetChild(0).name);
		TileLayer tiles = level.GetComponentInChildren<TileLayer>();
		Assert.Equal(tiles.Tile.translucentMaterial.renderQueue - 5, GameObject.Find("TileMesh_0").transform.Find("Translucent").renderer.sharedMaterial.renderQueue);
		FreeLayer free = level.GetComponentInChildren<FreeLayer>();
		Renderer tree = GameObject.Find("Scenery_Mesh").transform.GetChild(0).Find("Translucent").renderer;
		Assert.Equal(free.spriteSet.translucentMaterial.renderQueue - 25, tree.sharedMaterial.renderQueue);
		Assert.Equal(HideFlags.HideInHierarchy, GameObject.Find("PlatformLevelContainer").hideFlags);

		// The 20x8 grid seen from 14 units away (60 degrees, 3:2): the view's half size, and the area a layer 2
		// units behind the tiles must cover.
		float h = Mathf.Tan(30 * Mathf.Deg2Rad) * 14, d = Mathf.Tan(30 * Mathf.Deg2Rad) * 2;
		Rect view = PlatformLevel.CalculateCameraSafeArea(Camera.main, 1.5f, 0, false);
		// Without cover the area shrinks the 20 by 8 grid by the half view, h * 1.5 on each side
		// and h at top and bottom; with cover at depth 2 it grows by d * 1.5 and d instead.
		Assert.Equal(new Rect(h * 1.5f, h, 20 - h * 3, 8 - h * 2), view);
		Rect cover = PlatformLevel.CalculateCameraSafeArea(Camera.main, 1.5f, 2, true);
		Assert.Equal(-d * 1.5f, cover.x, 4);
		Assert.Equal(20 + d * 3, cover.width, 4);
		Assert.Equal(8 + d * 2, cover.height, 4);
	}

	[Fact]
	public void PlayerWalksRunsJumpsLandsAndRespawnsOnTheLevel()
	{
		Load("level_Forest");
		Host.RunFrames(30);
		Player player = Player();
		Vector3 start = player.transform.position;
		Assert.Equal(2.75f, start.y, 3);
		Assert.Equal("idle", player.Sprite.currentAnimationByName);

		// Sixty walking frames cover about 4 units; twenty running frames with shift held cover
		// about as much.
		Frames(60, KeyCode.RightArrow);
		Assert.InRange(player.transform.position.x - start.x, 3.8f, 4.2f);
		Assert.Equal("walk", player.Sprite.currentAnimationByName);
		float x = player.transform.position.x;
		Input.Hold(KeyCode.LeftShift, 20);
		Frames(20, KeyCode.RightArrow);
		Assert.InRange(player.transform.position.x - x, 3.5f, 4.1f);
		Assert.Equal("run", player.Sprite.currentAnimationByName);

		Input.Press(KeyCode.Space);
		Host.RunFrames(15);
		Assert.Equal("jump", player.Sprite.currentAnimationByName);
		Assert.InRange(player.transform.position.y - start.y, 1.0f, 1.36f);
		Host.RunFrames(30);
		Assert.Equal(start.y, player.transform.position.y, 3);

		player.Respawn(start);
		Assert.Equal(start, player.transform.position);
		Assert.Equal(Vector3.zero, player.velocity);
	}

	/// <summary>
	/// Presses space, presses it again secondSpace frames later, and returns the highest rise over
	/// the next 120 frames.
	/// </summary>
	static float Peak(Player player, int secondSpace)
	{
		float y = player.transform.position.y, peak = y;
		Input.Press(KeyCode.Space);
		Host.RunFrames(secondSpace);
		Input.Press(KeyCode.Space);
		for (int i = 0; i < 120; i++) { Host.RunFrames(1); peak = Mathf.Max(peak, player.transform.position.y); }
		return peak - y;
	}

	[Fact]
	public void ASecondSpaceInTheWindowDoubleJumpsOnlyWhenAllowed()
	{
		Load("level_Forest");
		Host.RunFrames(30);
		Player player = Player();
		// A second press 10 frames in gives a double jump of 3 to 4 units; at 20 frames, or with
		// allowDoubleJump off, the rise is only a single jump's 1.3 to 1.4.
		Assert.InRange(Peak(player, 10), 3.0f, 4.0f);
		Assert.Equal("idle", player.Sprite.currentAnimationByName);
		Assert.InRange(Peak(player, 20), 1.3f, 1.4f);
		player.allowDoubleJump = false;
		Assert.InRange(Peak(player, 10), 1.3f, 1.4f);
	}

	[Fact]
	public void PlayerStopsRisingUnderACeilingAndGoesDownASlope()
	{
		Load("level_Cave");
		Host.RunFrames(30);
		Player player = Player();
		Frames(90, KeyCode.RightArrow);
		Assert.InRange(player.transform.position.x, 8.3f, 8.7f);
		// The rock above ends at y 5 (its collider 0.1 lower): the head (0.75 above the centre) meets it, and it falls at once.
		Input.Press(KeyCode.Space);
		float peak = 0;
		for (int i = 0; i < 18; i++) { Host.RunFrames(1); peak = Mathf.Max(peak, player.transform.position.y); }
		// The rock's underside at 5, its collider 0.1 lower at 4.9, less the head's 0.75 gives the
		// 4.15 peak; 18 frames after the jump the player is back on the floor at 3.75.
		Assert.Equal(4.15f, peak, 2);
		Assert.Equal(3.75f, player.transform.position.y, 3);

		// Down the slope from (10, 3) to (11, 2), onto the lower floor.
		Frames(60, KeyCode.RightArrow);
		Assert.InRange(player.transform.position.x, 11.5f, 12.5f);
		// On the lower floor at 2 the player stands at 2.75, 0.75 above it, as on the upper floor
		// at 3.
		Assert.Equal(2.75f, player.transform.position.y, 3);
	}
}
