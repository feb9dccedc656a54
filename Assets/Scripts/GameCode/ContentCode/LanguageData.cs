/*
 * Turns CSV text assets into integer-keyed string tables, one for each category: achievements,
 * menu, story and credits. Each Load method runs its asset through the shared LoadCollection
 * parser and replaces that category's table. A table stays null until its Load method has been
 * called.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Helper class, breaks the game's language strings into Resource loadable objects
/// </summary>
public class LanguageData
{
    public LanguageData(ELanguage language)
    {
		Language = language;
    }

	ELanguage Language;

    public Dictionary<int, string> Achievements
    {
        get;
        private set;
    }

    public Dictionary<int, string> Menu
    {
        get;
        private set;
    }

    public Dictionary<int, string> Story
    {
        get;
        private set;
    }
    public Dictionary<int, string> Credits
    {
        get;
        private set;
    }

    /// <summary>
    /// Loads and reads a CSV file for correct full string.
    /// </summary>
    private Dictionary<int, string> LoadCollection(TextAsset file)
    {
        // The split is on '\n' alone, so a file with CRLF line endings leaves a trailing carriage
        // return on the last field of each line.
        string[] lines = file.text.Split("\n"[0]);

        var data = new Dictionary<int, string>();

        for (int i = 0; i < lines.Length; i++)
        {
            // Blank lines, lines under four characters and lines with no comma are skipped without
            // an error.
            if (string.IsNullOrEmpty(lines[i]) || lines[i].Length < 4 || lines[i].IndexOf(',') < 0)
            {
                continue;
            }

            var fields = lines[i].Split(',');
            string text = fields[1];
            // Only the first comma separates key from text. For example, "3,Hello, world" splits
            // into three fields and is rejoined as "Hello, world" under key 3.
            if (fields.Length > 2)
            {
                text = string.Empty;
                for (int j = 1; j < fields.Length; j++)
                {
                    text += fields[j] + ((j < fields.Length - 1) ? "," : string.Empty);
                }
            }

            // int.Parse throws on a non-numeric key such as a header row, and Dictionary.Add
            // throws if a key appears twice.
            data.Add(int.Parse(fields[0]), text);
        }

        return data;
    }

    public void LoadAchievements(TextAsset file)
    {
        Achievements = LoadCollection(file);
    }

    public void LoadStory(TextAsset file)
    {
        Story = LoadCollection(file);
    }

    public void LoadCredits(TextAsset file)
    {
        Credits = LoadCollection(file);
    }

    public void LoadMenu(TextAsset file)
    {
        Menu = LoadCollection(file);
    }
}
