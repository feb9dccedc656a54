/// <summary>
/// Beam states Idle (0) and Active (1); BeamDamager damages only when Active.
/// </summary>
public enum EBeamState {
	Idle,
	Active
}
