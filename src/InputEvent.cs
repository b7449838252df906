/// <summary>
/// The phase InputController gives its handlers: Down on press, Hold while held, Up on release or
/// cancel.
/// </summary>
public enum InputEvent
{
	Down,
	Hold,
	Up
}
