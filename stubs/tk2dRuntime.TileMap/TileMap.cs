// Stands in for 2D Toolkit tile maps (tk2dRuntime.TileMap): only its namespace; the scripts import it and use no type from it.
namespace tk2dRuntime.TileMap {
	public enum BuildFlags { Default }
}
