/// <summary>
/// Boss phase trigger kinds; Health is the only member, value 0.
/// </summary>
public enum EBossPhaseTrigger {
	Health
}
