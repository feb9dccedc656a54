/// <summary>
/// How an enemy moves while idle: staying put, roaming or patrolling.
/// </summary>
public enum EIdleMovementStyle {
	Stationary,
	Roam,
	Patrol
}
