/// <summary>
/// Influence type enum with no members; only its zero default exists.
/// </summary>
public enum EInfluenceType {
}
