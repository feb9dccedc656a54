/*
 * Runs the offline level-select screen, where the player steps through a grid of five worlds by
 * four levels. Each step shows static, and then a coroutine swaps the TV screen to that level's
 * looping movie and shows its localised name plus a locked or out-of-stock overlay. Start builds
 * the name table and plays the first movie. Update reads input only when no display change is
 * pending and more than 0.25 seconds have passed since the last change. NextLevel and
 * PreviousLevel move the shared world and level indices and call DisplayStatic, which cancels any
 * pending display coroutine and starts UpdateTVDisplay; that coroutine clears the pending flag
 * again. Confirming loads the gameplay scene only when both the chosen world and level are
 * unlocked.
 */
using UnityEngine;
using System.Collections;
using Rewired;

public class LevelSelectManager : MonoBehaviour
{
    public tk2dSprite _tvDisplaySprite;
    public tk2dSprite _vhsDisplaySprite;
    public Renderer _outOfStockDisplay;
    public Renderer _lockedDisplay;
    public Renderer _staticDisplay;
    public float _staticDisplayTimer;
    private float prevX;

    /// <summary>
    /// Level index within the current world, kept in 0 to MAX_LEVELS - 1 by the wrap-around in
    /// NextLevel and PreviousLevel.
    /// </summary>
    private int _currentLevelChoice = 0;
    /// <summary>
    /// World index, kept in 0 to MAX_WORLDS - 1; together with the level it picks TvMaterials entry
    /// world * 4 + level and the matching _levelNames cell.
    /// </summary>
    private int _currentWorldChoice = 0;
    /// <summary>
    /// Time of the last display change; Update ignores all input until more than 0.25 seconds after
    /// it.
    /// </summary>
    private float _lastChangeTime = 0f;

    public tk2dTextMesh DebugDisplay;

    private string[] _tvSprites;
    /// <summary>
    /// Set when a move is requested and cleared in UpdateTVDisplay; while it is set, Update reads
    /// no input, so a new move waits for the current movie to load.
    /// </summary>
    private bool bChangeDisplay = false;

    public GameObject _tvScreenObject;
    private MovieTexture _tvScreen;
    /// <summary>
    /// One movie material per level in world-major order, so world 1 level 2 uses index 6; a choice
    /// whose index is past the array length gets no movie.
    /// </summary>
    public Material[] TvMaterials;

    private Player _systemInput;
    private Player _keyboardInput;

    /// <summary>
    /// Localised display names indexed [world, level], filled in Start.
    /// </summary>
    private string[,] _levelNames;

    private readonly int MAX_WORLDS = 5;
    private readonly int MAX_LEVELS = 4;

