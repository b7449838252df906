/*
 * Turns target about its Y axis in response to horizontal drags. HandleInput claims the first
 * touch pressed and adds to a target angle while that touch is held. Update eases the current
 * angle toward the target and applies it on top of the rotation captured in OnEnable.
 */
using UnityEngine;

public class SwipeRotation : MonoBehaviour 
{
	public Transform target;
	
	Vector2 _prevInputPos;
	float _currentRotation;
	float _targetRotation;
	Quaternion _baseRot;
	
	void OnEnable()
	{
		_currentRotation = _targetRotation = 0.0f;
		_baseRot = target.rotation;
		
		_inputIndex = -1;
		
		InputController.Instance.Register(HandleInput, 0.0f);
	}
	
	void OnDisable()
	{
		InputController.Instance.Deregister(HandleInput);
	}
	
	void Update()
	{
		target.rotation = _baseRot * Quaternion.Euler(0.0f, _currentRotation, 0.0f);
		
		_currentRotation = Mathf.Lerp(_currentRotation, _targetRotation, Time.deltaTime * 3f);
	}
	
	int _inputIndex = -1;
	/// <summary>
	/// Returns true only for the press it claims; events from other touches, and events after the
	/// claim, return false.
	/// </summary>
	bool HandleInput(InputEvent __event, Vector2 __screenPos)
	{
		//Capture first touch for specific button
		if(_inputIndex < 0)
		{
			if(__event == InputEvent.Down)//touch press
			{
				_inputIndex = InputController.Instance.currentEvent.index;
				_prevInputPos = __screenPos;
				return true;
			}

			return false;
		}

		if(_inputIndex != InputController.Instance.currentEvent.index) return false;
		
		if(__event == InputEvent.Hold)
		{
			Vector2 delta = __screenPos - _prevInputPos;
			_prevInputPos = __screenPos;
			
			var deltaScalar = delta.x / Screen.width;
			// A drag across the full screen width turns the target by 180 degrees, and dragging
			// right lowers the angle.
			_targetRotation -= deltaScalar*180.0f;
		}
		else if(__event == InputEvent.Up)
		{
		   _inputIndex = -1;
		}
		return false;
	}
}
