public enum EMovementStyle {
}
