// Stands in for A* Pathfinding Project (Pathfinding): only its namespace; the scripts import it and use no type from it.
namespace Pathfinding {
	public enum PathState { Created }
}
