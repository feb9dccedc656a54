/*
 * Loads Config/gameplayConfig into a 5 by 4 grid of GameplayLevelStructure, indexed by theme and
 * stage. A "[theme,stage]" header starts a new structure, and the key=value lines after it go to
 * that structure. Blank lines and # comments are skipped, and lines before the first header are
 * dropped. GetStructureForCurrentLevel returns the current cell, or a looped copy whose enemy
 * permissions merge stages 0 through the current one.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameplayManager {
	private GameplayLevelStructure[,] _levels;

	public void Load() {
		_levels = new GameplayLevelStructure[5, 4];
		string[] data = ((TextAsset)Resources.Load("Config/gameplayConfig", typeof(TextAsset))).text.Split('\n');
		GameplayLevelStructure current = null;
		for (int i = 0; i < data.Length; i++) {
			string line = data[i].Trim();
			if (line.Length == 0 || line[0] == '#') {
				continue;
			}
			if (line[0] == '[') {
				string[] key = line.Substring(1, line.Length - 2).Split(',');
				current = new GameplayLevelStructure();
				_levels[int.Parse(key[0]), int.Parse(key[1])] = current;
			} else if (current != null) {
				current.ImportLine(line);
			}
		}
	}

	public GameplayLevelStructure GetStructureForCurrentLevel(bool bLooped = false) {
		int theme = (int)CentralHQ.WorldTheme;
		int stage = (int)CentralHQ.WorldStage;
		GameplayLevelStructure level = _levels[theme, stage];
		if (!bLooped) {
			return level;
		}
		GameplayLevelStructure looped = new GameplayLevelStructure();
		looped.EnemyCaps = level.EnemyCaps;
		looped.MaxEnemyLockons = level.MaxEnemyLockons;
		looped.MaxObjectives = level.MaxObjectives;
		looped.ObjectiveCaps = level.ObjectiveCaps;
		looped.NightColour = level.NightColour;
		Dictionary<int, EnemyPermissionData> merged = new Dictionary<int, EnemyPermissionData>();
		for (int s = 0; s <= stage; s++) {
			foreach (EnemyPermissionData p in _levels[theme, s].EnemyPermissions) {
				// Only allowed entries are merged, and for a repeated ID the higher spawn cap
				// wins: ID 3 with cap 2 in stage 0 and cap 5 in stage 1 keeps the stage 1 entry.
				if (p.EnemyAllowedInLevel && (!merged.ContainsKey(p.EnemyConfigID) || merged[p.EnemyConfigID].EnemyTypeSpawnCap < p.EnemyTypeSpawnCap)) {
					merged[p.EnemyConfigID] = p;
				}
			}
		}
		looped.EnemyPermissions.AddRange(merged.Values);
		return looped;
	}
}
