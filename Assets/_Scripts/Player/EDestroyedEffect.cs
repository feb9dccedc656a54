/// <summary>
/// Effect played on destruction: none, an explosion or a cluster.
/// </summary>
public enum EDestroyedEffect {
	None,
	Explosion,
	Cluster
}
