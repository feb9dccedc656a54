/// <summary>
/// Tile objective kinds: None (0) and RadioTower (1).
/// </summary>
public enum ETileObjectiveType {
	None,
	RadioTower
}
