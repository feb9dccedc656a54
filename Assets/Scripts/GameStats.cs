/*
 * Keeps play statistics (time played, total kills and a WeaponStats entry per weapon) in static
 * fields, loads them from a cloud file when the component starts and writes them back on each
 * level load. Start must run first, because it creates the dictionary that GetWeaponStats and
 * UpdateStatistic use. Saved data is one string of key=value segments joined by STAT_DELIMITER and
 * encrypted through EncryptionManager. Weapon entries nest inside that string as id#data pieces
 * joined by '@'. Loading and saving both do nothing unless Steam is enabled.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ManagedSteam;
using System;

public class GameStats : MonoBehaviour
{
	private const string STAT_DELIMITER = "[(garnetra_was_here)]";
	private const string STATS_FILENAME = "wstaprog.cfg";
	private static float timePlayed;
	private static int totalKills;
	private static Dictionary<EWeapons, WeaponStats> weaponStats;
	private static Steam steamSDK;

	void Start()
	{
		weaponStats = new Dictionary<EWeapons, WeaponStats>();
		steamSDK = Steam.Instance;
		LoadStatistics();
	}

	public static Dictionary<EWeapons, WeaponStats> WeaponStatistics
	{
		get { return weaponStats; }
	}

	/// <summary>
	/// Creates an empty WeaponStats the first time a weapon is asked for, so callers get an entry
	/// that stays stored in the shared table.
	/// </summary>
	public static WeaponStats GetWeaponStats(EWeapons weapon)
	{
		if(!weaponStats.ContainsKey(weapon))
		{
			weaponStats.Add(weapon, new WeaponStats(weapon));
		}

		return weaponStats[weapon];
	}

	/// <summary>
	/// value[0] is unboxed with an exact cast, so it must be a boxed float for TimePlayed and a
	/// boxed int for the other two cases. For Weapon, the whole array, id included, is passed on to
	/// UpdateStats.
	/// </summary>
	public static void UpdateStatistic(EGameStat gameStat, params object[] value)
	{
		switch(gameStat)
		{
			case EGameStat.TimePlayed:

				timePlayed = (float)value[0];
				break;

			case EGameStat.TotalKills:

				totalKills = (int)value[0];
				break;

			case EGameStat.Weapon:

				if (!weaponStats.ContainsKey((EWeapons)(int)value[0]))
				{
					weaponStats.Add((EWeapons)(int)value[0], new WeaponStats((EWeapons)(int)value[0]));
				}

				weaponStats[(EWeapons)(int)value[0]].UpdateStats(value);
				break;
		}
	}

	private bool DecryptFile(byte[] importData, out string import) 
	{
		return EncryptionManager.DecryptData(importData, out import);
	}
	
	private void LoadStatistics()
	{
		if(!GameSettings.SteamEnabled)
		{
			return;
		}

		//File does not exist
		if(!GameSettings.FileExists(STATS_FILENAME))
		{
			return;
		}

		// Clearing before parsing stops the Add calls below from meeting keys that an earlier load
		// left behind.
		if(weaponStats != null)
		{
			weaponStats.Clear();
		}

		byte[] encryptedData = GameSettings.CloudLoadFileBytes(STATS_FILENAME);
		string dataString = string.Empty;
		
		if(DecryptFile(encryptedData, out dataString))
		{
			string[] arrayOfSettings = dataString.Split(new string[] {STAT_DELIMITER}, StringSplitOptions.None);
			string[] detail;
			
			for(int i = 0; i < arrayOfSettings.Length; i++)
			{
				detail = arrayOfSettings[i].Split('=');
				
				// Segments without '=' are skipped, such as the leading padding string that
				// SaveStatistics writes.
				if(detail.Length <= 1)
				{
					continue;
				}
				
				switch(detail[0])
				{
					case "TotalKills":
						totalKills = int.Parse(detail[1]);
						break;
						
					case "TimePlayed":
						timePlayed = float.Parse(detail[1]);
						break;
						
					case "WeaponStats":
						string[] statsSplit = detail[1].Split('@');
						for(int j = 0; j < statsSplit.Length; j++)
						{
							// Pieces of 20 characters or fewer are ignored, including the empty
							// piece after the trailing '@'.
							if(statsSplit[j].Length > 20)
							{
								string[] weaponStat = statsSplit[j].Split('#');
								weaponStats.Add((EWeapons)int.Parse(weaponStat[0]), new WeaponStats(weaponStat[1]));
							}
						}
						
						break;
				}
			}
		}
	}

	public static void SaveStatistics()
	{
		if(!GameSettings.SteamEnabled)
		{
			return;
		}
		
		string dataToSave = string.Empty;
		dataToSave += "87b39tow35&$£W^&£6vh34v6£WHw36H$^f8942tg3nvothtgolirhengseagp[0ho;n.32wa";
		dataToSave += STAT_DELIMITER + "TimePlayed=" + timePlayed;
		dataToSave += STAT_DELIMITER + "TotalKills=" + totalKills;
		
		string weaponStatsString = string.Empty;
		foreach(KeyValuePair<EWeapons, WeaponStats> kvp in weaponStats)
		{
			weaponStatsString += string.Empty + (int)kvp.Key + "#" + kvp.Value.ExportWeaponStats() + "@";
		}

		dataToSave += STAT_DELIMITER + "WeaponStats=" + weaponStatsString;
		
		byte[] encryptedData = EncryptionManager.EncryptData(dataToSave);
		// The Steam Cloud write takes an unmanaged pointer, so the encrypted bytes are copied into
		// native memory first.
		IntPtr dataPointer = Marshal.AllocHGlobal(encryptedData.Length);
		Marshal.Copy(encryptedData, 0, dataPointer, encryptedData.Length);
		steamSDK.Cloud.Write(STATS_FILENAME, dataPointer, encryptedData.Length);
	}

	void OnLevelWasLoaded(int prevLevel)
	{
		// weaponStats stays null until Start has run, so a level load before then saves nothing.
		if(weaponStats != null)
		{
			SaveStatistics();
		}
	}
}
