/*
 * Runs the settings screen with nine vertical entries: resolution, full screen, VSync, music, SFX,
 * language, credits, bindings and apply. They are navigated in Update, or from outside through
 * ChangeSelection and ConfirmSelection. Start copies the current GameSettings into local fields
 * and labels, and ChangeOption edits those copies. Volumes go to MasterAudio at once and language
 * switches immediately, while resolution, full screen and VSync take effect only when
 * ApplySettings passes them on. Entries 0 to 5 need a confirm press to enter a choice mode that
 * reads left/right input; 6 to 8 act immediately. Opening bindings swaps the two parent objects
 * and switches Update to its bindings branch until Back is pressed.
 */
using Rewired;
using UnityEngine;
using System.Collections.Generic;

public class SettingsMenuController : MonoBehaviour {

    private bool bSlider = false;
    public float baseY;
    public float spacingY;

    private int sliderIndex = 0;
    private int menuIndex = 0;
    private int oldMenuIndex = 0;
    private bool bOptionActive = false;
    private bool bCanVertical;
    private Rewired.Player _systemInput;
    /// <summary>
    /// Static flag checked by Update. While it is true, the bindings page ignores R and Back.
    /// </summary>
    public static bool KeyBindActive = false;
    private float[] prevly;
    private float[] ly;
    private float[] prevlx, lx;

    private float lX, lY;
    private bool bCanHorizontal;
    private bool bChoiceActive;

    public Renderer lblRecommend;

    private bool passwordFlag = false;

    private bool bFullScreen = false;
    private bool bVSync = false;
    private float musicVolume;
    private float sfxVolume;
    private int textureQuality;

    int resX;
    int resY;

    public tk2dTextMesh lblResolution;

    public tk2dTextMesh lblFullScreen;

    public tk2dTextMesh lblVSync;

    public tk2dTextMesh lblMusic;

    public tk2dTextMesh lblSFX;

    public TFLabel lblLanguage;

    bool bDisplayingBindControls = false;
    private List<Vector2> supportedResolutions;
    private float prevLX;
    private int resolutionIndex;

    public GameObject SettingsParent;
    public GameObject BindingsParent;

    private bool bBindingsActive = false;

    /// <summary>
    /// One entry per menu index from 0 to 8, used to show highlights and arrows.
    /// </summary>
    public MouseUI[] MenuOptions;

    private string ON_TEXT;
    private string OFF_TEXT;
    private string YES_TEXT;
    private string NO_TEXT;


    private tk2dFontData defaultFontData;

    private List<string> languageOptions;

    /// <summary>
    /// Moves the highlight to index, and does nothing while the bindings page is open. oldMenuIndex
    /// is synced here, so the highlight block at the end of Update does not repeat the change.
    /// </summary>
    void ChangeSelection(int index)
    {
        if (this.bBindingsActive)
        {
            return;
        }

        if (index != menuIndex)
        {
            menuIndex = index;
            MenuOptions[menuIndex].ShowHighlight(true);
            MenuOptions[oldMenuIndex].ShowHighlight(false);
            oldMenuIndex = index;
            MasterAudio.PlaySound("menu_move");
        }
    }

    /// <summary>
    /// Direction choices adjust the current entry first, then entries 6 to 8 run their action. Both
    /// switches run on the same call, so a direction choice while on entry 6, 7 or 8 also triggers
    /// that action. Nothing happens during bindings or while a level loads.
    /// </summary>
    void ConfirmSelection(string choice)
    {
        if (this.bBindingsActive || Application.isLoadingLevel)
        {
            return;
        }
        switch (choice)
        {
            case "ChangeDirLeft":
                this.ChangeOption(-1);
                break;
            case "ChangeDirPlus":
                this.ChangeOption(1);
                break;
            default:
                break;
        }
        switch(menuIndex)
        {
            case (6) :
                  Application.LoadLevel("Credits");
                break;
            case (7) :
                this.BindControls();
                break;
            case (8) :
                this.ApplySettings();
                break;
        }
    }

