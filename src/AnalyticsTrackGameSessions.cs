/*
 * Measures foreground play time. One persistent object starts a timed "Game session" event when
 * first created and on each resume, and ends it on pause or quit. When more than a second has
 * passed since _GameTime, it reports the elapsed seconds to GameService as "playtime". _GameTime
 * is static and is reset at each start and each report, so the same span is not reported twice.
 */
using UnityEngine;


public class AnalyticsTrackGameSessions : MonoBehaviour
{
    private static AnalyticsTrackGameSessions _Instance = null;

    public static void Init()
    {
        if (_Instance == null)
        {
            GameObject go = new GameObject("_AnalyticsTrackGameSessions");
            go.AddComponent<AnalyticsTrackGameSessions>();
        }
    }
	
	private static bool applicationStartedSent = false;
	
	void Awake()
	{
		DontDestroyOnLoad(gameObject);
		_Instance = this;
		
		// Static flag: only the first instance in a run starts the session and sets _GameTime.
		if(!applicationStartedSent)
		{
			applicationStartedSent = true;
			Debug.Log("First run <--------------------------------------");
			AnalyticsManager.SendEvent("Game session",true);
			_GameTime = Time.realtimeSinceStartup;
		}
	}
	
	private static float _GameTime = 0;
	
    private void OnApplicationPause(bool __hasEnteredPause)
    {
        Debug.Log("Application has entered background mode: " + __hasEnteredPause + " <--------------------------------------");

        if (__hasEnteredPause)
        {
			AnalyticsManager.EndTimedEvent("Game session");

			// Spans of one second or less are not reported and leave _GameTime unchanged; the next
			// resume resets it anyway.
			if(Time.realtimeSinceStartup-_GameTime > 1.0f)
			{
				// The seconds are sent as text from float.ToString, so 42.5 becomes "42.5" under
				// the current culture.
				GameService.ReportEvent("playtime",(Time.realtimeSinceStartup-_GameTime).ToString());
				_GameTime = Time.realtimeSinceStartup;
			}
		}
        else
        {
			AnalyticsManager.SendEvent("Game session",true);
			_GameTime = Time.realtimeSinceStartup;
		}
    }

    /// <summary>
    /// Track this for whatever reason we get it on desktop builds
    /// </summary>
    private void OnApplicationQuit()
    {
        AnalyticsManager.EndTimedEvent("Game session");
		if(Time.realtimeSinceStartup-_GameTime > 1.0f)
		{
			GameService.ReportEvent("playtime",(Time.realtimeSinceStartup-_GameTime).ToString());
			_GameTime = Time.realtimeSinceStartup;
		}
    }
	
}
