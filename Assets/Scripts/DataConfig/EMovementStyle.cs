/// <summary>
/// No members are declared; the default value 0 is the only one.
/// </summary>
public enum EMovementStyle {
}
