/*
 * Reads changelog.log from the data folder once at start, then draws its whole text on every GUI
 * pass in a scrollable box on the right of the screen, unless GameSettings.HideGUI is set.
 */
using UnityEngine;
using System.IO;

public class ChangelogViewer : MonoBehaviour 
{
    private string logOutput = string.Empty;
    private Vector2 scrollPos = new Vector2(0, 0);

    private float curHeight = 0f;

    private GUIStyle boxStyle;

    void Start()
    {
        logOutput = File.ReadAllText(Application.dataPath + "/changelog.log");
        // The content height is estimated at 8 pixels per line, so 50 lines gives 400; this
        // stretches the scroll area and the label so that long logs can scroll.
        curHeight = File.ReadAllLines(Application.dataPath + "/changelog.log").Length * 8;
    }

    void Update()
    {
    }

    void OnGUI()
    {
        if (GameSettings.HideGUI)
        {
            return;
        }

        GUI.Box(new Rect(0.65f * Screen.width, 0.4f * Screen.height, 0.3f * Screen.width, 0.4f * Screen.height), string.Empty);
        scrollPos = GUI.BeginScrollView(new Rect(0.65f * Screen.width, 0.4f * Screen.height, 0.3f * Screen.width, 0.4f * Screen.height), scrollPos, new Rect(0.64f * Screen.width, 0.4f * Screen.height, 0.3f * Screen.width, 0.99f * Screen.height + curHeight + 40f));

        GUI.Label(new Rect(0.65f * Screen.width, 0.4f * Screen.height, 0.3f * Screen.width, 0.7f * Screen.height + curHeight + 40f), logOutput + "\n\n\n");
        GUI.EndScrollView();
    }
}
