/// <summary>
/// Six character identifiers, JohnStrong (0) through DrHenk (5).
/// </summary>
public enum ECharacters {
	JohnStrong,
	MacMillan,
	Miller,
	BionicCop,
	Conchita,
	DrHenk
}
