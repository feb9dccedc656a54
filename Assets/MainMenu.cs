/*
 * Drives the main menu: a vertical list of sprite options moved through with Rewired system input,
 * where the highlighted option shows the active sprite and the others the inactive one. Update
 * handles navigation, selection and a cancel-triggered quit prompt. ConfirmChoice maps the
 * highlighted index to a scene load through LoadScene, and the online and leaderboard options
 * first pass through IsOnline. Awake resets the online flag and removes any existing network
 * object before Start sets the first highlight, music and input.
 */
using UnityEngine;
using System.Collections;

public class MainMenu : MonoBehaviour
{
	/// <summary>
	/// The highlighted option, an index into MenuOptions; oldMenuIndex holds the previous one so
	/// its sprite can be set back to inactive.
	/// </summary>
	private int menuIndex;
	private int oldMenuIndex;
	private bool bCanChangeSelection;
	public Transform menuMarkerObj;
	public float baseY;
	public float spacingY;
	public tk2dSprite[] MenuOptions;
	public GameObject QuitPrompt;
    public GameObject QuitConfirm;
    public GameObject _offlinePrompt;

	/// <summary>
	/// While true, Update reads only confirm or cancel for the quit prompt.
	/// </summary>
	private bool bQuitting;
	private float[] ly;
	private float[] prevly;
	private Rewired.Player _systemInput;

	// Use this for initialization
	void Start()
	{
        ly = new float[4];
        prevly = new float[4];

        GameSettings.HideGUI = false;

		// Starting at -1 makes the index differ from 0, so ChangeSelection(0) runs its body and
		// highlights the first option.
		menuIndex = -1;
		ChangeSelection(0);

        if (CentralHQ.ActiveBGMusic != "MainMenuTheme")
        {
			MasterAudio.TriggerPlaylistClip("_TangoMusicPlaylistController", "MainMenuTheme");
            MenuOptions[0].SetSprite("2_TF_MainMenu_Splash_active");
            CentralHQ.ActiveBGMusic = "MainMenuTheme";
        }

        CentralHQ.KillAllBGM();

        _systemInput = CentralHQ.SystemInput;

	}

    void Awake()
    {
        CentralHQ.IsOnlineGame = false;

        // Destroys the network instance's object whenever one exists as this menu wakes.
        if (NetworkHQ.instance)
        {
            Destroy(NetworkHQ.instance.gameObject);
        }
    }

	void ChangeSelection(int index)
	{
		if (menuIndex != index)
		{
			menuIndex = index;
			MenuOptions[oldMenuIndex].SetSprite("2_TF_MainMenu_Splash_inactive");
			MenuOptions[menuIndex].SetSprite("2_TF_MainMenu_Splash_active");
			oldMenuIndex = menuIndex;

            MasterAudio.PlaySound("menu_move");
		}
	}

	void ConfirmSelection(string choice)
	{
		ConfirmChoice(0);
	}

    IEnumerator ShowOfflinePrompt()
    {

       _offlinePrompt.SetActive(true);
        yield return new WaitForSeconds(1.5f);
        _offlinePrompt.SetActive(false);



    }

    bool IsOnline()
    {
        if (!GameSettings.instance.CheckInternetConnection())
        {
            // Starts the prompt only if it is not already showing, so repeated presses don't run
            // several coroutines that each hide it.
            if (_offlinePrompt.activeInHierarchy == false)
            {
                StartCoroutine(ShowOfflinePrompt());
            }

            return false;
        }

        return true;

    }


