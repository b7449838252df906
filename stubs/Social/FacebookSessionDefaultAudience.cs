// Stand-in for the Android Facebook plug-in: the audience a publish permission is granted for
// (FacebookAndroid.reauthorizeWithPublishPermissions). Only the value the game passes.
public enum FacebookSessionDefaultAudience
{
	Friends
}
