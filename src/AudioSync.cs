/*
 * Holds a sprite-and-audio animation as a tree of timelines, each with sprite keys and transform
 * keys, plus one list of audio clip keys, and converts it to and from a line-based text format.
 * Deserialize reads a header, then TimeLineStart and AudioTimeLineStart blocks, recursing into
 * nested timelines. Serialize sorts every key list first and writes the same blocks back. After
 * loading, UpdateSpriteCache must run with spriteSet assigned so each sprite key's frameGUID
 * becomes a sprite. TimeLine.Sample turns a time into a position and rotation blended between the
 * surrounding transform keys, and its lookups rely on keys being sorted by time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using UnityEngine;

[System.Serializable]
public class AudioSync : ScriptableObject {
	public enum LoopMode {
		Once,
		Loop
	}
	
	public LoopMode loopMode;
	public string id = "NA";
	public SpriteSet spriteSet;
	public string spriteSetFile = string.Empty;
	/// <summary>
	/// Compared by AudioSyncPlayer against a time advanced by Time.deltaTime, so it is in seconds.
	/// </summary>
	public float length = 10;
	
	public List<TimeLine> timeLines = new List<TimeLine>();
	public KeyFrameCollection<AudioClipKey> audioClips = new KeyFrameCollection<AudioClipKey>();
	
	/// <summary>
	/// A node in the timeline tree: its own sprite and transform keys plus child timelines, which
	/// the player composes onto this node's pose.
	/// </summary>
	[System.Serializable] public class TimeLine {
		public bool active;
		public bool collapsed;
		public bool aimAtChild;
		public bool moveInRootSpace;
		public int spriteZ;
		public Vector2 pivot = Vector2.zero;
		
		public List<SpriteKey> timeLine = new List<SpriteKey>();
		public List<TransformKey> transformTimeLine = new List<TransformKey>();
		public List<TimeLine> timeLines = new List<TimeLine>();
		
		/// <summary>
		/// A linear scan that returns the last index whose key time is at or before __time, or -1
		/// when there is none. With sorted keys this is the key in effect: times 0, 1, 2 and __time
		/// 1.5 give 1.
		/// </summary>
		public int FindEventIndex (float __time)
		{
			int index = -1;
			
			for (int i=0; i<timeLine.Count; ++i) {
				if (timeLine [i].time <= __time) {
					index = i;
				}
			}
			
			return index;
		}
		
		public int FindTransformKeyIndex (float __time)
		{
			int index = -1;
			
			for (int i=0; i<transformTimeLine.Count; ++i) {
				if (transformTimeLine [i].time <= __time) {
					index = i;
				}
			}
			
			return index;
		}
		
		public TransformKey FindTransformKey (float __time)
		{
			int index = FindTransformKeyIndex(__time);
			if (index < 0) {
				return null;
			}
			return transformTimeLine [index];
		}
		
		/// <summary>
		/// Picks the transform key closest to __time within __maxDelta, or returns -1 if none
		/// qualifies. Because the comparison is strict, the earlier index wins on an exact tie.
		/// </summary>
		public int FindTransformKeyIndexNearby (float __time, float __maxDelta)
		{
			int index = -1;
			float minDiff = float.MaxValue;
			for (int i=0; i<transformTimeLine.Count; ++i) {
				TransformKey key = transformTimeLine [i];
				float diff = Mathf.Abs(__time - key.time);
				if (diff <= __maxDelta && diff < minDiff) {
					minDiff = diff;
					index = i;
				}
			}
			return index;
		}
		
		/// <summary>
		/// Runs the same search as FindTransformKeyIndexNearby but returns the key itself, or null.
		/// </summary>
		public TransformKey FindTransformKeyNearby (float __time, float __maxDelta)
		{
			TransformKey match = null;
			float minDiff = float.MaxValue;
			for (int i=0; i<transformTimeLine.Count; ++i) {
				TransformKey key = transformTimeLine [i];
				float diff = Mathf.Abs(__time - key.time);
				if (diff <= __maxDelta && diff < minDiff) {
					minDiff = diff;
					match = key;
				}
			}
			return match;
		}
		
		/// <summary>
		/// Out-of-range indices give null, so Sample can ask for keyIndex + 1 past the last key
		/// without a check.
		/// </summary>
		public TransformKey GetTransformKey (int __index)
		{
			if (__index < 0 || __index >= transformTimeLine.Count) {
				return null;
			}
			
			return transformTimeLine [__index];
		}
		
		/// <summary>
		/// Runs the same scan as FindEventIndex and returns the sprite key in effect at __time, or
		/// null before the first key.
		/// </summary>
		public SpriteKey FindEvent (float __time)
		{
			int index = -1;
			
			for (int i=0; i<timeLine.Count; ++i) {
				if (timeLine [i].time <= __time) {
					index = i;
				}
			}
			
			if (index < 0) {
				return null;
			}
			
			return timeLine [index];
		}
		
		public SpriteKey GetEventKey (int __index)
		{
			if (__index < 0 || __index >= timeLine.Count) {
				return null;
			}
			
			return timeLine [__index];
		}
		
		/// <summary>
		/// Resumes a forward scan at __currentIndex (a negative value counts as 0) and stops at the
		/// first key at or after __time, so only strictly earlier keys count. It returns -1, not
		/// the previous index, when the first scanned key is not earlier. With times 0, 1, 2 and
		/// current 1, time 1.5 gives 1 and time 0.5 gives -1.
		/// </summary>
		public int UpdateEventIndex (int __currentIndex, float __time)
		{
			int index = -1;
			
			int startIndex = Mathf.Max(0, __currentIndex);
			
			for (int i=startIndex; i<timeLine.Count; ++i) {
				if (timeLine [i].time < __time) {
					index = i;
				} else {
					break;
				}
			}
			
			return index;
		}
		
		/// <summary>
		/// Sorts both key lists ascending by time and recurses into the children. The Find methods
		/// and Sample depend on this order.
		/// </summary>
		public void SortEvents ()
		{
			timeLine.Sort((SpriteKey a, SpriteKey b) => {
				return a.time.CompareTo(b.time);
			});
			
			transformTimeLine.Sort((TransformKey a, TransformKey b) => {
				return a.time.CompareTo(b.time);
			});
			
			for (int i=0; i<timeLines.Count; ++i) {
				timeLines [i].SortEvents();
			}
		}
		
		/// <summary>
		/// Counts every descendant timeline but not this one: each child adds one plus its own
		/// descendants.
		/// </summary>
		public int GetTimeLines ()
		{
			int tcount = 0;
			for (int i=0; i<timeLines.Count; ++i) {
				++tcount;
				tcount += timeLines [i].GetTimeLines();
			}
			return tcount;
		}
		
		public void ClearActive ()
		{
			active = false;
			for (int i=0; i<timeLines.Count; ++i) {
				timeLines [i].ClearActive();
			}
		}
		
		/// <summary>
		/// Sets __transform to identity when moveInRootSpace is set. Because it is passed by ref,
		/// the caller then builds the children's matrix from that identity. Before the first key,
		/// both outputs stay zero.
		/// </summary>
		public void Sample (float __time, ref Matrix4x4 __transform, out Vector2 __pos, out float __rotation)
		{
			__pos = Vector2.zero;
			__rotation = 0;
			
			if (moveInRootSpace) {
				__transform = Matrix4x4.identity;
			}
			
			// a is the last key at or before __time and b the one after it. Past the last key, b
			// falls back to a, InverseLerp over an empty span yields 0, and the last pose is held.
			// With keys at 1 and 3, time 2 gives t = 0.5.
			int keyIndex = FindTransformKeyIndex (__time);
			if (keyIndex >= 0) {
				TransformKey a = GetTransformKey(keyIndex);
				TransformKey b = GetTransformKey(keyIndex + 1);
				if(b == null) b = a;
				
				float t = Mathf.InverseLerp(a.time, b.time, __time);
				
				Vector2 destPos = a.position;
				
				// The curve is chosen by the earlier key's transition. Break holds a's position
				// until the next key, and Count, which has no case, leaves destPos at a's position
				// as well.
				switch(a.transition) {
					case TransformKey.Type.Linear:
						destPos = Vector2.Lerp (a.position, b.position, t);
						break;
					case TransformKey.Type.SmoothStep:
						destPos.x = Mathf.SmoothStep (a.position.x, b.position.x, t);
						destPos.y = Mathf.SmoothStep (a.position.y, b.position.y, t);
						break;
					case TransformKey.Type.Break:
						destPos = a.position;
						break;
					case TransformKey.Type.Hermite:
						destPos = MathEx.Hermite(a.position, b.position, a.tangent, b.tangent, t);
						break;
				}
				
				// Rotation always blends along the shortest angle with plain t, whatever the
				// transition.
				float destRot = Mathf.LerpAngle (a.rotation, b.rotation, t);

				// Aiming timelines report zero rotation here; AudioSyncPlayer later replaces it
				// with the angle toward the first child.
				if (aimAtChild) {
					destRot = 0;
				}
				
				__pos = destPos;
				__rotation = destRot;
			}
		}
	}

	[System.Serializable] public class SpriteKey : BaseTimeKey {
		public SpriteSet.Sprite sprite;
		/// <summary>
		/// frameGUID is what the text format stores. sprite is filled from it by UpdateSpriteCache
		/// and is never written out.
		/// </summary>
		public string frameGUID = string.Empty;
		
		public SpriteKey (float __time) {
			time = __time;
		}
		
		public SpriteKey ()
		{
		}
		
		public override object ShallowCopy () {
			return MemberwiseClone ();
		}
	}

	[System.Serializable] public class TransformKey : BaseTimeKey {
		public enum Type {
			Linear,
			SmoothStep,
			Break,
			Hermite,
			
			Count,
		}
		
		public Vector2 position;
		/// <summary>
		/// The default tangent is (50, 0); only Hermite interpolation reads tangents.
		/// </summary>
		public Vector2 tangent = Vector2.right * 50;
		public float rotation;
	
		public Type transition;
		
		public TransformKey (float __time)
		{
			time = __time;
		}
		
		public TransformKey ()
		{
		}
		
		public override object ShallowCopy () {
			return MemberwiseClone ();
		}
	}

	[System.Serializable] public class AudioClipKey : BaseTimeKey {
		public AudioClip audioClip;
		/// <summary>
		/// Audio keys are saved by file name. AudioSyncPlayer attaches the clip from the
		/// container's list by key index.
		/// </summary>
		public string audioFile = string.Empty;
		
		public AudioClipKey (float __time) {
			time = __time;
		}
		
		public AudioClipKey ()
		{
		}
	}
	
	public void ClearActive ()
	{
		for (int i=0; i<timeLines.Count; ++i) {
			timeLines [i].ClearActive();
		}
	}
	
	/// <summary>
	/// Counts every timeline in the tree, roots included. One root with two children, one of which
	/// has a child, gives 1 + 3 = 4. AudioSyncPlayer sizes its sprite pool with this count.
	/// </summary>
	public int GetTotalTimelines ()
	{
		int tcount = 0;
		for (int i=0; i<timeLines.Count; ++i) {
			++tcount;
			tcount += timeLines [i].GetTimeLines();
		}
		return tcount;
	}
	
	public void SortEvents ()
	{
		for (int i=0; i<timeLines.Count; ++i) {
			timeLines [i].SortEvents();
		}
	}
	
	/// <summary>
	/// Logs and returns if spriteSet is unset. Otherwise it recursively sets each sprite key's
	/// sprite to whatever FindByGUID returns for its frameGUID.
	/// </summary>
	public void UpdateSpriteCache ()
	{
		if (spriteSet == null) {
			Debug.LogError ("No spriteset assigned!");
			return;
		}
		
		for (int i=0; i<timeLines.Count; ++i) {
			UpdateTimeLineSpriteCache (timeLines [i]);
		}
	}
	
	void UpdateTimeLineSpriteCache (TimeLine __timeLine)
	{
		for (int i=0; i<__timeLine.timeLine.Count; ++i) {
			SpriteKey key = __timeLine.timeLine [i];
			key.sprite = spriteSet.FindByGUID (key.frameGUID);
		}
		
		for (int i=0; i<__timeLine.timeLines.Count; ++i) {
			UpdateTimeLineSpriteCache (__timeLine.timeLines [i]);
		}
	}
	
	public TimeLine AddTimeLine ()
	{
		TimeLine newTimeLine = new TimeLine();
		timeLines.Add(newTimeLine);
		return newTimeLine;
	}
	
	/// <summary>
	/// Both helpers expect at least one timeline; with an empty list the index is -1 and the list
	/// indexer throws.
	/// </summary>
	List<SpriteKey> GetLastSpriteTimeLine ()
	{
		TimeLine last = timeLines [timeLines.Count - 1];
		return last.timeLine;
	}
	
	List<TransformKey> GetLastTransformTimeLine ()
	{
		TimeLine last = timeLines [timeLines.Count - 1];
		return last.transformTimeLine;
	}
	
	/// <summary>
	/// Out-of-range indices are ignored.
	/// </summary>
	public void RemoveTimeLine (int __timeLineIndex)
	{
		if (__timeLineIndex < 0 || __timeLineIndex >= timeLines.Count) {
			return;
		}

		timeLines.RemoveAt (__timeLineIndex);
	}
	
	/// <summary>
	/// Returns null only when the header check fails. Other malformed input surfaces as exceptions
	/// from Dequeue or the parse calls.
	/// </summary>
	public static AudioSync LoadFromString (string __desc)
	{
		AudioSync spriteAnimation = ScriptableObject.CreateInstance<AudioSync> ();
		if (spriteAnimation.Deserialize (__desc)) {
			return spriteAnimation;
		}
		
		return null;
	}
	
	/// <summary>
	/// Starts with one empty root timeline.
	/// </summary>
	public static AudioSync Create ()
	{
		AudioSync spriteAnimation = ScriptableObject.CreateInstance<AudioSync> ();
		spriteAnimation.AddTimeLine ();
		return spriteAnimation;
	}
	
	bool Deserialize (string __desc)
	{
		// Existing timelines are dropped first. audioClips is replaced only when an
		// AudioTimeLineStart block appears, so the last such block wins.
		timeLines.Clear ();
		
		string[] lines = __desc.Split ('\n');

		Queue<string> sq = new Queue<string>();
		for (int i=0; i<lines.Length; ++i) {
			// Every line is trimmed, so the indentation Serialize writes is ignored and section
			// markers compare exactly.
			sq.Enqueue(lines[i].Trim());
		}
		
		// The first line must be exactly AudioSync.
		if (sq.Count == 0 || sq.Dequeue () != "AudioSync") {
			Debug.LogError ("Invalid AudioSync file: " + __desc);
			return false;
		}
		
		// The header order is fixed: sprite set file, length, loop mode. All three must follow the
		// first line, or Dequeue throws.
		spriteSetFile = sq.Dequeue();
		
		string lengthStr = sq.Dequeue().Trim();
		length = float.Parse(lengthStr, CultureInfo.InvariantCulture);
		
		string loopMode = sq.Dequeue();
		// Enum.Parse here is case-sensitive and throws on any name other than Once or Loop.
		this.loopMode = (LoopMode) Enum.Parse (typeof (LoopMode), loopMode);
		
		while (sq.Count > 0) {
			string cmd = sq.Dequeue ();
			if (string.IsNullOrEmpty (cmd)) {
				continue;
			}
			
			// Any top-level line other than these two block markers is skipped.
			if (cmd == "TimeLineStart") {
				TimeLine timeLine = new TimeLine ();
				timeLines.Add (timeLine);
				DeserializeTimeLine (sq, timeLine);
			} else if (cmd == "AudioTimeLineStart") {
				audioClips = new KeyFrameCollection<AudioClipKey> ();
				DeserializeAudioTimeLine (sq, audioClips);
			} else {
			}
		}
		
		return true;
	}
	
	public string Serialize ()
	{
		// Keys are sorted before writing, so saving also reorders the in-memory lists.
		SortEvents ();
		
		// the file is read back with the invariant culture, so it is written with it too
		CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
		System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
		StringBuilder sb = new StringBuilder ();
		sb.Append ("AudioSync\n");
		sb.Append (spriteSetFile + "\n");
		sb.Append (length + "\n");
		sb.Append (loopMode.ToString () + "\n");
		
		for (int i=0; i<timeLines.Count; ++i) {
			SerializeTimeLine (sb, 0, timeLines [i]);
		}

		SerializeAudioTimeLine (sb, 0, audioClips);
		
		System.Threading.Thread.CurrentThread.CurrentCulture = culture;
		return sb.ToString ();
	}
	
	/// <summary>
	/// Builds __indent spaces; zero or a negative value gives the empty string.
	/// </summary>
	static string GetIndentString (int __indent)
	{
		string indentString = string.Empty;
		if (__indent > 0) {
			char[] indent = new char[__indent];
			for (int i=0; i<indent.Length; ++i) {
				indent [i] = ' ';
			}
			indentString = new string (indent);
		}
		return indentString;
	}
	
	void SerializeTimeLine (StringBuilder __sb, int __indent, TimeLine __timeLine)
	{
		string indentString = GetIndentString (__indent);
		__sb.Append (indentString);
		__sb.Append ("TimeLineStart\n");
		__sb.Append (indentString);
		// The header line holds the two mode words, the pivot and spriteZ, e.g. "targeted
		// followHierarchy 0.5 0 2".
		__sb.Append (__timeLine.aimAtChild ? "targeted" : "freeRotation");
		__sb.Append (' ');
		__sb.Append (__timeLine.moveInRootSpace ? "ignoreHierarchy" : "followHierarchy");
		__sb.Append (' ');
		__sb.Append (__timeLine.pivot.x);
		__sb.Append (' ');
		__sb.Append (__timeLine.pivot.y);
		__sb.Append (' ');
		__sb.Append (__timeLine.spriteZ);
		__sb.Append ('\n');
		
		__sb.Append (indentString);
		__sb.Append ("SpriteKeys\n");
		List<SpriteKey> sprites = __timeLine.timeLine;
		for (int j=0; j<sprites.Count; ++j) {
			SpriteKey ev = sprites [j];
			// Each sprite key line is the indent, a space, the GUID, a space and the time. With an
			// empty GUID, only the time remains after trimming, and DeserializeTimeLine reads that
			// back as an empty GUID.
			__sb.Append (indentString);
			__sb.Append (' ');
			__sb.Append (ev.frameGUID);
			__sb.Append (' ');
			__sb.Append (ev.time);
			__sb.Append ('\n');
		}

		__sb.Append (indentString);
		__sb.Append ("TransformKeys\n");
		List<TransformKey> actions = __timeLine.transformTimeLine;
		for (int j=0; j<actions.Count; ++j) {
			TransformKey ev = actions [j];
			// Each transform key line holds seven fields in the order DeserializeTimeLine expects:
			// transition, position x and y, tangent x and y, rotation, time.
			__sb.Append (indentString);
			__sb.Append (' ');
			__sb.Append (ev.transition);
			__sb.Append (' ');
			__sb.Append (ev.position.x);
			__sb.Append (' ');
			__sb.Append (ev.position.y);
			__sb.Append (' ');
			__sb.Append (ev.tangent.x);
			__sb.Append (' ');
			__sb.Append (ev.tangent.y);
			__sb.Append (' ');
			__sb.Append (ev.rotation);
			__sb.Append (' ');
			__sb.Append (ev.time);
			__sb.Append ('\n');
		}

		// Children are nested after the key lists and before TimeLineEnd, one space deeper,
		// matching the recursive reader.
		for (int i=0; i<__timeLine.timeLines.Count; ++i) {
			SerializeTimeLine (__sb, __indent + 1, __timeLine.timeLines [i]);
		}
		
		__sb.Append (indentString);
		__sb.Append ("TimeLineEnd\n");
	}
	
	void SerializeAudioTimeLine (StringBuilder __sb, int __indent, KeyFrameCollection<AudioClipKey> __timeLine)
	{
		string indentString = GetIndentString (__indent);
		__sb.Append (indentString);
		__sb.Append ("AudioTimeLineStart\n");
		
		foreach (AudioClipKey key in __timeLine.keyFrames) {
		
			__sb.Append (indentString);
			// Each audio key is written as two lines: the time, then the file name.
			__sb.Append (key.time + "\n");

			__sb.Append (indentString);
			// Empty file names are written as NA, and DeserializeAudioTimeLine keeps NA as the
			// file name when reading.
			string filename = string.IsNullOrEmpty(key.audioFile) ? "NA" : key.audioFile;
			__sb.Append (filename + "\n");
		}

		__sb.Append (indentString);
		__sb.Append ("AudioTimeLineEnd\n");
	}
	
	void DeserializeTimeLine (Queue<string> __sq, TimeLine __timeLine)
	{
		List<SpriteKey> spriteKeys = null;
		List<TransformKey> transformKeys = null;

		// The first line after TimeLineStart is the header, and it needs five fields. Any words
		// other than targeted and ignoreHierarchy leave both flags false.
		string typeLine = __sq.Dequeue ().Trim();
		
		// Split with an empty separator array splits on whitespace.
		string[] split = typeLine.Split (new char[0]);
		string type = split [0];
		if (type == "targeted") {
			__timeLine.aimAtChild = true;
		}
		
		string retention = split[1];
		if (retention == "ignoreHierarchy") {
			__timeLine.moveInRootSpace = true;
		}

		__timeLine.pivot.x = float.Parse (split [2], CultureInfo.InvariantCulture);
		__timeLine.pivot.y = float.Parse (split [3], CultureInfo.InvariantCulture);

		__timeLine.spriteZ = int.Parse (split [4], CultureInfo.InvariantCulture);
		
		// Reads until this timeline's own TimeLineEnd. A nested TimeLineStart recurses and
		// consumes the child's lines through its end, so this loop then continues with the
		// parent's remaining lines.
		while (__sq.Count > 0) {
			string line = __sq.Dequeue ();
			if (line == "TimeLineStart") {
				TimeLine childTimeLine = new TimeLine ();
				__timeLine.timeLines.Add (childTimeLine);
				DeserializeTimeLine (__sq, childTimeLine);
			} else if (line == "TimeLineEnd") {
				return;
			} else if (line == "SpriteKeys") {
				spriteKeys = __timeLine.timeLine;
				transformKeys = null;
			} else if (line == "TransformKeys") {
				spriteKeys = null;
				transformKeys = __timeLine.transformTimeLine;
			} else {
				string[] items = line.Split (new char[0]);

				if (spriteKeys != null) {
					SpriteKey skey = new SpriteKey();
					// The GUID is the first field only when there are at least two fields; the
					// time is always the last field.
					skey.frameGUID = items.Length > 1 ? items[0] : string.Empty;
					skey.time = float.Parse (items [items.Length - 1], CultureInfo.InvariantCulture);
					spriteKeys.Add (skey);
				} else if(transformKeys != null) {
					TransformKey akey = new TransformKey();
					// Transition names must match a TransformKey.Type member exactly.
					akey.transition = (TransformKey.Type) System.Enum.Parse (typeof (TransformKey.Type), items [0]);

					akey.position.x = float.Parse (items [1], CultureInfo.InvariantCulture);
					akey.position.y = float.Parse (items [2], CultureInfo.InvariantCulture);
					akey.tangent.x = float.Parse (items [3], CultureInfo.InvariantCulture);
					akey.tangent.y = float.Parse (items [4], CultureInfo.InvariantCulture);
					
					akey.rotation = float.Parse(items[5], CultureInfo.InvariantCulture);
					
					akey.time = float.Parse (items [6], CultureInfo.InvariantCulture);
					transformKeys.Add (akey);
				}
			}
		}
	}

	/// <summary>
	/// Reads pairs of time and file-name lines until AudioTimeLineEnd. Negative times are logged
	/// and clamped to 0, so -0.5 becomes 0.
	/// </summary>
	void DeserializeAudioTimeLine (Queue<string> __sq, KeyFrameCollection<AudioClipKey> __timeLine)
	{
		while (__sq.Count > 0) {
			string timeLine = __sq.Dequeue ();
			
			if (timeLine == "AudioTimeLineEnd") {
				return;
			}
			
			string strTime = timeLine;
			string filename = __sq.Dequeue ();

			float time = float.Parse (strTime, CultureInfo.InvariantCulture);
			if (time < 0) {
				Debug.LogError("Invalid key time found: " + time + " Filename: " + filename);
				time = 0;
			}
			
			AudioClipKey key = new AudioClipKey (time);
			key.audioFile = filename;
			__timeLine.keyFrames.Add (key);
		}
	}
}
