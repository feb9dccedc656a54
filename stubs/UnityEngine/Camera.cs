// Stands in for UnityEngine (Unity engine runtime): Camera (orthographic mapping only), Screen, QualitySettings, RenderSettings.
using System.Linq;

namespace UnityEngine {
	public class Camera : Behaviour {
		public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
		public float orthographicSize = 5f;
		public Rect rect = new Rect(0, 0, 1, 1);
		public int pixelWidth { get { return (int)(Screen.width * rect.width); } }
		public int pixelHeight { get { return (int)(Screen.height * rect.height); } }
		public float aspect { get { return pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight; } }

		public static Camera main { get { return (Camera)FindObjectsOfType(typeof(Camera)).FirstOrDefault(c => ((Camera)c).enabled && ((Camera)c).CompareTag("MainCamera")); } }

		/// <summary>
		/// Assumes an orthographic, unrotated camera, while Unity also handles perspective
		/// projection and the camera's rotation.
		/// </summary>
		public Vector3 WorldToViewportPoint(Vector3 p) {
			var d = p - transform.position;
			return new Vector3(0.5f + d.x / (2f * orthographicSize * aspect), 0.5f + d.y / (2f * orthographicSize), d.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 v) {
			var c = transform.position;
			return new Vector3(c.x + (v.x - 0.5f) * 2f * orthographicSize * aspect, c.y + (v.y - 0.5f) * 2f * orthographicSize, c.z + v.z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 s) { return ViewportToWorldPoint(new Vector3(s.x / pixelWidth, s.y / pixelHeight, s.z)); }
	}

	public static class Screen {
		public static int width = 1280;
		public static int height = 720;
		public static bool fullScreen;
		public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
	}

	public static class QualitySettings {
		public static int vSyncCount = 1;
	}

	public static class RenderSettings {
		public static Color ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
	}
}
