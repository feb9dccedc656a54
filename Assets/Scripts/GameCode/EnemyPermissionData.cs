/// <summary>
/// Parses one comma line into config ID, allowed flag, spawn cap and pool chance; fewer than four
/// fields, or bad values, throw.
/// </summary>
public class EnemyPermissionData {
	public int EnemyConfigID;
	public bool EnemyAllowedInLevel;
	public int EnemyTypeSpawnCap;
	public int EnemyChanceToAddToPool;

	public EnemyPermissionData(string import) {
		string[] data = import.Split(',');
		EnemyConfigID = int.Parse(data[0]);
		EnemyAllowedInLevel = bool.Parse(data[1]);
		EnemyTypeSpawnCap = int.Parse(data[2]);
		EnemyChanceToAddToPool = int.Parse(data[3]);
	}
}
