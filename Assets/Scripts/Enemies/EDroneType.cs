/// <summary>
/// Three drone variants named A, B and C, valued 0 to 2.
/// </summary>
public enum EDroneType {
	A,
	B,
	C
}
