/// <summary>
/// Four text categories: Achievements, Menu, Story and Credits, valued 0 to 3.
/// </summary>
public enum ELanguageCategory {
	Achievements,
	Menu,
	Story,
	Credits
}
