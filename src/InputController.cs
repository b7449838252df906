/*
 * Hands the touches, the remote touches of RPInput, the mouse and, when enabled, random taps to
 * the registered handlers once per frame. Each event goes to the handlers in ascending order until
 * one returns true. Push and Pop save the current handler set and start an empty one, and restore
 * it, around a modal view.
 */
using UnityEngine;
using System.Collections.Generic;

public class InputController
{
	public delegate bool InputHandler(InputEvent __event, Vector2 __pos);
	
	public class InputEventData
	{
		/// <summary>
		/// Touch slot of the event being dispatched: the finger id of a touch, MOUSE_INDEX for the
		/// mouse, REMOTE_INDEX_OFFSET plus the finger id of a remote touch, RANDOM_INDEX for random
		/// input.
		/// </summary>
		public int index;
	}
	
	class HandlerEntry
	{
		public InputHandler handler;
		public float order;
		public bool removed;
	}
	
	const int MOUSE_INDEX = 0;
	const int REMOTE_INDEX_OFFSET = 1000;
	const int RANDOM_INDEX = 2000;
	
	// Chance per frame that a random tap starts.
	const float RANDOM_TAP_CHANCE = 0.05f;
	
	private static InputController _instance = null;
	public static InputController Instance
	{
		get
		{
			if (_instance == null)
				_instance = new InputController();
			
			return _instance;
		}
	}
	
	public InputEventData currentEvent = new InputEventData();
	public bool enableRandomInput = false;
	
	List<HandlerEntry> _handlers = new List<HandlerEntry>();
	Stack<List<HandlerEntry>> _savedHandlers = new Stack<List<HandlerEntry>>();
	List<HandlerEntry> _dispatchList = new List<HandlerEntry>();
	
	int _frame = 0;
	RPInput _remoteInput;
	
	bool _randomTouchDown = false;
	Vector2 _randomTouchPos;
	
	/// <summary>
	/// Counts the calls to Update, so callers can cache per input frame.
	/// </summary>
	public int frame
	{
		get { return _frame; }
	}
	
	/// <summary>
	/// Handlers with the same order are called in the order they were registered.
	/// </summary>
	public void Register(InputHandler __handler, float __order)
	{
		// The updater lives in the scene, so the first registration after a level load makes a new one.
		InputControllerUpdater.Init();
		
		HandlerEntry __entry = new HandlerEntry();
		__entry.handler = __handler;
		__entry.order = __order;
		
		int i = 0;
		while (i < _handlers.Count && _handlers[i].order <= __order)
			i++;
		
		_handlers.Insert(i, __entry);
	}
	
	/// <summary>
	/// Removes the handler from the current set, or else from the saved sets, so a handler that
	/// leaves while a modal view is up is not called after Pop.
	/// </summary>
	public void Deregister(InputHandler __handler)
	{
		if (RemoveHandler(_handlers, __handler))
			return;
		
		foreach (List<HandlerEntry> __saved in _savedHandlers)
		{
			if (RemoveHandler(__saved, __handler))
				return;
		}
	}
	
	bool RemoveHandler(List<HandlerEntry> __handlers, InputHandler __handler)
	{
		for (int i = 0; i < __handlers.Count; i++)
		{
			if (__handlers[i].handler == __handler)
			{
				// Marked so a dispatch in progress skips it.
				__handlers[i].removed = true;
				__handlers.RemoveAt(i);
				return true;
			}
		}
		
		return false;
	}
	
	public void Push()
	{
		_savedHandlers.Push(_handlers);
		_handlers = new List<HandlerEntry>();
	}
	
	public void Pop()
	{
		_handlers = _savedHandlers.Pop();
	}
	
	public void Update()
	{
		_frame++;
		
		Touch[] __touches = Input.touches;
		for (int i = 0; i < __touches.Length; i++)
		{
			DispatchTouch(__touches[i].phase, __touches[i].position, __touches[i].fingerId);
		}
		
		if (_remoteInput == null)
			_remoteInput = Object.FindObjectOfType(typeof(RPInput)) as RPInput;
		
		if (_remoteInput != null)
		{
			int __remoteCount = RPInput.touchCount;
			for (int i = 0; i < __remoteCount; i++)
			{
				RPTouch __touch = RPInput.GetTouch(i);
				DispatchTouch(__touch.phase, __touch.position, REMOTE_INDEX_OFFSET + __touch.fingerId);
			}
		}
		
		// On devices the mouse copies the first touch, so it is read only when there are no touches.
		if (__touches.Length == 0)
		{
			Vector2 __mousePos = Input.mousePosition;
			
			if (Input.GetMouseButtonDown(0))
				Dispatch(InputEvent.Down, __mousePos, MOUSE_INDEX);
			else if (Input.GetMouseButton(0))
				Dispatch(InputEvent.Hold, __mousePos, MOUSE_INDEX);
			
			if (Input.GetMouseButtonUp(0))
				Dispatch(InputEvent.Up, __mousePos, MOUSE_INDEX);
		}
		
		UpdateRandomInput();
	}
	
	void UpdateRandomInput()
	{
		// A random tap is down for one frame; its Up is sent even if random input was switched off.
		if (_randomTouchDown)
		{
			_randomTouchDown = false;
			Dispatch(InputEvent.Up, _randomTouchPos, RANDOM_INDEX);
		}
		else if (enableRandomInput && Random.Range(0.0f, 1.0f) < RANDOM_TAP_CHANCE)
		{
			_randomTouchDown = true;
			_randomTouchPos = new Vector2(Random.Range(0.0f, Screen.width), Random.Range(0.0f, Screen.height));
			Dispatch(InputEvent.Down, _randomTouchPos, RANDOM_INDEX);
		}
	}
	
	void DispatchTouch(TouchPhase __phase, Vector2 __pos, int __index)
	{
		switch (__phase)
		{
			case TouchPhase.Began:
				Dispatch(InputEvent.Down, __pos, __index);
				break;
			
			case TouchPhase.Moved:
			case TouchPhase.Stationary:
				Dispatch(InputEvent.Hold, __pos, __index);
				break;
			
			case TouchPhase.Ended:
			case TouchPhase.Canceled:
				Dispatch(InputEvent.Up, __pos, __index);
				break;
		}
	}
	
	void Dispatch(InputEvent __event, Vector2 __pos, int __index)
	{
		currentEvent.index = __index;
		
		// Handlers may register and deregister while the event is sent, so it walks a copy.
		List<HandlerEntry> __handlers = _handlers;
		_dispatchList.Clear();
		_dispatchList.AddRange(__handlers);
		
		for (int i = 0; i < _dispatchList.Count; i++)
		{
			// A Push or Pop from a handler ends the event for the set it was sent to.
			if (_handlers != __handlers)
				break;
			
			HandlerEntry __entry = _dispatchList[i];
			if (__entry.removed)
				continue;
			
			if (__entry.handler(__event, __pos))
				break;
		}
		
		_dispatchList.Clear();
	}
}
