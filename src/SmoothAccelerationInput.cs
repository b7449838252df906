/*
 * Keeps a running average of the last five remapped acceleration readings, one taken per frame,
 * behind a lazily created singleton.
 */
using UnityEngine;
using System.Collections;

public class SmoothAccelerationInput : MonoBehaviour 
{
	private Vector3[] _samples = new Vector3[5];
	private int _entries = 0;
	private int _nextEntry = 0;
	private Vector3 _smoothed = Vector3.zero;
		
	private static SmoothAccelerationInput _instance = null;
	public static SmoothAccelerationInput Instance
	{
		get
		{
			if( _instance == null )
			{
				GameObject go = new GameObject( "_SmoothAccelInput" );
				// AddComponent runs Awake immediately, which sets _instance before the return.
				go.AddComponent<SmoothAccelerationInput>();
			}
			
			return _instance;
		}
	}

	void Awake () 
	{
		_instance = this;
	}
	
	void Update () 
	{
		// Add new input
		_samples[_nextEntry] = AccelerationInput.acceleration;
			// Queue manipulation
		_nextEntry = (_nextEntry + 1) % _samples.Length;
		// Slots fill from 0 upward until all five are used, so averaging slots 0 to _entries-1
		// covers exactly the filled ones. Example: after three frames, slots 0–2 are summed and
		// divided by 3.
		_entries = Mathf.Clamp( (_entries + 1), 0, _samples.Length );
		
		// Calculate average
		Vector3 sum = Vector3.zero;
		for( int i = 0; i < _entries; ++i )
		{
			sum += _samples[i];
		}
		
		_smoothed = sum / (float)_entries;
	}
	
	public Vector3 input
	{
		get
		{
			return _smoothed;
		}
	}
	
	void OnDestroy()
	{
		_instance = null;
	}
	
}
