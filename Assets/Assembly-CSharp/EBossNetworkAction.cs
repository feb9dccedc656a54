/// <summary>
/// Boss network action codes with fixed values; 4, 7 and 8 are unassigned.
/// </summary>
public enum EBossNetworkAction {
	BossPositionUpdate = 0,
	BossHealthUpdate = 1,
	BossPlayAnimation = 2,
	BossSpawnObject = 3,
	BossTriggerNextPhase = 5,
	BossStartAttack = 6,
	BossUpdateAnimTorso = 9,
	BossUpdateAnimFeet = 10,
	BossDeath = 11,
	BossSetAttackState = 12,
	BossTargetChanged = 13,
	BossSetAttackStage = 14,
	Custom = 15
}
