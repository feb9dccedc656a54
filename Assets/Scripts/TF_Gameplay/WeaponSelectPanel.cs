/*
 * Runs one player's weapon pick on the weapon select screen. EnableWeaponPanel builds lists of the
 * purchased store items, with thrown items kept apart from the rest, then loads the player's last
 * raw picks and shows the panel. Update then steps the player through weapon A, weapon B and a
 * thrown item, one confirm at a time, and cancel steps back. A, B and T hold positions in those
 * lists, not item ids; the WeaponA, WeaponB and WeaponT properties map them to item ids. Locking
 * in, backing out of the lock and closing the panel are all reported to the owning
 * WeaponSelectScreen.
 */
using System;
using System.Collections.Generic;
using Rewired;
using UnityEngine;

public class WeaponSelectPanel : MonoBehaviour 
{
	/// <summary>
	/// Sprite names indexed by store item index; InitPane fills all 25 slots.
	/// </summary>
	private string[] _weaponSpriteNames;
	private int[] _weaponTrueIndexes;
	public GameObject WeaponPanel;
	public tk2dSprite mySprite;
	/// <summary>
	/// Store item indices of the purchased non-thrown items, in store order; _weaponA and _weaponB
	/// are positions in this list.
	/// </summary>
	public List<int> _weaponChoices;
	/// <summary>
	/// Store item indices of the purchased Grenade, Molotov, GhostTrap and SludgeGrenade items;
	/// _weaponT is a position in this list.
	/// </summary>
	public List<int> _thrownChoices;
	public GameObject _lockedIn;
	public tk2dSprite WeaponSelectionSprite;
	public GameObject _wAArrow;
	public GameObject _wBArrow;
	public GameObject _wThrownArrow;
	
	public int _weaponA;
	public int _weaponB;
	public int _weaponT;
	/// <summary>
	/// Last seen selection values. Update compares against them so the move sound plays, and the
	/// sprite refreshes, only when a choice has actually changed.
	/// </summary>
	private int _prevWeaponA;
	private int _prevWeaponB;
	private int _prevWeaponT;
	public GameObject StartGameIcons;
	public GameObject ConfirmCharButtons;
	
	public bool IsEnabled
    {
        get
        {
            return bEnabled;
        }
    }

	private WeaponSelectScreen _weaponManager;

    private float prevX;
    /// <summary>
    /// Player slot this panel serves. Slot 0 is treated as the keyboard user, and in an online game
    /// it is the only slot whose properties map through the local choice lists.
    /// </summary>
    private int inputController;
	private bool bLockedIn;
	private bool bKeyboardUser;
    private bool bCanSelect;
    private bool bEnabled;
    private bool _weaponAConfirmed;
    private bool _weaponBConfirmed;
    private bool _weaponTConfirmed;
    private Rewired.Player _systemInput;
    private Rewired.Player _playerInput;
	
	public bool WeaponAConfirmed { get { return _weaponAConfirmed; } }
	public bool WeaponBConfirmed { get { return _weaponBConfirmed; } }
	public bool WeaponTConfirmed { get { return _weaponTConfirmed; } }
	
	/// <summary>
	/// In every other case the list position is mapped to a store item index. For example, with
	/// _weaponChoices [0, 1, 4] and _weaponA 2, this returns 4.
	/// </summary>
	public int WeaponA { get { if (CentralHQ.IsOnlineGame && inputController != 0) return _weaponA; return _weaponChoices[_weaponA]; } }		// after we've synced our selection choices, we should return the manual entry
    public int WeaponARaw { get { return _weaponA; } }
    public int WeaponB { get { if (CentralHQ.IsOnlineGame && inputController != 0) return _weaponB; return _weaponChoices[_weaponB]; } }
    public int WeaponBRaw { get { return _weaponB; } }
    public int WeaponT { get { if (CentralHQ.IsOnlineGame && inputController != 0) return _weaponT; return _thrownChoices[_weaponT]; } }
    public int WeaponTRaw { get { return _weaponT; } }