	// Update is called once per frame
	void Update()
	{

        // While the quit confirmation is shown, the menu takes no input.
        if (this.QuitConfirm.activeInHierarchy)
        {
            return;
        }


        if (bQuitting)
        {
            if (_systemInput.GetButtonDown("SelectOption")) //steam ui submit button
            {
                QuitGame();
            }
            else if (_systemInput.GetButtonDown("GoBackCancel"))
            {
                bQuitting = false;
                this.QuitPrompt.SetActive(false);
            }
			return;
		}

        if (Application.isLoadingLevel)
        {
            return;
        }

        //skip to workshop with debug commit
        if (GameSettings.DebugMode && Input.GetKey(KeyCode.B) && Input.GetKeyDown(KeyCode.W))
        {
            LoadScene("Workshop");
            return;
        }

        bool bMove = false;

        // Snapshot taken before navigation; if the index is unchanged afterwards, no sprite or
        // sound changes.
        oldMenuIndex = menuIndex;
		if (_systemInput.GetButtonDown("NavDown"))
		{
			menuIndex++;
			CentralHQ.hqInstance.lastInputTime = Time.time;
            bMove = true;
			// Index 3 is stepped over in both directions: down from 2 goes to 4, and up from 4
			// goes to 2. Down from 6 gives 7, which % 7 wraps to 0.
			if (menuIndex == 3)
				menuIndex = 4;

			menuIndex = menuIndex % 7;
		}
        else if (_systemInput.GetButtonDown("NavUp"))
		{
			menuIndex--;
			CentralHQ.hqInstance.lastInputTime = Time.time;
			bMove = true;
			if (menuIndex == 3)
				menuIndex = 2;

			// Up from 0 wraps to the last option, 6.
			if (menuIndex == -1)
				menuIndex = 6;
		}

        if (oldMenuIndex != menuIndex)
        {

            MenuOptions[menuIndex].SetSprite("2_TF_MainMenu_Splash_active");
            MenuOptions[oldMenuIndex].SetSprite("2_TF_MainMenu_Splash_inactive");
            oldMenuIndex = menuIndex;

            MasterAudio.PlaySound("menu_move");

        }

        // The chosen option comes from menuIndex; the 0 passed here is stored as the controller
        // index for auto-join or online play.
        if (_systemInput.GetButtonDown("SelectOption"))
		{
			ConfirmChoice(0);
		}

        if (_systemInput.GetButtonDown("GoBackCancel"))
        {

            // The flag takes effect on the next frame, where the quitting branch at the top of
            // Update handles confirm or cancel.
            bQuitting = true;

            this.QuitPrompt.SetActive(true);
		}
	}


	void ConfirmChoice(int index)
	{
        if (Application.isLoadingLevel)
        {
            return;
        }

        Cleanup();

        MasterAudio.PlaySound("menu_confirm");

		// Options 2 and 5 return without loading when IsOnline reports no connection, leaving the
		// offline prompt on screen.
		switch (menuIndex)
		{
			case 0:
			{
				CentralHQ.AutoJoinIndex = index;
				LoadSinglePlayer();
                break;
			}

			case 1:
			{
				CentralHQ.AutoJoinIndex = index;
				LoadLocalMultiplayer();
				break;
			}

			case 2:
			{
				if (!IsOnline())
				{
					return;
				}

                CentralHQ.OnlineLocalControllerIndex = index;
                LoadOnlineMultiplayer(); 

				break;
			}

			case 3:
			

				if (!Application.isLoadingLevel)
				{
					LoadScene("Workshop");
				}

               	break;
			


			case 4:
				LoadGunStore();
				break;

			case 5:
			{
				if (!IsOnline())
				{
					return;
				}
				GotoLeaderboards();
				break;
			}

			case 6:
				LoadSettings();
				break;

			case 7:

				QuitGame();
				break;

		}
	}

    /// <summary>
    /// Ignores the request while a level is already loading, so a second press cannot start another
    /// load.
    /// </summary>
    void LoadScene(string scene)
    {

        if (!Application.isLoadingLevel)
        {
            Application.LoadLevel(scene);
        }

    }


	void Cleanup()
	{
			
	}

	void LoadGunStore()
	{
        LoadScene("GunShop");
	}

	void GotoLeaderboards()
	{
        LoadScene("Leaderboard");

	}

	void LoadSinglePlayer()
	{
        LoadScene("PlayerSelectOffline");
	}

	void LoadLocalMultiplayer()
	{
        LoadScene("PlayerSelectOffline");
	}

	void LoadOnlineMultiplayer()
	{
        // Starts the online check before the network entry scene loads.
        GameSettings.instance.StartOnlineCheck();

        LoadScene("NetworkEntryPoint");

	}

	void LoadSettings()
	{
        LoadScene("GameSettings");
	}

	void QuitGame()
	{
        QuitPrompt.SetActive(false);
        // Showing QuitConfirm makes Update ignore all further input while the application exits.
        QuitConfirm.SetActive(true);
		bQuitting = true;
		Application.Quit();
	}
}
