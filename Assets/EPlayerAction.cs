/// <summary>
/// Four player actions, SwapWeapon, Reload, ThrowGrenade and Melee, valued 0 to 3.
/// </summary>
public enum EPlayerAction {
	SwapWeapon,
	Reload,
	ThrowGrenade,
	Melee
}
