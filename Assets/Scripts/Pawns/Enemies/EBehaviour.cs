/// <summary>
/// Enemy behaviour modes: attacking, defending, holding off or seeking cover.
/// </summary>
public enum EBehaviour {
	Attack,
	Defend,
	StandOff,
	FindCover
}
