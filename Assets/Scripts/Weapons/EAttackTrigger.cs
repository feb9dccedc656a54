/// <summary>
/// Whether an attack fires on a timer or by proximity.
/// </summary>
public enum EAttackTrigger {
	Timer,
	Proximity
}
