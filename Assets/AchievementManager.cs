/*
 * Tracks achievement progress, keeps a local record of unlocked Steam achievements in a JSON file,
 * and forwards unlocks to the Steam stats API. The constructor loads the file. If the load fails,
 * it builds the unlock table from Steam's current state, saves it and loads again; a successful
 * parse re-sends every locally unlocked achievement to Steam. Gameplay code writes counters and
 * flags through the properties, and the counter setters call SetAchievement once a threshold is
 * reached. SetAchievement records the unlock, rewrites the file and grants GAME_OVER once all the
 * others are held.
 */
using System;
using UnityEngine;
using ManagedSteam;
using ManagedSteam.SteamTypes;
using System.Collections;

/// <summary>
/// Members take the values 0 to 19 in order, and each one's Steam key ends in that same number,
/// e.g. GROOVY is 10 and maps to NEW_ACHIEVEMENT_1_10; the loops that build keys from an index
/// depend on this match.
/// </summary>
public enum eAchievementID
{
	GET_TO_THE_CHOPPA,//1
	LETHAL_WEAPON,//2
	THE_PRICE,//3
	ORDINARY_GUY, //4
	STICK_AROUND,//5
	THIS_IS_HEAVY,//6
	WHAT_DAY_IS_IT,//7
	DONT_NEED_A_GUN,//8
	DO_IT_NOW,//9
	DIE_HARD,//10
	GROOVY,//11
	THIS_IS_A_KNIFE,//12
	BLOODSPORT,//13
	KNOCK_KNOCK,//14
	TO_HELL_WITH_YOU,//15
	BEST_KIND_OF_TOMORROW,//16
	SENSATIONAL,//17
	ONLY_IN_RERUN,//18
	DEAD_OR_ALIVE,//19
	/// <summary>
	/// Being last, its value 19 doubles as the count of all other achievements when checking
	/// whether every one is held.
	/// </summary>
	GAME_OVER//20 hidden
}

public class AchievementManager
{
	const string kAchieveSPChoppa = "NEW_ACHIEVEMENT_1_0"; //Get to the Chiinak!
	const string kAchieveSPLethalWep = "NEW_ACHIEVEMENT_1_1"; //Lethal Weapon(s)
	const string kAchieveSPPricey = "NEW_ACHIEVEMENT_1_2"; //The Price ...
	const string kAchieveSPOrdinary = "NEW_ACHIEVEMENT_1_3"; //Ordinary Guy
	const string kAchieveMPStickAround = "NEW_ACHIEVEMENT_1_4"; //Stick Around
	const string kAchieveSPHeavy = "NEW_ACHIEVEMENT_1_5"; //This ain't heavy, he's my brother!
	const string kAchieveSPDayDateYear = "NEW_ACHIEVEMENT_1_6"; //What day is it?
	const string kAchieveSPDontNeedGun = "NEW_ACHIEVEMENT_1_7"; //Don't need a gun?
	const string kAchieveSPDoItNow = "NEW_ACHIEVEMENT_1_8"; //Do it Now!
	const string kAchieveSPDieHard = "NEW_ACHIEVEMENT_1_9"; //You ain't dying Tough!! enough!
	const string kAchieveSPGroovy = "NEW_ACHIEVEMENT_1_10"; //Groovy
	const string kAchieveMPThisKnife = "NEW_ACHIEVEMENT_1_11"; //This is a knife!!!
	const string kAchieveSPBloodSport = "NEW_ACHIEVEMENT_1_12"; //Bloodsport
	const string kAchieveSPKnockKnock = "NEW_ACHIEVEMENT_1_13"; //Knock Knock.
	const string kAchieveSPToHellWithYou = "NEW_ACHIEVEMENT_1_14"; //To hell with You!!!!
	const string kAchieveSPBest2Morrow = "NEW_ACHIEVEMENT_1_15"; //The best kind of tomorrow
	const string kAchieveSPSensational = "NEW_ACHIEVEMENT_1_16"; //Sen-sa-tion-al
	const string kAchieveSPRerun = "NEW_ACHIEVEMENT_1_17"; //Ooh - It's just a rerun
	const string kAchieveSPDeadOrAlive = "NEW_ACHIEVEMENT_1_18"; //Do you know what, Your are one of the Few people still alive!
	const string kAchieveSPGameOver = "NEW_ACHIEVEMENT_1_19"; //Game Over, don't pass GO, don't collect £200.

