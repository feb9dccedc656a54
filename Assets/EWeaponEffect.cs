/// <summary>
/// Weapon effect kinds; None is the only member, value 0.
/// </summary>
public enum EWeaponEffect {
	None
}
