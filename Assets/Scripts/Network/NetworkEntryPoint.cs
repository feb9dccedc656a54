/*
 * Runs the network entry menu: row 0 loads the host scene, row 1 the game search scene and row 2
 * the main menu. Start removes any NetworkHQ left from an earlier session. Keyboard input and the
 * ChangeSelection/ConfirmSelection pair drive the same row index. Update moves the highlight once
 * whenever that index changes.
 */
using System;
using ManagedSteam;
using UnityEngine;

public class NetworkEntryPoint : MonoBehaviour
{
	private int menuIndex;

	private int oldMenuIndex;

	/// <summary>
	/// False for the first frame, so navigation starts on the next Update.
	/// </summary>
	private bool bCanChangeSelection;

	public Transform menuMarkerObj;

	public float baseY;

	public float spacingY;

	public MouseUI[] MenuOptions;

	private void Start()
	{
		if (NetworkHQ.instance != null)
		{
			// Removes the existing instance, then any GameObject still named NetworkHQ, so a
			// network session begins fresh.
			UnityEngine.Object.DestroyImmediate(NetworkHQ.instance);
		}
		if (GameObject.Find("NetworkHQ") != null)
		{
			UnityEngine.Object.DestroyImmediate(GameObject.Find("NetworkHQ"));
		}
		this.oldMenuIndex = 0;
		this.MenuOptions[0].ShowHighlight(true);
	}

	private void ChangeSelection(int index)
	{
		if (index != this.menuIndex)
		{
			this.menuIndex = index;
			this.MenuOptions[this.menuIndex].ShowHighlight(true);
			this.MenuOptions[this.oldMenuIndex].ShowHighlight(false);
			MasterAudio.PlaySound("menu_move");
			this.oldMenuIndex = this.menuIndex;
		}
	}

	private void ConfirmSelection()
	{
		// Ignored while a scene is loading, so repeated presses do not start a second load.
		if (!Application.isLoadingLevel)
		{
			this.Cleanup();
			switch (this.menuIndex)
			{
			case 0:
				this.LoadHostMenu();
				break;
			case 1:
				this.LoadClientMenu();
				break;
			case 2:
				MasterAudio.PlaySound("menu_cancel");
				this.LoadMainMenu();
				break;
			}
		}
	}

	private void Update()
	{
		if (this.bCanChangeSelection)
		{
			if (CentralHQ.SystemInput.GetButtonDown("NavDown"))
			{
				// Keyboard movement stops at rows 0 and 1: NavDown at 1 stays at 1, and NavUp at 0
				// stays at 0.
				if (this.menuIndex < 1)
				{
					this.menuIndex++;
				}
				this.menuIndex %= 2;
			}
			else if (CentralHQ.SystemInput.GetButtonDown("NavUp"))
			{
				if (this.menuIndex > 0)
				{
					this.menuIndex--;
				}
				if (this.menuIndex == -1)
				{
					this.menuIndex = 1;
				}
			}
		}
		// Back loads the main menu whatever row is selected.
		if (InputManager.MenuAction(EMenuAction.Back))
		{
			this.LoadMainMenu();
		}
		this.bCanChangeSelection = true;
		if (this.oldMenuIndex != this.menuIndex)
		{
			this.MenuOptions[this.menuIndex].ShowHighlight(true);
			this.MenuOptions[this.oldMenuIndex].ShowHighlight(false);
			this.oldMenuIndex = this.menuIndex;
			MasterAudio.PlaySound("menu_move");
		}
		if (CentralHQ.SystemInput.GetButtonDown("SelectOption") && !Application.isLoadingLevel)
		{
			this.Cleanup();
			switch (this.menuIndex)
			{
			case 0:
				MasterAudio.PlaySound("menu_confirm");
				this.LoadHostMenu();
				break;
			case 1:
				MasterAudio.PlaySound("menu_confirm");
				this.LoadClientMenu();
				break;
			case 2:
				this.LoadMainMenu();
				break;
			}
		}
	}

	private void Cleanup()
	{
	}

	private void LoadHostMenu()
	{
		Debug.LogError("Loading host level");
		Application.LoadLevel("NetworkHostGame");
	}

	private void LoadClientMenu()
	{
		Debug.LogError("Loading Join Menu");
		Application.LoadLevel("NetworkSearchGame");
	}

	private void LoadMainMenu()
	{
		Debug.LogError("Back to main menu");
		Application.LoadLevel("MainMenu");
	}
}
