/// <summary>
/// Tile kinds: None (0) and Landmine (1).
/// </summary>
public enum ETileType {
	None,
	Landmine
}
