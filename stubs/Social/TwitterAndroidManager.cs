// Stand-in for the Android Twitter plug-in: its manager component (the game creates one) and the static events
// through which the plug-in answers the game (initialized, login failed / succeeded, request failed / succeeded).
// TwitterAndroid raises them at once, in the call that causes them.
using System;
using UnityEngine;

public class TwitterAndroidManager : MonoBehaviour
{
	public static event Action<string> loginDidFailEvent;
	public static event Action<string> loginDidSucceedEvent;
	public static event Action twitterInitializedEvent;
	public static event Action<string> requestFailedEvent;
	public static event Action<object> requestSucceededEvent;

	internal static void RaiseLoginDidFail(string __error)
	{
		Action<string> __handler = loginDidFailEvent;
		if(__handler != null)
			__handler(__error);
	}

	internal static void RaiseLoginDidSucceed(string __username)
	{
		Action<string> __handler = loginDidSucceedEvent;
		if(__handler != null)
			__handler(__username);
	}

	internal static void RaiseTwitterInitialized()
	{
		Action __handler = twitterInitializedEvent;
		if(__handler != null)
			__handler();
	}

	internal static void RaiseRequestFailed(string __error)
	{
		Action<string> __handler = requestFailedEvent;
		if(__handler != null)
			__handler(__error);
	}

	internal static void RaiseRequestSucceeded(object __result)
	{
		Action<object> __handler = requestSucceededEvent;
		if(__handler != null)
			__handler(__result);
	}
}
