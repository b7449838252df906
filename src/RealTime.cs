using UnityEngine;

// Frame time that ignores Time.timeScale, so it keeps running while the game is paused.
public static class RealTime
{
	private static int _frame = -1;
	private static float _time;
	private static float _deltaTime;
	
	/// <summary>
	/// Seconds of real time the last frame took, worked out on the first read in each frame.
	/// </summary>
	public static float deltaTime
	{
		get
		{
			int __frame = Time.frameCount;
			
			if (__frame != _frame)
			{
				float __time = Time.realtimeSinceStartup;
				
				// The first read has nothing to measure from. After frames without a read, the
				// time since the last one is shared out over those frames.
				if (_frame < 0)
					_deltaTime = 0.0f;
				else
					_deltaTime = (__time - _time) / (__frame - _frame);
				
				_frame = __frame;
				_time = __time;
			}
			
			return _deltaTime;
		}
	}
}
