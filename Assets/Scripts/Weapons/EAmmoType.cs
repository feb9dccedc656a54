/// <summary>
/// Whether a weapon's ammo travels as projectiles or as a beam.
/// </summary>
public enum EAmmoType {
	Projectile,
	Beam
}
