using System.Collections.Generic;

/// <summary>
/// Global bus of named events. Handlers get the event's name and its parameter; an event may have several handlers.
/// A handler may add or remove handlers while an event is sent: sending walks a copy of the list.
/// </summary>
public static class EventDispatcher
{
	public delegate void EventHandler(string __event, object __param);
	
	static Dictionary<string, List<EventHandler>> _handlers = new Dictionary<string, List<EventHandler>>();
	
	// A web view's clicked link "callback://NAME" is sent as the event NAME.
	static EventDispatcher()
	{
		PlatformInterfaceManager.webLinkClicked += __link => { if (__link.StartsWith("callback://")) SendEvent(__link.Substring(11)); };
	}
	
	public static void AddHandler(string __event, EventHandler __handler)
	{
		List<EventHandler> __list;
		if (!_handlers.TryGetValue(__event, out __list))
			_handlers[__event] = __list = new List<EventHandler>();
		
		if (!__list.Contains(__handler))
			__list.Add(__handler);
	}
	
	public static void RemoveHandler(string __event, EventHandler __handler)
	{
		List<EventHandler> __list;
		if (_handlers.TryGetValue(__event, out __list))
			__list.Remove(__handler);
	}
	
	public static void SendEvent(string __event)
	{
		SendEvent(__event, null);
	}
	
	public static void SendEvent(string __event, object __param)
	{
		List<EventHandler> __list;
		if (string.IsNullOrEmpty(__event) || !_handlers.TryGetValue(__event, out __list))
			return;
		
		foreach (EventHandler __handler in __list.ToArray())
			__handler(__event, __param);
	}
}
