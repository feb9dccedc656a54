public enum EMenuAction {
	Back
}
