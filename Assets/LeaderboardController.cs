/*
 * Drives the Steam leaderboard screen and score uploads through asynchronous Steam callbacks.
 * Every request starts with FindLeaderboard. The bReqScores and bUploadScore flags then decide
 * whether the find callback downloads a page of entries, uploads a pending score, or just ends
 * loading. The download callback spawns one LBEntry row per returned entry and updates the page
 * label. While bLoadingLeaderboard is set, paging and category changes from input and menu actions
 * are ignored until a callback clears it.
 */
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using ManagedSteam;
using ManagedSteam.SteamTypes;
using ManagedSteam.CallbackStructures;
using tk2dRuntime.TileMap;

public class LeaderboardController : MonoBehaviour {

	/// <summary>
	/// Singleton reference, assigned in Start and null before then.
	/// </summary>
	public static LeaderboardController instance;
	
	/// <summary>
	/// Indexed by _currentLeaderboardIndex, which wraps within 0 to 3; Start replaces the display
	/// names with localized text.
	/// </summary>
	string[] _leaderboardKeys = new string[]{"SinglePlayer", "Coop2", "Coop3", "Coop4" };
	string[] _leaderboardNames = new string[]{"Single Player", "Co-op [2]", "Co-op [3]", "Co-op [4]"};
	
	Player _systemInput;
	
	Steam steamSDK;
	
	bool bReqScores;
	
	public bool bLoadingLeaderboard;
	/// <summary>
	/// A pending upload waiting for its leaderboard to be found; the score is held until the find
	/// callback.
	/// </summary>
	bool bUploadScore;
	int uploadScore;
	
	LBEntry EntryPrefab;
	
	List<LBEntry> _currentResults;
	
	tk2dTextMesh lblResultsInfo;
	
	/// <summary>
	/// Zero-based page being shown, 10 entries per page.
	/// </summary>
	int currentPage;
	
	public tk2dTextMesh lblLeaderboardHeader;
	public tk2dTextMesh lblStatus;
	
	bool bCanQuit;
	
	int resultsPerPage;
	
	public LeaderboardHandle activeLeaderboard;
	
	/// <summary>
	/// Entry count divided by 10 using integer division, e.g. 25 entries gives 2, so pages 0, 1 and
	/// 2 are reachable.
	/// </summary>
	int maxPages;
	
	public int _currentLeaderboardIndex;
	
	float scoreTimeout;
	
	Dictionary<string, LeaderboardHandle> _leaderboards;
	
