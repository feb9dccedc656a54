// Stands in for UnityEngine (Unity engine runtime): WWW (local file:// reads only; no network).
using System;
using System.IO;

namespace UnityEngine {
	public class WWW : IDisposable {
		public readonly string url;
		public byte[] bytes = new byte[0];
		public string error;
		public WWW(string url) {
			this.url = url;
			string path = url.StartsWith("file://") ? url.Substring(7) : null;
			if (path != null && File.Exists(path)) bytes = File.ReadAllBytes(path);
			else error = "no network in the stand-in";
			texture = new Texture2D { name = Path.GetFileNameWithoutExtension(url) };
			texture.LoadImage(bytes);
		}
		/// <summary>
		/// Always true; Unity's waits for the download.
		/// </summary>
		public bool isDone { get { return true; } }
		public Texture2D texture { get; private set; }
		public void Dispose() { }
	}
}
