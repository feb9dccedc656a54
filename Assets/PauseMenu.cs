/*
 * Runs the in-game pause overlay, which is parented to the game camera. One of the two SetupPause
 * overloads must run first to pick the owning player, the input source and which items are shown.
 * The Steam ID overload marks a network pause, which blocks resuming from this menu, while the
 * PlayerController overload pauses the game. Update then routes input through states checked in
 * priority order: controls view, dropout confirmation, quit confirmation, then the main buttons.
 * ConfirmSelection offers the same actions keyed by name.
 */
using UnityEngine;
using ManagedSteam;



public class PauseMenu : MonoBehaviour
{
	public tk2dTextMesh PauseStatus;
	public PlayerController MenuOwner;
	/// <summary>
	/// False until the first Update finishes, so no button is read on the frame the menu appears.
	/// </summary>
	private bool bAcceptInput;
	public tk2dSprite PauseIcon;
	private int menuIndex;
	private int oldMenuIndex;
	public GameObject QuitObject;
	private bool bConfirmationPrompt;

	public GameObject DropoutMenuItem;
	public GameObject DropoutButtons;
	public GameObject ConfirmPrompt;
	public GameObject MainButtons;
    public GameObject GamePadControls;
    public GameObject KeyboardControls;
    public GameObject ControlsObject;

	private bool bViewingControls;
	private bool bNetworkPause;

	/// <summary>
	/// The Time.time before which ConfirmSelection and closing the controls view are ignored.
	/// </summary>
	private float _canClickTime;

	private tk2dSprite _mySprite;

	private Rewired.Player _playerInput;

	// Use this for initialization
	void Start()
	{
		// Parenting to the camera keeps the overlay in view as the camera moves.
		transform.position = GameDirector.GameCamera.transform.position;
		transform.parent = GameDirector.GameCamera.transform;

	}

    //Entry when System input is used
    public void SetupPause(ManagedSteam.SteamTypes.SteamID instigator)
    {
        bNetworkPause = true;
        _playerInput = CentralHQ.AllPlayerInputs[0];
        _mySprite = GetComponent<tk2dSprite>();
        // The owner is the first non-null local player in the list; in this overload, input comes
        // from player 0.
        MenuOwner = System.Array.Find(GameDirector.PlayerList, p => p != null && p.IsLocalPlayer);
    }

    //Entry point when game locale
    public void SetupPause(PlayerController instigator)
    {
        MenuOwner = instigator;
        GameDirector.GamePaused = true;
        _mySprite = GetComponent<tk2dSprite>();
        _playerInput = CentralHQ.AllPlayerInputs[instigator.ActiveIndex];

        if (CentralHQ.IsOnlineGame)
		{
			// An online pause shows the local Steam persona name and hides the dropout item.
			PauseStatus.text = ManagedSteam.Steam.Instance.Friends.GetPersonaName() + "\nPaused the game";
            DropoutMenuItem.SetActive(false);

        }
        else
        {
            // Offline, the icon follows the owner's slot; for example, ActiveIndex 0 gives sprite
            // "P1". Dropout is offered only when more than one PlayerController exists.
            PauseIcon.SetSprite("P" + (MenuOwner.ActiveIndex + 1));


			int playerCount = FindObjectsOfType(typeof(PlayerController)).Length;

			Debug.Log(playerCount + " players found");

            if (!CentralHQ.IsOnlineGame && FindObjectsOfType(typeof(PlayerController)).Length > 1)
                DropoutMenuItem.SetActive(true);
            else
                DropoutMenuItem.SetActive(false);
        }
    }

    //Colours the background overlay
    void SetSprite(string sprite)
    {
        _mySprite.SetSprite("8_1_TF_PauseMenu_" + sprite);
    }

    //Confirm QUIT prompt
    void ShowQuitPrompt()
    {
        MainButtons.SetActive(false);
        QuitObject.SetActive(true);
        SetSprite("overlay_2");
    }

    void QuitFromPause()
    {
        GameDirector.instance.QuitFromPauseMenu();
    }

