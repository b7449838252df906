/*
 * Plays background music from one persistent object loaded from the "_AudioController" resource.
 * Each musicStates value picks a track and a target volume. SetMusicState and Mute set a fade
 * direction and enable the component. FixedUpdate then steps _volume each tick until it reaches
 * the target or zero, and disables itself. A fade-out with a pending clip swaps that clip in and
 * fades back in, and the mute flag is stored in PlayerPrefs and reapplied in Awake.
 */
using UnityEngine;

public class AudioController : MonoBehaviour
{
    private static AudioController _Instance;
    public static AudioController Instance
    {
        get
        {
            return _Instance;
        }
    }

    //////////////////////////////////////////////

    public enum musicStates
    {
        mainmenu,
        race,
        action2,
        noAudio
    }

    public static musicStates MusicState
    {
        // Throws if no instance exists yet, because unlike Mute it does not call Init.
        get { return _Instance._musicState; }
    }

    /// <summary>
    /// Target volumes indexed by musicStates: mainmenu 0.4, race 0.1, action2 0.1, noAudio 0.
    /// </summary>
    private float[] _musicStateVolume = { 0.4f, 0.1f, 0.1f, 0f };

    /// <summary>
    /// Indexed by musicStates value, so mainmenu is element 0, race 1, action2 2.
    /// </summary>
    public AudioClip[] musicTracks;

    private musicStates _musicState = musicStates.noAudio;

    private AudioSource _source;
    private AudioClip _fadeInOutClip;

    private float _volume;
    /// <summary>
    /// Volume change per second, so fading from 0 to mainmenu's 0.4 takes about one second.
    /// </summary>
    private float _fadeSpeed = 0.4f;
    /// <summary>
    /// +1 fades in, -1 fades out, 0 means idle.
    /// </summary>
    private float _fadeDirection = 1.0f;

    private bool _mute;

    //////////////////////////////////////////////
    // Static methods to control music

    public static void Init(AudioController.musicStates __musicState)
    {
        if (_Instance == null)
        {
            Init();
            // Stores the state before Start runs, so Start's SetMusicState begins with it.
            _Instance._musicState = __musicState;
        }
    }

    //////////////////////////////////////////////

    public static void Init()
    {
        if (_Instance == null)
        {
            // Awake on the instantiated prefab sets _Instance right away, so callers can use it as
            // soon as this returns.
            Instantiate(Resources.Load("_AudioController"));
        }
    }

    //////////////////////////////////////////////
    // Prefs functionality

    private void Awake()
    {
        // Any later copy destroys itself, so only the first instance survives scene loads.
        if (_Instance != null)
        {

            Debug.Log("Destroy this instance of AudioController");
            Destroy(gameObject);
        }
        else
        {

            _Instance = gameObject.GetComponent<AudioController>();
            DontDestroyOnLoad(_Instance.gameObject);

            _source = GetComponent<AudioSource>();

            LoadAudioPrefs();
        }

    }

    //////////////////////////////////////////////

    protected void Start()
    {
        _fadeDirection = 1.0f;
        SetMusicState(_musicState);
    }

    //////////////////////////////////////////////

    private void OnDestroy()
    {
    }

    //////////////////////////////////////////////

    private void SaveAudioPrefs()
    {
        PlayerPrefs.SetInt("_mute", _Instance._mute ? 1 : 0);
    }

    ///////////////////////////////////////////////////

    private void LoadAudioPrefs()
    {
        _Instance._mute = (PlayerPrefs.GetInt("_mute", 0) == 1) ? true : false;

        if (_Instance._mute)
        {
            AudioListener.volume = 0f;
            _source.volume = 0f;
        }
    }

    //////////////////////////////////////////////

    public static bool Mute
    {
        get
        {
            Init();
            return _Instance._mute;
        }

        set
        {
            Init();

            // Setting the same value does nothing, so PlayerPrefs is written only on a change.
            if (_Instance._mute == value)
                return;

            _Instance._mute = value;
            _Instance.SaveAudioPrefs();

            if (_Instance._mute)
            {

                // With a music state active, the fade-out zeroes AudioListener.volume when it
                // finishes; with noAudio the listener is silenced at once.
                if (_Instance._musicState != musicStates.noAudio)
                    _Instance.FadeOut();
                else
                    AudioListener.volume = 0f;
            }
            else
            {
                // The fade-in restores AudioListener.volume to 1 on its next tick.
                _Instance.FadeIn();
            }
        }
    }

    ///////////////////////////////////////////////////

