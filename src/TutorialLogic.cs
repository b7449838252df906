/*
 * Runs a step-by-step tutorial overlay that reacts to dispatcher events. Start sets GameLogic's
 * tutorialMode, registers the handlers and hides every overlay object through Reset. Each
 * TutorialStepN event shows or hides a text panel, arrows or the device object, and some steps
 * change Support.timeScale. The Character, found on the first CharacterRespawned event, reports
 * flip and grab scores through callbacks into _flipScore and _grabScore. Steps 5, 7 and 8 check
 * those scores or the boost fuel, and when a check fails they show retry text and send
 * RespawnCharacter. Pausing disables both sprite cameras, and Continue or Reset enables them
 * again.
 */
using UnityEngine;
using System.Collections;

public class TutorialLogic : MonoBehaviour
{
    public BitmapText tutorialText;
    public BitmapText tutorialTextLeft;
    public GameObject backPlane;
    public GameObject backPlane2;
    public GameObject arrow01;
    public GameObject arrow01_iPad;
    public GameObject arrow02;
    public GameObject arrow02_iPad;
    public GameObject arrow03;
    public GameObject arrow03_iPad;
    public GameObject arrow04;
    public GameObject arrow04_iPad;
    public GameObject device;

    private Character _player;
    private GameObject _inAirControls;
    private GameObject _onGroundControls;
    private int _grabScore;
    private int _flipScore;
    private float _tempScore;
    public SpriteCamera spriteCam;
    public SpriteCamera spriteCam2;

    /// <summary>
    /// Chooses an action by the name of the button's game object. The parameter must be an
    /// InputButton, because the cast result is used without a check. BTN_Exit is handled here as a
    /// no-op.
    /// </summary>
    void OnBTNAction(string __event, object __param)
    {
        InputButton btn = __param as InputButton;
        switch (btn.gameObject.name)
        {
        case "BTN_Pause":
            OnPaused();
            break;
        case "BTN_Continue":
            spriteCam.camera.enabled = true;
            spriteCam2.camera.enabled = true;
            break;
        case "BTN_Exit":
            break;
        case "BTN_Restart":
            Reset();
            break;
        }
    }

    void OnPaused()
    {
        spriteCam.camera.enabled = false;
        spriteCam2.camera.enabled = false;
    }

