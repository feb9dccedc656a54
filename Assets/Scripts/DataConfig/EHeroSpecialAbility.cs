/// <summary>
/// Declares no members, so only the default value 0 is available.
/// </summary>
public enum EHeroSpecialAbility {
}
