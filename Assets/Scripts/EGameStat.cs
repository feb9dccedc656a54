/// <summary>
/// Three stat kinds, TimePlayed, TotalKills and Weapon, valued 0 to 2.
/// </summary>
public enum EGameStat {
	TimePlayed,
	TotalKills,
	Weapon
}
