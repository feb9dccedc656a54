/// <summary>
/// Five themes, 0 to 4, matching the five world rows in the level arrays.
/// </summary>
public enum ETheme {
	Coastal = 0,
	Jungle,
	Gameshow,
	Ghosts,
	Foundry = 4
}
