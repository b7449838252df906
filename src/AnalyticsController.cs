/*
 * Keeps one persistent analytics object that starts the session and a timed "Game" event once per
 * run. It ends that event on pause, restarts it on resume, and on quit ends it with LevelName
 * attached.
 */
using UnityEngine;
using System.Collections.Generic;


public class AnalyticsController : MonoBehaviour
{
	private static AnalyticsController Instance;
	
	private static bool applicationStartedSent = false;

	private static AnalyticsController _Instance = null;
	private static bool _InGameplay = false;
	private static string _LevelName = string.Empty;
	public static bool InGameplay
	{
		get
		{
			return _InGameplay;
		}
		set
		{
			_InGameplay = value;
		}
	}
	
	public static string LevelName
	{
		get
		{
			return _LevelName;
		}
		set
		{
			_LevelName = value;
		}
	}
	public static void Init()
	{
		if(_Instance == null)
		{
			GameObject go = new GameObject("_AnalyticsController");
			go.AddComponent<AnalyticsController>();
		}
	}
	
	void Awake()
	{
		DontDestroyOnLoad(gameObject);
		_Instance = this;
		
		// The flag is static, so a second controller created later in the run does not start
		// another session.
		if(!applicationStartedSent)
		{
			applicationStartedSent = true;
		
			AnalyticsManager.StartSession();
			AnalyticsManager.SendEvent("Game",true);
		}
		
	}
	
	void Start()
	{
	}
	
	protected void OnApplicationPause( bool __pause )
	{
		
		if(__pause)
		{
			AnalyticsManager.EndTimedEvent("Game");
		}
		else
		{
			AnalyticsManager.SendEvent("Game",true);
		}
		
	}
	
	private void OnApplicationQuit()
	{
			Dictionary<string,string> param = new Dictionary<string,string>()
			{
				{"QuitLevel",LevelName}
			};
			
			// EndTimedEvent ignores a name with no pending start, so quitting while paused logs no
			// second end.
			AnalyticsManager.EndTimedEvent("Game",param);
	}
}
