/// <summary>
/// Weapon jam states, None or Firing, with None as the default.
/// </summary>
public enum EWeaponJamState {
	None,
	Firing
}
