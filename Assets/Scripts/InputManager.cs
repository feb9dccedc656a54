/*
 * Rebuilds Rewired actions and controller maps from the Config/inputMaps text. LoadAllMaps clears
 * the existing mapping and every player's maps, then reads comma lines. An "action,id,name" line
 * defines an action. Other lines give controller type, player id or * for all, map category,
 * action name and element name. Joystick maps use the player's id as controller id; keyboard and
 * mouse use 0.
 */
using System;
using Rewired;
using UnityEngine;

public class InputManager : MonoBehaviour {
	public static InputManager instance;
	public string mapsPath = "Config/inputMaps";

	void Awake() {
		instance = this;
	}

	public void LoadAllMaps() {
		TextAsset data = (TextAsset)Resources.Load(mapsPath, typeof(TextAsset));
		ReInput.mapping.Clear();
		foreach (Player p in ReInput.players.Players) {
			p.controllers.maps.ClearMaps();
		}
		foreach (string raw in data.text.Split('\n')) {
			string line = raw.Trim();
			if (line.Length == 0 || line.StartsWith("#")) continue;
			string[] f = line.Split(',');
			if (f[0] == "action") {
				ReInput.mapping.DefineAction(int.Parse(f[1]), f[2].Trim());
				continue;
			}
			ControllerType type = (ControllerType)Enum.Parse(typeof(ControllerType), f[0], true);
			int actionId = ReInput.mapping.GetAction(f[3].Trim()).id;
			int element = ReInput.ElementId(type, f[4].Trim());
			// An unknown element name is logged and that line skipped; the rest of the file still
			// loads.
			if (element < 0) {
				Debug.LogError("inputMaps: unknown element " + line);
				continue;
			}
			foreach (Player p in ReInput.players.Players) {
				if (f[1] != "*" && int.Parse(f[1]) != p.id) continue;
				int controllerId = type == ControllerType.Joystick ? p.id : 0;
				p.controllers.maps.GetOrCreateMap(type, controllerId, int.Parse(f[2])).CreateElementMap(actionId, element);
			}
		}
	}

	/// <summary>
	/// Back maps to the GoBackCancel button, and every other action uses its enum name as the
	/// button name.
	/// </summary>
	public static bool MenuAction(EMenuAction action) {
		return ReInput.players.GetSystemPlayer().GetButtonDown(action == EMenuAction.Back ? "GoBackCancel" : action.ToString());
	}
}