    #region SelectionInputMethod
    void ConfirmSelection(string key)
    {
        // Ignores selections until _canClickTime, which ViewControls sets half a second ahead.
        if (_canClickTime > Time.time)
        {
            return;
        }

        switch (key)
        {
            case "ConfirmQuitGame":
                QuitFromPause();
                break;

            case "QuitGame":
                ShowQuitPrompt();
                break;

            case "ResumeGame":
                // In an online game only the host can resume; offline anyone can.
                if ((CentralHQ.IsOnlineGame && NetworkHQ.IsHost) || !CentralHQ.IsOnlineGame)
                {
                    GameDirector.instance.ResumeGame(false);
                }
                break;

            case "ConfirmDropout":
                GameDirector.instance.RemoveLocalPlayer(MenuOwner);
                GameDirector.instance.ResumeGame(false);
                break;

            case "CancelQuit":
                ReturnToMain();
                break;

            case "ViewControls":
                ViewControls(true);
                break;

            case "StartDropout":
                ShowDropout();
                break;
        }
    }

    void ViewControls(bool bKeyboard)
    {
        // Gives the panel half a second before Select can close it.
        _canClickTime = Time.time + 0.5f; 
        ControlsObject.SetActive(true);
        if (bKeyboard)
        {
            KeyboardControls.SetActive(true);
            GamePadControls.SetActive(false);
        }
        else
        {
            GamePadControls.SetActive(true);
            KeyboardControls.SetActive(false);
        }

        bViewingControls = true;
    }

    void ReturnToMain()
    {
        DropoutButtons.SetActive(false);
        QuitObject.SetActive(false);
        MainButtons.SetActive(true);
        SetSprite("overlay_1");
        bViewingControls = false;

    }

    void ShowDropout()
    {
        bConfirmationPrompt = true;
        DropoutButtons.SetActive(true);
        MainButtons.SetActive(false);
        SetSprite("overlay_2");
    }

    #endregion

    void Update()
    {


        if (bViewingControls)
        { 
            if (Time.time > _canClickTime)
            {
                if (CentralHQ.SystemInput.GetButtonDown("SelectOption") || _playerInput.GetButtonDown("SelectOption"))
                {
                    ControlsObject.SetActive(false);
                    bViewingControls = false;
                    // Holds off ConfirmSelection for a quarter second after the panel closes.
                    _canClickTime = Time.time + 0.25f;
                }
            }
            return;
        }


        if (bAcceptInput)
        {
            // The dropout prompt takes Select to remove the owner and resume, or cancel to go back
            // to the main buttons.
            if (bConfirmationPrompt)
            {
                if (_playerInput.GetButtonDown("SelectOption"))
                {
                    GameDirector.instance.RemoveLocalPlayer(MenuOwner);
                    GameDirector.instance.ResumeGame(false);
                }

                if (_playerInput.GetButtonDown("GoBackCancel"))
                {
                    bConfirmationPrompt = false;
                    MainButtons.SetActive(true);
                    DropoutButtons.SetActive(false);
                    SetSprite("overlay_1");
                }
            }
            else
            {


                // While the quit prompt is up, only quit-confirm and cancel are read; the return
                // skips the main-button checks.
                if (QuitObject.activeInHierarchy)
                {
                    if (_playerInput.GetButtonDown("PauseQuitConfirm"))
                    {
                        QuitFromPause();
                    }
                    
                    if (_playerInput.GetButtonDown("GoBackCancel"))
                    {
                        ReturnToMain();
                    }

                    return;

                }

                // A network pause cannot be resumed here with Select or Pause.
                if ((_playerInput.GetButtonDown("SelectOption") || _playerInput.GetButtonDown("Pause")) && !bNetworkPause)
                {
                    GameDirector.instance.ResumeGame(false);
                    return;
                }

                if (_playerInput.GetButtonDown("GoBackCancel"))
                {
                    ShowQuitPrompt();

                }


                if (_playerInput.GetButtonDown("PauseViewControlsGamepad"))
                {
                    ViewControls(false);
                    return;
                }

                // The keyboard view opens on the H key, read directly rather than through Rewired.
                if (Input.GetKeyDown(KeyCode.H))
                {
                    ViewControls(true);
                    return;
                }


                // This button reaches dropout only when the dropout item is shown, which
                // SetupPause limits to offline games with several players.
                if (DropoutMenuItem.activeInHierarchy)
                {
                    if (_playerInput.GetButtonDown("RefreshLobbies"))
                    {
                        ShowDropout();
                    }
                }
           
            }
        }

        bAcceptInput = true;

    }

}
