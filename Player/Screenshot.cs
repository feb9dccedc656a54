/*
 * Writes a running text log of what tk2d labels and sprites show: a scene header when the level
 * changes, then only values that differ from the previous call, then exceptions from PlayerLoop
 * not yet written. An inactive object counts as null, so it prints nothing then but prints again
 * once active. Objects no longer found are forgotten.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class Screenshot {
	string level = "";
	int errors;
	readonly Dictionary<Object, string> shown = new Dictionary<Object, string>();
	readonly HashSet<Object> seen = new HashSet<Object>();

	public void Print(TextWriter o) {
		if (Application.loadedLevelName != level) {
			level = Application.loadedLevelName;
			o.WriteLine("== scene " + level);
		}
		seen.Clear();
		foreach (tk2dTextMesh t in Object.FindObjectsOfType<tk2dTextMesh>())
			Show(o, t, t.gameObject.activeInHierarchy ? t.text : null, "label");
		foreach (tk2dBaseSprite s in Object.FindObjectsOfType<tk2dBaseSprite>())
			Show(o, s, s.gameObject.activeInHierarchy ? s.spriteName : null, "sprite");
		foreach (Object c in new List<Object>(shown.Keys))
			if (!seen.Contains(c)) shown.Remove(c);
		// errors counts the exceptions already written, so each one appears in the log just once.
		for (; errors < PlayerLoop.exceptions.Count; errors++)
			o.WriteLine("!! " + PlayerLoop.exceptions[errors].Message);
	}

	void Show(TextWriter o, Object c, string value, string kind) {
		string old;
		seen.Add(c);
		shown.TryGetValue(c, out old);
		if (value == old) return;
		shown[c] = value;
		if (!string.IsNullOrEmpty(value)) o.WriteLine(kind + " " + c.name + ": " + value);
	}
}
