/// <summary>
/// Optional enemy special role; Radio is the only one besides None.
/// </summary>
public enum EEnemySpeciality {
	None,
	Radio
}
