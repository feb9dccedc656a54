public enum EAttackType {
}
