/*
 * Holds localised text for four languages loaded from Resources and returns strings by category
 * and integer key for the active language. The constructor picks the starting language from Steam
 * when Steam is enabled, otherwise English. It then loads every language's text assets, so all
 * four are in memory whatever language is active.
 */
using System.Collections.Generic;
using UnityEngine;
using ManagedSteam;

public class LanguageManager
{
    private Steam steamSDK;
    /// <summary>
    /// Starts at the enum's default value and stays there if the Steam language string matches none
    /// of the handled names.
    /// </summary>
    private ELanguage _activeLanguage;
    private Dictionary<ELanguage, LanguageData> _languages;

    public LanguageManager()
    {
        steamSDK = Steam.Instance;
        BuildDatabase();
    }

    /// <summary>
    /// The active language.
    /// </summary>
    public ELanguage ActiveLanguage
    {
        get { return _activeLanguage; }
        set { _activeLanguage = value; }
    }

    private void BuildDatabase()
    {
        string s;

        if (GameSettings.SteamEnabled)
        {
            s = steamSDK.Apps.GetCurrentGameLanguage();
        }
        else
        {
            s = "english";
        }


        string sup = GameSettings.SteamEnabled ? steamSDK.Apps.GetAvailableGameLanguages() : string.Empty;

        // Only the four lowercase names below select a language; any other string leaves
        // _activeLanguage unchanged.
        switch (s)
        {
            case "english":
                SetLanguage(ELanguage.English);
                break;
            case "french":
                SetLanguage(ELanguage.French);
                break;
            case "german":
                SetLanguage(ELanguage.German);
                break;
            case "russian":
                SetLanguage(ELanguage.Russian);
                break;
        }

        _languages = new Dictionary<ELanguage, LanguageData>();

        LoadLanguage(ELanguage.English);
        LoadLanguage(ELanguage.French);
        LoadLanguage(ELanguage.German);
        LoadLanguage(ELanguage.Russian);
    }

    /// <summary>
    /// Cycles to the next language, wrapping from Russian to English; the + 1 step needs the enum
    /// values to run consecutively from English to Russian.
    /// </summary>
    public void NextLanguage()
    {
        if(_activeLanguage == ELanguage.Russian)
        {
            _activeLanguage = ELanguage.English;
        }
        else
        {
            _activeLanguage = _activeLanguage + 1;
        }
    }

    public void SetLanguage(ELanguage language)
    {
        _activeLanguage = language;
    }

    /// <summary>
    /// Retrieves the language for the specified key.
    /// </summary>
    /// <param name="key">The required key..</param>
    public string GetLanguageForKey(int key)
    {
        // Always reads the Menu table of the active language.
        return _languages[_activeLanguage].Menu[key];
    }

    /// <summary>
    /// Retrieves the language for the specified key.
    /// </summary>
    /// <param name="cat">The category the key exists in.</param>
    /// <param name="key">The required key..</param>
    public string GetLanguageForKey(ELanguageCategory cat, int key)
    {
        switch (cat)
        {
            case ELanguageCategory.Achievements:
                return _languages[_activeLanguage].Achievements[key];

            case ELanguageCategory.Menu:
                return _languages[_activeLanguage].Menu[key];

            case ELanguageCategory.Story:
                return _languages[_activeLanguage].Story[key];

            case ELanguageCategory.Credits:
                return _languages[_activeLanguage].Credits[key];

        }

        // Returned only for a category other than the four handled.
        return "Invalid";
    }

    private void LoadLanguage(ELanguage language)
    {
        // Each language's text lives under LanguageSupport/ followed by the enum name, for example
        // LanguageSupport/French.
        string resString = "LanguageSupport/" + language.ToString();

        LanguageData data = new LanguageData(language);

        TextAsset[] loadedAssets = Resources.LoadAll<TextAsset>(resString);

        for (int i = 0; i < loadedAssets.Length; i++)
        {

            // Assets are matched by name, so files other than Achievements, Menu, Credits and
            // Story are ignored, and a missing one is simply not loaded.
            switch (loadedAssets[i].name)
            {
                case "Achievements":
                    data.LoadAchievements(loadedAssets[i]);
                    break;

                case "Menu":
                    data.LoadMenu(loadedAssets[i]);
                    break;

                case "Credits":
                    data.LoadCredits(loadedAssets[i]);
                    break;

                case "Story":
                    data.LoadStory(loadedAssets[i]);
                    break;
            }

        }

        // Dictionary.Add throws if the same language is loaded twice.
        _languages.Add(language, data);

    }

}
