/*
 * Each Record call adds a frame holding the transform's position and its rotation packed into four
 * bytes. Save writes the half-time frame and score, the frame count and then the frames into one
 * Base64 string, stored under a key made from the scene's name, which SaveExists tests.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// A run of the character, one CharacterRecordingFrame a physics step, with the frame and score at half time.
/// Saved per scene (in PlayerPrefs) for the replay.
/// </summary>
public class CharacterRecording
{
	const string SAVE_PREFIX = "CharacterRecording_";
	
	public List<CharacterRecordingFrame> frames = new List<CharacterRecordingFrame>();
	public int currentFrame;
	public int halfTimeFrame = -1;
	public int halfTimeScore;
	
	public void Record(Transform __transform)
	{
		Quaternion rot = __transform.rotation;
		CharacterRecordingFrame frame = new CharacterRecordingFrame();
		frame.pos = __transform.position;
		frame.rotX = PackUnit(rot.x);
		frame.rotY = PackUnit(rot.y);
		frame.rotZ = PackUnit(rot.z);
		frame.rotW = PackUnit(rot.w);
		
		// The index the new frame will have, so currentFrame points at the last recorded frame.
		currentFrame = frames.Count;
		frames.Add(frame);
	}
	
	static byte PackUnit(float __value)
	{
		// Maps a quaternion part from -1..1 to 0..255: 0 gives 127.5, which rounds to 128, and 1
		// gives 255.
		return (byte)Mathf.RoundToInt(Mathf.Clamp01(__value * 0.5f + 0.5f) * 255f);
	}
	
	public void Save(string __sceneName)
	{
		MemoryStream stream = new MemoryStream();
		BinaryWriter writer = new BinaryWriter(stream);
		writer.Write(halfTimeFrame);
		writer.Write(halfTimeScore);
		writer.Write(frames.Count);
		foreach (CharacterRecordingFrame frame in frames)
			frame.Serialize(writer);
		writer.Flush();
		
		PlayerPrefs.SetString(SAVE_PREFIX + __sceneName, System.Convert.ToBase64String(stream.ToArray()));
		PlayerPrefs.Save();
	}
	
	public static bool SaveExists(string __sceneName)
	{
		return PlayerPrefs.HasKey(SAVE_PREFIX + __sceneName);
	}
}
