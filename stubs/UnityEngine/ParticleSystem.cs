// Stands in for UnityEngine (Unity engine runtime): ParticleSystem (playing state only; emits nothing).
namespace UnityEngine {
	public class ParticleSystem : Component {
		public bool isPlaying { get; private set; }
		public bool isPaused { get; private set; }
		public void Play() { isPlaying = true; isPaused = false; }
		public void Stop() { isPlaying = false; isPaused = false; }
	}
}
