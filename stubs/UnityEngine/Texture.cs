// Stands in for UnityEngine (Unity engine runtime): Texture, Texture2D, RenderTexture, MovieTexture (sizes and play state only).
namespace UnityEngine {
	public class Texture : Object {
		public virtual int width { get; set; } = 64;
		public virtual int height { get; set; } = 64;
	}

	public class Texture2D : Texture {
		public Texture2D() { }
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		public void ReadPixels(Rect source, int destX, int destY) { }
		public byte[] EncodeToPNG() { return new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }; }
		/// <summary>
		/// Any non-empty data counts as loaded and width and height stay unchanged, unlike Unity,
		/// which decodes the image and resizes the texture to match.
		/// </summary>
		public bool LoadImage(byte[] data) { return data != null && data.Length > 0; }
	}

	public class RenderTexture : Texture {
		public static RenderTexture active;
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
	}

	public class MovieTexture : Texture {
		public AudioClip audioClip = new AudioClip();
		public bool loop;
		public bool isPlaying { get; private set; }
		public bool isReadyToPlay { get { return true; } }
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}
}
