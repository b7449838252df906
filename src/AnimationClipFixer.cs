/*
 * Registers each clip in the inspector list with this object's legacy Animation component on
 * Awake, keyed by the clip's own name.
 */
using UnityEngine;

public class AnimationClipFixer : MonoBehaviour
{
	
	public System.Collections.Generic.List<UnityEngine.AnimationClip> clips = new System.Collections.Generic.List<UnityEngine.AnimationClip>();
	// Use this for initialization
	void Awake ()
	{
		for(int i=0; i<clips.Count; i++){
			animation.AddClip(clips[i],clips[i].name);
		}
	}
}