    /// <summary>
    /// Passed to GameSettings for both loading and saving, and exposed through achievementFileName.
    /// </summary>
    const string kAchievementFileName = "achievs.tf";

    /// <summary>
    /// Top-level keys of the saved JSON object: unlocks holds key-to-bool flags, specifics holds
    /// the persisted counters as strings.
    /// </summary>
    const string kUnlocksHashTable = "unlocks";
    const string kSpecsHashTable = "specifics";

	//stats
    const string kAchievement6IDKillCountID = "ACHIEVEMENT_1_6_KILL_COUNT";
	public const string kAchievement16IDKillionaireSpecialKills = "ACHIEVEMENT_1_16_KILL_COUNT";
    const String kAchievement18IDBionicKills = "ACHIEVEMENT_1_18_KILL_COUNT";

	//campaign play through stats
	public int levelsPlayedInCurrentSession = 0;

	//privates
	private string _firstWeaponUsedInLevel = string.Empty;
	private bool _bPlayingThroughWith3Friends = true;
	private bool _bHasSwitchedWeaponOnCurrentLevel = false; //for "This is a knife" achivement tracking
	/// <summary>
	/// Saved under ACHIEVEMENT_1_6_KILL_COUNT and also pushed to Steam as the TF_Total_Kills stat
	/// on every save.
	/// </summary>
	private int _achievement6KillCount = 0; //3 weapons to get this.

	private bool _bHasUsedNonMeleeOnGordonBennet = false;
	private bool _bHasUsedNonMeleeOnQueenYatcha = false;
	private bool _bHasUsedOnlyTheSawnOffOrChainsaw = true;
	private bool _bTrackingForCheevo12Healing = false; //activated at level 4 sawmill - use the sawmill, after 2 seconds of freedom, then check for any damage
	private bool _bTwoSecondsPassed = false;

	private bool _bHasUsedNonMeleeOnOldRashimer = false;

	private int _achievement15BodyCountSingleWorld = 0; //count must be > 199. Reset when player dies or is game over.
	/// <summary>
	/// Not written to the save file, so it starts at zero each time a manager is built.
	/// </summary>
	private int _achievement16KillSpecialKills = 0; //track upto, 10 special kills. Later this turns into 'elete kills.
	
	/// <summary>
	/// Saved and loaded together with the what-day kill count.
	/// </summary>
	private int _achievement18BionicKillCount = 0;
	
	private ManagedSteam.Steam _steamSDK;
    /// <summary>
    /// Maps Steam key strings to bool unlock flags; a successful load replaces the whole table with
    /// the parsed unlocks object.
    /// </summary>
    private Hashtable _achievementsUnlocked; 

	/// <summary>
	/// bReady is false while the load runs and true once the constructor returns; the load calls
	/// Steam and the file system synchronously.
	/// </summary>
	public AchievementManager()
	{
		bReady = false;
		_achievementsUnlocked = new Hashtable();
		_steamSDK = ManagedSteam.Steam.Instance;
		
		LoadAchievementsFile();
		
		bReady = true;
	}
	
	#region Accessors
	public bool bHasSwitchedWeaponOnCurrentLevel{
		get {return _bHasSwitchedWeaponOnCurrentLevel;}
		set {_bHasSwitchedWeaponOnCurrentLevel = value;}
	}
	
	public string firstWeaponUsedInLevel{
		get {return _firstWeaponUsedInLevel; }
		set { _firstWeaponUsedInLevel = value; }
	}
	
	public bool bPlayingThroughWith3Friends{
		get { return _bPlayingThroughWith3Friends; }
		set { _bPlayingThroughWith3Friends = value; }
	}
	
	/// <summary>
	/// The unlock check lives in the setter, not the field: a value of 120584 or more grants
	/// WHAT_DAY_IS_IT unless Steam already reports it. Loading and Reset write the field directly,
	/// so they never trigger it.
	/// </summary>
	public int achievement6KillCount{
		get { return _achievement6KillCount; }
		set { _achievement6KillCount = value;
			if( _achievement6KillCount >= AchievementDefs.kWhatDayKillCount ){
				if( ! GetAchievement( eAchievementID.WHAT_DAY_IS_IT) ){
					SetAchievement( eAchievementID.WHAT_DAY_IS_IT );
				}
			}
		}
	}
	
