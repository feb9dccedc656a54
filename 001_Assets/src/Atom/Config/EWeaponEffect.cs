public enum EWeaponEffect {
	None
}
