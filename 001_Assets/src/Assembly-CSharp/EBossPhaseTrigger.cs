public enum EBossPhaseTrigger {
	Health
}
