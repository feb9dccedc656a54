/// <summary>
/// Enum with no named members; only its default zero exists.
/// </summary>
public enum EActiveTheme {
}
