// Stands in for Rewired (input system): players 0-3 reading actions by name through keyboard, mouse and joystick maps from UnityEngine.Input.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired {
	public enum ControllerType { Keyboard, Mouse, Joystick, Custom }

	public class InputAction {
		public int id;
		public string name;
	}

	public class ActionElementMap {
		public int id;
		public int actionId;
		public int elementIdentifierId;
		public string elementIdentifierName;
		public ControllerMap controllerMap;
		public KeyCode keyCode { get { return controllerMap.KeyFor(elementIdentifierId); } }
	}

	public class ControllerMap {
		static int _nextElementMapId;
		public ControllerType controllerType;
		public int controllerId;
		public int categoryId;
		public bool enabled = true;
		readonly List<ActionElementMap> _maps = new List<ActionElementMap>();
		public IList<ActionElementMap> AllMaps { get { return _maps.AsReadOnly(); } }

		public ControllerMap(ControllerType type, int controllerId, int categoryId) {
			controllerType = type;
			this.controllerId = controllerId;
			this.categoryId = categoryId;
		}

		public ActionElementMap CreateElementMap(int actionId, int elementIdentifierId) {
			var m = new ActionElementMap { id = _nextElementMapId++, actionId = actionId, controllerMap = this };
			SetElement(m, elementIdentifierId);
			_maps.Add(m);
			return m;
		}

		public ActionElementMap ReplaceOrCreateElementMap(int actionId, int elementIdentifierId) {
			ActionElementMap m = _maps.Find(e => e.actionId == actionId);
			if (m == null) return CreateElementMap(actionId, elementIdentifierId);
			SetElement(m, elementIdentifierId);
			return m;
		}

		public void DeleteElementMapsWithAction(int actionId) { _maps.RemoveAll(e => e.actionId == actionId); }

		void SetElement(ActionElementMap m, int elementIdentifierId) {
			m.elementIdentifierId = elementIdentifierId;
			m.elementIdentifierName = ReInput.ElementName(controllerType, elementIdentifierId);
		}

		internal KeyCode KeyFor(int elementIdentifierId) {
			if (controllerType != ControllerType.Joystick) return (KeyCode)elementIdentifierId;
			return (KeyCode)Enum.Parse(typeof(KeyCode), "Joystick" + (controllerId + 1) + "Button" + elementIdentifierId);
		}
	}

	public struct ControllerPollingInfo {
		public bool success;
		public ControllerType controllerType;
		public int controllerId;
		public int elementIdentifierId;
		public string elementIdentifierName;
		public KeyCode keyboardKey;
	}

	public class Joystick {
		public int id;
		/// <summary>
		/// Every joystick reports this fixed name here, while Rewired reports the name of the
		/// connected device.
		/// </summary>
		public string hardwareName = "Xbox 360 Controller";
	}

	public class MapHelper {
		readonly List<ControllerMap> _maps = new List<ControllerMap>();
		public IList<ControllerMap> AllMaps { get { return _maps; } }

		public ControllerMap GetFirstMapInCategory(ControllerType controllerType, int controllerId, int categoryId) {
			return _maps.Find(m => m.controllerType == controllerType && m.controllerId == controllerId && m.categoryId == categoryId);
		}

		public ControllerMap GetOrCreateMap(ControllerType controllerType, int controllerId, int categoryId) {
			ControllerMap map = GetFirstMapInCategory(controllerType, controllerId, categoryId);
			if (map == null) {
				map = new ControllerMap(controllerType, controllerId, categoryId);
				_maps.Add(map);
			}
			return map;
		}

		public void ClearMaps() { _maps.Clear(); }
	}

	public class ControllerHelper {
		public readonly MapHelper maps = new MapHelper();
		public readonly List<Joystick> Joysticks = new List<Joystick>();
		public bool hasKeyboard;
		public bool hasMouse;
	}

	public class Player {
		public readonly int id;
		public readonly string name;
		public readonly bool isSystem;
		public readonly ControllerHelper controllers = new ControllerHelper();

		public Player(int id, string name, bool isSystem) {
			this.id = id;
			this.name = name;
			this.isSystem = isSystem;
		}

		public bool GetButton(string actionName) { return Check(actionName, Input.GetKey); }
		public bool GetButtonDown(string actionName) { return Check(actionName, Input.GetKeyDown); }
		/// <summary>
		/// Returns only 1 or 0 from the button state of the action's keys, so the value is never
		/// fractional or negative, unlike Rewired, whose GetAxis reports an analog value from -1 to
		/// 1.
		/// </summary>
		public float GetAxis(string actionName) { return GetButton(actionName) ? 1f : 0f; }

		bool Check(string actionName, Func<KeyCode, bool> test) {
			InputAction action = ReInput.mapping.GetAction(actionName);
			if (action == null) return false;
			if (isSystem) {
				foreach (Player p in ReInput.players.Players)
					if (p.Check(action.id, test)) return true;
				return false;
			}
			return Check(action.id, test);
		}

		bool Check(int actionId, Func<KeyCode, bool> test) {
			foreach (ControllerMap map in controllers.maps.AllMaps) {
				if (!map.enabled) continue;
				foreach (ActionElementMap e in map.AllMaps)
					if (e.actionId == actionId && test(e.keyCode)) return true;
			}
			return false;
		}
	}

	public class PlayerHelper {
		readonly List<Player> _players = new List<Player>();
		public readonly Player SystemPlayer = new Player(9999999, "System", true);

		/// <summary>
		/// Always builds exactly four players with one joystick each and gives keyboard and mouse
		/// only to player 0, whereas Rewired creates its players from its Input Manager
		/// configuration.
		/// </summary>
		public PlayerHelper() {
			for (int i = 0; i < 4; i++) {
				var p = new Player(i, "Player" + i, false);
				p.controllers.Joysticks.Add(new Joystick { id = i });
				p.controllers.hasKeyboard = p.controllers.hasMouse = i == 0;
				_players.Add(p);
			}
		}

		public IList<Player> Players { get { return _players.AsReadOnly(); } }
		public Player GetPlayer(int playerId) { return playerId >= 0 && playerId < _players.Count ? _players[playerId] : null; }
		public Player GetSystemPlayer() { return SystemPlayer; }
	}

	public class MappingHelper {
		readonly List<InputAction> _actions = new List<InputAction>();

		public InputAction DefineAction(int id, string name) {
			InputAction a = GetAction(id) ?? GetAction(name);
			if (a == null) _actions.Add(a = new InputAction());
			a.id = id;
			a.name = name;
			return a;
		}

		public InputAction GetAction(int id) { return _actions.Find(a => a.id == id); }
		public InputAction GetAction(string name) { return _actions.Find(a => a.name == name); }
		public void Clear() { _actions.Clear(); }
	}

	public class PollingHelper {
		public ControllerPollingInfo PollControllerForFirstButtonDown(ControllerType controllerType, int controllerId) {
			var info = new ControllerPollingInfo { controllerType = controllerType, controllerId = controllerId };
			if (controllerType == ControllerType.Joystick) {
				for (int b = 0; b < 20; b++) {
					KeyCode k = (KeyCode)Enum.Parse(typeof(KeyCode), "Joystick" + (controllerId + 1) + "Button" + b);
					if (Input.GetKeyDown(k)) return Found(info, b, k);
				}
				return info;
			}
			foreach (KeyCode k in Enum.GetValues(typeof(KeyCode))) {
				string n = k.ToString();
				if (n.StartsWith("Joystick") || n.StartsWith("Mouse") != (controllerType == ControllerType.Mouse)) continue;
				if (k != KeyCode.None && Input.GetKeyDown(k)) return Found(info, (int)k, k);
			}
			return info;
		}

		static ControllerPollingInfo Found(ControllerPollingInfo info, int element, KeyCode k) {
			info.success = true;
			info.elementIdentifierId = element;
			info.elementIdentifierName = ReInput.ElementName(info.controllerType, element);
			info.keyboardKey = k;
			return info;
		}
	}

	public class ReInputControllers {
		public readonly PollingHelper polling = new PollingHelper();
	}

	public static class ReInput {
		public static readonly string[] JoystickElements = {
			"A", "B", "X", "Y", "Left Shoulder", "Right Shoulder", "Back", "Start", "Left Stick Button", "Right Stick Button",
			"Left Trigger", "Right Trigger", "D-Pad Up", "D-Pad Down", "D-Pad Left", "D-Pad Right",
			"Left Stick Up", "Left Stick Down", "Left Stick Left", "Left Stick Right"
		};

		public static PlayerHelper players = new PlayerHelper();
		public static MappingHelper mapping = new MappingHelper();
		public static ReInputControllers controllers = new ReInputControllers();

		public static string ElementName(ControllerType type, int elementIdentifierId) {
			if (type == ControllerType.Joystick) return JoystickElements[elementIdentifierId];
			KeyCode k = (KeyCode)elementIdentifierId;
			switch (k) {
				case KeyCode.Mouse0: return "Left Mouse Button";
				case KeyCode.Mouse1: return "Right Mouse Button";
				case KeyCode.Mouse2: return "Mouse Wheel";
			}
			string n = k.ToString();
			if (n.StartsWith("Alpha")) return n.Substring(5);
			var s = new System.Text.StringBuilder();
			for (int i = 0; i < n.Length; i++) {
				if (i > 0 && char.IsUpper(n[i]) && !char.IsUpper(n[i - 1])) s.Append(' ');
				s.Append(n[i]);
			}
			return s.ToString();
		}

		public static int ElementId(ControllerType type, string elementName) {
			if (type == ControllerType.Joystick) return Array.IndexOf(JoystickElements, elementName);
			KeyCode k;
			return Enum.TryParse(elementName, true, out k) ? (int)k : -1;
		}
	}
}