	void Start () {
		instance = this;
		
		_systemInput = CentralHQ.SystemInput;
	    
		// Callbacks are subscribed only when Steam is enabled.
		if (GameSettings.SteamEnabled)
        {
            steamSDK = Steam.Instance;
            steamSDK.Stats.LeaderboardFindResult += HandleLeaderboardFindResult;
            steamSDK.Stats.LeaderboardScoresDownloaded += HandleLeaderboardScoresDownloaded;
        }
		
		
		_currentResults = new List<LBEntry>();
		
		_leaderboards = new Dictionary<string, LeaderboardHandle>();
		
		_leaderboards.Add("SinglePlayer", new LeaderboardHandle());
		_leaderboards.Add("Coop2", new LeaderboardHandle());
		_leaderboards.Add("Coop3", new LeaderboardHandle());
		_leaderboards.Add("Coop4", new LeaderboardHandle());
		
		_leaderboardNames[0] = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, Lang_MenuItems.SINGLE_PLAYER);
		_leaderboardNames[1] = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, Lang_MenuItems.CO_OP_SURVIVE_OR_DIE);
		_leaderboardNames[2] = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, Lang_MenuItems.CO_OP_SIEGE_MODE_OR_DIE);
		_leaderboardNames[3] = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, Lang_MenuItems.CO_OP_THIS_IS_THE_END);
		
		EntryPrefab = (LBEntry)Resources.Load("Prefabs/LBEntry", typeof(LBEntry));
	}
	
	/// <summary>
	/// Clears the loading flag first, so input is released even when the results belong to another
	/// board.
	/// </summary>
	void HandleLeaderboardScoresDownloaded (LeaderboardScoresDownloaded value, bool ioFailure)
    {
		bLoadingLeaderboard = false;
		
		// Taken from the callback's board, before the active-board check.
		maxPages = steamSDK.Stats.GetLeaderboardEntryCount(value.Leaderboard) / 10;
		
		// Rows are built only for the board currently shown; results for any other board are
		// dropped.
		if (value.Leaderboard == activeLeaderboard)
		{
			int results = 0;
			
			//Hide the status text
			lblStatus.renderer.enabled = false;
			
			LeaderboardEntry temp;
			int[] details = new int[1];
			for (int i = 0; i < value.EntryCount; i++)
			{
				steamSDK.Stats.GetDownloadedLeaderboardEntry(value.Entries, i, out temp, details);
				
				// Rows stack downward 0.4 units apart from y = 0.5, e.g. the third entry (results
				// = 2) sits at y = -0.3.
				Vector3 temppos = new Vector3(0f, 0.5f - ((float)results * 0.4f), -0.191f);
				
				LBEntry newEntry = (LBEntry)Instantiate (EntryPrefab, temppos, Quaternion.identity);
				_currentResults.Add(newEntry);

				// details receives the single extra int stored with the entry, which uploads set
				// to 1 for online games.
				newEntry.SetData(temp.Rank, steamSDK.Friends.GetFriendPersonaName(temp.User), temp.Score, new List<int>(details));
				
				results++;
			}
			
			if (results == 0) 
			{
				lblStatus.text = "No Scores Found";
				lblStatus.renderer.enabled = true;
				lblResultsInfo.renderer.enabled = false;
			}
			else
			{
				string pageText = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, Lang_MenuItems.PAGE);
				
				pageText = pageText.Replace("[x]", currentPage.ToString());
				pageText = pageText.Replace("[y]", maxPages.ToString ());
				lblResultsInfo.renderer.enabled = true;
				// Shows the range for the zero-based page, e.g. page 1 reads 11 - 20, followed by
				// the returned entry count and the localized page text.
				lblResultsInfo.text = ((currentPage*10)+1) + " - " + ((currentPage*10)+10) + " [" + value.EntryCount + "]\n" + pageText;
			}
		}
	}
	
	/// <summary>
	/// Any found board becomes active, including one looked up only for an upload. A pending
	/// download takes priority over a pending upload.
	/// </summary>
	void HandleLeaderboardFindResult (LeaderboardFindResult value, bool ioFailure)
    {
		LeaderboardHandle leaderboard = value.Leaderboard;
		string leaderboardKey = _leaderboardKeys[_currentLeaderboardIndex];
		
		activeLeaderboard = leaderboard;
		
		if (_leaderboards[leaderboardKey].AsUInt64 != 0)
		{
			_leaderboards[leaderboardKey] = leaderboard;
		}
		
		if (bReqScores)
		{
			bReqScores = false;
			Debug.Log ("Requesting leaderboard entries");
			currentPage = 0;
			// The first page requests ranks 0 to 10 and resets currentPage.
			steamSDK.Stats.DownloadLeaderboardEntries(leaderboard, LeaderboardDataRequest.Global, 0, 10);
		}
		else if (bUploadScore)
		{
			bLoadingLeaderboard = false;
			bUploadScore = false;
			int[] details = new int[1];
			
			// The stored detail marks the game as online with 1 and as anything else with 0.
			details[0] = CentralHQ.GameConnectionType == EGameConnection.Online ? 1 : 0;
			
			// KeepBest asks Steam to keep the player's better score.
			steamSDK.Stats.UploadLeaderboardScore(activeLeaderboard, LeaderboardUploadScoreMethod.KeepBest, uploadScore, details);
		}
		else
		{
			UpdateDisplay();
		}
	}
	
	//Option selected from Menus
	void ConfirmSelection(string action)
    {
		// Ignored while a load is in progress; unknown actions do nothing.
		if (!bLoadingLeaderboard)
		{
			switch (action)
			{
				case "PrevLB":
					ChangeLeaderboard(_currentLeaderboardIndex-1);
					break;
				case "NextLB":
					ChangeLeaderboard(_currentLeaderboardIndex+1);
					break;
				case "NextPage":
					NextPage();
					break;
				case "PreviousPage":
					PreviousPage();
					break;
			}
		}
	}
	
	//Called when a scene finishes loading
	void OnLevelWasLoaded(int id)
    {
		// Only the Leaderboard scene sets up the screen. It binds labels by object name, allows
		// input, and starts loading the single-player board with a download pending.
		if (Application.loadedLevelName == "Leaderboard")
		{
			lblLeaderboardHeader = GameObject.Find ("lblLeaderHeader").GetComponent<tk2dTextMesh>();
			lblStatus = GameObject.Find ("lblStatus").GetComponent<tk2dTextMesh>();
			lblResultsInfo = GameObject.Find ("lblPageStatus").GetComponent<tk2dTextMesh>();
			
			bCanQuit = true;
			bReqScores = true;
			
			//Get Steam SDK ready for use
			steamSDK = Steam.Instance;
			Debug.Log("Finding leaderboard?");
			steamSDK.Stats.FindLeaderboard("SinglePlayer");
			lblLeaderboardHeader.text = "Single Player";
		}
	}
	
	void ChangeLeaderboard(int newIndex)
    {
		// Wraps around the four boards: 4 becomes 0 and -1 becomes 3.
		if (newIndex == 4)
		{
			newIndex = 0;
		}
		
		if (newIndex == -1)
		{
			newIndex = 3;
		}
		
		// Destroys the previous board's rows before requesting the new one.
		for (int i=0;i<_currentResults.Count;i++)
		{
			if (_currentResults[i] != null)
			{
				Destroy(_currentResults[i].gameObject);
			}
		}
		
		_currentResults.Clear ();
		
		lblLeaderboardHeader.text = _leaderboardNames[newIndex];
		
		_currentLeaderboardIndex = newIndex;
		
		lblStatus.text = "Loading Scores";
		lblStatus.renderer.enabled = true;
		
		bReqScores = true;
		Debug.Log ("Searching for " + _leaderboardKeys[newIndex]);
		steamSDK.Stats.FindLeaderboard(_leaderboardKeys[newIndex]);
		
		// Input stays blocked until a Steam callback clears this flag.
		bLoadingLeaderboard = true;
		
		Debug.Log ("new index:" + _currentLeaderboardIndex);
	}
	
	/// <summary>
	/// Only records the score and starts a find; the upload itself happens in the find callback.
	/// Nothing happens when Steam is disabled.
	/// </summary>
	public void UploadScore(int score, string leaderboardKey)
    {
		if (GameSettings.SteamEnabled)
		{
			//Find the current leaderboard
			bUploadScore = true;
			uploadScore = score;
			steamSDK.Stats.FindLeaderboard(leaderboardKey);
		}
	}
	
	void NextPage()
    {
		if (currentPage < maxPages)
		{
			if (!bLoadingLeaderboard)
			{
				bLoadingLeaderboard = true;
				currentPage++;
				// Requests ranks currentPage*10+1 to currentPage*10+10 after the increment, e.g.
				// moving to page 1 asks for 11 to 20.
				steamSDK.Stats.DownloadLeaderboardEntries(activeLeaderboard, LeaderboardDataRequest.Global, (currentPage*10)+1, (currentPage*10)+10);
				lblStatus.text = "Loading Scores";
				lblStatus.renderer.enabled = true;
				
				for (int i=0;i<_currentResults.Count;i++)
				{
					if (_currentResults[i] != null)
					{
						Destroy(_currentResults[i].gameObject);
					}
				}
					
				_currentResults.Clear ();
			}
		}
	}
	
	void PreviousPage()
    {
		if (currentPage > 0)
		{
			if (!bLoadingLeaderboard)
			{
				bLoadingLeaderboard = true;
				currentPage--;
				// Same range rule after the decrement, e.g. returning to page 1 asks for 11 to 20.
				steamSDK.Stats.DownloadLeaderboardEntries(activeLeaderboard, LeaderboardDataRequest.Global, (currentPage*10)+1, (currentPage*10)+10);
				lblStatus.text = "Loading Scores";
				lblStatus.renderer.enabled = true;
				
				for (int i=0;i<_currentResults.Count;i++)
				{
					if (_currentResults[i] != null)
					{
						Destroy(_currentResults[i].gameObject);
					}
				}
				
				_currentResults.Clear ();
			}
		}
	}
	
	/// <summary>
	/// Ends loading while the screen is active; reached from a find result with no pending download
	/// or upload.
	/// </summary>
	void UpdateDisplay()
    {
		if (bCanQuit)
		{
			bLoadingLeaderboard = false;
			
		}
	}
	
	void Update () {
		
		// Input is handled only after the Leaderboard scene has set up the screen.
		if (bCanQuit)
		{
			if (InputManager.MenuAction(EMenuAction.Back))
			{
				// Cleared before leaving, so Back is handled only once.
				bCanQuit = false;
				MasterAudio.PlaySound("menu_cancel");
				Application.LoadLevel("MainMenu");
				return;
			}
			
			//Cycle pages
			if (!bLoadingLeaderboard)
			{
				if (_systemInput.GetButtonDown("LBPreviousPage"))
				{
					PreviousPage();
					MasterAudio.PlaySound("menu_move");
				}
				
				if (_systemInput.GetButtonDown("LBNextPage"))
				{
					NextPage();
					MasterAudio.PlaySound("menu_move");
				}
				
				if (_systemInput.GetButtonDown("LBNextCategory"))
				{
					ChangeLeaderboard(_currentLeaderboardIndex+1);
					MasterAudio.PlaySound("menu_move");
				}
				
				if (_systemInput.GetButtonDown("LBPrevCategory"))
				{
					ChangeLeaderboard(_currentLeaderboardIndex-1);
					MasterAudio.PlaySound("menu_move");
				}
			}
		}
	}
}
