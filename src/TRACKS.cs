/// <summary>
/// The race tracks, in the order of their track index (TrackData.sceneNames holds their scenes).
/// </summary>
public enum TRACKS
{
	TUTORIAL,
	SCHOOL
}
