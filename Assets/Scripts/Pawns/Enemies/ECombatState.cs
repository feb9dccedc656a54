/// <summary>
/// Enemy awareness states, from idle through alert to searching.
/// </summary>
public enum ECombatState {
	Idle,
	Alert,
	Searching
}
