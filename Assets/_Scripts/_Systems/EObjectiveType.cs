/// <summary>
/// Kinds of objective an Objective can carry: Random or TargetBuilding.
/// </summary>
public enum EObjectiveType {
	Random,
	TargetBuilding
}
