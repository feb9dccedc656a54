/// <summary>
/// Menu actions; Back is the only one defined.
/// </summary>
public enum EMenuAction {
	Back
}
