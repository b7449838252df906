using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This controller listens for events and plays back the needed audio associated with them.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class AudioEventsController : MonoBehaviour
{
    public static AudioEventsController Instance;

    [System.Serializable]
    public class StringList
    {
        private List<int> shuffleBag = new List<int>();

        [SerializeField]
        private List<string> stringlist;

        public StringList()
        {
            stringlist = new List<string>();
        }

        public string this[int index]
        {
            get
            {
                if(index >= stringlist.Count)
                {
                    Debug.LogWarning("Out of range" +stringlist.Count + " - " + index);
                }
                return stringlist[index];
            }

            set
            {
                stringlist[index] = value;
            }
        }

        public int Count
        {
            get
            {
                return stringlist.Count;
            }
        }

        public void RemoveAt(int index)
        {
            stringlist.RemoveAt(index);
        }

        public void Add(string addString)
        {
            stringlist.Add(addString);
            BuildShuffleBag();
        }

        public void BuildShuffleBag()
        {
            shuffleBag.Clear();
            for (int i = 0; i < stringlist.Count; ++i)
            {
                shuffleBag.Add(i);
            }
        }

        public int PickFromShuffleBag()
        {
            if (shuffleBag.Count < 1)
            {
                BuildShuffleBag();
            }
            int randomIndex = Random.Range(0, shuffleBag.Count);
            int returnValue = shuffleBag[randomIndex];
            shuffleBag.RemoveAt(randomIndex);
            return returnValue;
        }
    }
    

    [System.Serializable]
    public class EventGroup
    {
        public enum Equation
        {
            None,
            Greater,
            Less,
            Equal
        };

        public bool played = false;
		public bool queue = true;
		
        public string audioEvent = string.Empty;
        public bool once = true;
        public bool priority = false;
        public bool toggleSyncPlayer = false;
        public AudioSyncPlayer[] syncPlayers;
        public bool reset = false;
        public float resetTime = 0;
        public float lastPlayedTime = 0;

        public Equation equation;
        public float equationParameter = 0;

        public List<AudioCollectionEntry> audioList = new List<AudioCollectionEntry>();

        // The strings are split up into multiple lists because if multiple objects should be animated the generic string is not enough and so the lists need to me
        // synced. The audio file first string list element makes the first object animate and so on. This lets us have voice over and multiple player (only one audio file)
        // all in one group.
        // Example: You collect a rule breaking item in Bakamomo it picks up an audio list of ["there is a cop", "be carefull","go home"] and and a syncAnimation of ["rule/idle/acknowledge","action","action"]
        // This means Bakamomo says all three dialog lines and plays the voice sound for them at once playing the acknowledge animation and the police (rule breaker) plays police riot animations.

        public List<StringList> syncAnimations = new List<StringList>();

        private bool _folded = true;
        public bool folded
        {
            get
            {
                return _folded;
            }
            set
            {
                _folded = value;
            }
        }

		private List<int> shuffleBag = new List<int>();
		
        public void BuildShuffleBag()
        {
			shuffleBag.Clear();
			if(toggleSyncPlayer)
			{
	            for (int i = 0; i < syncAnimations.Count; ++i)
	                shuffleBag.Add(i);
			}
			else
			{
	            for (int i = 0; i < audioList.Count; ++i)
	                shuffleBag.Add(i);
			}
			
			Support.ShuffleList(shuffleBag);
        }

		public int PickFromShuffleBag()
		{
			if (shuffleBag.Count < 1)
			{
				BuildShuffleBag();
			}
			return shuffleBag[shuffleBag.Count-1];
		}
		
        public void AdvanceShuffleBagEntry()
        {
			int lastIndex = shuffleBag.Count-1;
			int lastValue = shuffleBag[lastIndex];
			shuffleBag.RemoveAt(lastIndex);
			
			if(shuffleBag.Count <= 0)
			{
				BuildShuffleBag();
				
				if((shuffleBag.Count > 1) && (shuffleBag[shuffleBag.Count-1] == lastValue))
				{
					int swapTemp = shuffleBag[0];
					shuffleBag[0] = lastValue;
					shuffleBag[shuffleBag.Count-1] = swapTemp;
				}
			}
        }
    }

    public string audioCollectionGUID = string.Empty;
    public List<EventGroup> audioEventGroups = new List<EventGroup>();

	void Awake()
	{
		Instance = this;
	}
	
    void Start()
    {

        foreach (EventGroup group in audioEventGroups)
        {
            EventDispatcher.AddHandler(group.audioEvent, HandleAudioEvent);
            group.lastPlayedTime = Time.timeSinceLevelLoad;
            group.BuildShuffleBag();
        }

    }

    //////////////////////////////////////////////

    void OnDestroy()
    {
        foreach (EventGroup group in audioEventGroups)
        {
            EventDispatcher.RemoveHandler(group.audioEvent, HandleAudioEvent);
        }
    }

    //////////////////////////////////////////////

    /// <summary>
    /// Every frame we update the timers associated with the groups so we keep track of when the timers should he happening
    /// </summary>
    void Update()
    {
        foreach (EventGroup group in audioEventGroups)
        {
            if (group.reset && group.lastPlayedTime + group.resetTime <= Time.timeSinceLevelLoad)
            {
                group.played = false;
            }
        }
    }

    /// <summary>
    /// Occasionally clean the groups of empty audio links.
    /// </summary>
    private void CleanList()
    {
        foreach (EventGroup group in audioEventGroups)
        {
            Stack<AudioCollectionEntry> removed = new Stack<AudioCollectionEntry>();

            foreach (AudioCollectionEntry entry in group.audioList)
            {
                if (entry.audioClip == null)
                {
                    removed.Push(entry);
                }
            }
            while (removed.Count > 0)
            {
                group.audioList.Remove(removed.Pop());
            }
        }
    }

    /// <summary>
    /// Reset all the groups so if they are once only they are no longer upp
    /// </summary>
    public void ResetPlayOnce()
    {
        foreach (EventGroup group in audioEventGroups)
        {
            group.played = false;
        }
    }

    /// <summary>
    /// Reset a group so if its play once it can play again.
    /// </summary>
    public void ResetPlayOnce(string groupName)
    {
        foreach (EventGroup group in audioEventGroups)
        {
            if (groupName == group.audioEvent)
            {
                group.played = false;
            }
        }
    }

    /// <summary>
    /// When an event becomea active it is passed here and we look for the group and play the sound for the event.
    /// </summary>
    /// <param name="eventName"></param>
    /// <param name="param"></param>
    void HandleAudioEvent(string eventName, object param)
    {
        bool found = false;

        if (!SettingsLogic.Settings_sfx || !enabled)
            return;

        foreach (EventGroup group in audioEventGroups)
        {
            if (group.audioEvent == eventName)
            {
                found = true;
                //If a group is play once and it has played we return from this function since we cant play it.
                if (group.once && group.played)
                {
                    return;
                }

                bool equationCheck = false;

                // Lets us handle single paramters by checking against a number.
                switch (group.equation)
                {
                    case EventGroup.Equation.None:
                    {
                        equationCheck = true;
                        break;
                    }
                    case EventGroup.Equation.Greater:
                    {
                        if (param is float)
                        {
                            if ((float) param > group.equationParameter)
                            {
                                equationCheck = true;    
                            }
                        }
                        else if (param is int)
                        {
                            if ((int)param > (int)group.equationParameter)
                            {
                                equationCheck = true;    
                            }
                        }
                        else
                        {
                            Debug.LogWarning("Unable to performe equation. Event paramter is not a int or float.");    
                        }
                        break;
                    }
                    case EventGroup.Equation.Less:
                    {
                        if (param is float)
                        {
                            if ((float)param < group.equationParameter)
                            {
                                equationCheck = true;
                            }
                        }
                        else if (param is int)
                        {
                            if ((int)param < (int)group.equationParameter)
                            {
                                equationCheck = true;
                            }
                        }
                        else
                        {
                            Debug.LogWarning("Unable to performe equation. Event paramter is not a int or float.");
                        }
                        break;
                    }
                    case EventGroup.Equation.Equal:
                    {
                        if (param is float)
                        {
                            if (Mathf.Approximately((float)param, group.equationParameter))
                            {
                                equationCheck = true;
                            }
                        }
                        else if (param is int)
                        {
                            if ((int)param == (int)group.equationParameter)
                            {
                                equationCheck = true;
                            }
                        }
                        else
                        {
                            Debug.LogWarning("Unable to performe equation. Event paramter is not a int or float.");
                        }
                        break;
                    }
                }

                // If an equation has been performed and the outcome was true we continue playing the audio
                if (equationCheck)
                {
                    if (group.toggleSyncPlayer)
                    {
                        if(group.syncAnimations.Count>0)
                        {
                            List<string> animationNames = new List<string>();
                            foreach(StringList sublist in group.syncAnimations)
                            {
                                if(sublist.Count == 0)
                                {
                                    continue;
                                }
								
								int index = sublist.PickFromShuffleBag();
                                animationNames.Add(sublist[index]);   
                            }

                            // If no animation was added from the lists it stops here 
                            if (animationNames.Count == 0)
                            {
                                Debug.LogWarning("No audio files assigned to: " + eventName);
                                return;
                            }

                            Debug.Log("Adding " + eventName + " voice clip to play queue");

                            if(VoiceAudioManager.PlayVoice(new SyncAnimationContainer(group.syncPlayers, animationNames.ToArray()), group.priority, group.queue))
                            {
                                group.played = true;
                                group.lastPlayedTime = Time.timeSinceLevelLoad;
                            }
                        }
                        else
                        {
                            Debug.LogWarning("No audio files assigned to: " + eventName);
                        }
                    }
                    else
                    {

                        // If this is not a sync animation we just play an audiofile from the groups audio list picked from the shuffle bag.
                        if (group.audioList.Count > 0)
                        {
                            int index = group.PickFromShuffleBag();
                            if(VoiceAudioManager.PlayVoice(group.audioList[index].audioClip, group.priority, group.queue))
                            {
                                group.played = true;
                                group.lastPlayedTime = Time.timeSinceLevelLoad;
                                group.AdvanceShuffleBagEntry();
                            }
                        }
                        else
                        {
                            Debug.LogWarning("No audio files assigned to: " + eventName);
                        }
                    }
                }
            }
        }
        if (!found)
        {
            Debug.Log("Event not found: " + eventName);
        }
    }

    public class SyncAnimationContainer
    {
        public AudioSyncPlayer[] syncPlayer;
        public string[] animationName;

        public SyncAnimationContainer(AudioSyncPlayer[] syncPlayer, string[] animationName)
        {
            this.syncPlayer = syncPlayer;
            this.animationName = animationName;
        }
    }
}
