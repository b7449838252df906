/*
 * Defines a serializable audio entry holding a clip, description, tags and volume, and a
 * ScriptableObject asset that holds a list of them. The asset can look up a clip's description.
 * Copy duplicates an entry with its own tags list while sharing the clip reference.
 */
using System.Collections.Generic;
using System;
using UnityEngine;


[System.Serializable]
public class AudioCollectionEntry
{
    public AudioClip audioClip;
    public string desc = "NA";
    public List<string> tags = new List<string>();
    public float volume = 1.0f;
	
	
    public AudioCollectionEntry Copy()
    {
        AudioCollectionEntry copy = new AudioCollectionEntry();
        copy.audioClip = this.audioClip;
        copy.desc = this.desc;
        // A new list keeps tag edits on the copy from changing the source entry's tags.
        copy.tags = new List<string>(this.tags);
        copy.volume = this.volume;
        return copy;
    }

    /// <summary>
    /// Overwrites an existing entry's fields in place; copyTo must not be null.
    /// </summary>
    public void Copy(ref AudioCollectionEntry copyTo)
    {
        copyTo.audioClip = this.audioClip;
        copyTo.desc = this.desc;
        copyTo.tags = new List<string>(this.tags);
        copyTo.volume = this.volume;
    }
}

// -----------------------------------------------------------------------
// Collection of audio data used by the AudioCollectionComponent
// -----------------------------------------------------------------------
public class AudioCollection : ScriptableObject
{

    public List<AudioCollectionEntry> entries = new List<AudioCollectionEntry>();

    public bool FindDescriptionForClip(AudioClip __clip, out string __description)
    {
        // Linear scan in which the first entry with the same clip wins; with no match the method
        // returns false and sets the description to "NA".
        foreach (var entry in entries)
        {
            if (entry.audioClip == __clip)
            {
                __description = entry.desc;
                return true;
            }
        }

        __description = "NA";
        return false;
    }
}
