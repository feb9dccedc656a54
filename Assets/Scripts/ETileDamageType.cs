/// <summary>
/// Tile damage kinds: None (0) and Explosive (1).
/// </summary>
public enum ETileDamageType {
	None,
	Explosive
}
