// Stand-in for the Android Facebook plug-in: its manager's static events, through which the plug-in
// answers the game (session opened, login failed, dialog failed / not completed / completed).
// FacebookAndroid raises them at once, in the call that causes them.
using System;

public static class FacebookManager
{
	public static event Action sessionOpenedEvent;
	public static event Action<string> loginFailedEvent;
	public static event Action<string> dialogFailedEvent;
	public static event Action dialogDidNotCompleteEvent;	// the user cancels a dialog: never here, no one is asked
	public static event Action dialogCompletedEvent;

	internal static void RaiseSessionOpened()
	{
		Action __handler = sessionOpenedEvent;
		if(__handler != null)
			__handler();
	}

	internal static void RaiseLoginFailed(string __error)
	{
		Action<string> __handler = loginFailedEvent;
		if(__handler != null)
			__handler(__error);
	}

	internal static void RaiseDialogFailed(string __error)
	{
		Action<string> __handler = dialogFailedEvent;
		if(__handler != null)
			__handler(__error);
	}

	internal static void RaiseDialogCompleted()
	{
		Action __handler = dialogCompletedEvent;
		if(__handler != null)
			__handler();
	}
}
