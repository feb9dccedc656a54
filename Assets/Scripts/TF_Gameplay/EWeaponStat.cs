/// <summary>
/// Per-weapon statistics: shots fired and hit, damage, critical hits and kills.
/// </summary>
public enum EWeaponStat {
	ShotsFired,
	ShotsHit,
	DamageDealt,
	CriticalHits,
	KillCount
}
