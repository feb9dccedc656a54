/// <summary>
/// Special ammo behaviours, with None as the default value.
/// </summary>
public enum EAmmoBehaviour {
	None,
	Seeking,
	Ricochet,
	Ignite,
	Freeze,
	Electricity,
	Poison,
	SlowTime,
	DisperseBeam,
	WeaponTriggerJam
}