	public bool bHasUsedNonMeleeOnGordonBennet{
		get { return _bHasUsedNonMeleeOnGordonBennet; }
		set { _bHasUsedNonMeleeOnGordonBennet = value; }
	}
	
	public bool bHasUsedNonMeleeOnQueenYatcha{
		get { return _bHasUsedNonMeleeOnQueenYatcha; }
		set { _bHasUsedNonMeleeOnQueenYatcha = value; }
	}
	
	public bool bHasUsedOnlyTheSawnOffOrChainsaw{
		get { return _bHasUsedOnlyTheSawnOffOrChainsaw; }
		set { _bHasUsedOnlyTheSawnOffOrChainsaw = value; }
	}
	
	public bool bTrackingForCheevo12Healing{
		get { return _bTrackingForCheevo12Healing; }
		set { _bTrackingForCheevo12Healing = value; }
	}
	
	public bool bTwoSecondsPassed{
		get { return _bTwoSecondsPassed; }
		set { _bTwoSecondsPassed = value; }
	}
	
	public bool bHasUsedNonMeleeOnOldRashimer{
		get { return _bHasUsedNonMeleeOnOldRashimer; }
		set { _bHasUsedNonMeleeOnOldRashimer = value; }
	}
	
	/// <summary>
	/// Unlocks once the count exceeds kSingleWorldBodyCountTarg, which is 4 * 50 - 1 = 199, so the
	/// 200th body is the first that qualifies.
	/// </summary>
	public int achievement15BodyCountSingleWorld{
		get { return _achievement15BodyCountSingleWorld; }
		set { _achievement15BodyCountSingleWorld = value;
			if( _achievement15BodyCountSingleWorld > AchievementDefs.kSingleWorldBodyCountTarg ){
				if( ! GetAchievement( eAchievementID.BEST_KIND_OF_TOMORROW) ){
					SetAchievement( eAchievementID.BEST_KIND_OF_TOMORROW );
				}
			}
		}
	}
	
	/// <summary>
	/// Grants SENSATIONAL once the count reaches 10.
	/// </summary>
	public int achievement16KillSpecialKills{
		get { return _achievement16KillSpecialKills; }
		set { _achievement16KillSpecialKills = value;
			if( _achievement16KillSpecialKills >= AchievementDefs.kKillionaireSecialKills ){
				if( ! GetAchievement( eAchievementID.SENSATIONAL) ){
					SetAchievement( eAchievementID.SENSATIONAL );
				}
			}
		}
	}
	
	/// <summary>
	/// Grants DEAD_OR_ALIVE at 1987 or more.
	/// </summary>
	public int achievement18BionicKillCount{
		get { return _achievement18BionicKillCount; }
		set { _achievement18BionicKillCount = value;
			if( _achievement18BionicKillCount >= AchievementDefs.kBionicKillsWithoutDying ){
				if( ! GetAchievement( eAchievementID.DEAD_OR_ALIVE) ){
					SetAchievement( eAchievementID.DEAD_OR_ALIVE );
				}
			}
		}
	}
		
	public bool bReady
	{
		get;
		private set;
	}
	
	public string achievementFileName
	{
		get { return kAchievementFileName; }
	}
	
	#endregion
	
	#region Public Methods
	
	/// <summary>
	/// Restores only per-run tracking. The saved kill counters, the special-kill count, the
	/// non-melee flags and the weapon-switch fields keep their values.
	/// </summary>
	public void Reset()
	{
		_bPlayingThroughWith3Friends = true;
		_achievement15BodyCountSingleWorld = 0;
		_bHasUsedOnlyTheSawnOffOrChainsaw = true;
		_bTwoSecondsPassed = false;
		_bTrackingForCheevo12Healing = false;
	}
	
	//save achievements to file
	public void Save()
	{
		SaveAchievementsFile();	
	}
	
