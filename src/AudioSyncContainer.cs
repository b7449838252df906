/*
 * Bundles a sync description text asset, its sprite set and its ordered audio clips.
 */
using UnityEngine;
using System.Collections.Generic;

public class AudioSyncContainer : ScriptableObject {
	public TextAsset animationDesc;
	public SpriteSet spriteSet;
	public List<AudioClip> audioClips = new List<AudioClip>();
}
