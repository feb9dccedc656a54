// Stands in for 2D Toolkit (tk2d) text: tk2dTextMesh and tk2dFontData. Keeps the text, font and colours; draws nothing.
using UnityEngine;

public class tk2dFontData : MonoBehaviour {
	public const string DEFAULT_NAME = "Outage Standard data";
	static tk2dFontData _default;
	public float charWidth = 0.25f;
	public float lineHeight = 0.4f;

	public static tk2dFontData Default {
		get {
			if (!_default) {
				GameObject go = new GameObject(DEFAULT_NAME);
				DontDestroyOnLoad(go);
				_default = go.AddComponent<tk2dFontData>();
			}
			return _default;
		}
	}
}

[RequireComponent(typeof(Renderer))]
public class tk2dTextMesh : MonoBehaviour {
	private tk2dFontData _font;
	public string text = "";
	public Color color = Color.white;
	public Color color2 = Color.white;
	public Vector3 scale = Vector3.one;
	public string committedText;
	public int commitCount;

	public tk2dFontData font {
		get { if (!_font) _font = tk2dFontData.Default; return _font; }
		set { _font = value; }
	}

	public void Commit() {
		committedText = text;
		commitCount++;
	}

	public Bounds GetEstimatedMeshBoundsForString(string str) {
		string[] lines = (str ?? "").Split('\n');
		int longest = 0;
		foreach (string l in lines) if (l.Length > longest) longest = l.Length;
		// Fixed width per character, unlike tk2d, which measures each glyph.
		Vector3 size = new Vector3(longest * font.charWidth * scale.x, lines.Length * font.lineHeight * scale.y, 0f);
		return new Bounds(Vector3.zero, size);
	}
}