	/// <summary>
	/// Does nothing unless Steam is present, the user is logged on and the persona is not offline;
	/// in that case the unlock is not recorded locally either.
	/// </summary>
	public void SetAchievement(eAchievementID id)
	{
		if(_steamSDK != null && _steamSDK.User.IsLoggedOn() && Steam.Instance.Friends.GetPersonaState() != PersonaState.Offline)
		{
			string steamStringID = GetAchievementIdForEnumType(id);
			// The unlock is recorded and saved before the all-held check, so the achievement just
			// granted counts toward it.
			_achievementsUnlocked[steamStringID] = true;
			SaveAchievementsFile();
			
			bool bAchEndGameUnlock = true;
			// Walks keys 1_0 to 1_18; any absent or false entry clears the flag, so GAME_OVER is
			// granted only when all 19 others are held locally.
			for(int i = 0; i < (int)eAchievementID.GAME_OVER; i++){ //not game over.. this is unlocked now.
				string achievementKey = "NEW_ACHIEVEMENT_1_" + i;
				if( ! _achievementsUnlocked.ContainsKey( achievementKey )){
					bAchEndGameUnlock = false;
				}else if( ! (bool)_achievementsUnlocked[achievementKey] ){
					bAchEndGameUnlock = false;
				}
			}
			
			if(_steamSDK != null)
			{
				if(bAchEndGameUnlock){
					_steamSDK.Stats.SetAchievement( kAchieveSPGameOver);
					_steamSDK.Stats.StoreStats();
				}
				
				// An id without a mapped key gives null and is skipped; StoreStats runs only when
				// Steam accepts the set.
				if(steamStringID != null && _steamSDK.Stats.SetAchievement(steamStringID))
				{
					_steamSDK.Stats.StoreStats();
					Debug.Log("Steam: Successfully submited achievement (" + id + ")");
				}
			}
		}
	}
	
	/// <summary>
	/// Reads Steam's state rather than the local table. Logs an error and returns false when there
	/// is no Steam instance or the id has no key.
	/// </summary>
	public bool GetAchievement(eAchievementID id)
	{
		if(_steamSDK != null)
		{
			string steamStringID = GetAchievementIdForEnumType(id);
		
			if(steamStringID != null)
			{
				bool value  = false;
				_steamSDK.Stats.GetAchievement(steamStringID, out value);
				return value;
			}
		}
		
		Debug.LogError("Steam: Failed to get the achievement ("+id+")");
		return false;
	}
	
	#endregion
	
	#region Private Methods
	
	private void LoadAchievementsFile()
	{
		string[] data = new String[3];
		
		// On success, data is filled with the stored strings.
		bool bSuccess = GameSettings.LoadFile(kAchievementFileName, out data); 
		
		if( !bSuccess )
		{
			Debug.Log("Achievement file not found");
			// Seeds all 20 keys, 1_0 to 1_19, from what Steam reports, or false when there is no
			// Steam instance.
			for(int i=0; i<20;i++)
			{
				bool val = false;
				string steamStringID = "NEW_ACHIEVEMENT_1_" + i; //id
				if(_steamSDK != null)
				{
					_steamSDK.Stats.GetAchievement(steamStringID, out val);
				}
				_achievementsUnlocked.Add(steamStringID, val);
			}
			
			_achievement6KillCount = 0;
			_achievement18BionicKillCount = 0;
			
			_bHasUsedNonMeleeOnGordonBennet = false;
			_bHasUsedNonMeleeOnQueenYatcha = false;
			_bHasUsedNonMeleeOnOldRashimer = false;
			
			// Writes the seeded table and zeroed counters, then loads again so the new file goes
			// through the parse path.
			SaveAchievementsFile();
			
			LoadAchievementsFile();
		}else{
			//Parse file
			ParseAchievementsFile(data[2].ToString()); // index 2 is what we should be using.. as 0,1 are using for making this functional.
		}
	}
	
