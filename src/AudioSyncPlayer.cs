/*
 * Plays AudioSync animations on its game object. StartCustom loads each configured container's
 * text, resolves sprites and attaches the container's clips to audio keys by position. It then
 * adds the renderer, audio source and SpriteStaticImage used for drawing. Each Update samples the
 * current sync, stops or wraps at its length, plays an audio key found between the previous and
 * current time, and then advances by Time.deltaTime. Sampling walks the timeline tree depth first,
 * giving each timeline the next sprite slot and composing each child's pose onto its parent's
 * matrix.
 */
using UnityEngine;
using System.Collections.Generic;

public class AudioSyncPlayer : MonoBehaviour {
	
	[System.Serializable] public class Entry
	{
		public bool defaultAnim;
		public bool playOnStart;
		public string id = "NA";
		public AudioSyncContainer desc;
	}
	
	SpriteStaticImage _ssi;
	AudioSync _currentAS;
	int _maxTimelines = 0;
	bool _isPlaying = false;
	
	List<AudioSync> _audioSync = new List<AudioSync>();
	
	public Entry[] audioSyncDesc;
	string _defaultAnim = string.Empty;
	
	float _time;
	float _prevTime = 0;
	bool _complete;
	
	public bool pauseAndSampleFromStart;
	
	public bool playAudio = true;
	public bool reSyncAudio;

	public bool complete {
		get { return _complete; }
	}
	
	public float time {
		get { return _time; }
	}
	
	public void SetAudioSync (AudioSync __sync)
	{
		// Replaces the whole list. If called before Start, the configured entries are appended
		// after this sync, and this sync becomes the current one.
		_audioSync = new List<AudioSync>();
		_audioSync.Add (__sync);
	}
	
	public AudioSync GetCurrentAudioSync ()
	{
		return _currentAS;
	}

	public void Start ()
	{
		StartCustom(false);
	}

	public void StartCustom (bool changeHideFlags)
	{
		string defaultAnimationId = null;
		if (audioSyncDesc != null && audioSyncDesc.Length > 0) {
			for (int i=0; i<audioSyncDesc.Length; ++i) {
				Entry entry = audioSyncDesc[i];
				
				if (entry == null) {
					Debug.LogError("Invalid AudioSyncContainer entry!", gameObject);
					continue;
				}
				
				if (entry.desc == null) {
					Debug.LogError("AudioSyncContainer has no description", gameObject);
					continue;
				}

				// Each entry needs a container with a description. The parsed sync takes the
				// entry's id and sprite set before its sprites are resolved.
				AudioSync newAudioSync = AudioSync.LoadFromString(entry.desc.animationDesc.text);
				if (newAudioSync == null) {
					Debug.LogError("Failed to load audiosync: " + entry.desc, entry.desc);
					continue;
				}
				
				newAudioSync.id = entry.id;
				newAudioSync.spriteSet = entry.desc.spriteSet;
				newAudioSync.UpdateSpriteCache ();
				
				// If several entries set defaultAnim or playOnStart, the last one wins.
				if (entry.defaultAnim) {
					_defaultAnim = entry.id;
				}

				if (entry.playOnStart) {
					defaultAnimationId = entry.id;
				}
				
				// Clips are paired with audio keys by index, the j-th clip to the j-th key, and
				// only when the counts match; otherwise no key gets a clip.
				if (newAudioSync.audioClips.Count != entry.desc.audioClips.Count) {
					Debug.LogError("Different number of audioclip keys and audioclip references in container!");
				} else {
					for (int j=0; j<newAudioSync.audioClips.Count; ++j) {
						newAudioSync.audioClips.keyFrames[j].audioClip = entry.desc.audioClips[j];
					}
				}
				
				_audioSync.Add (newAudioSync);
			}
		}
		
		// With nothing loaded, the game object is destroyed and no components are added.
		if (_audioSync.Count == 0) {
			Debug.LogError ("No audiosyncs loaded!");
			DestroyImmediate (gameObject);
			return;
		}
		
		gameObject.AddComponent<MeshRenderer>();
		gameObject.AddComponent<MeshFilter>();
		gameObject.AddComponent<AudioSource>();
		
		// The first loaded sync stays current until Play picks another. SpriteStaticImage must
		// exist before UpdateMaxTimelines sets its sprite count.
		_currentAS = _audioSync[0];

		_ssi = gameObject.AddComponent<SpriteStaticImage>();

		if (changeHideFlags) {
			renderer.hideFlags = HideFlags.HideInInspector;
			gameObject.GetComponent<MeshFilter>().hideFlags = HideFlags.HideInInspector;
			audio.hideFlags = HideFlags.HideInInspector;
			_ssi.hideFlags = HideFlags.HideInInspector;
		}

		_ssi.Setup ();
		_ssi.spriteSet = _currentAS.spriteSet;

		UpdateMaxTimelines ();
		SampleTimeLines ();

		if (!string.IsNullOrEmpty (defaultAnimationId)) {
			Play (defaultAnimationId);
		}

		// Runs after Play, so a play-on-start sync is selected but shown frozen at time 0.
		if (pauseAndSampleFromStart) {
			SetTime (0);
			_isPlaying = false;
		}
	}

