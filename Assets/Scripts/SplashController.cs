/*
 * Runs the title splash. One frame after start it plays the title music and begins a loop that
 * replays the logo sheen every 6 to 10 seconds. From then on, once GameSettings.CanProceed is set,
 * Update waits for a key press to leave. A pending startup game invite sends the player to
 * NetworkSearchGame instead of MainMenu, and it leaves at once unless the attract screen is
 * showing.
 */
using UnityEngine;
using System.Collections;
using Rewired;

public class SplashController : MonoBehaviour
{
    public TFLabel label;
    public tk2dSprite _mainBG;
    public tk2dSpriteAnimator _logoSheen;

    //Stages: 0 - Rev            
    private int introStage = 0;

    //Early access notification, default off
    public GameObject _earlyAccessDescription;

    public GameObject _devSplashScreen;
    public GameObject IdentObject;

    public tk2dTextMesh _releaseTimer;
    public int nextMonth = 0;
    public int nextDay = 0;

    public static bool montyPythonMode = false;
    private bool _logoStarted = false;

    private float canClickTime; //Catch multi-click in Workshop Attract

    private float timer = 2f;
    private float montyTimer = 0.25f;

    IEnumerator Start()
    {
        // Waiting one frame also holds back _logoStarted, so Update ignores input and invites
        // during the first frame.
        yield return null;

        StartCoroutine(LogoSheen());
    }

    IEnumerator LogoSheen()
    {
        MasterAudio.TriggerPlaylistClip("_TangoMusicPlaylistController", "title_music");
        _logoStarted = true;

        while (true)
        {            
            yield return new WaitForSeconds(Random.Range(6f, 10f));
            _logoSheen.Play();
        }
    }

    void LoadMainMenu()
    {
        if (GameSettings.StartupGameInvite)
        {
            LoadScene("NetworkSearchGame");
        }
        else
        {
            LoadScene("MainMenu");
        }
    }

    void LoadScene(string scene)
    {
        if (!Application.isLoadingLevel)
        {
            Application.LoadLevel(scene);
        }
    }

    Color RandomColour()
    {
        Color result = new Color(0, 0, 0, 1);
        result.r = Random.Range(0f, 1f);
        result.g = Random.Range(0f, 1f);
        result.b = Random.Range(0f, 1f);

        return result;
    }


    private void Update()
    {
        if (GameSettings.CanProceed && _logoStarted)
        {
            if (CentralHQ.hqInstance.bShowingAttract)
            {
                // While the attract screen shows, the click time is pushed half a second ahead on
                // every frame. Input only counts once the screen has been hidden for 0.5 seconds:
                // if it is hidden at 10.0, keys count after 10.5.
                canClickTime = Time.realtimeSinceStartup + 0.5f;
            }
            else
            {
                if (GameSettings.StartupGameInvite)
                {
                    LoadMainMenu();
                    return;
                }
            }

            if (Time.realtimeSinceStartup > canClickTime && Input.anyKeyDown && !Application.isLoadingLevel)
            {
                LoadMainMenu();
            }
        }
    }


}
