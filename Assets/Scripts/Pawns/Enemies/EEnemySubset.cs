/// <summary>
/// Enemy variants; Normal is zero, so it is the default value.
/// </summary>
public enum EEnemySubset {
	Normal = 0,
	Champion,
	Medic,
	Supply,
	Cash
}
