public class AchievementDefs
{
	public const int kThePriceCost = 50000;
	
	public const int kWhatDayKillCount = 120584;

	public const int kBionicKillsWithoutDying = 1987;
	public const int kKillionaireSecialKills = 10;

	/// <summary>
	/// Evaluates to 199, one below 4 * 50.
	/// </summary>
	public const int kSingleWorldBodyCountTarg = (4 * 50) -1; //4 person campaign play through, skipping all optionials
}
