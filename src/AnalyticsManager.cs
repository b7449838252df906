using UnityEngine;
using System.Collections.Generic;


public static class AnalyticsManager
{
	
	public static void SendEvent( string eventName )
	{
	}

	public static void StartSession()
	{
	}
	
	public static void SendEvent( string eventName, bool timed )
	{
	}

	public static void SendEvent( string eventName, Dictionary<string, string> parameters, bool timed )
	{
	}
	
	public static void EndTimedEvent( string eventName )
	{
	}

	public static void EndTimedEvent( string eventName, Dictionary<string, string> parameters )
	{
	}
	
}
