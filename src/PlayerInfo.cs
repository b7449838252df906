/*
 * The device class the game runs as, and the virtual resolution the UI is laid out in. Cast to int,
 * playerType is the bit that SpriteSet.lowResPlayers and SpriteCamera.lowResPlayers test.
 */
public static class PlayerInfo
{
	public enum PlayerType
	{
		iPhone = 0,			// 480x320
		iPhoneRetina = 1,	// 960x640
		iPad = 2,			// 1024x768
		iPadRetina = 3,		// 2048x1536
		Android = 4
	}
	
	public static PlayerType playerType = PlayerType.iPhoneRetina;
	
	// The smallest screen a full-resolution layout is made for.
	const int MIN_VIRTUAL_WIDTH = 960;
	const int MIN_VIRTUAL_HEIGHT = 640;
	
	/// <summary>
	/// Halves the screen size while the half still holds a full-resolution layout, so 2048x1536
	/// gives 1024x768, and 1024x768, 960x640 and 480x320 stay as they are.
	/// </summary>
	public static void screenToVirtual(ref int __width, ref int __height)
	{
		while (__width / 2 >= MIN_VIRTUAL_WIDTH && __height / 2 >= MIN_VIRTUAL_HEIGHT)
		{
			__width /= 2;
			__height /= 2;
		}
	}
}
