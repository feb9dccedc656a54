/// <summary>
/// Stages 0 to 3, matching the four stage columns of the level arrays.
/// </summary>
public enum EWorldStage {
	StageOne = 0,
	StageTwo,
	StageThree,
	StageBoss = 3
}
