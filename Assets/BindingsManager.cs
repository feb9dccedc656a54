/*
 * Rebinds one input action at a time with Rewired. StartBinding records the SettingBinding and
 * sets SettingsMenuController.KeyBindActive. A coroutine then polls the chosen device each frame
 * until a button goes down or Escape is pressed. On success that element is mapped to the
 * binding's action in category 2 and the display is updated.
 */
using System.Collections;
using Rewired;
using UnityEngine;

public class BindingsManager : MonoBehaviour {
	public const int BINDING_CATEGORY = 2;
	private SettingBinding _current;

	public void StartBinding(SettingBinding b, string keyBinding, bool bGamepad) {
		// A second request while one is still pending is ignored.
		if (_current != null) return;
		_current = b;
		SettingsMenuController.KeyBindActive = true;
		StartCoroutine(WaitForBinding(b, bGamepad));
	}

	IEnumerator WaitForBinding(SettingBinding b, bool bGamepad) {
		Player player = CentralHQ.AllPlayerInputs[b.gamepadIndex];
		ControllerPollingInfo info = new ControllerPollingInfo();
		// Waits one frame before polling, so a button already down in the frame that started the
		// binding is not taken.
		yield return null;
		while (!info.success && !Input.GetKeyDown(KeyCode.Escape)) {
			if (bGamepad) {
				info = ReInput.controllers.polling.PollControllerForFirstButtonDown(ControllerType.Joystick, b.gamepadIndex);
			} else {
				info = ReInput.controllers.polling.PollControllerForFirstButtonDown(ControllerType.Keyboard, 0);
				if (!info.success) info = ReInput.controllers.polling.PollControllerForFirstButtonDown(ControllerType.Mouse, 0);
			}
			if (!info.success) yield return null;
		}
		if (info.success) {
			if (!bGamepad) {
				// Keyboard and mouse share the action, so it is removed from the other device's
				// first category-2 map to leave a single binding.
				ControllerType other = info.controllerType == ControllerType.Mouse ? ControllerType.Keyboard : ControllerType.Mouse;
				ControllerMap otherMap = player.controllers.maps.GetFirstMapInCategory(other, 0, BINDING_CATEGORY);
				if (otherMap != null) otherMap.DeleteElementMapsWithAction(b.ActionMapIndex);
			}
			player.controllers.maps.GetOrCreateMap(info.controllerType, info.controllerId, BINDING_CATEGORY).ReplaceOrCreateElementMap(b.ActionMapIndex, info.elementIdentifierId);
			b.SetDisplay(info);
			MasterAudio.PlaySound("menu_confirm");
		}
		// The busy flag and KeyBindActive are cleared one frame later, after both a successful
		// bind and Escape.
		yield return null;
		_current = null;
		SettingsMenuController.KeyBindActive = false;
	}
}
