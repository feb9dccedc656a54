/// <summary>
/// Join states from Inactive (0) through CharacterSelect and WeaponSelect to LockedIn (3).
/// </summary>
public enum EJoinState {
	Inactive = 0,
	CharacterSelect,
	WeaponSelect,
	LockedIn
}
