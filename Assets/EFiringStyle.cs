/// <summary>
/// Two firing styles: Standard (0) and Melee (1).
/// </summary>
public enum EFiringStyle {
	Standard,
	Melee
}
