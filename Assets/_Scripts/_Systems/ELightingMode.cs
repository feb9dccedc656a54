/// <summary>
/// Names the two lighting states, Day and Night.
/// </summary>
public enum ELightingMode {
	Day,
	Night
}