    IEnumerator Start()
    {
        // Pushes the last change one second into the future so input is ignored at first: started
        // at time 10, Update's 0.25 second check first passes after 11.25.
        _lastChangeTime = Time.time + 1f;

        _keyboardInput = ReInput.players.GetPlayer(0);

        // Cleared here; Update sets it again only when backing out to the player select scene.
        CentralHQ.isReturningFromLevelSelect = false;

        // SAVING THIS FOR LANGUAGE PURPOSES
        _levelNames = new string[5,4];
        // The first level of each world shows only the world name; the other three add " 2", " 3"
        // or " 4" and a second line with their own menu string, each part prefixed with text
        // markup.
        string part1;
        // WORLD 1 - IRA ODUS
        part1 = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1300);
        _levelNames[0, 0] = "^cF00F" + part1;
        _levelNames[0, 1] = "^cF00F" + part1 + " 2\n^cFFFF" + GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1310);
        _levelNames[0, 2] = "^cF00F" + part1 + " 3\n^cFFFF" + GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1320);
        _levelNames[0, 3] = "^cF00F" + part1 + " 4\n^cFFFF" + GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1330);

        // WORLD 2 - MIASMA
        part1 = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1360);
        _levelNames[1, 0] = "^cF00F" + part1;
        _levelNames[1, 1] = "^cF00F" + part1 + " 2\n^cFFFF" + GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1370);
        _levelNames[1, 2] = "^cF00F" + part1 + " 3\n^cFFFF" + GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1380);
        _levelNames[1, 3] = "^cF00F" + part1 + " 4\n^cFFFF" + GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1390);


        // WORLD 3 - VSR
        part1 = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1400);
        _levelNames[2, 0] = "^cF00F" + part1;
        _levelNames[2, 1] = "^cF00F" + part1 + " 2\n^cFFFF" + GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1410);
        _levelNames[2, 2] = "^cF00F" + part1 + " 3\n^cFFFF" + GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1420);
        _levelNames[2, 3] = "^cF00F" + part1 + " 4\n^cFFFF" + GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1430);

        // WORLD 4 - NUCLEAR OUTDOORS
        part1 = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1440);
        _levelNames[3, 0] = "^cF00F" + part1;
        _levelNames[3, 1] = "^cF00F" + part1 + " 2\n^cFFFF" + GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1450);
        _levelNames[3, 2] = "^cF00F" + part1 + " 3\n^cFFFF" + GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1460);
        _levelNames[3, 3] = "^cF00F" + part1 + " 4\n^cFFFF" + GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1470);

        // WORLD 5 - NUCLEAR INDOORS
        part1 = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1480);
        _levelNames[4, 0] = "^cF00F" + part1;
        _levelNames[4, 1] = "^cF00F" + part1 + " 2\n^cFFFF" + GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1490);
        _levelNames[4, 2] = "^cF00F" + part1 + " 3\n^cFFFF" + GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1500);
        _levelNames[4, 3] = "^cF00F" + part1 + " 4\n^cFFFF" + GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1510);

        // The first level of the first world is always marked available, whatever its stored
        // status.
        GameSettings.WorldlevelAvailableStatus[0, 0] = true;

        // Waits one frame before assigning the first movie.
        yield return null;

        _tvScreenObject.renderer.material = TvMaterials[0];
        _tvScreen = (MovieTexture)TvMaterials[0].mainTexture;
        // Polls each frame until the movie can play, then starts the video and its soundtrack
        // together on a loop.
        while (!_tvScreen.isReadyToPlay)
        {
            yield return null;
        }

        _tvScreen.Play();
        _tvScreenObject.audio.clip = _tvScreen.audioClip;
        _tvScreenObject.audio.Play();
        _tvScreen.loop = true;

    }

    private bool NavRight()
    {
        // True on the frame that either the system input's NavRight or player 0's MoveRight is
        // pressed.
        return CentralHQ.SystemInput.GetButtonDown("NavRight") || _keyboardInput.GetButtonDown("MoveRight");
    }

    private bool NavLeft()
    {
        return CentralHQ.SystemInput.GetButtonDown("NavLeft") || _keyboardInput.GetButtonDown("MoveLeft");
    }

    /// <summary>
    /// Stops the video and its audio without showing static; ResumeVideo restarts them.
    /// </summary>
    public void StopTVVideo()
    {
        _tvScreen.Stop();
        _tvScreenObject.audio.Stop();
    }

    /// <summary>
    /// Maps "right" to NextLevel and "left" to PreviousLevel; any other string does nothing.
    /// </summary>
    private void ConfirmSelection(string action)
    {
        if(action == "right")
        {
            NextLevel();
        }
        else if(action == "left")
        {
            PreviousLevel();
        }
    }

    /// <summary>
    /// Restarts the current movie and its sound from the stored _tvScreen and hides the static
    /// overlay, without reloading the material.
    /// </summary>
    public void ResumeVideo()
    {
        _tvScreen.Play();
        _tvScreenObject.audio.clip = _tvScreen.audioClip;
        _tvScreenObject.audio.Play();
        _tvScreen.loop = true;

        _staticDisplay.enabled = false;
    }

    /// <summary>
    /// Advances one level, rolling over into the next world and from the last world back to the
    /// first: world 4 level 3 becomes world 0 level 0. It records the input time on the HQ instance
    /// and triggers the static and the display reload.
    /// </summary>
    private void NextLevel()
    {
        CentralHQ.hqInstance.lastInputTime = Time.time;
        _currentLevelChoice += 1;
        bChangeDisplay = true;

        if(_currentLevelChoice == MAX_LEVELS)
        {
            _currentLevelChoice = 0;
            _currentWorldChoice += 1;
            if(_currentWorldChoice == MAX_WORLDS)
            {
                _currentWorldChoice = 0;
            }
        }

        MasterAudio.PlaySound("menu_tv_static");
        MasterAudio.PlaySound("menu_vhs_swipe");
        DisplayStatic();
    }

    /// <summary>
    /// Steps back one level, rolling into the previous world's last level, so world 0 level 0 wraps
    /// to world 4 level 3.
    /// </summary>
    private void PreviousLevel()
    {
        CentralHQ.hqInstance.lastInputTime = Time.time;
        _currentLevelChoice -= 1;
        bChangeDisplay = true;

        if (_currentLevelChoice == -1)
        {
            _currentLevelChoice = MAX_LEVELS - 1;
            _currentWorldChoice -= 1;
            if (_currentWorldChoice == -1)
            {
                _currentWorldChoice = MAX_WORLDS - 1;
            }
        }

        MasterAudio.PlaySound("menu_tv_static");
        MasterAudio.PlaySound("menu_vhs_swipe");
        DisplayStatic();
    }

    void Update()
    {
        // Input is checked only while no change is pending and no scene is loading.
        if (!bChangeDisplay && !Application.isLoadingLevel)
        {
            for (int i = 0; i < 4; i++)
            {
                if (Time.time - _lastChangeTime > 0.25f)
                {
                    // Backing out flags the return for the player select scene and loads it,
                    // ending this frame's handling.
                    if (CentralHQ.SystemInput.GetButtonDown("GoBackCancel"))
                    {
                        CentralHQ.isReturningFromLevelSelect = true;
                        Application.LoadLevel("PlayerSelectOffline");
                        return;
                    }

                    // Check for input
                    if (NavRight())
                    {
                        bChangeDisplay = true;
                        NextLevel();
                    }
                    // If both directions are pressed in the same frame, both steps run and the
                    // selection ends where it started, but the static and the reload still happen.
                    if (NavLeft())
                    {
                        PreviousLevel();
                        bChangeDisplay = true;
                    }

                    // A move restarts the 0.25 second gap, and selecting is only considered on a
                    // frame without a move, so a move and a confirm in the same frame do not start
                    // a level.
                    if (bChangeDisplay)
                    {
                        _lastChangeTime = Time.time;
                        MasterAudio.PlaySound("menu_tv_static");
                        MasterAudio.PlaySound("menu_vhs_swipe");
                        DisplayStatic();
                    }
                    // this keeps you from being able to spam form or to since this the select level screen
                    // it checks to see if you have selected a level
                    else if (CentralHQ.SystemInput.GetButtonDown("SelectOption"))
                    {
                        AttemptStartLevel();
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Starts a level only if that level is available and its world is playable. The indices are
    /// cast straight to ETheme and EWorldStage, so those enums must list worlds and stages in the
    /// same order as the grid. Otherwise it plays a cancel sound.
    /// </summary>
    private void AttemptStartLevel()
    {
        if (GameSettings.WorldlevelAvailableStatus[_currentWorldChoice, _currentLevelChoice] && GameSettings.WorldPlayableStatus[_currentWorldChoice])
        {
            if (!Application.isLoadingLevel)
            {
                CentralHQ.WorldTheme = (ETheme)_currentWorldChoice;
                CentralHQ.WorldStage = (EWorldStage)_currentLevelChoice;
                MasterAudio.PlaySound("menu_start");
                Application.LoadLevel("GameCommando");
            }
        }
        else
        {
            MasterAudio.PlaySound("menu_cancel");
        }
    }

    /// <summary>
    /// Loads the movie for the current choice; world 2 level 1 gives index 9. It waits for the
    /// movie to be ready plus 0.25 seconds, then hides the static, plays the video, stops the
    /// static sound and shows the level name. Outside the index check, it always clears the pending
    /// flag, sets the VHS sprite from the world's theme name and resets both overlays.
    /// </summary>
    IEnumerator UpdateTVDisplay()
    {
        if (_currentWorldChoice * 4 + _currentLevelChoice < TvMaterials.Length)
        {
            int index = _currentWorldChoice * 4 + _currentLevelChoice;
            _tvScreenObject.renderer.material = TvMaterials[index];
            _tvScreen = (MovieTexture)TvMaterials[index].mainTexture;
            while (!_tvScreen.isReadyToPlay)
            {
                yield return null;
            }

            yield return new WaitForSeconds(0.25f);
            _staticDisplay.enabled = false;

            _tvScreen.Play();
            _tvScreenObject.audio.clip = _tvScreen.audioClip;
            _tvScreenObject.audio.Play();
            _tvScreen.loop = true;

            MasterAudio.StopAllOfSound("menu_tv_static");

            DebugDisplay.renderer.enabled = true;
            DebugDisplay.text = _levelNames[_currentWorldChoice, _currentLevelChoice];
        }
        bChangeDisplay = false;

        _vhsDisplaySprite.SetSprite("TF_levelSelect_VHS_" + (ETheme)_currentWorldChoice);
        _lockedDisplay.renderer.enabled = false;
        _outOfStockDisplay.gameObject.SetActive(false);

        // An unplayable world shows the locked overlay, which takes precedence over the
        // out-of-stock overlay for an unavailable level.
        if (!GameSettings.WorldPlayableStatus[_currentWorldChoice])
        {
            _lockedDisplay.renderer.enabled = true;
        }
        else if (!GameSettings.WorldlevelAvailableStatus[_currentWorldChoice, _currentLevelChoice])
        {
            _outOfStockDisplay.gameObject.SetActive(true);
        }
        // Restarts the input gap from the moment the display finished, not from the key press.
        _lastChangeTime = Time.time;
    }

    /// <summary>
    /// Shows static and stops any playing movie and its name text. It then stops every coroutine on
    /// this component, so an earlier unfinished UpdateTVDisplay cannot apply an old choice, and
    /// starts a new one.
    /// </summary>
    void DisplayStatic()
    {
        _staticDisplay.enabled = true;

        if (_tvScreen != null && _tvScreen.isPlaying)
        {
            DebugDisplay.renderer.enabled = false;
            _tvScreen.Stop();
            _tvScreenObject.audio.Stop();
        }
        StopAllCoroutines();
        StartCoroutine(UpdateTVDisplay());


    }
}
