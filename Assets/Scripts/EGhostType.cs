/// <summary>
/// Three ghost variants named A, B and C, valued 0 to 2.
/// </summary>
public enum EGhostType {
	A,
	B,
	C
}