	void UpdateMaxTimelines ()
	{
		// _maxTimelines only grows, so the pool fits the largest tree across all loaded syncs;
		// SampleTimeLine indexes sprites up to that count.
		for (int i=0; i<_audioSync.Count; ++i) {
			AudioSync ssa = _audioSync [i];
			for (int j=0; j<ssa.timeLines.Count; ++j) {
				int totalTimeLines = ssa.GetTotalTimelines ();
				_maxTimelines = Mathf.Max (_maxTimelines, totalTimeLines);
			}
		}

		_ssi.spriteCount = _maxTimelines;
	}
	
	public AudioSync Find (string __id)
	{
		for (int i=0; i<_audioSync.Count; ++i) {
			if (_audioSync [i].id == __id) {
				return _audioSync [i];
			}
		}
		return null;
	}
	
	public AudioSync Play (string __id)
	{
		for (int i=0; i<_audioSync.Count; ++i) {
			if (_audioSync [i].id == __id) {
				return Play (i);
			}
		}
		
		Debug.LogWarning ("Warning: Audio Sync animation: " + __id + " could not be found.", gameObject);
		return null;
	}
	
	public AudioSync Play (int __index)
	{
		// Selecting a sync rewinds to 0, clears completion and stops any playing clip; Update then
		// triggers the sync's audio keys.
		if (__index < 0 || __index >= _audioSync.Count) {
			Debug.LogError ("AudioSyncPlayer::Play: Invalid index: " + __index, gameObject);
			return null;
		}
		
		_currentAS = _audioSync [__index];
		_ssi.spriteSet = _currentAS.spriteSet;
		_time = 0;
		_prevTime = 0;
		_complete = false;
		_isPlaying = true;

		if (audio.isPlaying) {
			audio.Stop ();
		}
	
		return _currentAS;
	}
	
	public AudioSync Play ()
	{
		if(!string.IsNullOrEmpty(_defaultAnim))
			return Play(_defaultAnim);
		else
			return null;
	}
	
	/// <summary>
	/// Lists ids from the configured entries, skipping null entries and empty ids; it does not
	/// check what was actually loaded.
	/// </summary>
	public string[] BuildAnimationIDs ()
	{
		List<string> result = new List<string> ();
		for (int i=0; i<audioSyncDesc.Length; ++i) {
			Entry entry = audioSyncDesc [i];
			if (entry == null) {
				continue;
			}
			
			if (string.IsNullOrEmpty (entry.id)) {
				continue;
			}
			
			result.Add (entry.id);
		}
		
		return result.ToArray ();
	}
	
	public void Pause (bool __pause)
	{
		_isPlaying = !__pause;
	}

	protected void Update ()
	{
		if (_isPlaying) {
		
			// Sampling happens before the end check, so this frame shows the time as it stood
			// before this frame's increment.
			SetTime (_time);

			if (_time > _currentAS.length) {
				switch (_currentAS.loopMode) {
				// Clamps to length and marks the sync complete. When a default id exists, Play
				// starts it and resets complete to false, so complete stays true only when there
				// is no default.
				case AudioSync.LoopMode.Once:
					_complete = true;
					_time = _currentAS.length;
					_prevTime = _time;
					
					if(!string.IsNullOrEmpty(_defaultAnim))
						Play (_defaultAnim);
						
					break;
				case AudioSync.LoopMode.Loop:
					// Wraps the overshoot, so length 10 and time 10.3 give about 0.3. Setting
					// _prevTime to 0 makes the next audio search start from the beginning. Time
					// does not advance on this frame.
					_time %= _currentAS.length;		
					_prevTime = 0;
					break;

				}
			} else {
				if (playAudio) {
					int keyCount = 0;

					float time = _prevTime;
					// A previous time of 0 or less is widened to float.MinValue, so keys at time 0
					// fall inside the first search.
					if (time <= 0) {
						time = float.MinValue;
					}
	
					AudioSync.AudioClipKey[] keys = _currentAS.audioClips.FindKeys(time, _time, out keyCount);

					if (keyCount > 0) {


						// Only the first found key plays. offset is how far playback is past that
						// key: a key at 2.0 and a time of 2.03 give 0.03. With reSyncAudio, the
						// clip seeks to that offset instead of starting at 0.
						float offset = _time - keys[0].time;
						audio.clip = keys[0].audioClip;
						audio.Play ();

						if (reSyncAudio) {
							Debug.Log ("Found key, offset from AudioSync.time: " + offset);
							audio.time = Mathf.Max(offset, 0);
						}
					}
				}

				_prevTime = _time;
				_time = _time + Time.deltaTime;
			}
		}
	}
	
