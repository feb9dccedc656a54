/// <summary>
/// Names seven boss attack phases, Dormanet through Death, then None.
/// </summary>
public enum EBossAttackPhase {
	Dormanet,
	Intro,
	Movement,
	Attacking,
	Recovery,
	Death,
	None
}