	// Use this for initialization
	void Start () {

        resX = 1920;
        resY = 1080;
        _systemInput = CentralHQ.SystemInput;
        lx = new float[4];
        ly = new float[4];
        prevlx = new float[4];
        prevly = new float[4];

        languageOptions = new List<string>();

        // Starts on the last entry, 1920 x 1080, whatever resolution is loaded below. So the first
        // step left shows 1792 x 1008 and the first step right shows 1152 x 648.
        resolutionIndex = 6;      

        // Seven 16:9 sizes in steps of 128 x 72. ChangeOption's wrap values of 7 and -1 depend on
        // this count.
        supportedResolutions = new List<Vector2>();
        supportedResolutions.Add(new Vector2(1152, 648));
        supportedResolutions.Add( new Vector2(1280, 720));
        supportedResolutions.Add(new Vector2(1408, 792));
        supportedResolutions.Add(new Vector2(1536, 864));
        supportedResolutions.Add(new Vector2(1664, 936));
        supportedResolutions.Add(new Vector2(1792, 1008));
        supportedResolutions.Add(new Vector2(1920, 1080));

        // Cleared on entry so that a value left from earlier does not block the bindings page.
        KeyBindActive = false;

        // Cached so the toggle labels can be rebuilt without new lookups. They are refreshed
        // whenever the language changes.
        ON_TEXT = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 610);
        OFF_TEXT = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 620);
        YES_TEXT = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 580);
        NO_TEXT = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 600);

        resX = GameSettings.resolutionX;
        resY = GameSettings.resolutionY;
        bFullScreen = GameSettings.bFullScreen;
        bVSync = GameSettings.bVSync;
        musicVolume = GameSettings.MusicVolume;
        sfxVolume = GameSettings.SFXVolume;

        lblResolution.text = resX + " x " + resY;
        lblFullScreen.text = bFullScreen ? YES_TEXT : NO_TEXT;
        lblVSync.text = bVSync ? ON_TEXT : OFF_TEXT;
        lblMusic.text = ((int)(musicVolume * 100f)) + "%";
        lblSFX.text = ((int)(sfxVolume * 100f)) + "%";
        lblLanguage.LanguageKeyIndex = GetKeyForLang();
        lblLanguage.Start();
        defaultFontData = lblResolution.font;
        // Russian uses a different font for the two toggle labels. ChangeOption restores
        // defaultFontData when switching to another language.
        if (GameSettings.Languages.ActiveLanguage == ELanguage.Russian)
        {
            lblFullScreen.font = GameSettings.instance.RussianUIFontObject;
            lblVSync.font = GameSettings.instance.RussianUIFontObject;
        }
	}

    /// <summary>
    /// Edits the local copy for the entry at menuIndex; direction is -1 or +1. Full screen and
    /// VSync toggle whatever the direction.
    /// </summary>
    void ChangeOption(int direction)
    {
        switch (menuIndex)
        {
            case (0):
                Debug.Log("Changing resolution");
                resolutionIndex += direction;
                MasterAudio.PlaySound("menu_move");
                // Wraps 7 to 0 and -1 to 6, so stepping right from 1920 x 1080 gives 1152 x 648.
                if (resolutionIndex == 7)
                {
                    resolutionIndex = 0;
                }
                if (resolutionIndex == -1)
                {
                    resolutionIndex = 6;
                }

                resX = (int)supportedResolutions[resolutionIndex].x;
                resY = (int)supportedResolutions[resolutionIndex].y;

                lblResolution.text = resX + " x " + resY;
                break;
            case (1):
                bFullScreen = !bFullScreen;

                MasterAudio.PlaySound("menu_move");
                lblFullScreen.text = bFullScreen ? YES_TEXT : NO_TEXT;
                break;

            case (2):
                bVSync = !bVSync;

                MasterAudio.PlaySound("menu_move");
                lblVSync.text = bVSync ? ON_TEXT : OFF_TEXT;
                break;
            case (3):
                // Called every frame while the nav button is held, so the change is scaled by
                // frame time and holding for one second sweeps the full 0 to 1 range. The label
                // truncates, so 0.999 shows 99%.
                musicVolume += Time.deltaTime * direction;
                musicVolume = Mathf.Clamp(musicVolume, 0f, 1f);
                lblMusic.text = ((int)(musicVolume * 100f)) + "%";
                MasterAudio.PlaylistMasterVolume = musicVolume;
                break;
            case (4):
                sfxVolume += Time.deltaTime * direction;
                sfxVolume = Mathf.Clamp(sfxVolume, 0f, 1f);
                lblSFX.text = ((int)(sfxVolume * 100f)) + "%";
                MasterAudio.MasterVolumeLevel = sfxVolume;
                break;
            case (5):
                // Treats the language as an integer from 0 to 3. C# % keeps the sign, so 0 - 1
                // gives -1, which is wrapped to 3, and 3 + 1 gives 0.
                int newLanguage = (int)GameSettings.Languages.ActiveLanguage;
                newLanguage += direction;
                newLanguage %= 4;
                if (newLanguage == -1)
                {
                    newLanguage = 3;
                }
                GameSettings.Languages.ActiveLanguage = (ELanguage)newLanguage;
                lblLanguage.LanguageKeyIndex = GetKeyForLang();
                lblLanguage.Start();
                // Rebuilds the cached texts and toggle labels so they appear in the new language.
                ON_TEXT = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 610);
                OFF_TEXT = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 620);
                YES_TEXT = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 580);
                NO_TEXT = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 600);
                lblFullScreen.text = bFullScreen ? YES_TEXT : NO_TEXT;
                lblVSync.text = bVSync ? ON_TEXT : OFF_TEXT;
                if (GameSettings.Languages.ActiveLanguage == ELanguage.Russian)
                {
                    lblFullScreen.font = GameSettings.instance.RussianUIFontObject;
                    lblVSync.font = GameSettings.instance.RussianUIFontObject;
                }
                else
                {
                    lblFullScreen.font = defaultFontData;
                    lblVSync.font = defaultFontData;
                }
                break;
        }
    }

    /// <summary>
    /// Returns the label key that names the active language. Unlisted languages fall back to the
    /// same key as English.
    /// </summary>
    int GetKeyForLang()
    {
        switch (GameSettings.Languages.ActiveLanguage)
        {
            case ELanguage.English:
                return (622);
            case ELanguage.French:
                return (624);
            case ELanguage.German:
                return (623);
            case ELanguage.Russian:
                return (625);
        }
        return (622);
    }

    void HideRecommend()
    {
        this.lblRecommend.enabled = false;
    }

    /// <summary>
    /// Swaps the settings page for the bindings page and shows lblRecommend for five seconds via
    /// Invoke. Setting bBindingsActive sends Update to its bindings branch and turns
    /// ChangeSelection and ConfirmSelection into no-ops.
    /// </summary>
    void BindControls()
    {
        SettingsParent.SetActive(false);
        lblRecommend.enabled = true;
        Invoke("HideRecommend", 5.0f);
        BindingsParent.SetActive(true);
        bBindingsActive = true;
    }

    void FinishBindControls()
    {
        Debug.Log("Hiding binding");
        MasterAudio.PlaySound("menu_cancel");
        BindingsParent.SetActive(false);
        SettingsParent.SetActive(true);
        bBindingsActive = false;
    }

    /// <summary>
    /// The only place resolution, full screen and VSync are handed to GameSettings; the volumes are
    /// passed along too.
    /// </summary>
    void ApplySettings()
    {
        GameSettings.instance.ApplyNewSettings(true, resX, resY, bFullScreen, bVSync, musicVolume, sfxVolume, textureQuality);
    }


    void LeaveMenu()
    {
        if (!Application.isLoadingLevel)
        {
            MasterAudio.PlaySound("menu_cancel");
            Application.LoadLevel("MainMenu");
        }
    }

	// Update is called once per frame
	void Update () {
        // confirmAction is cleared when a confirm press closes a choice, so the vertical block
        // below does not treat that same press as opening one again.
        bool confirmAction = true;
        bool pressArrows = false;
        


        if (bBindingsActive)
        {



            if (!KeyBindActive)
            {
                // R redraws every SettingBinding's sprite from freshly loaded input maps.
                if (Input.GetKeyDown(KeyCode.R))
                {
                    GamePrompter.DisplayPrompt("Settings", "Resetting Bindings...", true, false, 2f);
                    SettingBinding[] bindings = (SettingBinding[])FindObjectsOfType(typeof(SettingBinding));
                    for (int i = 0; i < bindings.Length; i++)
                    {
                        bindings[i].ForceUpdateDisplay();
                    }
                    MasterAudio.PlaySound("menu_confirm");
                    GamePrompter.DisplayPrompt("Settings", "Keyboard and Gamepad Bindings Reset!", false, false, 2f);
                }

                if (InputManager.MenuAction(EMenuAction.Back)) //Exit menu action
                {
                    Debug.Log("Escape Hit");
                    this.FinishBindControls();

                }
            }
        }
        else
        {

            // bCanHorizontal is set true at the end of every non-binding frame, so this block runs
            // from the second frame on.
            if (bCanHorizontal || bSlider)
            {
                if (bChoiceActive)
                {
                    // Sliders read held buttons, so the value keeps moving every frame. Other
                    // options use button-down, which gives one step per press.
                    if (bSlider)
                    {
                        if (_systemInput.GetButton("NavRight"))
                        {
                            ChangeOption(1);
                            bCanVertical = false;
                        }
                        else if (_systemInput.GetButton("NavLeft"))
                        {
                            ChangeOption(-1);
                            bCanVertical = false;
                        }
                    }
                    else
                    {
                        if (_systemInput.GetButtonDown("NavRight"))
                        {
                            ChangeOption(1);
                            pressArrows = true;
                            bCanVertical = false;
                        }
                        else if (_systemInput.GetButtonDown("NavLeft"))
                        {
                            ChangeOption(-1);
                            bCanVertical = false;
                            pressArrows = true;
                        }
                    }



                    if (menuIndex == 4 && bSlider && lX != 0f && prevLX == 0f)
                    {
                        MasterAudio.PlaySound("menu_apply");
                    }

                    // Confirm closes choice mode and hides the arrows.
                    if (_systemInput.GetButtonDown("SelectOption"))
                    {
                        bChoiceActive = false;
                        confirmAction = false;
                        MenuOptions[menuIndex].ShowArrows(false);
                        MasterAudio.PlaySound("menu_apply");
                        pressArrows = true;
                    }
                }
            }

            //Only allow this to happen if we aren't tampering with a slider.
            if (bCanVertical && !bChoiceActive)
            {
                // Back leaves for the main menu, and return skips the rest of the frame.
                if (InputManager.MenuAction(EMenuAction.Back)) //Exit menu action
                {
                    LeaveMenu();
                    return;
                }
                else
                {


                    if (_systemInput.GetButtonDown("NavDown"))
                    {
                        // Navigation wraps both ways: down from 8 gives 0 via % 9, and up from 0
                        // gives 8.
                        menuIndex++;
                        MasterAudio.PlaySound("menu_move");
                        pressArrows = true;
                        menuIndex %= 9;
                    }
                    else if (_systemInput.GetButtonDown("NavUp"))
                    {
                        menuIndex--;

                        if (menuIndex < 0)
                            menuIndex = 8;

                        MasterAudio.PlaySound("menu_move");
                        pressArrows = true;
                    }

                    if (_systemInput.GetButtonDown("SelectOption") && confirmAction)
                    {
                        // Entries 0 to 5 open choice mode, with 3 and 4 as sliders. Entries 6 to 8
                        // act at once.
                        if (menuIndex >= 0 && menuIndex < 6)
                        {
                            bSlider = false;
                            if (menuIndex == 3 || menuIndex == 4)
                            {
                                Debug.Log("Slider Active");
                                bSlider = true;
                            }
                            bChoiceActive = true;
                            MenuOptions[menuIndex].ShowArrows(true);
                            pressArrows = true;
                        }
                        else
                        {
                            switch (menuIndex)
                            {
                                case (6):
                                    Application.LoadLevel("Credits");
                                    break;
                                case (7):
                                    this.BindControls();
                                    MasterAudio.PlaySound("menu_apply");
                                    break;
                                case (8):
                                    this.ApplySettings();
                                    MasterAudio.PlaySound("menu_apply");
                                    break;
                            }

                        }
                    }
                }
            }

            // Both flags are reset every frame, so a false set above blocks input only for the
            // rest of the current frame.
            bCanHorizontal = true;
            bCanVertical = true;
            // Keeps the highlight in step with button navigation. Changes made through
            // ChangeSelection already update oldMenuIndex, so this block does not run again for
            // them.
            if (oldMenuIndex != menuIndex)
            {
                MasterAudio.PlaySound("menu_move");
                MenuOptions[menuIndex].ShowHighlight(true);
                MenuOptions[oldMenuIndex].ShowHighlight(false);
                oldMenuIndex = menuIndex;
            }
        }
	}
}
