using System.Collections;
using UnityEngine;

public class ScreenFade : MonoBehaviour
{
	public delegate void ScreenFadeHandler();
	
	private const int	WAIT_FRAMES		= 5;
	private const float FADE_SPEED		= 4.0f;
	private const float PROGRESS_WIDTH	= 300f;

    public float delay = 0;

    private static ScreenFade _instance;
	private Texture2D _tex;
	private Texture2D _progressLeft;
    private Texture2D _progressCenter;
    private Texture2D _progressRight;
	private float _fade;
	private float _fadeDir;
    private string _inloadScene = string.Empty;
	public float progress;
	private ScreenFadeHandler _onCompleteHandler;
	private bool _loading;

	public static ScreenFade Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = Support.CreateObject<ScreenFade>();
            }
            return _instance;
        }
    }

    private string[] _loadPosters = new string[9];
    private int _loadPosterIndex = 0;
    
	protected void Awake()
	{
        _loadPosters[0] = "poster_unlock";
        _loadPosters[1] = "poster_pickupMilk";
        _loadPosters[2] = "poster_pickupScore";
        _loadPosters[3] = "poster_boost";
        _loadPosters[4] = "poster_multiplier";
        _loadPosters[5] = "poster_triks";
        _loadPosters[6] = "poster_star";
        _loadPosters[7] = "poster_replay";
        _loadPosters[8] = "poster_FB";

        _loadPosterIndex = PlayerPrefs.GetInt("PosterIndex", 0);

        // Create fade texture.
        _tex = new Texture2D(1, 1);
        _tex.SetPixel(0, 0, Support.HexToColor("ffffff"));
        _tex.Apply();

		// Don't use unity GUILayouts
		useGUILayout = false;
		
		// Disable ourself by default.
		enabled = false;
	}
	
	protected void OnDestroy()
	{
		// Remove fade texture.
		Destroy(_tex);

		// Remove instance reference.
		_instance = null;
	}
	
	protected void OnGUI()
	{
		// If we should be fading...
		if (_fade > 0.001f)
		{
			// Set fade color.
            GUI.color = new Color(1.0f, 1.0f, 1.0f, _fade);

			// Draw fade texture to cover the whole screen.
			GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), _tex);
		}
	}

	private void SetupProgressTextures()
	{
        // Load progress textures.
        if (_progressLeft == null)
			_progressLeft = Resources.Load("ProgressBar_Left", typeof(Texture2D)) as Texture2D;
        if (_progressCenter == null)
            _progressCenter = Resources.Load("ProgressBar_Center", typeof(Texture2D)) as Texture2D;
        if (_progressRight == null)
            _progressRight = Resources.Load("ProgressBar_Right", typeof(Texture2D)) as Texture2D;
	}

	private int __waitFrames = 0;

	protected void Update()
	{
		// Check if we aren't waiting to start.
        if (__waitFrames > 0)
        {
            __waitFrames--;
            return;
        }
        
		// Check if we aren't delayed.
		if (delay > 0)
		{
			// Decrease delay.
			delay -= RealTime.deltaTime;
		}
		else
		{
			// Check if we are fading.
			if (Mathf.Abs(_fadeDir) > 0)
			{
				// Make sure we fading out.
                if (_fadeDir > 0)
                {
                    // Increase fade alpha over time.
                    _fade += _fadeDir * RealTime.deltaTime * FADE_SPEED;
                    if (_fade >= 1.0)
                    {
						// Ensure fully faded out.
                        _fade = 1.0f;

						// Stop fading.
                        _fadeDir = 0;
                        
						// Check if we are loading a new level.
						if (_inloadScene == string.Empty)
						{
							if(_onCompleteHandler != null)
								_onCompleteHandler(); // Dispatch fade in finished...
						}
						else 
						{
							if(_loading)
							{
								// Do a specific level load...
								StartCoroutine(LoadTransition());
							}
							else 
							{
                                LoadScreenLogic.DestroyLoadingScreen();
    
								// Setup fade out...
								delay = 0;
								__waitFrames = WAIT_FRAMES;
								_fadeDir = -1;
								enabled = true;
							}

						}
                    }
                }
                else if (_fadeDir < 0)
                {
                    // Decrease fade alpha over time.
                    _fade += _fadeDir * RealTime.deltaTime * FADE_SPEED;
                    if (_fade <= 0.0f)
                    {
						// Ensure not faded out.
                        _fade = 0.0f;
                        
						// Stop fading.
						_fadeDir = 0;
						_inloadScene = string.Empty; // a later plain fade loads nothing

						// Check if we were waiting for inloading a scene...
						if (_inloadScene == string.Empty)
						{
							// No transition scene... just do the complete function...
							if(_onCompleteHandler != null)
								_onCompleteHandler();
						}
						else 
						{
							// Do a transition scene....
							if(_loading)
							{
								if(_onCompleteHandler != null)
									_onCompleteHandler();
							}
							else 
							{
								// Do what was supposed to be done before the transition...
								if(_onCompleteHandler != null)
									_onCompleteHandler();
							}
						}
						
						// Dont do the logic handled above anymore.
						enabled = false;
                    }
                }
            }
        }
    }
    
	
	private IEnumerator LoadTransition()
	{
		//ADD THE LEVEL OVERLAY TO THE SHOW...
		
		if(_inloadScene == "auto")
		{
            if (_loadPosterIndex == 0 && !TrackData.GetLockState(TRACKS.SCHOOL))
            {
                _loadPosterIndex++;
                _loadPosterIndex = _loadPosterIndex % _loadPosters.Length;
            }

            Application.LoadLevelAdditive(_loadPosters[_loadPosterIndex]);

		    _loadPosterIndex ++;
		    _loadPosterIndex = _loadPosterIndex % _loadPosters.Length;
		    PlayerPrefs.SetInt("PosterIndex",_loadPosterIndex);
		    PlayerPrefs.Save();
		}
		else 
		{
			Application.LoadLevelAdditive(_inloadScene);
		}

		// Fade out after load is finished...
		yield return null;
		Instance.FadeOut(_onCompleteHandler);
		yield return null;
	}

	public void FadeIn(ScreenFadeHandler __onCompleteHandler ,  bool __surviveSceneChange)
	{
		DontDestroyOnLoad(ScreenFade.Instance.gameObject);
		FadeIn(__onCompleteHandler);
	}
	public void FadeIn(ScreenFadeHandler __onCompleteHandler ,  bool __surviveSceneChange , string __inloadScene)
	{
		_inloadScene = __inloadScene;
		DontDestroyOnLoad(ScreenFade.Instance.gameObject);
		FadeIn(__onCompleteHandler);
	}
	
	public void FadeIn(ScreenFadeHandler __onCompleteHandler)
	{
		delay = 0;
		__waitFrames = WAIT_FRAMES;
		_fadeDir = 1;
		_loading = true;
		_onCompleteHandler = __onCompleteHandler;
		enabled = true;
	}
	public void FadeOut2(ScreenFadeHandler __onCompleteHandler, string __inLoadScene)
	{
		_inloadScene = __inLoadScene;
		delay = 0;
		__waitFrames = WAIT_FRAMES;
		_fadeDir = 1;
		_loading = false;
		_onCompleteHandler = __onCompleteHandler;
		enabled = true;
	}


	public void FadeOut(ScreenFadeHandler __onCompleteHandler)
	{
		delay = 0;
		__waitFrames = WAIT_FRAMES;
		_fadeDir = -1;
		_onCompleteHandler = __onCompleteHandler;
		enabled = true;
	}
}