    /// <summary>
    /// If no GameLogic is found, tutorialMode is left untouched. Each handler added here is removed
    /// again in OnDestroy.
    /// </summary>
    void Start()
    {
        GameLogic game_logic = Support.FindObjectOfType<GameLogic>();
        if (game_logic != null)
            game_logic.tutorialMode = true;

        EventDispatcher.AddHandler("BTNAction", OnBTNAction);
        EventDispatcher.AddHandler("TutorialStep1", OnTutorialStep1);
        EventDispatcher.AddHandler("TutorialStep2", OnTutorialStep2);
        EventDispatcher.AddHandler("TutorialStep3", OnTutorialStep3);
        EventDispatcher.AddHandler("TutorialStep4", OnTutorialStep4);
        EventDispatcher.AddHandler("TutorialStep5", OnTutorialStep5);
        EventDispatcher.AddHandler("TutorialStep6", OnTutorialStep6);
        EventDispatcher.AddHandler("TutorialStep7", OnTutorialStep7);
        EventDispatcher.AddHandler("TutorialStep8", OnTutorialStep8);
        EventDispatcher.AddHandler("TutorialStep9", OnTutorialStep9);
        EventDispatcher.AddHandler("CharacterRespawned", OnGameStarted);
        EventDispatcher.AddHandler("CharacterDeathEvent", OnCharacterDeath);
        Reset();
    }
    
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            OnPaused();
        }
    }

    /// <summary>
    /// Hides every overlay object and turns both sprite cameras back on. It runs on Start and on
    /// BTN_Restart.
    /// </summary>
    void Reset()
    {
        tutorialText.gameObject.SetActiveRecursively(false);
        tutorialTextLeft.gameObject.SetActiveRecursively(false);
        backPlane.SetActiveRecursively(false);
        backPlane2.SetActiveRecursively(false);
        arrow01.SetActiveRecursively(false);
        arrow01_iPad.SetActiveRecursively(false);
        arrow02.SetActiveRecursively(false);
        arrow02_iPad.SetActiveRecursively(false);
        arrow03.SetActiveRecursively(false);
        arrow03_iPad.SetActiveRecursively(false);
        arrow04.SetActiveRecursively(false);
        arrow04_iPad.SetActiveRecursively(false);
        device.SetActiveRecursively(false);
        spriteCam.camera.enabled = true;
        spriteCam2.camera.enabled = true;
    }

    /// <summary>
    /// Also removes the InputBoost handler, which only step 8 adds.
    /// </summary>
    void OnDestroy()
    {
        EventDispatcher.RemoveHandler("BTNAction", OnBTNAction);
        EventDispatcher.RemoveHandler("TutorialStep1", OnTutorialStep1);
        EventDispatcher.RemoveHandler("TutorialStep2", OnTutorialStep2);
        EventDispatcher.RemoveHandler("TutorialStep3", OnTutorialStep3);
        EventDispatcher.RemoveHandler("TutorialStep4", OnTutorialStep4);
        EventDispatcher.RemoveHandler("TutorialStep5", OnTutorialStep5);
        EventDispatcher.RemoveHandler("TutorialStep6", OnTutorialStep6);
        EventDispatcher.RemoveHandler("TutorialStep7", OnTutorialStep7);
        EventDispatcher.RemoveHandler("TutorialStep8", OnTutorialStep8);
        EventDispatcher.RemoveHandler("TutorialStep9", OnTutorialStep9);
        EventDispatcher.RemoveHandler("CharacterDeathEvent", OnCharacterDeath);
        EventDispatcher.RemoveHandler("CharacterRespawned", OnGameStarted);
        EventDispatcher.RemoveHandler("InputBoost", OnInputBoost);
    }

    /// <summary>
    /// True only when both dimensions exceed the thresholds. For example, 1024x768 gives true,
    /// while 960x640 gives false because the width is not greater than 960.
    /// </summary>
    private bool isIPAD()
    {
        if (Screen.width > 960 && Screen.height > 480)
        {
            return true;
        }
        return false;
    }

    void OnCharacterDeath(string __event, object __param)
    {
        Debug.Log("DEATH <----------------------------------");
        SetTextPlain(DialogStrings.GetRetryText());
    }

    /// <summary>
    /// Restores the time scale on every respawn. The lookups run only while their fields are null,
    /// so the Character's callbacks are wired only once. A Character must exist at this point,
    /// since its members are set without a check.
    /// </summary>
    void OnGameStarted(string __event, object __param)
    {
        Support.timeScale = 1;
        if (_player == null)
        {
            _player = Support.FindObjectOfType<Character>();
            _player.isInTutorial = true;
            _player.flipHandler = OnFlipHandler;
            _player.grabHandler = OnGrabHandler;
        }
        if (_inAirControls == null)
            _inAirControls = GameObject.Find("Controls_Right_inAir");
        if (_onGroundControls == null)
            _onGroundControls = GameObject.Find("Controls_Right_onGround");
    }

    /// <summary>
    /// Keeps the last reported score. Later steps read 0 as meaning the move was not done.
    /// </summary>
    void OnFlipHandler(int __score)
    {
        _flipScore = __score;
    }

    void OnGrabHandler(int __score)
    {
        _grabScore = __score;
    }

    /// <summary>
    /// Every SetText variant calls ResetText first, so only one panel shows at a time. Plain and
    /// High differ only in the back plane's z-scale, 5 versus 10.
    /// </summary>
    void SetTextPlain(string __text)
    {
        ResetText();
        backPlane.SetActiveRecursively(true);
        backPlane.transform.localScale = new Vector3(160, 0, 5);
        tutorialText.gameObject.SetActiveRecursively(true);
        tutorialText.text = __text;
    }

    void SetTextHigh(string __text)
    {
        ResetText();
        backPlane.SetActiveRecursively(true);
        backPlane.transform.localScale = new Vector3(160, 0, 10);
        tutorialText.gameObject.SetActiveRecursively(true);
        tutorialText.text = __text;
    }

    void SetTextLeft(string __text)
    {
        ResetText();
        backPlane2.SetActiveRecursively(true);
        tutorialTextLeft.gameObject.SetActiveRecursively(true);
        tutorialTextLeft.text = __text;
    }

    void ResetText()
    {
        backPlane.SetActiveRecursively(false);
        backPlane2.SetActiveRecursively(false);
        tutorialText.gameObject.SetActiveRecursively(false);
        tutorialTextLeft.gameObject.SetActiveRecursively(false);
    }

    /// <summary>
    /// With the accelerometer setting off, it shows the arrow for the screen size. With it on, it
    /// chooses the text by width alone and shows the device object instead.
    /// </summary>
    void OnTutorialStep1(string __event, object __param)
    {
        if (!SettingsLogic.Settings_accelerometer)
        {
            SetTextPlain(DialogStrings.GetTutorialText1a());
            if (isIPAD())
                arrow01_iPad.SetActiveRecursively(true);
            else
                arrow01.SetActiveRecursively(true);
        }
        else
        {
            if (Screen.width > 960)
                SetTextPlain(DialogStrings.GetTutorialText1b());
            else
                SetTextPlain(DialogStrings.GetTutorialText1c());
            device.SetActiveRecursively(true);
        }
    }

    /// <summary>
    /// Hides whatever step 1 showed, using the same isIPAD test to pick the arrow variant.
    /// </summary>
    void OnTutorialStep2(string __event, object __param)
    {
        ResetText();
        if (isIPAD())
            arrow01_iPad.SetActiveRecursively(false);
        else
            arrow01.SetActiveRecursively(false);
        device.SetActiveRecursively(false);
    }

    void OnTutorialStep3(string __event, object __param)
    {
        // Stays at 0.5 until step 4 puts it back to 1.
        Support.timeScale = 0.5f;
        SetTextHigh(DialogStrings.GetTutorialText3());
        if (isIPAD())
            arrow02_iPad.SetActiveRecursively(true);
        else
            arrow02.SetActiveRecursively(true);
    }

    void OnTutorialStep4(string __event, object __param)
    {
        Support.timeScale = 1f;
        ResetText();
        if (isIPAD())
            arrow02_iPad.SetActiveRecursively(false);
        else
            arrow02.SetActiveRecursively(false);

        // Clearing the scores here means step 5 only sees flips made after this step.
        _flipScore = 0;
        _grabScore = 0;
    }

    void OnTutorialStep5(string __event, object __param)
    {
        // No flip since step 4 means the player gets the retry text and a respawn. Otherwise this
        // step does nothing.
        if (_flipScore == 0)
        {
            SetTextPlain(DialogStrings.GetRetryText());
            EventDispatcher.SendEvent("RespawnCharacter", null);
        }
    }

    void OnTutorialStep6(string __event, object __param)
    {
        SetTextLeft(DialogStrings.GetTutorialText6());
        if (isIPAD())
        {
            arrow03_iPad.SetActiveRecursively(true);
            arrow02_iPad.SetActiveRecursively(true);
        }
        else
        {
            arrow03.SetActiveRecursively(true);
            arrow02.SetActiveRecursively(true);
        }
        // Both control fields come from OnGameStarted, so a CharacterRespawned event must come
        // before this step.
        _inAirControls.SetActiveRecursively(true);
        _onGroundControls.SetActiveRecursively(false);
        // Kept at 0.05 while the hint shows; HideTutorial6 restores 1 after its 0.5 s wait.
        Support.timeScale = 0.05f;
        StartCoroutine(HideTutorial6());
    }

    IEnumerator HideTutorial6()
    {
        yield return new WaitForSeconds(0.5f);
        Support.timeScale = 1;
        ResetText();
        if (isIPAD())
        {
            arrow03_iPad.SetActiveRecursively(false);
            arrow02_iPad.SetActiveRecursively(false);
        }
        else
        {
            arrow03.SetActiveRecursively(false);
            arrow02.SetActiveRecursively(false);
        }

        // If the control lookups are missing, the coroutine logs a warning instead of touching
        // them.
        if (_inAirControls != null && _onGroundControls != null)
        {
            _inAirControls.SetActiveRecursively(false);
            _onGroundControls.SetActiveRecursively(true);
            _tempScore = _player.score;
            // Resets the scores so step 7 only counts the flip and grab made after the hint ends.
            _flipScore = 0;
            _grabScore = 0;
        }
        else
        {
            Debug.LogWarning("Cannot properly end tutorial6, was the level restarted?");
        }
    }

    void OnTutorialStep7(string __event, object __param)
    {
        // The player passes only if both a flip and a grab were made.
        if (_flipScore == 0 || _grabScore == 0)
        {
            SetTextPlain(DialogStrings.GetRetryText());
            EventDispatcher.SendEvent("RespawnCharacter", null);
        }
        else
        {
            Support.timeScale = 0.05f;
            // EndTutorial7 waits 0.3 s, then restores the time scale to 1 and clears the text
            // shown below.
            StartCoroutine(EndTutorial7());
            SetTextPlain(DialogStrings.GetTutorialText7());
        }
    }

    IEnumerator EndTutorial7()
    {
        yield return new WaitForSeconds(0.3f);
        Support.timeScale = 1;
        ResetText();
    }

    void OnTutorialStep8(string __event, object __param)
    {
        // Needs some boost fuel left, otherwise the step shows retry text and sends a respawn.
        if (_player.boostFuel > 0.0f)
        {
            SetTextPlain(DialogStrings.GetTutorialText8());
            // Removing before adding keeps the boost handler registered at most once if step 8
            // fires again.
            EventDispatcher.RemoveHandler("InputBoost", OnInputBoost);
            EventDispatcher.AddHandler("InputBoost", OnInputBoost);
            if (isIPAD())
                arrow04_iPad.SetActiveRecursively(true);
            else
                arrow04.SetActiveRecursively(true);
        }
        else
        {
            SetTextPlain(DialogStrings.GetRetryText());
            EventDispatcher.SendEvent("RespawnCharacter", null);
        }
    }

    void OnInputBoost(string __event, object __param)
    {
        // Unregisters itself, so only the first boost after step 8 hides the arrow and text.
        EventDispatcher.RemoveHandler("InputBoost", OnInputBoost);
        if (isIPAD())
            arrow04_iPad.SetActiveRecursively(false);
        else
            arrow04.SetActiveRecursively(false);
        ResetText();
    }

    void OnTutorialStep9(string __event, object __param)
    {
        // Removes the boost handler in case no boost happened, then records race achievement 0.
        EventDispatcher.RemoveHandler("InputBoost", OnInputBoost);
        if (isIPAD())
            arrow04_iPad.SetActiveRecursively(false);
        else
            arrow04.SetActiveRecursively(false);
        AchievementsData.AddRaceAchievement(0);
        ResetText();
    }
}