    /// <summary>
    /// WeaponSelectScreen calls this once for each joined player. InitPane must run first because
    /// it rebuilds the lists and resets the indices, which the saved raw picks below then
    /// overwrite. Those picks must still be valid positions in the rebuilt list, or the sprite
    /// lookup at the end goes out of range.
    /// </summary>
    public void EnableWeaponPanel(int newID, WeaponSelectScreen reference)
    {
		bKeyboardUser = newID == 0;
		inputController = newID;
		InitPane();
        bEnabled = true;

        _systemInput = CentralHQ.SystemInput;
        _playerInput = CentralHQ.AllPlayerInputs[newID];

        mySprite = GetComponent<tk2dSprite>();
        _weaponA = CentralHQ.WeaponRawChoices[newID, 0];
		_weaponB = CentralHQ.WeaponRawChoices[newID, 1];
        _weaponT = 0;
        _weaponManager = reference;
        WeaponPanel.SetActive(true);
		ConfirmCharButtons.SetActive(true);
        WeaponSelectionSprite.SetSprite(_weaponSpriteNames[_weaponChoices[_weaponA]]);
    }
	
	private int FindRawIndex(int input)
	{
		for(int i = 0; i < 14; i++)
		{
			if (_weaponTrueIndexes[i] == input) return i;
		}
		
		return 0;
	}
	
	/// <summary>
	/// Rebuilds the choice lists from GameSettings.StoreItemData, loading the default store data
	/// first when it is missing or holds fewer than two items. Each purchased item goes into
	/// exactly one list, chosen by its store index.
	/// </summary>
	private void InitPane()
	{
		mySprite = GetComponent<tk2dSprite>();
		_weaponSpriteNames = new string[25];
		_weaponSpriteNames[0] = "3_TF_WeaponSelect_AriusA1";
		_weaponSpriteNames[1] = "3_TF_WeaponSelect_Oozy9mm";
		_weaponSpriteNames[2] = "3_TF_WeaponSelect_12Gauge";
		_weaponSpriteNames[3] = "3_TF_WeaponSelect_Grenade";
		_weaponSpriteNames[4] = "3_TF_WeaponSelect_SawnOff";
		_weaponSpriteNames[5] = "3_TF_WeaponSelect_Manuel";
		_weaponSpriteNames[6] = "3_TF_WeaponSelect_MacAndCheese";
		_weaponSpriteNames[7] = "3_TF_WeaponSelect_HongKong83";
		_weaponSpriteNames[8] = "3_TF_WeaponSelect_HongKong84";
		_weaponSpriteNames[9] = "3_TF_WeaponSelect_Oozy8mm";
		_weaponSpriteNames[10] = "3_TF_WeaponSelect_ViperCombatRifle";
		_weaponSpriteNames[11] = "3_TF_WeaponSelect_SteelAuger";
		_weaponSpriteNames[12] = "3_TF_WeaponSelect_Matrix80";
		_weaponSpriteNames[13] = "3_TF_WeaponSelect_Woodstock69";
		_weaponSpriteNames[14] = "3_TF_WeaponSelect_CobraCleaner";
		_weaponSpriteNames[15] = "3_TF_WeaponSelect_Molotov";
		_weaponSpriteNames[16] = "3_TF_WeaponSelect_DrFrosty";
		_weaponSpriteNames[17] = "3_TF_WeaponSelect_Shocker";
		_weaponSpriteNames[18] = "3_TF_WeaponSelect_Burner";
		_weaponSpriteNames[19] = "3_TF_WeaponSelect_Chainsaw";
		_weaponSpriteNames[20] = "3_TF_WeaponSelect_GhostTrap";
		_weaponSpriteNames[21] = "3_TF_WeaponSelect_NeutronNapsack";
		_weaponSpriteNames[22] = "3_TF_WeaponSelect_SludgeGrenade";
		_weaponSpriteNames[23] = "3_TF_WeaponSelect_RocketLauncher";
		_weaponSpriteNames[24] = "3_TF_WeaponSelect_MuzzleTightPuppy";
		
		_thrownChoices = new List<int>();
		_weaponChoices = new List<int>();
		
		if (GameSettings.StoreItemData == null || GameSettings.StoreItemData.Count < 2)
		{
			GameSettings.DefaultStoreData();
		}
		
		for(int i = 0; i < GameSettings.StoreItemData.Count; i++)
		{
			if (GameSettings.StoreItemData[i].Purchased)
			{
				if (i == (int)EWeapons.Grenade || i == (int)EWeapons.Molotov || i == (int)EWeapons.GhostTrap || i == (int)EWeapons.SludgeGrenade ) _thrownChoices.Add(i);
				else _weaponChoices.Add(i);
			}
		}
		
		// Placeholder indices; EnableWeaponPanel replaces A and B right after this returns. B
		// starts at -2 so it can never equal a real list position.
		_weaponA = 0;
		_weaponB = -2;
		_weaponT = 0;
		
		_prevWeaponA = _weaponA;
		_prevWeaponB = _weaponB;
	}
	
