/// <summary>
/// Four boss spawn object kinds, two gloops and two balls, valued 0 to 3.
/// </summary>
public enum EBossNetworkSpawnObject {
	YatchaGloopHazardous,
	YatchaGloopSafe,
	RamiHealBall,
	RamiSpawnBall
}
