/// <summary>
/// Two members with fixed values: HoverDrone is 22, ZombieA is 43.
/// </summary>
public enum ERadiusEffects {
	HoverDrone = 22,
	ZombieA = 43
}
