/*
 * Keeps running totals for one weapon (shots fired and hit, damage, critical hits and kills) that
 * are saved and loaded as a single text line. The string constructor parses the format that
 * ExportWeaponStats writes, and UpdateStats adds to one total at a time.
 */
using System;
using System.Globalization;
using UnityEngine;

public class WeaponStats
{
	private EWeapons WeaponType;
	private int shotsFired;
	private int shotsHit;
	private float damageDealt;
	private int criticalHits;
	private int killCount;
	
	public int TotalKills { get { return killCount; } }
	
	/// <summary>
	/// Parses comma-separated Key:Value pairs such as "Weapon:3,ShotsFired:10,DamageDealt:12.5".
	/// Unknown keys are skipped, and any key that is missing leaves its field at 0.
	/// </summary>
	public WeaponStats(string importData)
	{
		string[] batchSplit = importData.Split(new char[]{','});
		for(int i = 0; i < batchSplit.Length; i++)
		{
			string[] pairSplit = batchSplit[i].Split(new char[]{':'});
			switch (pairSplit[0])
			{
			case "Weapon":
				WeaponType = (EWeapons)int.Parse(pairSplit[1]);
				break;
			case "ShotsFired":
				shotsFired = int.Parse(pairSplit[1]);
				break;
			case "ShotsHit":
				shotsHit = int.Parse(pairSplit[1]);
				break;
			case "DamageDealt":
				// Using the invariant culture here and in the export keeps the decimal point a
				// dot, so saved damage reads back the same under any locale.
				damageDealt = float.Parse(pairSplit[1], CultureInfo.InvariantCulture);
				break;
			case "CriticalHits":
				criticalHits = int.Parse(pairSplit[1]);
				break;
			case "KillCount":
				killCount = int.Parse(pairSplit[1]);
				break;
			}
		}
	}
	
	public WeaponStats(EWeapons weapon)
	{
		WeaponType = weapon;
	}
	
	/// <summary>
	/// stats[1] is the EWeaponStat as a boxed int and stats[2] is the amount; stats[0] is not read
	/// here. The amount must be boxed as an int, or as a float for DamageDealt, because unboxing
	/// needs the exact type.
	/// </summary>
	public void UpdateStats(params object[] stats)
	{
		EWeaponStat weaponStat = (EWeaponStat)(int)stats[1];
		
		switch (weaponStat)
		{
		case EWeaponStat.ShotsFired:
			shotsFired += (int)stats[2];
			break;
		case EWeaponStat.ShotsHit:
			shotsHit += (int)stats[2];
			break;
		case EWeaponStat.DamageDealt:
			damageDealt += (float)stats[2];
			break;
		case EWeaponStat.CriticalHits:
			criticalHits += (int)stats[2];
			break;
		case EWeaponStat.KillCount:
			killCount += (int)stats[2];
			break;
		}
	}
	
	public string ExportWeaponStats()
	{
		string str = string.Empty;
		str += "Weapon:"+(int)WeaponType;
		str += ",ShotsFired:"+shotsFired;
		str += ",ShotsHit:"+shotsHit;
		str += ",DamageDealt:"+damageDealt.ToString(CultureInfo.InvariantCulture);
		str += ",CriticalHits:"+criticalHits;
		str += ",KillCount:"+killCount;
		
		return str;
	}
}