    public static void StopMusic()
    {
        _Instance._volume = 0.0f;
        _Instance.audio.volume = _Instance._volume;
        _Instance.audio.Stop();
    }

    //////////////////////////////////////////////

    public static void SetMusicState(AudioController.musicStates __musicState)
    {
        // Music requests are dropped when music is off in settings; noAudio still passes so music
        // can always be silenced.
        if ( (__musicState != musicStates.noAudio) && !SettingsLogic.Settings_music)
            return;

        Init(__musicState);

        if (_Instance == null)
            return;

        // The same state is restarted only if the source has stopped, so repeated calls don't
        // restart a playing track.
        if (__musicState != _Instance._musicState || !_Instance.audio.isPlaying)
        {
            _Instance._musicState = __musicState;

            if (__musicState == musicStates.noAudio)
            {
                _Instance.FadeOut();
            }
            else
            {
                // musicTracks needs an entry for every state except noAudio, or this index is out
                // of range.
                _Instance.FadeOutIn(_Instance.musicTracks[(int)_Instance._musicState]);
            }
        }
    }

    //////////////////////////////////////////////

    public void FadeIn()
    {
        _fadeDirection = 1.0f;
        enabled = true;
    }

    //////////////////////////////////////////////

    public void FadeOut()
    {
        _fadeDirection = -1.0f;
        enabled = true;
    }

    //////////////////////////////////////////////

    public void FadeOutIn(AudioClip __clip)
    {
        _fadeInOutClip = __clip;

        // If music is audible, fade out first and let FixedUpdate swap the clip at zero; if
        // silent, swap now and fade straight in.
        if (_volume > 0.0f)
        {
            _fadeDirection = -1.0f;
        }
        else
        {
            _fadeDirection = 1.0f;
            _source.clip = _fadeInOutClip;
        }

        enabled = true;
    }

    //////////////////////////////////////////////

    private void FixedUpdate()
    {
        if (_fadeDirection > 0.0f)
        {
            if (!_mute)
            {
                AudioListener.volume = 1f;
            }

            // While muted, a fade-in returns here each tick and stays enabled, so it resumes once
            // mute is cleared.
            if (_mute)
                return;


            // Example: with a 0.02 s step and mainmenu's 0.4 target, each tick adds 0.4 * 0.02 =
            // 0.008, reaching the target in about 50 ticks; any overshoot is clamped.
            if (_volume < _musicStateVolume[(int)_musicState])
            {
                if (!audio.isPlaying)
                    audio.Play();

                _volume += _fadeDirection * _fadeSpeed * Time.deltaTime;

                if (_volume >= _musicStateVolume[(int)_musicState])
                {
                    _volume = _musicStateVolume[(int)_musicState];
                    _fadeDirection = 0.0f;
                    enabled = false;
                    _fadeInOutClip = null;
                }
            }
            else
            {
                // At or above the target, the fade-in just stops; the volume is not lowered to the
                // target.
                enabled = false;
            }
        }
        else if (_fadeDirection < 0.0f)
        {
            if (_volume > 0.0f)
            {
                _volume += _fadeDirection * _fadeSpeed * Time.deltaTime;

                if (_volume <= 0.0f)
                {
                    _volume = 0.0f;
                    _fadeDirection = 0.0f;
                    enabled = false;
                    // At zero the source stops, and if muted the listener is silenced too.
                    _source.Stop();

                    if (_mute)
                    {
                        AudioListener.volume = 0;
                    }

                    // A clip left pending by FadeOutIn is started here and faded in, finishing the
                    // track change.
                    if (_fadeInOutClip != null)
                    {
                        _source.clip = _fadeInOutClip;
                        _source.Stop();
                        _source.Play();
                        _fadeInOutClip = null;

                        FadeIn();
                    }
                }
            }
            else
            {
                // Already silent, so there is nothing to fade and a pending clip is loaded and
                // faded in directly.
                enabled = false;

                if (_fadeInOutClip != null)
                {
                    _source.clip = _fadeInOutClip;
                    _fadeInOutClip = null;

                    FadeIn();
                }
            }
        }

        // Applied on every tick except the muted fade-in early return above.
        _source.volume = _volume;
    }

    //////////////////////////////////////////////

    /// <summary>
    /// Position the sound in 3D space, should really only be used for ad sounds so you have some sound in the scene and not NO AUDIO
    /// </summary>
    /// <param name="__transform"></param>
    public static void SetPositionAndRotation(Transform __transform)
    {
        // Does nothing before the controller exists.
        if (_Instance == null)
            return;

        _Instance.transform.position = __transform.position;
        _Instance.transform.rotation = __transform.rotation;
    }
}
