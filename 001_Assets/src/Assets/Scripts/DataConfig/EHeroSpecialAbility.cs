public enum EHeroSpecialAbility {
}
