public enum EActiveTheme {
}
