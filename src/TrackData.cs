using UnityEngine;

/// <summary>
/// The race tracks' scenes and lock states. The first track is open; a later track stays locked until its
/// "TrackUnlocked_<TRACK>" PlayerPrefs entry is set.
/// </summary>
public static class TrackData
{
	public static readonly string[] sceneNames = { "level_tutorial", "level_school" };
	
	/// <summary>
	/// true while the track is locked.
	/// </summary>
	public static bool GetLockState(TRACKS __track)
	{
		if(__track == TRACKS.TUTORIAL)
			return false;
		
		return PlayerPrefs.GetInt("TrackUnlocked_" + __track, 0) == 0;
	}
	
	/// <summary>
	/// The track index of a scene, or -1 when the scene is no track.
	/// </summary>
	public static int GetTrackIndexBySceneName(string __sceneName)
	{
		return System.Array.IndexOf(sceneNames, __sceneName);
	}
}
