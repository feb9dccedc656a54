/*
 * Holds one level's spawn settings, filled from key=value text by ImportLine. The enemycaps and
 * objectivecaps keys take comma-separated int lists, night takes four invariant-culture floats for
 * RGBA, and each enemy line adds one EnemyPermissionData. Unknown keys are ignored.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class GameplayLevelStructure {
	public int[] EnemyCaps = new int[4];
	public List<EnemyPermissionData> EnemyPermissions = new List<EnemyPermissionData>();
	public int MaxEnemyLockons;
	public int MaxObjectives;
	public int[] ObjectiveCaps = new int[3];
	public Color NightColour;

	/// <summary>
	/// Each flag is true when its slot's cap is above zero; an objectivecaps list with fewer than
	/// three values makes the later flags throw.
	/// </summary>
	public bool ObjectiveSpawnHut { get { return ObjectiveCaps[0] > 0; } }
	public bool ObjectiveRadioTower { get { return ObjectiveCaps[1] > 0; } }
	public bool ObjectiveChopper { get { return ObjectiveCaps[2] > 0; } }

	public void ImportLine(string line) {
		// Splits at the first '=', so a value may contain more '=' signs; a line with none makes
		// Substring throw.
		int split = line.IndexOf('=');
		string key = line.Substring(0, split).Trim();
		string value = line.Substring(split + 1).Trim();
		switch (key) {
			case "enemycaps": EnemyCaps = ParseInts(value); break;
			case "lockons": MaxEnemyLockons = int.Parse(value); break;
			case "maxobjectives": MaxObjectives = int.Parse(value); break;
			case "objectivecaps": ObjectiveCaps = ParseInts(value); break;
			case "night":
				string[] c = value.Split(',');
				NightColour = new Color(ParseFloat(c[0]), ParseFloat(c[1]), ParseFloat(c[2]), ParseFloat(c[3]));
				break;
			case "enemy": EnemyPermissions.Add(new EnemyPermissionData(value)); break;
		}
	}

	static int[] ParseInts(string value) {
		string[] data = value.Split(',');
		int[] result = new int[data.Length];
		for (int i = 0; i < data.Length; i++) {
			result[i] = int.Parse(data[i]);
		}
		return result;
	}

	static float ParseFloat(string value) {
		return float.Parse(value, CultureInfo.InvariantCulture);
	}
}
