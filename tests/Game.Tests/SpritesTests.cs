/*
 * Builds the sprite, text and texture tools the way a scene or editor would, then checks the exact
 * meshes, UVs, colours and pixels they produce. Make creates a component on an inactive object and
 * sets its fields before activation, so Awake sees the scene values. MeshOf reads the resulting
 * shared mesh, and UV turns pixel coordinates on the 128-pixel menu sheet into normalized ones.
 * PlayerInfo.playerType is switched to iPhone only around code that must take the low-res path,
 * then set back to iPhoneRetina. A loopback TCP server supplies the picture for RemoteImage.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

public class SpritesTests
{
	/// <summary>Adds a component the way a scene holds it: its fields are set before Awake (the object is inactive meanwhile).</summary>
	static T Make<T>(string __name, Action<T> __setup, Transform __parent = null) where T : Component
	{
		GameObject go = new GameObject(__name);
		go.SetActive(false);
		// The parent is set while the object is still inactive, so the component is already
		// parented when Awake runs.
		if (__parent != null) go.transform.parent = __parent;
		T c = go.AddComponent<T>();
		__setup(c);
		go.SetActive(true);
		return c;
	}
	static Mesh MeshOf(Component __c) { return __c.GetComponent<MeshFilter>().sharedMesh; }
	/// <summary>
	/// Divides by the 128-pixel sheet size, so UV(64, 128) is (0.5, 1).
	/// </summary>
	static Vector2 UV(float __x, float __y) { return new Vector2(__x / 128f, __y / 128f); }

	[Fact]
	public void SpriteSetGivesItsSheetFullOrLowResAndFindsSprites()
	{
		Host.Reset();
		SpriteSet set = Prefabs.SpriteSet();
		Assert.Equal("FULLRES", set.translucentMaterial.name);
		Assert.Equal(128, set.translucentMaterial.mainTexture.width);
		// A sprite's GUID is the sheet name, a dot and its ID, so "panel" and "menu.panel" find
		// the same entry.
		Assert.Same(set.FindByID("panel"), set.FindByGUID("menu.panel"));
		Assert.Null(set.FindByGUID("none"));
		PlayerInfo.playerType = PlayerInfo.PlayerType.iPhone;
		set.lowResPlayers = 1;
		set.UpdateMaterials();
		Assert.Equal("LOWRES", set.translucentMaterial.name);
		// The low-res sheet is half size: 64 pixels instead of 128, with a resolution scale of
		// 0.5.
		Assert.Equal(64, set.LoadSheet().width);
		Assert.Equal(0.5f, set.resolutionScale);
		PlayerInfo.playerType = PlayerInfo.PlayerType.iPhoneRetina;
		// isLowResMode follows the current player type, so switching back to Retina turns it off
		// without another UpdateMaterials call.
		Assert.False(set.isLowResMode);
	}

	[Fact]
	public void SpriteImagePlaysRepeatAndOnceAnimationsIntoItsQuad()
	{
		Host.Reset();
		SpriteImage image = Make<SpriteImage>("Counter", i =>
		{
			foreach (SpriteImage.LoopMode mode in new[] { SpriteImage.LoopMode.Repeat, SpriteImage.LoopMode.Once })
			{
				SpriteImage.Animation a = new SpriteImage.Animation { name = mode.ToString(), loopMode = mode };
				// Each animation uses the digit sprites "menu.0" to "menu.2". These are 10 wide
				// and 16 high, so centering puts the quad from x -5 to 5.
				for (int f = 0; f < 3; f++) a.frames.Add(new SpriteImage.Frame { guid = "menu." + f });
				i.animations.Add(a);
			}
			i.spriteSet = Prefabs.SpriteSet();
			i.horizontalAlignment = SpriteImage.HorizontalAlignment.Center;
		});
		Host.RunFrames(15);
		Assert.Equal(2, image.animations[0].currentFrame);
		Mesh m = MeshOf(image);
		Assert.Equal(new Vector3(5, 16, 0), m.vertices[2]);
		Assert.Equal(new Vector3(-5, 0, 0), m.vertices[0]);
		// Frame 2 is the digit at sheet x 20 to 30, so its top-right UV is at pixel (30, 16).
		Assert.Equal(UV(30, 16), m.uv[2]);
		Host.RunFrames(6);
		// Six more frames wrap the Repeat animation back to frame 0, whose top-right UV is at x
		// 10.
		Assert.Equal(UV(10, 16), MeshOf(image).uv[2]);
		image.Play("Once");
		Host.RunFrames(30);
		// A Once animation disables the component when it ends and keeps showing its last frame,
		// frame 2.
		Assert.False(image.enabled);
		Assert.Equal(2, image.animations[1].currentFrame);
		Assert.Equal(UV(30, 16), MeshOf(image).uv[2]);
		image.color = new Color(1, 1, 1, 0.5f);
		// Setting the colour writes the vertex colours at once, with no frame in between.
		Assert.Equal(0.5f, MeshOf(image).colors[0].a);

		PlayerInfo.playerType = PlayerInfo.PlayerType.iPhone;
		SpriteImage low = Make<SpriteImage>("Low", i => { i.spriteSet = PaddedLowRes(); i.downScaleLowRes = true; });
		PlayerInfo.playerType = PlayerInfo.PlayerType.iPhoneRetina;
		// With the padding (8, 4) and the low-res halving, the corners are (8, 4) * 0.5 = (4, 2)
		// and (8 + 64, 4 + 32) * 0.5 = (36, 18).
		Assert.Equal(new Vector3(4, 2, 0), MeshOf(low).vertices[0]);
		Assert.Equal(new Vector3(36, 18, 0), MeshOf(low).vertices[2]);
	}

	/// <summary>The menu sprites for a low-res player, "button" (64x32) padded by 8, 4.</summary>
	static SpriteSet PaddedLowRes()
	{
		SpriteSet set = Prefabs.SpriteSet();
		set.lowResPlayers = 1;
		set.FindByID("button").padding = new Vector2(8, 4);
		return set;
	}

	/// <summary>A SpriteStaticImage of the menu's button, panel and "1" sprites at these depths.</summary>
	static SpriteStaticImage Batch(int __buttonDepth, int __panelDepth, int __oneDepth)
	{
		SpriteStaticImage ssi = new GameObject("Batch").AddComponent<SpriteStaticImage>();
		SpriteSet set = Prefabs.SpriteSet();
		ssi.spriteSet = set;
		// The count is set before SetSprite, because each sprite is stored at an index below it.
		ssi.spriteCount = 3;
		ssi.SetSprite(set.FindByID("button"), 0, __buttonDepth);
		ssi.SetSprite(set.FindByID("panel"), 1, __panelDepth);
		ssi.SetSprite(set.FindByID("1"), 2, __oneDepth);
		return ssi;
	}

	[Fact]
	public void SpriteStaticImageBuildsTransformedQuadsSortedByDepth()
	{
		Host.Reset();
		// The depths order the quads as panel (0), then "1" (1), then button (2). The index passed
		// to SetSpriteTransform still refers to SetSprite's index, not to the depth order.
		SpriteStaticImage ssi = Batch(2, 0, 1);
		ssi.SetSpriteTransform(Matrix4x4.identity, new Vector2(100, 0), 0, 0);
		ssi.SetSpriteTransform(Matrix4x4.identity, Vector2.zero, 90, 1);
		ssi.SetSpriteTransform(Matrix4x4.TRS(new Vector3(0, 50, 0), Quaternion.identity, Vector3.one), Vector2.zero, 0, 2);
		ssi.Apply();
		Mesh m = MeshOf(ssi);
		Assert.Equal(12, m.vertices.Length);
		// The panel comes first, and its 90-degree rotation moves its top-right corner to (-32,
		// 32).
		Assert.Equal(new Vector3(-32, 32, 0), m.vertices[2]);
		Assert.Equal(new Vector3(0, 50, 0), m.vertices[4]);
		// The button is last, at vertices 8 to 11. Its 100 offset plus its 64 x 32 size gives the
		// corner (164, 32), and its sheet area tops out at UV pixel (64, 128).
		Assert.Equal(new Vector3(164, 32, 0), m.vertices[10]);
		Assert.Equal(UV(64, 128), m.uv[10]);
		// Each quad adds two triangles sharing vertices 8 and 10, so the third quad's indices fill
		// positions 12 to 17.
		Assert.Equal(new[] { 8, 9, 10, 10, 11, 8 }, m.triangles[12..18]);

		PlayerInfo.playerType = PlayerInfo.PlayerType.iPhone;
		SpriteStaticImage low = new GameObject("Low").AddComponent<SpriteStaticImage>();
		low.spriteSet = PaddedLowRes();
		low.downScaleLowRes = true;
		low.spriteCount = 1;
		low.SetSprite(low.spriteSet.FindByID("button"), 0, 0);
		low.Apply();
		PlayerInfo.playerType = PlayerInfo.PlayerType.iPhoneRetina;
		// The batched path pads and halves the low-res sprite the same way SpriteImage does.
		Assert.Equal(new Vector3(4, 2, 0), MeshOf(low).vertices[0]);
		Assert.Equal(new Vector3(36, 18, 0), MeshOf(low).vertices[2]);
	}

	[Fact]
	public void SpriteStaticImageKeepsEachSpritesPictureAcrossUpdateMesh()
	{
		Host.Reset();
		SpriteStaticImage ssi = Batch(5, 1, 3);
		ssi.Apply();
		Vector2[] uv = MeshOf(ssi).uv;
		Vector3 corner = MeshOf(ssi).vertices[8];
		// sprites[0] is the button by its SetSprite index, although depth 5 draws it last at
		// vertices 8 to 11. Moving it must shift only those vertices and leave every UV in place.
		ssi.sprites[0].position = new Vector2(100, 0);
		ssi.UpdateMesh();
		Assert.Equal(uv, MeshOf(ssi).uv);
		Assert.Equal(corner + new Vector3(100, 0, 0), MeshOf(ssi).vertices[8]);
	}

	[Fact]
	public void SplitImageBuildsTheNineSliceOfItsSize()
	{
		Host.Reset();
		SplitImage split = Make<SplitImage>("Panel", s =>
		{
			s.spriteSet = Prefabs.SpriteSet();
			s.spriteGUID = "menu.button";
			s.offsetMin = new Vector2(10, 10);
			s.offsetMax = new Vector2(54, 22);
			s.width = 100;
			s.height = 50;
			s.horizontalAlignment = SplitImage.HorizontalAlignment.Left;
		});
		Mesh m = MeshOf(split);
		// A nine-slice is a 4 x 4 grid of vertices, 16 in all, with 9 quads of 6 indices each, 54
		// in all.
		Assert.Equal(16, m.vertices.Length);
		Assert.Equal(54, m.triangles.Length);
		Assert.Equal(new Vector3(10, 10, 0), m.vertices[5]);
		// width and height set the middle part. The corners keep the borders cut by the offsets:
		// 10 on the left and bottom, 64 - 54 = 10 on the right and 32 - 22 = 10 on the top. That
		// makes the total 10 + 100 + 10 = 120 by 70.
		Assert.Equal(new Vector3(110, 60, 0), m.vertices[10]);
		Assert.Equal(new Vector3(120, 70, 0), m.vertices[15]);
		// The button occupies sheet rows 96 to 128, so the inner cuts at y 10 and 22 become UV
		// rows 106 and 118.
		Assert.Equal(UV(10, 106), m.uv[5]);
		Assert.Equal(UV(54, 118), m.uv[10]);
		Assert.Equal(UV(64, 128), m.uv[15]);
		split.horizontalAlignment = SplitImage.HorizontalAlignment.Center;
		split.verticalAlignment = SplitImage.VerticalAlignment.Center;
		Assert.Equal(new Vector3(60, 36, 0), MeshOf(split).vertices[15]);
		// Changing alignment rebuilds the mesh at once. Centering puts x from -60 to 60 and y from
		// -34 to 36, which spriteRect reports.
		Assert.Equal(new Rect(-60, -34, 120, 70), split.spriteRect);
	}

	[Fact]
	public void SpriteNumberDrawsDigitsAlignedAnchoredAndWatched()
	{
		Host.Reset();
		string[] digits = new string[10];
		for (int i = 0; i < 10; i++) digits[i] = "menu." + i;
		Transform label = new GameObject("Label").transform;
		SpriteNumber score = Make<SpriteNumber>("Score", n =>
		{
			n.spriteSet = Prefabs.SpriteSet();
			n.guids = digits;
			n.negPrefixGUID = "menu.minus";
			n.color = Color.red;
		});
		score.spacing = 2;
		score.alignment = HorizontalAlignment.Left;
		score.anchoredAlignment = HorizontalAlignment.Right;
		score.anchoredOffset = new Vector2(4, 0);
		score.anchored = label;
		// Quads run right to left: "5" at 36 to 46, "0" at 24 to 34, "3" at 12 to 22 with the
		// spacing of 2, and the minus at 0 to 10. The minus is the sprite at sheet x 100 to 110.
		score.number = -305;
		Mesh m = MeshOf(score);
		Assert.Equal(new Vector3(36, 0, 0), m.vertices[0]);
		Assert.Equal(new Vector3(46, 16, 0), m.vertices[2]);
		Assert.Equal(new Vector3(12, 0, 0), m.vertices[8]);
		Assert.Equal(new Vector3(10, 16, 0), m.vertices[14]);
		Assert.Equal(UV(110, 16), m.uv[14]);
		// The fifth quad is unused and collapsed to a point, so nothing is drawn there.
		Assert.Equal(m.vertices[16], m.vertices[18]);
		// The anchored label goes to the right edge, 46, plus the offset of 4, which is 50.
		Assert.Equal(new Vector3(50, 0, 0), label.localPosition);
		Assert.Equal(Color.red, m.colors[0]);

		SpriteNumber watcher = Make<SpriteNumber>("Watcher", n =>
		{
			n.spriteSet = Prefabs.SpriteSet();
			n.guids = digits;
			// The watched value names an object, a component type and a field. This watcher copies
			// Score's number, 42, after one frame.
			n.watchedValue = "Score.SpriteNumber.number";
		});
		score.number = 42;
		Host.RunFrames(1);
		Mesh w = MeshOf(watcher);
		Assert.Equal(UV(30, 16), w.uv[2]);
		Assert.Equal(UV(50, 16), w.uv[6]);
		// With default settings the digits extend leftwards from x 0 with no spacing, so the "4"
		// quad starts at -20.
		Assert.Equal(new Vector3(-20, 0, 0), w.vertices[4]);

		// The digits array is shared by reference, so this change affects any later rebuild of the
		// earlier numbers too. A digit whose sprite is missing, here 7, is collapsed to a point at
		// the origin.
		digits[7] = "menu.none";
		SpriteNumber gap = Make<SpriteNumber>("Gap", n => { n.spriteSet = Prefabs.SpriteSet(); n.guids = digits; });
		gap.number = 17;
		Assert.Equal(Vector3.zero, MeshOf(gap).vertices[2]);
	}

	[Fact]
	public void BitmapTextLaysOutColoursBreaksWrapClipAndAlignment()
	{
		Host.Reset();
		BitmapText text = Make<BitmapText>("Label", t =>
		{
			t.font = Prefabs.Font();
			// Each #RRGGBBAA code switches the colour for the glyphs that follow and draws
			// nothing. Spaces add no quad either, so six letters give 24 vertices.
			t.text = "#FF0000FFAb #FFFFFFFFcd\nef";
		});
		Mesh m = MeshOf(text);
		Assert.Equal(24, m.vertices.Length);
		Assert.Equal(new Vector3(0, -19, 0), m.vertices[0]);
		Assert.Equal(new Vector2(16 / 256f, 200 / 256f), m.uv[0]);
		// Quad 1, "b", is red and quad 2, "c", is white after the second code.
		Assert.Equal(Color.red, m.colors[4]);
		Assert.Equal(Color.white, m.colors[8]);
		Assert.Equal(new Vector3(30, -5, 0), m.vertices[9]);
		Assert.Equal(new Vector3(0, -29, 0), m.vertices[17]);
		text.horizontalAlignment = HorizontalAlignment.Center;
		// Each line is aligned on its own: the first line, 52 wide, starts at -26, and "ef", 22
		// wide, at -11.
		Assert.Equal(-26, MeshOf(text).vertices[0].x);
		Assert.Equal(-11, MeshOf(text).vertices[16].x);
		text.horizontalAlignment = HorizontalAlignment.Right;
		Assert.Equal(-52, MeshOf(text).vertices[0].x);
		text.horizontalAlignment = HorizontalAlignment.Left;
		text.verticalAlignment = VerticalAlignment.Bottom;
		// Bottom alignment lifts the block by the two lines of 24 each.
		Assert.Equal(-19 + 48, MeshOf(text).vertices[0].y);
		text.verticalAlignment = VerticalAlignment.Top;

		text.lineWidth = 40;
		text.autoLineBreak = true;
		text.text = "Ab cd ef";
		// With a width of 40, wrapping moves "cd" and "ef" onto new lines, each one 24 lower: -5
		// to -29 to -53.
		Assert.Equal(new Vector3(0, -29, 0), MeshOf(text).vertices[9]);
		Assert.Equal(new Vector3(0, -53, 0), MeshOf(text).vertices[17]);
		text.autoLineBreak = false;
		text.clipLine = true;
		text.text = "Abcdefgh";
		// Clipping keeps only the glyphs that fit in 40, four here, so 16 vertices.
		Assert.Equal(16, MeshOf(text).vertices.Length);
		Assert.Equal(new Vector3(13, -5, 0), MeshOf(text).vertices[5]);

		text.clipLine = false;
		text.text = "Ab cd";
		// UpdateTextBuffer reuses the buffers sized for "Ab cd", four quads. "Go" fills two of
		// them and the rest collapse to the origin.
		text.UpdateTextBuffer("Go");
		Mesh u = MeshOf(text);
		Assert.Equal("Go", text.text);
		Assert.Equal(16, u.vertices.Length);
		Assert.Equal(new Vector3(13, -5, 0), u.vertices[5]);
		Assert.Equal(Vector3.zero, u.vertices[8]);

		BitmapFont wide = ScriptableObject.CreateInstance<BitmapFont>();
		// The font is given in the BMFont text format. A character id above 255 next to "A" (65)
		// must not break lookup of "A", whose advance of 5 puts the second "A" at x 5.
		wide.BuildCharacters("common lineHeight=10\nchar id=8364 x=0 y=0 width=4 height=4 xoffset=0 yoffset=0 xadvance=5\nchar id=65 x=8 y=0 width=4 height=4 xoffset=0 yoffset=0 xadvance=5", new Texture2D(16, 16));
		text.font = wide;
		text.text = "AA";
		Assert.Equal(5, MeshOf(text).vertices[4].x);
	}

	[Fact]
	public void UpdateTextBufferAfterANewTextUsesTheNewBuffers()
	{
		Host.Reset();
		BitmapText text = Make<BitmapText>("Score", t => { t.font = Prefabs.Font(); t.text = "1"; });
		text.UpdateTextBuffer("2");
		text.text = "100";
		// After a new text, the buffers are the ones sized for "100", three quads, so "200" lays
		// out its third glyph at x 22.
		text.UpdateTextBuffer("200");
		Mesh m = MeshOf(text);
		Assert.Equal(12, m.vertices.Length);
		Assert.Equal(new Vector3(22, -19, 0), m.vertices[8]);
	}

	[Fact]
	public void SpriteNumberDropsDigitsPastMaxDigitsAndShowsMinusOnlyInASpareQuad()
	{
		Host.Reset();
		string[] digits = new string[10];
		for (int i = 0; i < 10; i++) digits[i] = "menu." + i;
		SpriteNumber n = Make<SpriteNumber>("Score", c => { c.spriteSet = Prefabs.SpriteSet(); c.guids = digits; c.negPrefixGUID = "menu.minus"; });
		n.maxDigits = 3;
		// With room for three digits, the lowest three of 12345 are kept, so quad 2 shows "3" at
		// sheet x 30 to 40.
		n.number = 12345;
		Assert.Equal(UV(40, 16), MeshOf(n).uv[10]);
		Assert.Equal(new Vector3(-30, 0, 0), MeshOf(n).vertices[8]);
		// At three digits there is no spare quad for the sign, so quad 2 shows "1". At four, the
		// minus appears in quad 3.
		n.number = -123;
		Assert.Equal(UV(20, 16), MeshOf(n).uv[10]);
		n.maxDigits = 4;
		Assert.Equal(UV(110, 16), MeshOf(n).uv[14]);
	}

	[Fact]
	public void ShrinkWrappedSourceKeepsItsClipOffsetInThePackedRect()
	{
		Host.Reset();
		Texture2D icon = Filled(16, 16, new Color(1, 1, 1, 0));
		// The 4 x 4 opaque block sits at (6, 6) inside a fully transparent 16 x 16 image.
		icon.SetPixels(6, 6, 4, 4, Filled(4, 4, Color.white).GetPixels());
		TexturePacker packer = new TexturePacker { shrinkWrapSources = true };
		Assert.True(packer.PackTextures(new[] { icon }));
		PackedTexRect r = packer.packedRects[0];
		// Shrink wrapping keeps the 4 opaque columns plus one on each side: 6 wide, starting at 5.
		// The offset of 5 out of the original 16 is kept as normalized padding.
		Assert.Equal(6, r.width);
		Assert.Equal(16, r.sourceWidth);
		Assert.Equal(new Vector2(5 / 16f, 5 / 16f), r.GetNormalizedPadding());
		// The packed sheet is 32 pixels wide. One pixel in from the rect's corner is the first
		// opaque, white pixel.
		Assert.Equal(Color.white, packer.result.GetPixel(Mathf.RoundToInt(r.packedRect.x * 32) + 1, Mathf.RoundToInt(r.packedRect.y * 32) + 1));
	}

	static SpriteCamera AnchoredCamera(out Transform __topRight, out Transform __middle, out Transform __between)
	{
		GameObject go = new GameObject("UICamera");
		// The camera sits 10 units back, which is why anchors come out at local z 10 and world z
		// 0.
		go.transform.position = new Vector3(0, 0, -10);
		go.AddComponent<Camera>().orthographic = true;
		SpriteCamera sc = go.AddComponent<SpriteCamera>();
		sc.lowResPlayers = 1;
		Transform bottomLeft = Make<ScreenAnchor>("BottomLeft", a => { }, go.transform).transform;
		__topRight = Make<ScreenAnchor>("TopRight", a => { a.horizontalAnchor = ScreenAnchor.HorizontalAnchor.Right; a.verticalAnchor = ScreenAnchor.VerticalAnchor.Top; }, go.transform).transform;
		__middle = Make<ScreenAnchor>("Middle", a => { a.horizontalAnchor = ScreenAnchor.HorizontalAnchor.Center; a.verticalAnchor = ScreenAnchor.VerticalAnchor.Center; }, go.transform).transform;
		// out parameters cannot be used inside a lambda, so the top-right anchor is copied to a
		// local first.
		Transform tr = __topRight;
		__between = Make<FlexibleAnchor>("Between", f => { f.anchor1 = bottomLeft; f.anchor2 = tr; f.weight = 0.25f; }, go.transform).transform;
		// One frame lets the camera place the anchors.
		Host.RunFrames(1);
		return sc;
	}

	[Fact]
	public void SpriteCameraPlacesAnchorsFor960x640And480x320()
	{
		Host.Reset();
		Transform topRight, middle, between;
		SpriteCamera sc = AnchoredCamera(out topRight, out middle, out between);
		Assert.Equal(new Vector3(960, 640, 10), topRight.localPosition);
		Assert.Equal(new Vector3(480, 320, 10), middle.localPosition);
		// The weight of 0.25 puts the flexible anchor a quarter of the way from (0, 0) to (960,
		// 640).
		Assert.Equal(new Vector3(240, 160, 0), between.position);
		Assert.Equal(new Vector3(960, 640, 10), sc.camera.WorldToScreenPoint(topRight.position));
		Assert.Equal(new Vector3(480, 320, 0), sc.camera.ScreenToWorldPoint(new Vector3(480, 320, 10)));

		Host.Reset();
		Screen.SetSize(480, 320);
		PlayerInfo.playerType = PlayerInfo.PlayerType.iPhone;
		sc = AnchoredCamera(out topRight, out middle, out between);
		PlayerInfo.playerType = PlayerInfo.PlayerType.iPhoneRetina;
		Assert.Equal(new Vector3(480, 320, 10), topRight.localPosition);
		// For a low-res player at 480 x 320, positions are in screen pixels and anchors are scaled
		// by 0.5. The flexible anchor moves to a quarter of (480, 320).
		Assert.Equal(new Vector3(0.5f, 0.5f, 0.5f), topRight.localScale);
		Assert.Equal(new Vector3(240, 160, 10), middle.localPosition);
		Assert.Equal(new Vector3(120, 80, 0), between.position);

		Host.Reset();
		Screen.SetSize(2048, 1536);
		sc = AnchoredCamera(out topRight, out middle, out between);
		// With per-frame updates, a new screen size is picked up, so the top-right anchor maps
		// onto the 2048 x 1536 corner.
		sc.updateEachFrame = true;
		Host.RunFrames(1);
		Assert.Equal(new Vector3(2048, 1536, 10), sc.camera.WorldToScreenPoint(topRight.position));
	}

	[Fact]
	public void AlphaQueueAndUVHelpersDriveTheirRenderers()
	{
		Host.Reset();
		SpriteSet set = Prefabs.SpriteSet();
		GameObject button = new GameObject("Panel");
		SplitImage split = button.AddComponent<SplitImage>();
		split.spriteSet = set;
		split.spriteGUID = "menu.button";
		// Alpha, queue and scroller values are set after AddComponent has already woken the
		// components. The 60 frames check that the new values still reach the meshes and
		// materials.
		button.AddComponent<SpriteUpdateColor>().alpha = 0.5f;
		SpriteImage icon = new GameObject("Icon").AddComponent<SpriteImage>();
		icon.spriteSet = set;
		icon.gameObject.AddComponent<SetSpriteImageAlpha>().alpha = 0.25f;
		icon.transform.parent = button.transform;
		RenderQueue queue = button.AddComponent<RenderQueue>();
		queue.renderQueue = 3000;
		queue.alsoRunOnChildren = true;
		icon.gameObject.AddComponent<RenderQueueOffset>().renderQueueOffset = 5;
		icon.gameObject.AddComponent<UVScroller>()._offsetVelocity = new Vector2(0.5f, 0.25f);
		// 60 frames are one second here, so a velocity of (0.5, 0.25) scrolls the offset by
		// exactly that.
		Host.RunFrames(60);
		Assert.Equal(0.5f, MeshOf(split).colors[0].a);
		Assert.Equal(0.25f, MeshOf(icon).colors[0].a);
		Assert.Equal(3000, button.renderer.sharedMaterial.renderQueue);
		// The icon's queue is the parent's 3000 applied to children, plus its own offset of 5.
		Assert.Equal(3005, icon.renderer.sharedMaterial.renderQueue);
		Vector2 offset = icon.renderer.sharedMaterial.mainTextureOffset;
		Assert.Equal(0.5f, offset.x, 3);
		Assert.Equal(0.25f, offset.y, 3);
	}

	static Texture2D Filled(int __w, int __h, Color __c)
	{
		Texture2D t = new Texture2D(__w, __h);
		for (int y = 0; y < __h; y++) for (int x = 0; x < __w; x++) t.SetPixel(x, y, __c);
		return t;
	}

	[Fact]
	public void SheetBuildingPacksSplitsAlphaAndScales()
	{
		Host.Reset();
		Texture2D[] sources = { Filled(20, 10, Color.red), Filled(8, 8, Color.green), Filled(30, 30, Color.blue) };
		TexturePacker packer = new TexturePacker();
		Assert.True(packer.PackTextures(sources));
		Texture2D sheet = packer.result;
		for (int i = 0; i < sources.Length; i++)
		{
			Rect r = packer.packedRects[i].packedRect;
			// Sources are packed unscaled: each normalized rect times the sheet size gives back
			// the source's size.
			Assert.Equal(sources[i].width, Mathf.RoundToInt(r.width * sheet.width));
			Assert.Equal(sources[i].height, packer.packedRects[i].height);
			Assert.Equal(sources[i].GetPixel(0, 0), sheet.GetPixel(Mathf.RoundToInt(r.x * sheet.width), Mathf.RoundToInt(r.y * sheet.height)));
			// xMax and yMax are exclusive, so subtracting 1 reads the last pixel inside the rect.
			Assert.Equal(sources[i].GetPixel(0, 0), sheet.GetPixel(Mathf.RoundToInt(r.xMax * sheet.width) - 1, Mathf.RoundToInt(r.yMax * sheet.height) - 1));
		}

		Texture2D alphaMap = Filled(128, 64, new Color(1, 1, 1, 0.5f));
		// The left half, 64 x 64, is fully opaque and the right half has alpha 0.5. The builder
		// returns one opaque quad over x 0 to 0.5, with the translucent rest as two quads (8
		// vertices).
		for (int y = 0; y < 64; y++) for (int x = 0; x < 64; x++) alphaMap.SetPixel(x, y, Color.white);
		MeshData opaque, translucent;
		new SpriteMeshBuilder().BuildMesh(new ColorBuffer(alphaMap, false, 1), out opaque, out translucent);
		Assert.Equal(new[] { new Vector3(0, 0, 0), new Vector3(0, 1, 0), new Vector3(0.5f, 1, 0), new Vector3(0.5f, 0, 0) }, opaque.vertices.ToArray());
		Assert.Equal(8, translucent.vertices.Count);
		Assert.Equal(new Vector3(1, 0.5f, 0), translucent.vertices[2]);
		Assert.Equal(new Vector2(1, 1), translucent.uvs[6]);

		Texture2D halves = Filled(4, 4, Color.blue);
		halves.SetPixels(0, 0, 2, 4, Filled(2, 4, Color.red).GetPixels());
		halves.wrapMode = TextureWrapMode.Clamp;
		// Scaling by 2 with clamping keeps both edges pure: red at the left and blue at the right.
		Texture2D up = TextureUtils.CreateScaledCopy(halves, 2);
		Assert.Equal(8, up.width);
		Assert.Equal(Color.red, up.GetPixel(0, 3));
		Assert.Equal(Color.blue, up.GetPixel(7, 3));
		Texture2D down = TextureUtils.CreateScaledCopy(halves, 0.5f);
		Assert.Equal(2, down.height);
		Assert.Equal(Color.red, down.GetPixel(0, 1));
		// Scaling down filters across the colour boundary, so the right pixel is only mostly blue.
		Assert.True(down.GetPixel(1, 1).b > 0.7f);
	}

	[Fact]
	public void ScaledCopySamplesTexelIAtUVIOverWidth()
	{
		Host.Reset();
		Texture2D bars = Filled(8, 2, Color.blue);
		bars.SetPixels(0, 0, 4, 2, Filled(4, 2, Color.red).GetPixels());
		Assert.Equal(new[] { Color.red, Color.red, Color.blue, Color.blue }, TextureUtils.CreateScaledCopy(bars, 0.5f).GetPixels());
		Texture2D pair = Filled(2, 1, Color.blue);
		pair.SetPixel(0, 0, Color.red);
		pair.wrapMode = TextureWrapMode.Clamp;
		Color purple = Color.Lerp(Color.red, Color.blue, 0.5f);
		// Output texel i samples at u = i / 4, which is source position u * 2. Texel 1 falls at
		// 0.5, halfway between red and blue, giving purple. Texels 2 and 3 clamp to blue.
		Assert.Equal(new[] { Color.red, purple, Color.blue, Color.blue }, TextureUtils.CreateScaledCopy(pair, 2).GetPixels(0, 0, 4, 1));
		Texture2D wide = Filled(1000, 2, Color.red);
		wide.SetPixel(999, 1, Color.blue);
		// 1000 * 0.9995 rounds back to 1000, and texel 999 samples u = 0.999, exactly source texel
		// 999, so its blue survives.
		Texture2D same = TextureUtils.CreateScaledCopy(wide, 0.9995f);
		Assert.Equal(1000, same.width);
		Assert.Equal(Color.blue, same.GetPixel(999, 1));
	}

	[Fact]
	public void CaptureFramesStepsGameTimeByItsFramerate()
	{
		Host.Reset();
		string dir = Path.Combine(Path.GetTempPath(), "capture-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		new GameObject("Capture").AddComponent<CaptureFrames>().fileName = Path.Combine(dir, "Capture_");
		Host.RunFrames(1);
		float start = Time.time;
		Host.RunFrames(5);
		// Five frames advance game time by 0.2 s, 0.04 s each, which is a capture rate of 25
		// frames per second.
		Assert.Equal(0.2f, Time.time - start, 4);
		Directory.Delete(dir, true);
	}

	[Fact]
	public void RemoteImageShowsTheServedPictureAndCaptureFramesWritesPngs()
	{
		Host.Reset();
		byte[] png = Filled(3, 2, Color.green).EncodeToPNG();
		// Port 0 lets the operating system pick a free port, read back below for the URL.
		TcpListener server = new TcpListener(IPAddress.Loopback, 0);
		server.Start();
		Thread serve = new Thread(() =>
		{
			using (TcpClient c = server.AcceptTcpClient())
			{
				NetworkStream s = c.GetStream();
				byte[] buf = new byte[4096];
				string req = "";
				while (!req.Contains("\r\n\r\n")) req += Encoding.ASCII.GetString(buf, 0, s.Read(buf, 0, buf.Length));
				byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: image/png\r\nContent-Length: " + png.Length + "\r\nConnection: close\r\n\r\n");
				s.Write(head, 0, head.Length);
				s.Write(png, 0, png.Length);
			}
		});
		serve.Start();
		RemoteImage image = Make<RemoteImage>("Avatar", r =>
		{
			// The URL is set before Awake, so the download starts when the object activates.
			r.pictureURL = "http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port + "/avatar.png";
			r.defaultWidth = 64;
			r.defaultHeight = 32;
			r.renderer.sharedMaterial = new Material(Shader.Find("Unlit/Texture"));
		});
		Host.RunFrames(2);
		// Join after the frames ensures that the single request was served before the server
		// stops.
		serve.Join();
		server.Stop();
		Texture2D shown = (Texture2D)image.renderer.material.mainTexture;
		Assert.Equal(3, shown.width);
		Assert.Equal(Color.green, shown.GetPixel(2, 1));
		// The loaded picture is 3 x 2, so the default height of 32 is kept and the width follows
		// the aspect: 32 * 3 / 2 = 48.
		Assert.Equal(new Vector3(48, 32, 0), MeshOf(image).vertices[2]);

		string dir = Path.Combine(Path.GetTempPath(), "capture-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		new GameObject("Capture").AddComponent<CaptureFrames>().fileName = Path.Combine(dir, "Capture_");
		Host.RunFrames(3);
		Assert.Equal(25, Time.captureFramerate);
		Texture2D frame = new Texture2D(1, 1);
		Assert.True(frame.LoadImage(File.ReadAllBytes(Path.Combine(dir, "Capture_4.png"))));
		// Each captured frame is a full 960-pixel-wide screen, and three frames write three files.
		Assert.Equal(960, frame.width);
		Assert.Equal(3, Directory.GetFiles(dir, "Capture_*.png").Length);
		Directory.Delete(dir, true);
	}
}
