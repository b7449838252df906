using UnityEngine;
using System.Collections.Generic;

public class AnalyticsTracker : MonoBehaviour
{

	public string _eventName = string.Empty;
	private Dictionary<string,string> _params = null;
	public bool _timed = true;
	
	public void SetData(string __eventName, Dictionary<string,string> __params, bool __timed)
	{
		_eventName = __eventName;
		_timed = __timed;
		_params = __params;
	}
	
	/// <summary>
	/// Track the specified __eventName, __params and __timed.
	/// </summary>
	/// <param name='__eventName'>
	/// __event name.
	/// </param>
	/// <param name='__params'>
	/// __params.
	/// </param>
	/// <param name='__timed'>
	/// __timed.
	/// </param>
	public static void Track(string __eventName, Dictionary<string,string> __params, bool __timed)
	{
		AnalyticsController.Init();
		
		GameObject go = new GameObject("_AnalyticsTracker_"+__eventName);

		AnalyticsTracker trackerInstance = go.AddComponent<AnalyticsTracker>();
		trackerInstance.SetData(__eventName,__params,__timed);
	}

	/// <summary>
	/// Track the specified __eventName and __timed.
	/// </summary>
	/// <param name='__eventName'>
	/// __event name.
	/// </param>
	/// <param name='__timed'>
	/// __timed.
	/// </param>
	public static void Track(string __eventName, bool __timed)
	{
		Track(__eventName,null,__timed);
	}
	
	void Start()
	{
		if(_eventName != string.Empty)
		{	
			AnalyticsController.Init();
			
			AnalyticsController.LevelName = _eventName;
			if(_params != null)
				AnalyticsManager.SendEvent(_eventName,_params,_timed);
			else
				AnalyticsManager.SendEvent(_eventName,_timed);
		}
	}
	
	void OnDestroy()
	{
		if(_eventName != string.Empty && _timed == true)
		{
			if(_timed == true)
				AnalyticsManager.EndTimedEvent(_eventName);
		}
	}
}