	/// <summary>
	/// Call after timelines are added or removed, so the sprite pool and the display follow the new
	/// tree.
	/// </summary>
	public void OnTimeLinesChanged ()
	{
		UpdateMaxTimelines ();
		SampleTimeLines ();
	}
	
	public void SampleTimeLines ()
	{

		// Slots start at 0 and are handed out in depth-first order, matching the count from
		// GetTotalTimelines.
		int spriteIndex = 0;
		for (int i=0; i<_currentAS.timeLines.Count; ++i) {
			SampleTimeLine (_currentAS.timeLines [i], Matrix4x4.identity, _ssi, ref spriteIndex);
		}
		_ssi.Apply();
	}
	
	void SampleTimeLine (AudioSync.TimeLine __timeLine, Matrix4x4 __transform, SpriteStaticImage __ssi, ref int __spriteIndex)
	{
		_ssi.sprites [__spriteIndex].userData = __timeLine;
		_ssi.sprites [__spriteIndex].pivot = __timeLine.pivot;
		
		Vector2 pos;
		float rotation;
		// Sample may reset __transform to identity for root-space timelines; the child matrix is
		// then built from that identity.
		__timeLine.Sample (_time, ref __transform, out pos, out rotation);
		
		_ssi.SetSpriteTransform (__transform, pos, rotation, __spriteIndex);
		__transform = __transform * Matrix4x4.TRS (pos, Quaternion.Euler (0, 0, rotation), Vector3.one);
		
		AudioSync.SpriteKey key = __timeLine.FindEvent (_time);
		if (key != null) {
			// A timeline with no sprite key in effect yet shows no sprite, at depth 0.
			_ssi.SetSprite(key.sprite, __spriteIndex, __timeLine.spriteZ);
		} else {
			_ssi.SetSprite(null, __spriteIndex, 0);
		}

		// The parent's slot is saved before incrementing, so its first child always takes the very
		// next slot.
		int parentSpriteIndex = __spriteIndex++;
		int firstChildSpriteIndex = __spriteIndex;

		// Sample child timelines
		for (int i=0; i<__timeLine.timeLines.Count; ++i) {
			SampleTimeLine(__timeLine.timeLines[i], __transform, __ssi, ref __spriteIndex);
		}

		// Point towards its child node instead of using it's own rotation			
		if (__timeLine.aimAtChild && __timeLine.timeLines.Count > 0) {
			// Calculate aiming direction
			SpriteStaticImage.SpriteEntry parent = _ssi.sprites [parentSpriteIndex];
			SpriteStaticImage.SpriteEntry firstChild = _ssi.sprites [firstChildSpriteIndex];

			Vector2 childTranslation = firstChild.transform.MultiplyPoint3x4 (firstChild.position);
			Vector2 localChildTranslation = parent.transform.inverse.MultiplyPoint3x4 (childTranslation);

			// The first child's world point, mapped back into the parent's space, minus the
			// parent's position gives the direction. Its length sets the stretch, so (3, 4) gives
			// 5.
			Vector2 direction = localChildTranslation - parent.position;
			float rot = MathEx.SignedAngle (Vector2.right, direction);

			// Apply child look-at
			_ssi.SetSpriteTransformWithStretchFromPivot (parent.transform, parent.position, rot, direction.magnitude, parentSpriteIndex);
		}
	}

	public void SetTime (float __time)
	{
		_time = __time;

		// The time is stored even when no sync is current, but sampling needs one.
		if (_currentAS == null) {
			return;
		}
		
		SampleTimeLines ();
	}
	
	protected void OnDrawGizmos ()
	{
		if (_currentAS == null) {
			return;
		}

		Gizmos.matrix = transform.localToWorldMatrix;
	}
	
	/// <summary>
	/// When a timeline is active, this samples it 100 times from 0 in 0.1 steps and draws lines
	/// between consecutive positions. Otherwise it composes the timeline's current pose and
	/// recurses into its children.
	/// </summary>
	void PlotActiveTimeLine (AudioSync.TimeLine __timeLine, Matrix4x4 __transform)
	{
		Vector2 pos = Vector2.zero;
		float rotation;
		
		if (__timeLine.active) {
			Vector2 lastPos;
			
			float t = 0;
			for (int i=0; i<100; ++i) {
				lastPos = pos;
				
				__timeLine.Sample (t, ref __transform, out pos, out rotation);
				
				t = t + 0.1f;
				
				if (i > 0) {
					Gizmos.DrawLine (lastPos, pos);
				}
			}
		} else {
			__timeLine.Sample (_time, ref __transform, out pos, out rotation);
			
			__transform = __transform * Matrix4x4.TRS (pos, Quaternion.Euler (0, 0, rotation), Vector3.one);
			
			for (int i=0; i<__timeLine.timeLines.Count; ++i) {
				PlotActiveTimeLine (__timeLine.timeLines [i], __transform);
			}
		}
	}
}
