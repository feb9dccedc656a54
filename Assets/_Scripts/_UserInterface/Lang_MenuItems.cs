/// <summary>
/// Integer language keys for menu item captions, spaced ten apart from 1900 to 1940.
/// </summary>
public static class Lang_MenuItems {
	public const int SINGLE_PLAYER = 1900;
	public const int CO_OP_SURVIVE_OR_DIE = 1910;
	public const int CO_OP_SIEGE_MODE_OR_DIE = 1920;
	public const int CO_OP_THIS_IS_THE_END = 1930;
	public const int PAGE = 1940;
}
