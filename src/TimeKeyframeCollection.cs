using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class BaseTimeKey
{
	public float time;
	
    public virtual object ShallowCopy()
    {
        return null;
    }
}

/// <summary>
/// Container for time based key sorting and lookup
/// </summary>
[System.Serializable]
public class KeyFrameCollection<T> where T : BaseTimeKey
{
	public List<T> keyFrames = new List<T>();
	
    private const int MAX_INTERVAL_KEYS = 10;
	private T[] _keyInterval = new T[MAX_INTERVAL_KEYS];
	
	public int FindKeyIndex( float __time )
	{
		int __res = -1;
		for(int __i=0;__i< keyFrames.Count;__i++)
		{
			if(keyFrames[__i].time <= __time)
				__res = __i;
		}
		return __res;
	}
	public T FindKey( float __time )
	{
		int __i = FindKeyIndex(__time);
		if(__i<0)
			return default(T);
		
		return keyFrames[__i];
	}
    public T[] FindKeys( float __startTime, float __endTime, out int __keysFound )
    {
		int __i=0;
		for(int __j=0;__j< keyFrames.Count;__j++)
		{
			if(keyFrames[__j].time >= __startTime && keyFrames[__j].time < __endTime)
			{
				_keyInterval[__i++] = keyFrames[__j];
				if(__i>=_keyInterval.Length)
					break;
			}
		}
        __keysFound = __i;
        return _keyInterval;
    }
	
	public int FindKeyIndexNearby( float __time, float __maxDelta )
	{
		int __res = -1;
		float __bestMatch = float.MaxValue;
		for(int __i=0;__i< keyFrames.Count;__i++)
		{
			T __key = keyFrames[__i];
			float __delta = Mathf.Abs(__time - __key.time);
			
			if(__delta> __maxDelta)
				continue;
			
			if(__delta<__bestMatch)
			{
				__bestMatch = __delta;
				__res = __i;
			}
		}
		return __res;
	}
		
	public T FindTransformKeyNearby( float __time, float __maxDelta )
	{
		int __i = FindKeyIndexNearby(__time,__maxDelta);
		
		if(__i<0)
			return default(T);
		
		return keyFrames[__i];
	}
	public T IndexToKey( int __index )
	{
		if(__index<0 || __index>=keyFrames.Count)
			return default(T);
		
		return keyFrames[__index];
	}
	
	/// <summary>
	/// Find the next key from the current index which passes the specified time. Performs forward brute force search from current index
	/// </summary>
	/// <returns>
	/// The next event (or returns -1 if none found which is a valid index).
	/// </returns>
	/// <param name='__currentIndex'>
	/// __current index, if &lt;0 search from front
	/// </param>
	/// <param name='__time'>
	/// __time in seconds
	/// </param>
	public int FindNextEvent( int __currentIndex, float __time )
	{
		int __res = -1;
		int __start = Mathf.Max(0,__currentIndex);
		for(int __i = __start; __i<keyFrames.Count;__i++)
		{
			if(keyFrames[__i].time < __time)
			{
				__res = __i;
			}
			else
			{
				break;
			}
		}
		return __res;
	}
	
	// ----------------------------------------------------------------------------
	// PUBLIC METHODS
	// ----------------------------------------------------------------------------
	
    /// <summary>
    /// Sort the key frames in ascending time order
    /// </summary>
	static System.Comparison<T> _compareByTime = delegate(T a, T b) { return a.time.CompareTo(b.time); };
    public void Sort()
    {
        keyFrames.Sort( _compareByTime );
    }
    
    
    // ----------------------------------------------------------------------------
	// PUBLIC ACCESSORS
	// ----------------------------------------------------------------------------
	
	/// <summary>
	/// Indexer to key frame
	/// </summary>
	/// <param name='__key'>
	/// __key
	/// </param>
	public T this[int __key]{
		get {
			return keyFrames[__key];
		}
		set {
			keyFrames[__key] = value;
		}
	}

	/// <summary>
	/// Count of key frames available
	/// </summary>
	public int Count
	{
		get {
			return keyFrames.Count;
		}
	}
	
}