	public void EnableStart()
	{
	}
	
	public void DisableStart()
	{
	}
	
	/// <summary>
	/// Moves changeIndex one step around choices on a NavRight or NavLeft press. It wraps at both
	/// ends and steps past counterIndex, so the two weapon slots never hold the same entry. Example
	/// with four choices and counterIndex 3: from 2, right gives 3, skips to 4 and wraps to 0. From
	/// 0, left wraps to 3, which is taken, so it lands on 2.
	/// </summary>
	private void ChangeWeapon(ref int changeIndex, ref int counterIndex, ref List<int> choices)
	{
		if (_playerInput.GetButtonDown("NavRight"))
            {
				CentralHQ.hqInstance.lastInputTime = Time.time;
                changeIndex++;
                if (changeIndex == counterIndex) changeIndex++;
                if (changeIndex == choices.Count)
                {
                    changeIndex = 0;
                    
                    if (changeIndex == counterIndex)
                    {
                        changeIndex++;
                    }
                }
            }
            else if (_playerInput.GetButtonDown("NavLeft"))
            {
				CentralHQ.hqInstance.lastInputTime = Time.time;
                changeIndex--;
                if (changeIndex == counterIndex) changeIndex--;
                if (changeIndex == -1)
                {
                    changeIndex = choices.Count - 1;
                    
                    if (changeIndex == counterIndex)
                    {
                        changeIndex--;
                        if (changeIndex == -1) changeIndex = choices.Count - 1;
                    }
                }
            }
	}

