/// <summary>
/// Map tile type enum with no members; only its zero default exists.
/// </summary>
public enum EMapTileType {
}
