/*
 * Shows an animated score popup from a single GUI instance loaded from Resources on first use.
 * FlashScore activates the score object, sets the number and restarts the animation. It then
 * enables this component, so Update can hide the popup and disable itself again once the animation
 * stops.
 */
using UnityEngine;

public class ScoreFlash : MonoBehaviour 
{
    private SpriteNumber _scoreNumber;
	
    private GameObject _theScore;
    private Animation _anim;
    
    private static ScoreFlash _Instance;
    public static ScoreFlash Instance
    {
        get
        {
            if(null == _Instance)
            {   
                Object obj = Object.Instantiate(Resources.Load("GUI/ScoreFlash"));
                obj = obj as GameObject;
                obj.name = "ScoreFlash";
                _Instance = (obj as GameObject).GetComponent<ScoreFlash>();
                    
            }
            return _Instance;       
            
        }
        
    }
    private static void Init()
    {
        if(null == _Instance)
        {   
            Object obj = Object.Instantiate(Resources.Load("GUI/ScoreFlash"));
            obj = obj as GameObject;
            obj.name = "ScoreFlash";
            _Instance = (obj as GameObject).GetComponent<ScoreFlash>();
                
        }
    }
		
	void Awake()
	{
		// Set here too, so an instance already placed in a scene becomes the shared one and Init
		// skips loading.
		_Instance = this;
        _theScore = transform.Find("Score_01").gameObject;
		_scoreNumber = _theScore.transform.Find("TheScore/NUM_Score").GetComponent<SpriteNumber>();
        _anim = _theScore.transform.Find("TheScore").animation;
	}
	
    void OnDestroy()
    {
        _Instance = null;
    }
    
    public static void FlashScore(float __score)
    {
        // Rounds to the nearest int; for example, 12.6 is shown as 13.
        FlashScore(Mathf.RoundToInt(__score));
    }
    
    public static void FlashScore(int __score)
    {
        Init();
        _Instance._theScore.SetActiveRecursively(true);
        _Instance._scoreNumber.number = __score;
        _Instance._anim.Play();
        // Update runs only while the component is enabled, so this restarts the check that hides
        // the popup.
        _Instance.enabled = true;
    }	
    
    public static void TestScore()
    {
        FlashScore(99);
    }
    
    void Update()
    {
        // Polls each frame until the animation ends, then hides the score and stops polling.
        if(!_anim.isPlaying)
        {
            _theScore.SetActiveRecursively(false);
            enabled = false;
        }
    }
}
