/// <summary>
/// Seven target-selection methods, Nearest through RandomTarget, valued 0 to 6.
/// </summary>
public enum ETargetMethod {
	Nearest,
	LeastHealth,
	MostHealth,
	ShootingMost,
	HurtingMost,
	Furthest,
	RandomTarget
}
