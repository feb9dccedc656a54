// Stands in for TeamUtility.IO (InputManager asset): only its namespace; the game's own global InputManager is the one the scripts call.
namespace TeamUtility.IO {
	public enum InputDevice { KeyboardAndMouse, Joystick }
}
