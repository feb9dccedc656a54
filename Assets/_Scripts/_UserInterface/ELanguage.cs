/// <summary>
/// Languages with fixed numbering: English 0, French 1, German 2, Russian 3.
/// </summary>
public enum ELanguage {
	English = 0,
	French,
	German,
	Russian = 3
}
