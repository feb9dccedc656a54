/// <summary>
/// Three zombie variants named A, B and C, valued 0 to 2.
/// </summary>
public enum EZombieType {
	A,
	B,
	C
}
