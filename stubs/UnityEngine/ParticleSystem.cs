// Stands in for UnityEngine (Unity engine runtime): ParticleSystem (playing state only; emits nothing).
namespace UnityEngine {
	public class ParticleSystem : Component {
		public bool isPlaying { get; private set; }
		public bool isPaused { get; private set; }
		public bool loop = true;
		public float duration = 5f;
		public Color startColor = Color.white;
		public void Play() { isPlaying = true; isPaused = false; }
		public void Stop() { isPlaying = false; isPaused = false; }
		public void Pause() { isPlaying = false; isPaused = true; }
		public void Clear() { }
		public static implicit operator Transform(ParticleSystem p) { return p == null ? null : p.transform; }
	}
}