	private void ParseAchievementsFile(string fileString)
	{
		Hashtable decodedJSON = (Hashtable)MiniJSON.jsonDecode(fileString);
		
		// A null result means the text did not decode; the current in-memory state is saved over
		// the file instead.
		if( decodedJSON == null){
			Debug.LogError("Bad Achievement Data: Resetting" );
			SaveAchievementsFile();
			return;
		}
		
		_achievementsUnlocked = decodedJSON[kUnlocksHashTable] as Hashtable;
		Hashtable dec_STatsHash = decodedJSON[kSpecsHashTable] as Hashtable;
		
		// Counters are stored as strings, so they pass through ToString and int.Parse.
		_achievement6KillCount = int.Parse(dec_STatsHash[kAchievement6IDKillCountID].ToString());
		_achievement18BionicKillCount = int.Parse(dec_STatsHash[kAchievement18IDBionicKills].ToString());
		 
		//Update the achievements each load
		if(_steamSDK != null)
		{
			// Re-sends each locally unlocked achievement to Steam, then stores the stats once
			// after the loop.
			for(int i = 0; i < 20; i++)
			{
				string achievementKey = "NEW_ACHIEVEMENT_1_" + i;
				if(_achievementsUnlocked.ContainsKey(achievementKey) && (bool)_achievementsUnlocked[achievementKey])
				{
					_steamSDK.Stats.SetAchievement(achievementKey);
				}
			}
			
			_steamSDK.Stats.StoreStats();
		}
	}
		
	/// <summary>
	/// Rebuilds the JSON from memory: the unlock table as it stands and the two persisted counters
	/// as strings. It also sets the TF_Total_Kills stat without calling StoreStats.
	/// </summary>
	private void SaveAchievementsFile()
	{
		Hashtable tempTable = new Hashtable();
		
		Hashtable tempHash = new Hashtable();
		tempHash.Add( kAchievement6IDKillCountID, _achievement6KillCount.ToString() );
		tempHash.Add( kAchievement18IDBionicKills, _achievement18BionicKillCount.ToString() );
		
		if( _steamSDK != null){
			_steamSDK.Stats.SetStat("TF_Total_Kills", _achievement6KillCount);
		}
		
		tempTable[kUnlocksHashTable] = _achievementsUnlocked;
		tempTable[kSpecsHashTable] = tempHash;

        string encodedJSON = GA_MiniJSON.JsonEncode(tempTable);
		// The encoded text is saved as a single-element string array.
		string[] toSave = new string[] { encodedJSON };
				
		GameSettings.SaveFile(kAchievementFileName, toSave);
	}
	
	/// <summary>
	/// Returns null for a value outside the listed cases, and callers treat null as no mapping.
	/// </summary>
	private string GetAchievementIdForEnumType(eAchievementID id)
	{
		switch(id)
		{
			default: return null;
				
				//Select the correct string constant
			case eAchievementID.GET_TO_THE_CHOPPA: 			{ return kAchieveSPChoppa; }
			case eAchievementID.LETHAL_WEAPON: 				{ return kAchieveSPLethalWep; }
			case eAchievementID.THE_PRICE: 					{ return kAchieveSPPricey; }
			case eAchievementID.ORDINARY_GUY: 				{ return kAchieveSPOrdinary; }
			case eAchievementID.STICK_AROUND: 				{ return kAchieveMPStickAround; }
			case eAchievementID.THIS_IS_HEAVY: 				{ return kAchieveSPHeavy; }
			case eAchievementID.WHAT_DAY_IS_IT: 			{ return kAchieveSPDayDateYear; }
			case eAchievementID.DONT_NEED_A_GUN: 			{ return kAchieveSPDontNeedGun; }
			case eAchievementID.DO_IT_NOW: 					{ return kAchieveSPDoItNow; }
			case eAchievementID.DIE_HARD: 					{ return kAchieveSPDieHard; }
			case eAchievementID.GROOVY: 					{ return kAchieveSPGroovy; }
			case eAchievementID.THIS_IS_A_KNIFE: 			{ return kAchieveMPThisKnife; }
			case eAchievementID.BLOODSPORT: 				{ return kAchieveSPBloodSport; }
			case eAchievementID.KNOCK_KNOCK: 				{ return kAchieveSPKnockKnock; }
			case eAchievementID.TO_HELL_WITH_YOU: 			{ return kAchieveSPToHellWithYou; }
			case eAchievementID.BEST_KIND_OF_TOMORROW: 		{ return kAchieveSPBest2Morrow; }
			case eAchievementID.SENSATIONAL: 				{ return kAchieveSPSensational; }
			case eAchievementID.ONLY_IN_RERUN: 				{ return kAchieveSPRerun; }
			case eAchievementID.DEAD_OR_ALIVE: 				{ return kAchieveSPDeadOrAlive; }
			case eAchievementID.GAME_OVER: 					{ return kAchieveSPGameOver; }
		}
	}
	
	#endregion
}
