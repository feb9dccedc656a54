/// <summary>
/// Whether an enemy attacks at close range or from a distance.
/// </summary>
public enum EEnemyAttackType {
	Melee,
	Ranged
}
