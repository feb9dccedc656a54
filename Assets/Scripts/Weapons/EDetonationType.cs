/// <summary>
/// Whether an explosive detonates on impact or after a timer.
/// </summary>
public enum EDetonationType {
	Impact,
	Timer
}
