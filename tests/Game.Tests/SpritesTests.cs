using UnityEngine;
using Xunit;

public class SpritesTests
{
	[Fact]
	public void SpriteSetGivesItsSheetFullOrLowResAndFindsSprites()
	{
		Host.Reset();
		SpriteSet set = Prefabs.SpriteSet();
		Assert.Equal("FULLRES", set.translucentMaterial.name);
		Assert.Equal(128, set.translucentMaterial.mainTexture.width);
		Assert.Same(set.FindByID("panel"), set.FindByGUID("menu.panel"));
		Assert.Null(set.FindByGUID("none"));
		PlayerInfo.playerType = PlayerInfo.PlayerType.iPhone;
		set.lowResPlayers = 1;
		set.UpdateMaterials();
		Assert.Equal("LOWRES", set.translucentMaterial.name);
		Assert.Equal(64, set.LoadSheet().width);
		Assert.Equal(0.5f, set.resolutionScale);
		PlayerInfo.playerType = PlayerInfo.PlayerType.iPhoneRetina;
		Assert.False(set.isLowResMode);
	}

	[Fact]
	public void MenuLabelAndButtonDrawFromTheShippedFontAndSprites()
	{
		Host.Reset();
		GameObject label = new GameObject("Label");
		BitmapText text = label.AddComponent<BitmapText>();
		text.font = Prefabs.Font();
		text.text = "Start";
		Mesh m = label.GetComponent<MeshFilter>().sharedMesh;
		Assert.Equal(20, m.vertices.Length);
		Assert.Equal("FONTMAT", label.renderer.sharedMaterial.name);
		Assert.Equal(256, label.renderer.sharedMaterial.mainTexture.width);
		GameObject button = new GameObject("Button");
		SplitImage split = button.AddComponent<SplitImage>();
		split.spriteSet = Prefabs.SpriteSet();
		split.spriteGUID = "menu.button";
		Assert.Equal(16, button.GetComponent<MeshFilter>().sharedMesh.vertices.Length);
		SpriteImage image = new GameObject("Image").AddComponent<SpriteImage>();
		image.spriteSet = Prefabs.SpriteSet();
		Assert.Equal(new Vector3(64, 32, 0), image.GetComponent<MeshFilter>().sharedMesh.vertices[2]);
	}
}
