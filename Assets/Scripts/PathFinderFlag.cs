/// <summary>
/// Pathfinder cell flags, each a separate bit so several combine in one byte.
/// </summary>
public enum PathFinderFlag : byte {
	Walkable = 1,
	Wall = 2,
	Obstacle = 4,
	Cover = 8,
	Destructable = 16,
	Flammable = 32
}
