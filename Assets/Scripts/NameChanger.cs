/*
 * Lets the player type a short value into a tk2d label, either as a menu field or as a password
 * for joining a network lobby. StartEditing sets the shared CentralHQ.EditingTextField flag so
 * only one field edits at a time. Update then reads typed characters each frame, handling
 * backspace, the length limit and a blinking cursor. Once CanQuit has run, Enter or SelectOption
 * calls FinishInput, which either joins the lobby with the password or keeps or resets the value
 * and notifies the callback object.
 */
using UnityEngine;
using System;
public class NameChanger : MonoBehaviour
{
	private string _originalValue;
	public string currentGameName = string.Empty;
	public bool _bEditing;
	public int fieldSizeLimit = 32;
	private bool bCanQuit;
	public tk2dTextMesh myLabel;
	private bool bCustomValue;
	public GameObject callback;
	private TFHostData hostData;
	private bool bIsNetworkPassword;
	private bool bShowBlink;
	private float blinkTimer = 0f;
	public int ResetsTo = -1;
	private tk2dTextMesh status;
	private bool bFirstEdit;
	private string _startingText;
    


	private void Start()
	{
		if (this.name == "hdrGameName" && this.myLabel == null)
		{
			this.myLabel = this.GetComponent<tk2dTextMesh>();
		}
		// Both copies are taken once; _originalValue is what an empty submission falls back to
		// when ResetsTo is not positive.
		this._startingText = this.myLabel.text;
		this._originalValue = this.myLabel.text;
		CentralHQ.EditingTextField = false;
	}

	public void SetNetworkPassword(TFHostData data, tk2dTextMesh parentStatus)
	{
		this.status = parentStatus;
		this.hostData = data;
		this.bIsNetworkPassword = true;
		this.fieldSizeLimit = 20;
		// Submitting stays blocked until CanQuit runs 0.2 seconds later; cancelling first leaves
		// only one pending call.
		this.CancelInvoke("CanQuit");
		this.Invoke("CanQuit", 0.2f);
	}

	private void HideStatus()
	{
		this.status.text = string.Empty;
	}

	public void PasswordRefused()
	{
		this.status.text = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 2800);
		this.Invoke("HideStatus", 1.5f);
	}
    
	private void Update()
	{
		if (this._bEditing)
		{
			this.blinkTimer -= Time.deltaTime;
			if (this.blinkTimer <= 0f)
			{
				this.bShowBlink = !this.bShowBlink;
				this.blinkTimer = 0.5f;
			}
			string inputString = Input.inputString;
			for (int i = 0; i < inputString.Length; i++)
			{
				char c = inputString[i];
				// Backspace deletes one character and is accepted even before bCanQuit is set.
				if (c == "\b"[0])
				{
					if (this.currentGameName.Length != 0)
					{
						this.currentGameName = this.currentGameName.Substring(0, this.currentGameName.Length - 1);
					}
				}
				else if (this.bCanQuit && (c == "\n"[0] || c == "\r"[0]))
				{
					this.FinishInput();
					return;
				}
				else if (this.currentGameName.Length < this.fieldSizeLimit)
				{
					// Before bCanQuit is set, Enter keystrokes reach this branch and are dropped
					// rather than stored.
					if (c == "\n"[0] || c == "\r"[0])
					{
						continue;
					}
					this.currentGameName += c;
				}
			}
			// Trims text already longer than the limit, e.g. a 25-character value becomes 20
			// characters after SetNetworkPassword lowers the limit to 20.
			if (this.currentGameName.Length > this.fieldSizeLimit)
			{
				this.currentGameName = this.currentGameName.Substring(0, this.fieldSizeLimit);
			}
			this.myLabel.text = this.currentGameName + (this.bShowBlink ? "|" : string.Empty);
			if (this.bCanQuit && CentralHQ.SystemInput.GetButtonDown("SelectOption"))
			{
				// Rewrites the label without the cursor bar before finishing.
				this.myLabel.text = this.currentGameName;
				this.FinishInput();
			}
		}
	}

	private void FinishInput()
	{
		if (this.bIsNetworkPassword)
		{
			this.CancelInvoke("HideStatus");
			this.status.text = "Joining Game...";
			NetworkLobbyController.JoiningGame = true;
			CentralHQ.EditingTextField = false;
			this.hostData.HostPassword = this.currentGameName;
			CentralHQ.ActiveTFHostData = this.hostData;
			NetworkLobbyController.instance.JoinLobby(this.hostData, true);
			// Removes the whole prompt, which is the parent of this object.
			UnityEngine.Object.Destroy(base.transform.parent.gameObject);
		}
		else
		{
			if (this.currentGameName.Length > 0)
			{
				this._bEditing = false;
				CentralHQ.EditingTextField = false;
				this.bCustomValue = true;
				MasterAudio.PlaySound("menu_confirm");
				this.bShowBlink = false;
				this.blinkTimer = 0.5f;
			}
			else if (this.currentGameName.Length == 0)
			{
				this.currentGameName = string.Empty;
				if (this.ResetsTo > 0)
				{
					this.myLabel.text = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, this.ResetsTo);
				}
				else
				{
					this.myLabel.text = this._originalValue;
				}
				this._bEditing = false;
				CentralHQ.EditingTextField = false;
				MasterAudio.PlaySound("menu_cancel");
				this.bShowBlink = false;
				this.blinkTimer = 0.5f;
			}
			// Runs after either branch; StartEditing destroyed the collider, so adding one back
			// lets a click reopen editing.
			this.callback.SendMessage("InputFinished");
			base.gameObject.AddComponent<BoxCollider>();
		}
	}

	private void OnMouseDown()
	{
		this.StartEditing();
	}

	private void CanQuit()
	{
		this.bCanQuit = true;
	}

	public void StartEditing()
	{
		if (!this._bEditing && !CentralHQ.EditingTextField)
		{
			if (this.bFirstEdit)
			{
				this.currentGameName = string.Empty;
				this.myLabel.text = string.Empty;
				this.bFirstEdit = false;
			}
			this.bCanQuit = false;
			this.Invoke("CanQuit", 0.2f);
			CentralHQ.EditingTextField = true;
			MasterAudio.PlaySound("menu_confirm");
			this._bEditing = true;
			UnityEngine.Object.Destroy(base.collider);
		}
	}
}
