/// <summary>
/// Ammo sprite kinds, from bullets to an invisible projectile.
/// </summary>
public enum EAmmoSprite {
	Bullet,
	Pellet,
	Plasma,
	Grenade,
	Molotov,
	RPG,
	Fire,
	Ice,
	Snowball,
	Electric,
	NeutronBall,
	GhostTrap,
	SludgeGrenade,
	Invisible
}
