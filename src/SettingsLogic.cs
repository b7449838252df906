/*
 * The player's settings. They are properties so that a toggle InputButton can bind to them with a
 * handler such as "SettingsLogic.Settings_music".
 */
public static class SettingsLogic
{
	private static bool _music = true;
	private static bool _sfx = true;
	private static bool _accelerometer = true;
	
	public static bool Settings_music
	{
		get { return _music; }
		set { _music = value; }
	}
	
	public static bool Settings_sfx
	{
		get { return _sfx; }
		set { _sfx = value; }
	}
	
	public static bool Settings_accelerometer
	{
		get { return _accelerometer; }
		set { _accelerometer = value; }
	}
}
