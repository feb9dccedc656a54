/*
 * Runs the host-game setup menu, whose rows are 0 game name, 1 theme, 2 stage, 3 password on/off,
 * 4 password text and 5 the host button. Start leaves any Steam lobby still held, creates a
 * NetworkHost from a prefab and fills the localized theme and stage names. Each frame, Update
 * either moves the row cursor or, while a row 1-3 choice is active, cycles that row's value with
 * left/right. Select opens text editing on rows 0 and 4, or hosts on row 5. ChangeSelection and
 * ConfirmSelection offer the same moves, by row index or by a "plus"/"minus" key. HostGame checks
 * the name and password before passing every setting to NetworkHost.HostServer.
 */
using System;
using ManagedSteam;
using ManagedSteam.SteamTypes;
using UnityEngine;

public class HostGameWizard : MonoBehaviour
{
	/// <summary>
	/// Current row, 0 to 5; keyboard navigation skips row 4 while the password is off.
	/// </summary>
	private int menuIndex;

	/// <summary>
	/// Row whose highlight was last drawn; Update compares it with menuIndex so the highlight moves
	/// once per change.
	/// </summary>
	private int oldMenuIndex;

	private Steam steamSDK;

	public int themeIndex;

	public int stageIndex;

	/// <summary>
	/// The menu never changes this field or reservedSlots; HostGame passes both through as set on
	/// the component.
	/// </summary>
	public int difficultyIndex;

	/// <summary>
	/// Held as an int and cast back to LobbyType when hosting.
	/// </summary>
	public int lobbyType;

	public int reservedSlots;

	public tk2dTextMesh _themeLabel;

	public tk2dTextMesh _stageLabel;

	public tk2dTextMesh _difficultyLabel;

	public tk2dTextMesh _lobbyTypeLabel;

	public tk2dTextMesh _reservedLabel;

	public tk2dTextMesh _errorLabel;

	public tk2dTextMesh _pwLabelHeader;

	public tk2dTextMesh _passwordLabel;

	public NameChanger _pwLabelInput;

	/// <summary>
	/// Cleared after a left/right change so the same frame cannot also move the cursor. Both flags
	/// start false, so the first Update reads no navigation.
	/// </summary>
	private bool bCanVertical;

	private bool bCanHorizontal;

	public Transform _menuSelector;

	public tk2dSprite _menuSelectorSprite;

	public LobbyDisplayPrompt JoinStatusLabel;

	public float baseY;

	public float spacingY;

	public string[] themeChoices;

	public string[] stageChoices;

	public string[] difficultyChoices;

	/// <summary>
	/// Rows are themes and columns are stages; column 0 holds the theme name itself, so stage 0
	/// shows the same text as the theme.
	/// </summary>
	private string[,] _levelNames;

	/// <summary>
	/// Set false in the frame a choice is closed with Select, so CheckSelection later in that frame
	/// does not reopen it from the same press.
	/// </summary>
	private bool bCanSelect;

	public MouseUI[] MenuOptions;

	/// <summary>
	/// True while row 1, 2 or 3 takes left/right input; the cursor cannot move until Select closes
	/// the choice.
	/// </summary>
	private bool bChoiceActive;

	private NetworkHost hostOwner;

	/// <summary>
	/// 0 or 1, flipped with XOR; 1 makes row 4 reachable and requires a password when hosting.
	/// </summary>
	private int passwordFlag;

	public NameChanger _gameName;

	private string YES_TEXT;

	private string NO_TEXT;

