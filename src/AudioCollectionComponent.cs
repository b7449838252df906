/*
 * Lets callers refer to clips by name and either play them through VoiceAudioManager or read the
 * clip or its length. Every lookup scans namedClips in order and uses the first entry whose name
 * matches. An unknown name yields 0 or null. Playback goes through VoiceAudioManager, not the
 * required AudioSource.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof (AudioSource))]
public class AudioCollectionComponent : MonoBehaviour
{
    public string audioCollectionGUID = string.Empty;
    public List<NameClipMap> namedClips = new List<NameClipMap>();

    public float Play(string __clipName)
    {
        // Plays without stopping the current voice and with queuing enabled.
        return Play(__clipName, false, true);
    }

    public float ReturnLength(string __clipName)
    {

        for (int i = 0; i < namedClips.Count; ++i)
        {

            if (namedClips[i].name == __clipName)
            {
                AudioClip clip = namedClips[i].audio.audioClip;

                return clip.length;
            }
        }
        // Zero means no entry has that name.
        return 0f;

    }
    
    public float Play(string __clipName, bool __stopCurrent, bool __queue)
    {
        for (int i = 0; i < namedClips.Count; ++i)
        {

            if (namedClips[i].name == __clipName)
            {
				AudioClip clip = namedClips[i].audio.audioClip;
				VoiceAudioManager.PlayVoice(clip, __stopCurrent, __queue);
                // PlayVoice's result is not checked; the clip length in seconds is returned as
                // soon as a name matches.
                return clip.length;
            }
        }
        return 0f;
    }
	
    public AudioClip Clip(string __clipName)
    {
        for (int i = 0; i < namedClips.Count; ++i)
        {

            if (namedClips[i].name == __clipName)
            {
                AudioClip clip = namedClips[i].audio.audioClip;

                return clip;
            }
        }
        return null;
    }

    /// <summary>
    /// Map a clip to play with a name so that you can query audio based on name and use this componenent to find audio information in the game UI
    /// </summary>
    [System.Serializable]
    public class NameClipMap
    {
        public AudioCollectionEntry audio;
        public string name = "NA";
    }
	
}