	/// <summary>
	/// Works as a small state machine. Each pass runs at most one stage: the first unconfirmed one
	/// of A, B and thrown, or the locked state once all three are confirmed. bCanSelect starts
	/// false, so cancel and select are ignored on the panel's first Update; any pass that does not
	/// take a select sets it true.
	/// </summary>
	void Update() 
	{
		if (!bEnabled) return;
		
		// Locked in: only cancel is read here. Cancel undoes just the thrown confirmation, so the
		// player returns to the thrown stage with A and B kept, and the screen's confirmed count
		// drops by one.
		if (_weaponAConfirmed && _weaponBConfirmed && _weaponTConfirmed)
		{
			if (_playerInput.GetButtonDown("GoBackCancel"))
			{
				Debug.Log("backing out");
				StartGameIcons.SetActive(false);
				ConfirmCharButtons.SetActive(true);
				_weaponTConfirmed = false;
				bLockedIn = false;
				_lockedIn.SetActive(false);
				_wThrownArrow.SetActive(true);
				
				MasterAudio.PlaySound("menu_cancel", 1f);
				
                _weaponManager.CancelConfirmation(inputController);
                
			}
			return;
		}
		
		if (!_weaponAConfirmed)
		{
			// B is the slot being skipped here, so A can never land on B's entry.
			ChangeWeapon(ref _weaponA, ref _weaponB, ref _weaponChoices);
			
			if (_prevWeaponA != _weaponA)
            {
                _prevWeaponA = _weaponA;
				
                MasterAudio.PlaySound("menu_move", 1f);
				
                WeaponSelectionSprite.SetSprite(_weaponSpriteNames[(_weaponChoices[_weaponA])]);
				
            }
			
			// Cancelling from the first stage closes the panel. CheckStatus then lowers the
			// screen's required count and goes back to the main menu once every panel is closed.
			if (bCanSelect && _playerInput.GetButtonDown("GoBackCancel"))
			{
				bEnabled = false;
				WeaponPanel.SetActive(false);
				ConfirmCharButtons.SetActive(false);
				
				_weaponManager.CheckStatus();
				
				return;
			}
			
			if (bCanSelect && !bLockedIn && _playerInput.GetButtonDown("SelectOption"))
            {
				MasterAudio.PlaySound("menu_apply", 1f);
				
				_weaponAConfirmed = true;
				_wAArrow.SetActive(false);
				_wBArrow.SetActive(true);
            }
			else bCanSelect = true;
		}
		else if (!_weaponBConfirmed)
		{
			// A is the skipped slot here, so B can never land on A's entry.
			ChangeWeapon(ref _weaponB, ref _weaponA, ref _weaponChoices);
			
			if (_prevWeaponB != _weaponB)
            {
                _prevWeaponB = _weaponB;
				
                MasterAudio.PlaySound("menu_move", 1f);
                
            }
			
			// This runs every frame in this stage, so the sprite shows B as soon as the stage is
			// entered, before any move.
			WeaponSelectionSprite.SetSprite(_weaponSpriteNames[(_weaponChoices[_weaponB])]);
			
			if (bCanSelect && _playerInput.GetButtonDown("GoBackCancel"))
			{
				// Going back to stage A restores A's sprite, because the stage A branch only
				// redraws the sprite when A changes.
				_weaponAConfirmed = false;
				
				_wBArrow.SetActive(false);
				_wAArrow.SetActive(true);
				
				WeaponSelectionSprite.SetSprite(_weaponSpriteNames[(_weaponChoices[_weaponA])]);
				
				MasterAudio.PlaySound("menu_cancel", 1f);
				
				bCanSelect = false;
			}
			
			
			if (bCanSelect && !bLockedIn && _playerInput.GetButtonDown("SelectOption"))
            {
				
				MasterAudio.PlaySound("menu_apply", 1f);
				
				_weaponBConfirmed = true;
				
				_wBArrow.SetActive(false);
				_wThrownArrow.SetActive(true);
				// Previews the thrown item at its current position, which is kept from any earlier
				// visit to this stage.
				WeaponSelectionSprite.SetSprite(_weaponSpriteNames[(_thrownChoices[_weaponT])]);
            }
			else bCanSelect = true;
		}
		else if (!_weaponTConfirmed)
		{
			// Thrown items cycle without skipping, because there is only one thrown slot.
			if (_playerInput.GetButtonDown("NavRight"))
            {
                _weaponT++;
                if (_weaponT == _thrownChoices.Count) _weaponT = 0;
            }
            else if (_playerInput.GetButtonDown("NavLeft"))
            {
                _weaponT--;
                if (_weaponT == -1) _weaponT = _thrownChoices.Count - 1;
            }
			
			if (_prevWeaponT != _weaponT)
            {
                _prevWeaponT = _weaponT;
				
                MasterAudio.PlaySound("menu_move", 1f);
				
                
                WeaponSelectionSprite.SetSprite(_weaponSpriteNames[(_thrownChoices[_weaponT])]);
                
            }
			
			if (bCanSelect && _playerInput.GetButtonDown("GoBackCancel"))
			{
				// Goes back to stage B, restoring B's arrow and sprite.
				_weaponBConfirmed = false;
				
				_wBArrow.SetActive(true);
				_wThrownArrow.SetActive(false);
				MasterAudio.PlaySound("menu_cancel", 1f);
				WeaponSelectionSprite.SetSprite(_weaponSpriteNames[(_weaponChoices[_weaponB])]);
				
				bCanSelect = false;
				bLockedIn = false;
				
			}
			
			// bLockedIn blocks further selects until a cancel clears it, and ConfirmWeapons lets
			// the screen count this player as ready.
			if (bCanSelect && !bLockedIn && _playerInput.GetButtonDown("SelectOption"))
            {
				bLockedIn = true;
				_weaponTConfirmed = true;
				_wThrownArrow.SetActive(false);
				MasterAudio.PlaySound("menu_apply", 1f);
				
				_lockedIn.SetActive(true);
				
				_weaponManager.ConfirmWeapons(inputController);
				
				ConfirmCharButtons.SetActive(false);
            }
			else bCanSelect = true;
		}
	}
}
