/*
 * Plays a random clip whenever a dispatched event matches an EffectsGroup. Start registers
 * HandleAudioEvent with EventDispatcher under each group's event name, and OnDestroy removes those
 * handlers. Playback uses PlayOneShot on this object's AudioSource, so effects overlap instead of
 * cutting each other off.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This controller listens for events and plays back the needed audio associated with them.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class AudioEffectsController : MonoBehaviour
{
    public static AudioEffectsController Instance;

    [System.Serializable]
    public class EffectsGroup
    {
        public string audioEvent = string.Empty;
        public List<AudioCollectionEntry> effectClips = new List<AudioCollectionEntry>();
    }

    public string audioCollectionGUID = string.Empty;
    public List<EffectsGroup> audioEffectsGroups = new List<EffectsGroup>();

	void Awake()
	{
		// Each new instance replaces the static reference, so the last one to wake is the one
		// held.
		Instance = this;
	}
	
    void Start()
    {

        foreach (EffectsGroup group in audioEffectsGroups)
        {
            EventDispatcher.AddHandler(group.audioEvent, HandleAudioEvent);
        }

    }

    //////////////////////////////////////////////

    void OnDestroy()
    {
        foreach (EffectsGroup group in audioEffectsGroups)
        {
            EventDispatcher.RemoveHandler(group.audioEvent, HandleAudioEvent);
        }
    }

    //////////////////////////////////////////////

    /// <summary>
    /// When an event becomea active it is passed here and we look for the group and play the sound for the event.
    /// </summary>
    /// <param name="eventName"></param>
    /// <param name="param"></param>
    void HandleAudioEvent(string eventName, object param)
    {
        bool found = false;

        // Effects are skipped when sound effects are off in settings or this component is
        // disabled.
        if (!SettingsLogic.Settings_sfx || !enabled)
            return;

        foreach (EffectsGroup group in audioEffectsGroups)
        {
            // Every group with this name plays, not just the first.
            if (group.audioEvent == eventName)
            {
                found = true;
                if (group.effectClips.Count > 0)
                {
                    // Integer Random.Range excludes the upper bound, so index runs from 0 to
                    // Count-1.
                    int index = Random.Range(0, group.effectClips.Count);

                    float volume;

                    // A float parameter overrides the entry's volume, so 0.5f plays at half scale.
                    // Any other parameter, an int included, falls back to the entry volume.
                    if (param is float)
                    {
                        volume = (float) param;
                    }
                    else
                    {
                        volume = group.effectClips[index].volume;
                    }

                    audio.PlayOneShot(group.effectClips[index].audioClip, volume);
                }
                else
                {
                    Debug.LogWarning("No audio files assigned to: " + eventName);
                }
            }
        }
        if (!found)
        {
            Debug.Log("Event not found: " + eventName);
        }
    }
}
