using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class Screenshot {
	string level = "";
	int errors;
	readonly Dictionary<Object, string> shown = new Dictionary<Object, string>();

	public void Print(TextWriter o) {
		if (Application.loadedLevelName != level) {
			level = Application.loadedLevelName;
			o.WriteLine("== scene " + level);
		}
		foreach (tk2dTextMesh t in Object.FindObjectsOfType<tk2dTextMesh>())
			Show(o, t, t.gameObject.activeInHierarchy ? t.text : null, "label");
		foreach (tk2dBaseSprite s in Object.FindObjectsOfType<tk2dBaseSprite>())
			Show(o, s, s.gameObject.activeInHierarchy ? s.spriteName : null, "sprite");
		for (; errors < PlayerLoop.exceptions.Count; errors++)
			o.WriteLine("!! " + PlayerLoop.exceptions[errors].Message);
	}

	void Show(TextWriter o, Object c, string value, string kind) {
		string old;
		shown.TryGetValue(c, out old);
		if (value == old) return;
		shown[c] = value;
		if (!string.IsNullOrEmpty(value)) o.WriteLine(kind + " " + c.name + ": " + value);
	}
}
