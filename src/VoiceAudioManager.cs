/*
 * Plays voice lines one at a time, either plain AudioClips or SyncAnimationContainers that drive
 * AudioSyncPlayers. The static playing flag and voiceQueue are shared by every call: PlayVoice
 * starts a coroutine, queues or refuses, and Update starts the queue head whenever nothing plays.
 * Each coroutine clears playing after the clip length plus 0.2 s.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(AudioSource))]
public class VoiceAudioManager : MonoBehaviour
{
	private static VoiceAudioManager _instance;
	
	private AudioSyncPlayer _currentAudioSyncPlayer;
	private AudioClip lastPlayedAudioClip;
	
	public static VoiceAudioManager Instance
	{
		get {
			if(_instance == null) {
				_instance = Support.CreateObject<VoiceAudioManager>();
			}
			
			return _instance;
		}
	}
	
	private static bool playing = false;
	private static List<object> voiceQueue = new List<object>();
	
	/// <summary>
	/// Reports busy while items wait, even in the gap before Update starts the next one.
	/// </summary>
	public static bool isPlaying {
		get {
			if(voiceQueue.Count > 0) {
				return true;
			} else {
				return playing;
			}
		}
	}
	
	void Update () {
		if(voiceQueue.Count > 0 && !playing) {
			Instance.StartCoroutine(Instance.PlayClipCoroutine(voiceQueue[0], true));
		}
	}
	
	/// <summary>
	/// Returns false only when something plays and both stopCurrent and queue are false.
	/// </summary>
	public static bool PlayVoice(object clip, bool stopCurrent, bool queue)
	{
		if(!stopCurrent) {
			if(playing) {
				if(queue) {
					voiceQueue.Add(clip);
				} else {
					return false;
				}
			} else {
				Instance.StartCoroutine(Instance.PlayClipCoroutine(clip,false));
			}
		} else {
			StopVoice();
			Instance.StartCoroutine(Instance.PlayClipCoroutine(clip, false));
		}
	
		return true;
	}
	
	public static void StopVoice()
	{
		// Stopping the coroutines also cancels their pending wait, so playing is reset by hand.
		Instance.StopAllCoroutines();
		Instance.audio.Stop();
		playing = false;
	}
	
	public static void ClearVoiceQueue(bool stopCurrent)
	{
		if(stopCurrent) {
			StopVoice();
		}
		
		if(Instance._currentAudioSyncPlayer != null) {
			Instance._currentAudioSyncPlayer.Play();
		}
		
		voiceQueue.Clear();
	}
	
	private IEnumerator PlayClipCoroutine(object clip, bool playFromQueue)
	{
		// The head is removed at once so Update does not start it again next frame.
		if(playFromQueue) voiceQueue.Remove(clip);
		
		playing = true;
		float clipLength = 0;
		
		if(clip is AudioClip) {
			AudioClip audioClip = (AudioClip)clip;
			
			if(audioClip == null) {
				Debug.LogWarning("Clip is null", gameObject);
				playing = false;
				yield break;
			}
			
			_currentAudioSyncPlayer = null;
			
			clipLength = audioClip.length;
			audio.PlayOneShot(audioClip);
			lastPlayedAudioClip = audioClip;
		} else if (clip is AudioEventsController.SyncAnimationContainer) {
			AudioEventsController.SyncAnimationContainer syncContainer = (AudioEventsController.SyncAnimationContainer)clip;
			
			// Every entry starts together and clipLength keeps the last entry's length, so lengths
			// 3 and 2 give a 2.2 s wait.
			for(int i=0; i < syncContainer.syncPlayer.Length; i++) {
				string name = syncContainer.animationName[i];
				AudioSyncPlayer audioSyncPlayer = syncContainer.syncPlayer[i];
				
				_currentAudioSyncPlayer = audioSyncPlayer;				
				AudioSync audioSync = audioSyncPlayer.Play(name);
				Debug.Log("__name: " + name);
				
				clipLength = audioSync.length;
			}
			lastPlayedAudioClip = null;
		} else {
			Debug.LogWarning("Clip is of unrecongizable type.");
		}
		yield return new WaitForSeconds(clipLength+.2f);
		playing = false;
	}
	
	void OnDisable()
	{
		// The stopped coroutine can no longer clear playing, so it is cleared here.
		StopAllCoroutines();
		playing = false;
	}
	
	void OnDestroy()
	{
		ClearVoiceQueue(true);
	}
}
