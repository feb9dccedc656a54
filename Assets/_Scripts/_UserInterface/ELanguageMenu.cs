/// <summary>
/// Integer language keys for menu text, all in the 1700s.
/// </summary>
public static class ELanguageMenu {
	public const int ButtonStart = 1700;
	public const int StartGame = 1710;
	public const int WaitingforPlayers = 1720;
	public const int Joinlate = 1740;
	public const int Start = 1750;
}
