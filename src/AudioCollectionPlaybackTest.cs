/*
 * Plays the clip named clipName from the sibling AudioCollectionComponent once, when the object
 * starts.
 */
using UnityEngine;

[RequireComponent(typeof (AudioCollectionComponent))]
public class AudioCollectionPlaybackTest : MonoBehaviour
{

    private AudioCollectionComponent _acc;
    public string clipName = "success";

    private void Start()
    {
        _acc = GetComponent<AudioCollectionComponent>();
        _acc.Play(clipName);

    }

}
