/*
 * Remaps the raw accelerometer vector so tilt reads the same for either sideways grip, using the
 * last landscape orientation seen.
 */
using UnityEngine;

public class AccelerationInput 
{
	
	static DeviceOrientation lastOrientation = DeviceOrientation.LandscapeRight;
	
	/// <summary>
	/// Seeds the mapping from the screen orientation. Any other orientation keeps the
	/// LandscapeRight default.
	/// </summary>
	static AccelerationInput()
	{
		if( Screen.orientation == ScreenOrientation.LandscapeLeft )
		{
			lastOrientation = DeviceOrientation.LandscapeLeft;
		}
		else if( Screen.orientation == ScreenOrientation.LandscapeRight )
		{
			lastOrientation = DeviceOrientation.LandscapeRight;
		}
	}

	public static Vector3 acceleration
	{
		get
		{
			Vector3 acc = Input.acceleration;
			Vector3 ret = Vector3.zero;
			
			// Portrait, face-up and other readings leave the last landscape mapping in place.
			if( Input.deviceOrientation == DeviceOrientation.LandscapeRight || Input.deviceOrientation == DeviceOrientation.LandscapeLeft )
			{
				if( lastOrientation != Input.deviceOrientation )
				{
					Debug.Log( "Changed orientation from " + lastOrientation + " to " + Input.deviceOrientation );
				}
				
				lastOrientation = Input.deviceOrientation;
			}
		
			// Landscape left turns the device's top to the left, landscape right to the right.
			if( lastOrientation == DeviceOrientation.LandscapeRight )
			{
				// Example: raw (0.2, 0.5, -0.8) becomes (0.5, -0.2, -0.8).
				ret.x =  acc.y;
				ret.y = -acc.x;
			}
			else
			{
				ret.x = -acc.y;
				ret.y =  acc.x;
			}
				ret.z =  acc.z;
			
			return ret;
		}

	}
}
