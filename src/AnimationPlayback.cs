/*
 * Adds the clips to the Animation component, then a Start coroutine plays them one after another
 * in array order.
 */
using UnityEngine;
using System.Collections;

public class AnimationPlayback : MonoBehaviour {
	
	public AnimationClip[] clips;
	
	public bool repeat = true;
	
	// Use this for initialization
	IEnumerator Start () {
		for(int i=0; i<clips.Length; i++){
			animation.AddClip(clips[i],clips[i].name);
		}
		
		for(int i=0; i<clips.Length;){
			animation.Play(clips[i].name);
			// Waiting the clip's full length before advancing lets each clip finish before the
			// next one starts.
			yield return new WaitForSeconds(clips[i].length);
			i++;
			// With repeat set, the index wraps to zero and the sequence loops forever; otherwise
			// it stops after the last clip.
			if(i >= clips.Length && repeat)
				i = 0;
		}
		
	}
}
