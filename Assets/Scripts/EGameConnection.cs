/// <summary>
/// Connection mode: Offline is 0 and Online is 1.
/// </summary>
public enum EGameConnection {
	Offline = 0,
	Online
}
