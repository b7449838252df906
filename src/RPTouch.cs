using UnityEngine;

// A touch received by RPInput, with the fields of UnityEngine.Touch that it uses.
public struct RPTouch
{
	public int fingerId;
	public TouchPhase phase;
	public Vector2 position;
}
