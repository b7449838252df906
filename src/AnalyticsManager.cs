/*
 * Writes analytics events to the Unity console rather than sending them anywhere. A timed event
 * stores its start in _timedEvents, and EndTimedEvent takes that start out and logs the elapsed
 * seconds, so each start is ended at most once. The shorter overloads pass null parameters and
 * funnel into the full SendEvent or EndTimedEvent.
 */
using UnityEngine;
using System.Collections.Generic;


public static class AnalyticsManager
{
	// the start time (Time.realtimeSinceStartup) of each timed event not yet ended
	static Dictionary<string, float> _timedEvents = new Dictionary<string, float>();
	
	public static void SendEvent( string eventName )
	{
		SendEvent( eventName, null, false );
	}

	public static void StartSession()
	{
		Debug.Log( "Analytics: session started" );
	}
	
	public static void SendEvent( string eventName, bool timed )
	{
		SendEvent( eventName, null, timed );
	}

	public static void SendEvent( string eventName, Dictionary<string, string> parameters, bool timed )
	{
		// Sending a timed event again before it ends overwrites its start, so the duration counts
		// from the latest send.
		if( timed )
			_timedEvents[eventName] = Time.realtimeSinceStartup;
		Debug.Log( "Analytics: " + (timed ? "timed event " : "event ") + eventName + Parameters( parameters ) );
	}
	
	public static void EndTimedEvent( string eventName )
	{
		EndTimedEvent( eventName, null );
	}

	public static void EndTimedEvent( string eventName, Dictionary<string, string> parameters )
	{
		float startTime;
		if( !_timedEvents.TryGetValue( eventName, out startTime ) )
			return;
		_timedEvents.Remove( eventName );
		// Example: started at 10.0 s and ended at 12.5 s logs "after 2.5 s"; invariant culture
		// keeps the decimal separator a dot.
		Debug.Log( "Analytics: end of " + eventName + Parameters( parameters ) + " after " + (Time.realtimeSinceStartup - startTime).ToString( "0.##", System.Globalization.CultureInfo.InvariantCulture ) + " s" );
	}
	
	static string Parameters( Dictionary<string, string> parameters )
	{
		// Null or empty parameters add nothing; otherwise pairs render as " (key=value,
		// key=value)" in dictionary order.
		if( parameters == null || parameters.Count == 0 )
			return "";
		List<string> pairs = new List<string>();
		foreach( KeyValuePair<string, string> pair in parameters )
			pairs.Add( pair.Key + "=" + pair.Value );
		return " (" + string.Join( ", ", pairs.ToArray() ) + ")";
	}
	
}
