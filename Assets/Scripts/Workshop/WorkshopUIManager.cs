/*
 * Drives the workshop menus for creating, uploading and browsing custom heroes. Update sends each
 * frame's input to one handler per EWorkshopState, and SwitchState moves between screens by
 * sliding menu roots in and out of view. Saving writes a hero template folder to disk. Uploading
 * scans the hero folders into a table, and the chosen item's PNGs are loaded onto the preview
 * skeletons before the upload screen opens. While a message prompt is active, all input handling
 * pauses.
 */
using Rewired;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class WorkshopUIManager : MonoBehaviour
{
	// Enumerations:
	public enum EWorkshopState
	{
		MainMenu,
		HeroPick,
		Upload,
		Download,
		UploadSelection,
	}

	// Public Members:
	public EWorkshopState _workshopState;

	// Private Members:
	private Player _systemInput;

	/// <summary>
	/// Menu roots for each screen; ShowMenu parks the inactive root at x = 1000 and puts the shown
	/// one at the origin.
	/// </summary>
	public Transform _menuParent;
	public Transform _pickParent;
	public Transform _uploadParent;
	public Transform _uploadSelection;

	private Transform _activeMenu;
	private Transform _oldMenu;

	/// <summary>
	/// Highlighted main-menu row (0 create, 1 upload, 2 download); _oldMenuIndex holds the row that
	/// currently shows its highlight.
	/// </summary>
	private int _menuIndex;
	private int _oldMenuIndex;

	public MouseUI[] MenuOptions;

	private float lY;
	private float prevLY;
	private float lX;
	private float prevLX;

	/// <summary>
	/// Row on the hero-pick screen: 0 is the hero carousel, 1 is the create button.
	/// </summary>
	private int _pickIndex;

	public RenderTexture renderTexture;

	public GameObject _messagePrompt;
	public tk2dTextMesh _messageHeader;
	public tk2dTextMesh _messageMessage;

	public GameObject _messageButtons;
	// ******************** NEW SYSTEM
	private WorkshopManager _workshopManager;
	private ManagedSteam.Steam steamSDK;

	public tk2dClippedSprite _heroPickerSprite;
	/// <summary>
	/// Hero carousel index, kept in 0..5 so it can index _heroSprites, _skins and _heroAtlas.
	/// </summary>
	private Int32 _heroIndex;

	private String[] _heroSprites;

	//character select
	private List<CommunityItem> _playerHeroes;

	//character select end
	public MouseUI _createButton;

	/// <summary>
	/// Filled in Start and keyed 0..5 by hero index; each array must hold back, side and front
	/// sheets at positions 0, 1 and 2.
	/// </summary>
	private Dictionary<Int32, Texture2D[]> _heroAtlas;

	public Texture2D _hudIcon;

	public Texture2D[] _pubAtlasA;
	public Texture2D[] _pubAtlasB;
	public Texture2D[] _pubAtlasC;
	public Texture2D[] _pubAtlasD;
	public Texture2D[] _pubAtlasE;
	public Texture2D[] _pubAtlasF;

	/// <summary>
	/// Skin names parallel to _heroSprites; a CommunityItem's CharacterBase is cast to an index
	/// into this array.
	/// </summary>
	private String[] _skins;

	public GameObject uploadButton;
	public tk2dTextMesh errorHeader;
	public tk2dTextMesh errorLabel;

	/// <summary>
	/// Shared by the upload-selection list and the two-button upload screen, so both handlers bound
	/// it to their own range.
	/// </summary>
	private Int32 _selectionIndex;
	private Int32 _oldSelectionIndex;

	public Material _previewMaterialSide;
	private SkeletonDataAsset _previewAnimBack;
	private SkeletonDataAsset _previewAnimSide;
	private SkeletonDataAsset _previewAnimFront;

	public SkeletonAnimation _skelAnimBack;
	public SkeletonAnimation _skelAnimSide;
	public SkeletonAnimation _skelAnimFront;

	public SkeletonAnimation _feetAnimBack;
	public SkeletonAnimation _feetAnimSide;
	public SkeletonAnimation _feetAnimFront;

	public Texture2D _charSelectImage;

	public WorkshopTable _workshopTable;

	// Character Select ~_~
	private CommunityItem importItem;

	public tk2dTextMesh _heroName;
	public tk2dTextMesh _heroDescription;

	public SpriteRenderer _previewCharSelect;
	public SpriteRenderer _previewHUD;
	public SpriteRenderer _previewWorkshopImage;

	// Upload
	public MouseUI[] UploadOptions;

	private void Start ()
	{
		// Both arrays hold six entries in the same hero order, matching the wrap at 6 in NextHero
		// and PrevHero.
		_heroSprites = new String[] { "3_TF_CharacterSelect_JohnStrong", "3_TF_CharacterSelect_MacMillan", "3_TF_CharacterSelect_Miller", "3_TF_CharacterSelect_BionicCop", "3_TF_CharacterSelect_Conchita", "3_TF_CharacterSelect_DrHenk" };
		_systemInput = CentralHQ.SystemInput;
		_skins = new String[] { "MATRIX", "DILLON", "MAD MACK", "ROBOROB", "CONCHITA", "HENK" };
		_activeMenu = _menuParent;

		_workshopManager = WorkshopManager.instance;
		steamSDK = ManagedSteam.Steam.Instance;

		_heroAtlas = new Dictionary<Int32, Texture2D[]>
		{
			{ 0, _pubAtlasA },
			{ 1, _pubAtlasB },
			{ 2, _pubAtlasC },
			{ 3, _pubAtlasD },
			{ 4, _pubAtlasE },
			{ 5, _pubAtlasF }
		};
	}

	private void Update ()
	{
		// Every prompt from ShowMessagePrompt blocks menu input until it hides itself.
		if (_messagePrompt.activeInHierarchy==true)
			return;


		switch(_workshopState)
		{
		case EWorkshopState.MainMenu:
			ProcessMainMenu();
			break;
		case EWorkshopState.HeroPick:
			ProcessHeroPick();
			break;
		case EWorkshopState.Upload:
			ProcessUpload();
			break;
		case EWorkshopState.UploadSelection:
			ProcessCharSelection();
			break;
		case EWorkshopState.Download:
			ProcessDownload();
			break;
		default:
			break;
		}
	}

	private IEnumerator ShowMenu(Transform newMenu)
	{
		// Swaps roots by position only; neither menu is deactivated.
		_oldMenu = _activeMenu;
		_activeMenu = newMenu;
		
		_oldMenu.transform.position = new Vector3(1000, 0, 0);
		_activeMenu.transform.position = Vector3.zero;
		
		yield return true;
	}

	private void SwitchState(EWorkshopState newState)
	{
		// The preview textures were written into the materials of the assets that VerifyAssets put
		// on these skeletons. Leaving Upload puts back the stock textures for the imported hero's
		// base, so importItem must be set by then.
		if (_workshopState == EWorkshopState.Upload)
		{ // We're switching away from Uploading
			Texture2D[] textures = ResourcesManager.RequestTexturesForHero(_skins[(Int32) importItem.CharacterBase]);
			_skelAnimBack.skeletonDataAsset.spriteCollection.materials[0].SetTexture("_MainTex", textures[0]);
			_skelAnimSide.skeletonDataAsset.spriteCollection.materials[0].SetTexture("_MainTex", textures[1]);
			_skelAnimFront.skeletonDataAsset.spriteCollection.materials[0].SetTexture("_MainTex", textures[2]);
		}
		_workshopState = newState;

		switch(newState)
		{
		case EWorkshopState.MainMenu:
			StartCoroutine(ShowMenu(_menuParent));
			break;
		case EWorkshopState.HeroPick:
			StartCoroutine(ShowMenu(_pickParent));
			break;
		case EWorkshopState.UploadSelection:
			// The selection screen is shown only after ProcessCustomCharacters has scanned the
			// folders.
			StartCoroutine(ProcessCustomCharacters());
			break;
		case EWorkshopState.Upload:
			break;
		case EWorkshopState.Download:
			steamSDK.Friends.ActivateGameOverlayToWebPage("http://steamcommunity.com/app/STEAM_APP_ID/workshop/");
			// Download has no screen of its own; ProcessDownload returns to MainMenu on the next
			// Update.
			_workshopManager.CheckSubscriptions();
			break;
		default:
			break;
		}
	}

	private IEnumerator ProcessCustomCharacters()
	{
		// Every subdirectory becomes one CommunityItem, including "New Character" and the
		// timestamped backups made by SaveImagesToDisk. GetDirectories throws if the My Heroes
		// folder does not exist.
		DirectoryInfo heroInfo = new DirectoryInfo(Application.dataPath + "/Workshop/My Heroes");
		_playerHeroes = new List<CommunityItem>();
		foreach (DirectoryInfo dir in heroInfo.GetDirectories())
		{
			CommunityItem item = new CommunityItem(dir.FullName, true);
			_playerHeroes.Add(item);
			// Yields once per folder, so the scan spreads over several frames.
			yield return null;
		}
		_workshopTable.InitialiseTable(this, _playerHeroes);
		StartCoroutine(ShowMenu(_uploadSelection));
	}
	
	private void ConfirmSelection(String key)
	{
		Debug.Log("Processing "+key);
		// Maps string action keys to the same actions the keyboard handlers trigger; "UploadFinal"
		// repeats case 1 of ProcessUpload.
		switch (key)
		{
		case "heroRight":
			NextHero();
			break;
		case "heroLeft":
			PrevHero();
			break;
		case "Newchar":
			SwitchState(EWorkshopState.HeroPick);
			break;
		case "DownloadChar":
			SwitchState(EWorkshopState.Download);
			break;
		case "Upload":
			// Ommit the first screen; it'll lead to confusion.
			SwitchState(EWorkshopState.UploadSelection);
			break;
		case "UploadFinal":
			StartCoroutine(ShowMessagePrompt(String.Empty, GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 2180), -1));
			_workshopManager.UploadFile(importItem, this);
			break;
		case "SaveChar":
			SaveImagesToDisk();
			break;
		default:
			break;
		}
	}

	private IEnumerator VerifyAssets()
	{
		String folderRoot = Application.dataPath + "/Workshop/My Heroes/New Character/";
		// Nothing is loaded unless the item reports itself valid; otherwise the user is sent back
		// to the main menu with a localized error.
		if (importItem.IsValid)
		{
			// The six assets are body back, side and front at 0..2, then feet back, side and front
			// at 3..5.
			SkeletonDataAsset[] assets = ResourcesManager.RequestDataAssetsForHero((Int32) importItem.CharacterBase);
			_previewAnimBack = assets[0];
			_previewAnimSide = assets[1];
			_previewAnimFront = assets[2];


			//body
			_skelAnimBack.initialSkinName = _skins[(Int32) importItem.CharacterBase];
			_skelAnimSide.initialSkinName = _skins[(Int32) importItem.CharacterBase];
			_skelAnimFront.initialSkinName = _skins[(Int32) importItem.CharacterBase];
			
			//feet
			_feetAnimBack.initialSkinName = _skins[(Int32) importItem.CharacterBase];
			_feetAnimSide.initialSkinName = _skins[(Int32) importItem.CharacterBase];
			_feetAnimFront.initialSkinName = _skins[(Int32) importItem.CharacterBase];
			
			//body data asset
			_skelAnimBack.skeletonDataAsset = _previewAnimBack;
			_skelAnimSide.skeletonDataAsset = _previewAnimSide;
			_skelAnimFront.skeletonDataAsset = _previewAnimFront;
			// The skeletons are only asked for SetSkin after the data assets are swapped and 0.05
			// s has passed; the initial skin names are set first so they match.
			yield return new WaitForSeconds(0.05f);
			_skelAnimBack.skeleton.SetSkin(_skins[(Int32) importItem.CharacterBase]);
			_skelAnimSide.skeleton.SetSkin(_skins[(Int32) importItem.CharacterBase]);
			_skelAnimFront.skeleton.SetSkin(_skins[(Int32) importItem.CharacterBase]);
			
			//feet data asset
			_feetAnimBack.skeletonDataAsset = assets[3];
			_feetAnimSide.skeletonDataAsset = assets[4];
			_feetAnimFront.skeletonDataAsset = assets[5];
			yield return new WaitForSeconds(0.05f);
			_feetAnimBack.skeleton.SetSkin(_skins[(Int32) importItem.CharacterBase]);
			_feetAnimSide.skeleton.SetSkin(_skins[(Int32) importItem.CharacterBase]);
			_feetAnimFront.skeleton.SetSkin(_skins[(Int32) importItem.CharacterBase]);
			
			// Each PNG replaces the main texture on the material of the matching preview asset.
			// This is the same material that SwitchState restores when leaving Upload.
			yield return StartCoroutine(LoadSkeletonTexture(importItem.loadingRoot + "Side.png", _previewAnimSide));
			yield return StartCoroutine(LoadSkeletonTexture(importItem.loadingRoot + "Back.png", _previewAnimBack));
			yield return StartCoroutine(LoadSkeletonTexture(importItem.loadingRoot + "Front.png", _previewAnimFront));

			// Character Select
			yield return StartCoroutine(LoadSprite(importItem.loadingRoot + "CharacterSelect.png",
			                                       (value) => { SetPreviewSprite(_previewCharSelect, value); }));

			yield return StartCoroutine(LoadSprite(importItem.loadingRoot + "HUD.png",
			                                       (value) => { SetPreviewSprite(_previewHUD, value); }));

			yield return StartCoroutine(LoadSprite(importItem.loadingRoot + "WorkshopPreview.png",
			                                       (value) => { SetPreviewSprite(_previewWorkshopImage, value); }));

			// Character table
			_heroName.text = importItem.WorkshopTitle;
			_heroDescription.text = importItem.WorkshopDescription;
			
			// Proceed with upload
			SwitchState(EWorkshopState.Upload);
			StartCoroutine(ShowMenu(_uploadParent));
		}
		else
		{
			SwitchState(EWorkshopState.MainMenu);
			// This overload also switches to MainMenu, so the SwitchState call above is repeated.
			ExternalDisplayMessage(2170, 2202);
			
			Debug.LogError("Invalid number of files");
		}
	}

	/// <summary>
	/// Shows literal text and leaves the current state as it is.
	/// </summary>
	public void ExternalDisplayMessage(String header, String message, Single duration = 4)
	{
		StartCoroutine(ShowMessagePrompt(header, message, duration));
	}

	/// <summary>
	/// Looks up both keys in the Menu language table, shows them for the given duration, then
	/// returns to the main menu.
	/// </summary>
	public void ExternalDisplayMessage(Int32 header, Int32 message, Single duration = 4)
	{
		String head = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, header);
		String text = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, message);
		StartCoroutine(ShowMessagePrompt(head, text, duration));
		SwitchState(EWorkshopState.MainMenu);
	}

	private void SetPreviewSprite(SpriteRenderer target, Texture2D source)
	{
		if (target == null)
			throw new System.Exception("No sprite target defined!");
		if (source == null)
			throw new System.Exception("No source file defined!");

		// Uses the whole texture with a centred pivot.
		target.sprite = Sprite.Create(source, new Rect(0, 0, source.width, source.height), new Vector2(0.5f, 0.5f));
	}

	private IEnumerator LoadSprite(String path, System.Action<Texture2D> result)
	{
		WWW wwwFile = null;
		Debug.Log("Loading " + path);
		// Polls the local file load each frame, then passes its texture to the callback, which
		// sets the target sprite.
		wwwFile = new WWW("file://" + path);
		while (!wwwFile.isDone)
			yield return null;

		// Return the result.
		result(wwwFile.texture);
	}

	private IEnumerator LoadSkeletonTexture(String filePath, SkeletonDataAsset asset)
	{
		WWW getTex = new WWW("file://" + filePath);
		while (!getTex.isDone)
			yield return null;
		
		Texture2D tex = getTex.texture;
		asset.spriteCollection.materials[0].SetTexture("_MainTex", tex);
	}

	private void ProcessMainMenu()
	{
		if (_systemInput.GetButtonDown("SelectOption"))
		{
			MasterAudio.PlaySound("menu_confirm");
			// Row order matches _menuIndex: 0 goes to hero pick, 1 to upload selection, 2 to
			// download.
			switch (_menuIndex)
			{
			case 0:
				SwitchState(EWorkshopState.HeroPick);
				break;
			case 1:
				SwitchState(EWorkshopState.UploadSelection);
				break;
			case 2:
				SwitchState(EWorkshopState.Download);
				break;
			}
		}
		else
		{
			if (_systemInput.GetButtonDown("NavDown"))
			{
				_menuIndex++;
				// Wraps both ways: 2 plus NavDown gives 3 % 3 = 0, and 0 plus NavUp gives -1,
				// which becomes 2.
				_menuIndex %= 3;
			}
			else if (_systemInput.GetButtonDown("NavUp"))
			{
				_menuIndex--;
				if(_menuIndex == -1)
				{
					_menuIndex = 2;
				}
			}
			// Highlights move only when the row changed, so MenuOptions needs at least three
			// entries.
			if (_menuIndex!= _oldMenuIndex)
			{
				MasterAudio.PlaySound("menu_move");
				MenuOptions[_oldMenuIndex].ShowHighlight(false);
				_oldMenuIndex = _menuIndex;
				MenuOptions[_menuIndex].ShowHighlight(true);
			}
			// The isLoadingLevel check stops a second scene load from a repeated cancel.
			if (_systemInput.GetButtonDown("GoBackCancel") && Application.isLoadingLevel == false)
			{
				MasterAudio.PlaySound("menu_cancel");
				Application.LoadLevel("MainMenu");
			}
		}
	}

	private void NextHero()
	{
		_heroIndex++;
		// For example, 5 becomes 6 % 6 = 0; PrevHero wraps -1 to 5.
		_heroIndex %= 6;
		UpdateHeroSelection();
	}

	private void PrevHero()
	{
		_heroIndex--;
		if (_heroIndex == -1)
		{
			_heroIndex = 5;
		}
		UpdateHeroSelection();
	}

	

	
	private void UpdateHeroSelection()
	{
		_heroPickerSprite.SetSprite(_heroSprites[_heroIndex]);
		MasterAudio.PlaySound("menu_move");
	}
	
	private void SaveImagesToDisk()
	{
		// Onto the next step - Saving images to disk
		String folder = Application.dataPath + "/Workshop/My Heroes/New Character";
		// An existing template folder is renamed with a suffix built from the current time, then
		// recreated empty. The fields are not zero-padded, so day 1 month 12 and day 11 month 2
		// both begin "112".
		if (Directory.Exists(folder))
		{
			// Why yes, we HAVE been here before!
			DateTime now = DateTime.Now;
			String backupDate = now.Day + "" + now.Month + "" + now.Year + "" + now.Hour + "" + now.Minute + "" + now.Second;
			Directory.Move(folder, folder + " - " + backupDate); // Creates backup
			Directory.CreateDirectory(folder);
		}
		else
		{
			Directory.CreateDirectory(folder);
		}
		
		// Spritesheets
		File.WriteAllBytes(folder + "/Back.png",  _heroAtlas[_heroIndex][0].EncodeToPNG());
		File.WriteAllBytes(folder + "/Side.png",  _heroAtlas[_heroIndex][1].EncodeToPNG());
		File.WriteAllBytes(folder + "/Front.png", _heroAtlas[_heroIndex][2].EncodeToPNG());
		
		// HUD
		File.WriteAllBytes(folder + "/HUD.png", _hudIcon.EncodeToPNG());
		
		// Character Select
		File.WriteAllBytes(folder + "/CharacterSelect.png", _charSelectImage.EncodeToPNG());
		
		// Description, starting with name
		List<String> description = new List<String>();
		// The first line carries the name after "Character Name="; the lines after the marker line
		// are the description.
		description.Add("Character Name=" + GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 2750));

		// From now on lines are description
		description.Add("Character Description [Edit below this line]");
		description.Add("Sample Description...");
		File.WriteAllLines(folder + "/Description.txt", description.ToArray());
		
		// Finally, the workshop preview, which is the rendertexture.
		Texture2D preview = new Texture2D(256, 256);
		// ReadPixels copies from the active render texture, so it must be bound first; 256x256
		// pixels are read from its corner.
		RenderTexture.active = renderTexture;
		preview.ReadPixels(new Rect(0, 0, 256, 256), 0, 0);
		// This file doesn't need to be encrypted.
		File.WriteAllBytes(folder + "/WorkshopPreview.png", preview.EncodeToPNG());
		
		// CREATING MANIFEST:
		String datapack  = NetworkHQ.Md5Sum((steamSDK.User.GetSteamID().ToString() + "SALT_PLACEHOLDER" + DateTime.Now.Ticks));
		String rawPacket = "MANIFEST_KEY_PLACEHOLDER[][][][][][]" + _heroIndex + ";" + steamSDK.User.GetSteamID() + ";" + datapack;
		byte[] encryptedDataPack = EncryptionManager.EncryptData(rawPacket);

		//	Save packet to manifest file
		File.WriteAllBytes(folder + "/manifest", encryptedDataPack);

		// At this point the save is COMPLETED and we can show a message, 
		MasterAudio.PlaySound("menu_confirm");

		String message     = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 2110);
		String messageBody = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 2120);
		// The localized body has a <LOCATION> token that is replaced with the template folder
		// path.
		messageBody = messageBody.Replace("<LOCATION>", Application.dataPath + "/Workshop/My Heroes/New Character");
		
		// Then re-build the database in readiness for a new character being added
		ResourcesManager.Rebuild();
		SwitchState(EWorkshopState.MainMenu);
		// waitForInput keeps this prompt up until a key press, so menu input stays paused until
		// then.
		StartCoroutine(ShowMessagePrompt(message, messageBody, 5f, true));
	}

	private IEnumerator ShowMessagePrompt(String header, String message, Single duration, Boolean waitForInput = false)
	{
		// Initial
		_messagePrompt.SetActive(true);
		_messageHeader.text  = header;
		_messageMessage.text = message;

		// The "press any key" buttons are hidden first and shown only in the input-waiting branch.
		_messageButtons.SetActive(false);

		if (waitForInput == true)
		{ // Execution will be cancelled until the user presses a key
			// Show the "press any key" after a while
			yield return new WaitForSeconds(2f);
			_messageButtons.SetActive(true);
			// Accepts either any raw key press or the Rewired select button.
			while(!Input.anyKeyDown && !_systemInput.GetButtonDown("SelectOption"))
				yield return null;

			_messagePrompt.SetActive(false);
		}
		else
		{ // Message will be displayed for X duration
			// A duration of zero or less leaves the prompt active; only another ShowMessagePrompt
			// run can hide it. UploadFinal and ProcessUpload pass -1 for this.
			if (duration > 0f)
			{
				yield return new WaitForSeconds(duration);
				_messagePrompt.SetActive(false);
			}
			else
			{
				yield return null;
			}

		}
	}

	private void ProcessHeroPick()
	{
		// Row 0 handles hero left and right; NavDown moves to the create button and returns, so
		// the same press is not also read by row 1.
		if (_pickIndex == 0)
		{
			if (_systemInput.GetButtonDown("NavRight"))
			{
				NextHero();
			}
			if (_systemInput.GetButtonDown("NavLeft"))
			{
				PrevHero();
			}
			if (_systemInput.GetButtonDown("NavDown"))
			{
				_pickIndex = 1;
				_createButton.ShowHighlight(true);
				return;
			}
		}
		
		if (_pickIndex == 1)
		{
			// SaveImagesToDisk switches to MainMenu again itself and opens the confirmation
			// prompt.
			if (_systemInput.GetButtonDown("SelectOption"))
			{
				SwitchState(EWorkshopState.MainMenu);
				SaveImagesToDisk();
			}
			if (_systemInput.GetButtonDown("NavUp"))
			{
				_createButton.ShowHighlight(false);
				_pickIndex = 0;
				return;
			}
		}
		
		
		prevLY = lY;
		// Back is read through InputManager rather than the Rewired player, and is checked on both
		// rows.
		if (InputManager.MenuAction(EMenuAction.Back))
		{
			MasterAudio.PlaySound("menu_cancel");
			SwitchState(EWorkshopState.MainMenu);
		}
		
	}

	private void ProcessUpload()
	{
		if (_systemInput.GetButtonDown("SelectOption"))
		{ // Trigger appropriate response
			switch (_selectionIndex)
			{
			// Option 0 returns to the hero list and option 1 starts the upload behind a prompt
			// with no timeout.
			case 0:
				SwitchState(EWorkshopState.UploadSelection);
				break;
			case 1:
				StartCoroutine(ShowMessagePrompt(String.Empty, GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 2180), -1));
				_workshopManager.UploadFile(importItem, this);
				break;
			}
		}
		// Safety net
		if (_selectionIndex > 1)
			_selectionIndex = 1;

		// Directional stuff
		if (_systemInput.GetButtonDown("NavRight"))
		{
			_selectionIndex++;
			// Two options wrap: 1 plus NavRight gives 2, which becomes 0, and 0 plus NavLeft gives
			// -1, which becomes 1.
			if (_selectionIndex == 2)
				_selectionIndex = 0;
		}
		if (_systemInput.GetButtonDown("NavLeft"))
		{
			_selectionIndex--;
			if (_selectionIndex < 0)
				_selectionIndex = 1;
		}

		if (_selectionIndex != _oldSelectionIndex)
		{
			MasterAudio.PlaySound("menu_choice");
			// UploadOptions needs at least two entries.
			UploadOptions[_oldSelectionIndex].ShowHighlight(false);
			_oldSelectionIndex = _selectionIndex;
			UploadOptions[_selectionIndex].ShowHighlight(true);
		}

		if (InputManager.MenuAction(EMenuAction.Back))
		{
			MasterAudio.PlaySound("menu_cancel");
			SwitchState(EWorkshopState.MainMenu);
		}
	}

	private void ProcessCharSelection()
	{
		if (_systemInput.GetButtonDown("SelectOption"))
		{
			// Confirming is left to the table, which was given this manager in InitialiseTable.
			_workshopTable.Confirm();
		}
		// The Count checks stop the modulo and wrap from running on an empty list; with 3 heroes,
		// index 2 plus NavDown gives 3 % 3 = 0.
		if (_systemInput.GetButtonDown("NavDown") && _playerHeroes.Count > 0)
		{
			_selectionIndex++;
			_selectionIndex %= _playerHeroes.Count;
		}
		if (_systemInput.GetButtonDown("NavUp") && _playerHeroes.Count > 0)
		{
			_selectionIndex--;
			if (_selectionIndex == -1)
			{
				_selectionIndex = _playerHeroes.Count - 1;
			}
		}
		if (_selectionIndex != _oldSelectionIndex)
		{
			MasterAudio.PlaySound("menu_move");
			// Only changes are pushed to the table, together with a move sound.
			_workshopTable.SetActiveSelection(_selectionIndex);
			_oldSelectionIndex = _selectionIndex;
		}
		if (InputManager.MenuAction(EMenuAction.Back))
		{
			MasterAudio.PlaySound("menu_cancel");
			SwitchState(EWorkshopState.MainMenu);
		}
		 
		prevLY = lY;

	}
	
	private void ProcessDownload()
	{
		// SwitchState(Download) already opened the overlay and checked subscriptions, so the first
		// Update in this state returns to the menu.
		SwitchState(EWorkshopState.MainMenu);
	}

	internal void ProceedWithItem(CommunityItem workshopItem)
	{
		MasterAudio.PlaySound("menu_confirm");
		Debug.Log("Proceeding with item");
		importItem = workshopItem;
		// Both indices are reset to 0, so the upload screen opens on its first option and the
		// change check does not fire.
		_selectionIndex = _oldSelectionIndex = 0;
		// VerifyAssets either opens the upload screen or reports the item invalid and goes back to
		// the main menu.
		StartCoroutine(VerifyAssets());
	}
}
