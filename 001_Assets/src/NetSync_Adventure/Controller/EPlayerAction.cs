public enum EPlayerAction {
}