	private void Start()
	{
		this.lobbyType = (int)LobbyType.Public;
		this.steamSDK = Steam.Instance;
		// The NetworkHost copy made here is the object HostGame later calls HostServer on.
		this.hostOwner = (NetworkHost)UnityEngine.Object.Instantiate(Resources.Load("Network/NetworkHost", typeof(NetworkHost)));
		// A lobby kept from an earlier session is left first, so hosting begins with no lobby
		// membership.
		if (CentralHQ.SteamActiveLobby != SteamID.Invalid)
		{
			this.steamSDK.Matchmaking.LeaveLobby(CentralHQ.SteamActiveLobby);
			CentralHQ.SteamActiveLobby = SteamID.Invalid;
		}
		// Five themes with four entries each; each theme name is stored both in themeChoices and
		// in column 0 of its row.
		this._levelNames = new string[5, 4];
		this.themeChoices = new string[5];
		string themeName = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1300);
		this.themeChoices[0] = themeName;
		this._levelNames[0, 0] = themeName;
		this._levelNames[0, 1] = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1310);
		this._levelNames[0, 2] = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1320);
		this._levelNames[0, 3] = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1330);
		themeName = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1360);
		this.themeChoices[1] = themeName;
		this._levelNames[1, 0] = themeName;
		this._levelNames[1, 1] = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1370);
		this._levelNames[1, 2] = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1380);
		this._levelNames[1, 3] = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1390);
		themeName = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1400);
		this.themeChoices[2] = themeName;
		this._levelNames[2, 0] = themeName;
		this._levelNames[2, 1] = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1410);
		this._levelNames[2, 2] = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1420);
		this._levelNames[2, 3] = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1430);
		themeName = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1440);
		this.themeChoices[3] = themeName;
		this._levelNames[3, 0] = themeName;
		this._levelNames[3, 1] = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1450);
		this._levelNames[3, 2] = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1460);
		this._levelNames[3, 3] = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1470);
		themeName = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1480);
		this.themeChoices[4] = themeName;
		this._levelNames[4, 0] = themeName;
		this._levelNames[4, 1] = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1490);
		this._levelNames[4, 2] = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1500);
		this._levelNames[4, 3] = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1510);
		// Labels start from the indices set on the component, which must lie within 0-4 and 0-3
		// for these lookups.
		this._themeLabel.text = this.themeChoices[this.themeIndex];
		this._stageLabel.text = this._levelNames[this.themeIndex, this.stageIndex];
		this.YES_TEXT = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 580);
		this.NO_TEXT = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 600);
		// passwordFlag is still 0 here, so the label starts as NO_TEXT.
		this._passwordLabel.text = (this.passwordFlag == 1 ? this.YES_TEXT : this.NO_TEXT);
	}

	/// <summary>
	/// Moves arrows from the old row to the new one and clears the old highlight; setting
	/// oldMenuIndex here keeps Update from repeating the move.
	/// </summary>
	private void ChangeSelection(int index)
	{
		if (this.menuIndex != index)
		{
			this.menuIndex = index;
			this.MenuOptions[this.oldMenuIndex].ShowArrows(false);
			this.MenuOptions[this.menuIndex].ShowArrows(true);
			this.MenuOptions[this.oldMenuIndex].ShowHighlight(false);
			this.oldMenuIndex = index;
			MasterAudio.PlaySound("menu_move");
		}
	}

	/// <summary>
	/// Steps the current row's value by direction (+1 or -1) with wraparound; rows other than 1, 2
	/// and 3 are ignored.
	/// </summary>
	private void ChangeOption(int direction)
	{
		switch (this.menuIndex)
		{
		case 1:
			this.themeIndex += direction;
			// C# % keeps the sign, so 0 - 1 gives -1, which is mapped to the last choice; with 5
			// themes, 4 + 1 gives 5 % 5 = 0.
			this.themeIndex %= this.themeChoices.Length;
			if (this.themeIndex == -1)
			{
				this.themeIndex = this.themeChoices.Length - 1;
			}
			this._themeLabel.text = this.themeChoices[this.themeIndex];
			// The stage label depends on both indices, so a theme change refreshes it too.
			this._stageLabel.text = this._levelNames[this.themeIndex, this.stageIndex];
			MasterAudio.PlaySound("menu_move");
			break;
		case 2:
			this.stageIndex += direction;
			this.stageIndex %= this.stageChoices.Length;
			if (this.stageIndex == -1)
			{
				this.stageIndex = this.stageChoices.Length - 1;
			}
			this._stageLabel.text = this._levelNames[this.themeIndex, this.stageIndex];
			MasterAudio.PlaySound("menu_move");
			break;
		case 3:
			this.passwordFlag ^= 1;
			this._passwordLabel.text = (this.passwordFlag == 1 ? this.YES_TEXT : this.NO_TEXT);
			// The password header and input are shown only while the flag is 1.
			this._pwLabelHeader.gameObject.SetActive(this.passwordFlag == 1);
			this._pwLabelInput.gameObject.SetActive(this.passwordFlag == 1);
			MasterAudio.PlaySound("menu_move");
			break;
		}
	}

	private void DisplayError(string error)
	{
		// Cancelling a pending HideError first restarts the 2.5 second timer, so a later error
		// stays visible for its full time.
		base.CancelInvoke("HideError");
		this._errorLabel.renderer.enabled = true;
		this._errorLabel.text = error;
		base.Invoke("HideError", 2.5f);
	}

	private void OnDestroy()
	{
		// Stops a pending HideError from running after the object is gone.
		base.CancelInvoke("HideError");
	}

	private void HideError()
	{
		this._errorLabel.renderer.enabled = false;
	}

	/// <summary>
	/// A "plus" or "minus" key steps the current row; on row 5 any key hosts the game.
	/// </summary>
	private void ConfirmSelection(string key)
	{
		if (key == "plus")
		{
			this.ChangeOption(1);
		}
		else if (key == "minus")
		{
			this.ChangeOption(-1);
		}
		if (this.menuIndex == 5)
		{
			this.ActivateChoice();
		}
	}

	private void InputFinished()
	{
	}

	private void HostGame()
	{
		// Trims the name in place, then collects every failing check into one message so both
		// problems can show at once.
		this._gameName.currentGameName = this._gameName.currentGameName.Trim();
		bool bHasError = false;
		string errorText = string.Empty;
		if (this._gameName.currentGameName.Length == 0)
		{
			bHasError = true;
			// The newline keeps a following password error on its own line.
			errorText = errorText + GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1600) + "\n";
		}
		if (this.passwordFlag == 1 && this._pwLabelInput.currentGameName.Length == 0)
		{
			bHasError = true;
			errorText += "Error: Password enabled, but no password has been set";
		}
		if (bHasError)
		{
			MasterAudio.PlaySound("menu_cancel");
			this.DisplayError(errorText);
		}
		else
		{
			MasterAudio.PlaySound("menu_confirm");
			// The password text is passed even when passwordFlag is 0, alongside the bool made
			// from the flag.
			this.hostOwner.HostServer(this._gameName.currentGameName, this.themeIndex, this.stageIndex, this.difficultyIndex, (LobbyType)this.lobbyType, this.reservedSlots, this.passwordFlag == 1, this._pwLabelInput.currentGameName);
		}
	}

	private void CheckSelection()
	{
		if (CentralHQ.SystemInput.GetButtonDown("SelectOption") && this.bCanSelect)
		{
			this.ActivateChoice();
		}
	}

	/// <summary>
	/// Rows 0 and 4 start text editing and register this object as the editor's callback; rows 1-3
	/// enter left/right mode; row 5 hosts.
	/// </summary>
	private void ActivateChoice()
	{
		if (this.menuIndex >= 0 && this.menuIndex <= 4)
		{
			MasterAudio.PlaySound("menu_apply");
			if (this.menuIndex == 0)
			{
				this._gameName.StartEditing();
				this._gameName.callback = base.gameObject;
			}
			else if (this.menuIndex == 4)
			{
				this._pwLabelInput.StartEditing();
				this._pwLabelInput.callback = base.gameObject;
			}
			else
			{
				this.bChoiceActive = true;
			}
			this.MenuOptions[this.menuIndex].ShowArrows(true);
			this.MenuOptions[this.menuIndex].ShowHighlight(true);
		}
		else if (this.menuIndex == 5)
		{
			this.HostGame();
		}
	}

	private void Update()
	{
		// Re-armed every frame and cleared below only when Select closes a choice.
		this.bCanSelect = true;
		// While a text field is being edited, all menu input is ignored.
		if (CentralHQ.EditingTextField)
		{
			return;
		}
		if (this.bCanHorizontal && this.bChoiceActive)
		{
			if (CentralHQ.SystemInput.GetButtonDown("NavRight"))
			{
				this.ChangeOption(1);
				this.bCanVertical = false;
			}
			else if (CentralHQ.SystemInput.GetButtonDown("NavLeft"))
			{
				this.ChangeOption(-1);
				this.bCanVertical = false;
			}
			if (CentralHQ.SystemInput.GetButtonDown("SelectOption"))
			{
				this.bChoiceActive = false;
				this.bCanSelect = false;
				MasterAudio.PlaySound("menu_apply");
				this.MenuOptions[this.menuIndex].ShowArrows(false);
				this.MenuOptions[this.menuIndex].ShowHighlight(true);
			}
		}
		if (this.bCanVertical && !this.bChoiceActive)
		{
			if (InputManager.MenuAction(EMenuAction.Back))
			{
				MasterAudio.PlaySound("menu_cancel");
				Application.LoadLevel("NetworkEntryPoint");
				return;
			}
			if (CentralHQ.SystemInput.GetButtonDown("NavDown"))
			{
				this.menuIndex++;
				// With the password off, row 4 is skipped: from 3, down goes to 5, and from 5,
				// down gives 6 % 6 = 0.
				if (this.menuIndex == 4 && this.passwordFlag == 0)
				{
					this.menuIndex++;
				}
				this.menuIndex %= 6;
			}
			else if (CentralHQ.SystemInput.GetButtonDown("NavUp"))
			{
				this.menuIndex--;
				// Skipping row 4 upward: from 5, up goes to 3; from 0, up gives -1, which wraps to
				// 5.
				if (this.menuIndex == 4 && this.passwordFlag == 0)
				{
					this.menuIndex--;
				}
				if (this.menuIndex < 0)
				{
					this.menuIndex = 5;
				}
			}
			this.CheckSelection();
		}
		// Both flags return to true, so clearing them only affects the rest of the frame.
		this.bCanHorizontal = true;
		this.bCanVertical = true;
		// Moves the highlight to the new row once, whatever moved the cursor.
		if (this.oldMenuIndex != this.menuIndex)
		{
			this.MenuOptions[this.menuIndex].ShowHighlight(true);
			this.MenuOptions[this.oldMenuIndex].ShowHighlight(false);
			this.oldMenuIndex = this.menuIndex;
			MasterAudio.PlaySound("menu_move");
		}
	}
}
