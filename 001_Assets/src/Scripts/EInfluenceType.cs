public enum EInfluenceType {
}
