/*
 * Shows the key, mouse button or gamepad button bound to one input action as a sprite, and starts
 * rebinding when clicked. OnEnable rebuilds the name-to-sprite tables, finds the action in the
 * player's input maps and passes the element name to SetDisplay. ForceUpdateDisplay reloads the
 * maps and repeats that lookup. OnMouseUp hands the binding to the BindingsManager, which can
 * report the captured input back through the public SetDisplay overload.
 */
using UnityEngine;
using System.Collections.Generic;
using Rewired;

public class SettingBinding : MonoBehaviour {

    public BindingsManager manager;
    public TFLabel myLabel;
    public bool bGamepad;
    public int ActionMapIndex;
    public string keyBinding;
    public int gamepadIndex; //0 is the primary gamepad, so this should just always be 0
    /// <summary>
    /// Time before which clicks are ignored. Both clicks and display updates push it forward.
    /// </summary>
    private float _bindTimer = 0.0f;
    private Dictionary<string, string> _spriteMappings;
    private Dictionary<string, string> _mouseValues;

    [HideInInspector]
    public tk2dSprite keySprite;

    void Start() {

    }

    void OnEnable()
    {
        if (ActionMapIndex == 26)
        {
            ActionMapIndex = 38; // This is an awful thing, but first to fix it. If another ID clashes when we merge, this needs to change.
            Debug.Log("Switching Sprint IDs");
        }
        // The tables are recreated on every enable, so repeated calls through ForceUpdateDisplay
        // never add duplicate keys.
        _mouseValues = new Dictionary<string, string>();
        _spriteMappings = new Dictionary<string, string>();
        
        _mouseValues.Add("mouse wheel +", "Mouse_Middle");
        _mouseValues.Add("mouse wheel -", "Mouse_Middle");
        _mouseValues.Add("mouse wheel", "Mouse_Middle");
        _mouseValues.Add("left shift", "Shift");
        _mouseValues.Add("asterisk", "Shift");
        _mouseValues.Add("right shift", "Shift");
        _mouseValues.Add("left mouse button", "Mouse_Left");
        _mouseValues.Add("right mouse button", "Mouse_Right");
        // The display sprite must sit on this object's first child.
        keySprite = this.transform.GetChild(0).GetComponent<tk2dSprite>();
        _spriteMappings.Add("Right Trigger", "RT");
        _spriteMappings.Add("Right Trigger +", "RT");
        _spriteMappings.Add("Left Trigger", "LT");
        _spriteMappings.Add("Left Trigger +", "LT");
        _spriteMappings.Add("Right Shoulder", "RB");
        _spriteMappings.Add("Left Shoulder", "LB");
        _spriteMappings.Add("Left Shift", "Shift");
        _spriteMappings.Add("Right Shift", "Shift");
        
        // Fetches player gamepadIndex's first joystick or keyboard map in the bindings category.
        // The mouse map is fetched only for player 0.
        ControllerMap gamepadValue = CentralHQ.AllPlayerInputs[this.gamepadIndex].controllers.maps.GetFirstMapInCategory(bGamepad ? ControllerType.Joystick : ControllerType.Keyboard, gamepadIndex, BindingsManager.BINDING_CATEGORY);
        ControllerMap KBActualValue = gamepadIndex == 0 ? CentralHQ.AllPlayerInputs[this.gamepadIndex].controllers.maps.GetFirstMapInCategory(ControllerType.Mouse, gamepadIndex, BindingsManager.BINDING_CATEGORY) : null;
        ActionElementMap targetMap = null;

        // The mouse map is searched first, and the other map only if the mouse map has no match.
        // Neither loop stops early, so the last element with this action id wins.
        if (KBActualValue != null)
        {
            foreach (ActionElementMap aem in KBActualValue.AllMaps)
            {
                if (aem.actionId == ActionMapIndex)
                {
                    targetMap = aem;
                }
            }
        }

        if (targetMap == null && gamepadValue != null)
        {

            foreach (ActionElementMap aem in gamepadValue.AllMaps)
            {
                if (aem.actionId == ActionMapIndex)
                {
                    targetMap = aem;
                }
            }
        }

        if (targetMap == null)
        {
            Debug.Log("The fuck? " + ActionMapIndex + " returned null");
        }
        else
        {
            this.SetDisplay(targetMap.elementIdentifierName);
        }

    }

    /// <summary>
    /// Clicks within 0.5 s of the last click or display refresh are ignored.
    /// </summary>
    void OnMouseUp()
    {
        if (Time.time > this._bindTimer)
        {
            this._bindTimer = Time.time + 0.5f;
            manager.StartBinding(this, keyBinding, bGamepad);
        }

    }

    /// <summary>
    /// Reloads all input maps, then re-runs the OnEnable lookup to redraw the sprite.
    /// </summary>
    public void ForceUpdateDisplay()
    {
        InputManager.instance.LoadAllMaps();
        OnEnable();

    }

    /// <summary>
    /// Gamepad names get a 360_ prefix, or PS4_ when player 0's first joystick reports "DS4", plus
    /// a short code where one is mapped. So "Right Trigger +" becomes 360_RT, and unmapped names
    /// pass through unchanged. Keyboard and mouse names go through CleanKBName and get a
    /// Keyboard_White_ prefix.
    /// </summary>
    private void SetDisplay(string input)
    {
        _bindTimer = Time.time + 0.5f;
        if (bGamepad)
        {
            string _prefix = "360_";
            if (CentralHQ.AllPlayerInputs[0].controllers.Joysticks[0].hardwareName == "DS4")
            {
                _prefix = "PS4_";
            }
            string out_value = _prefix + (_spriteMappings.ContainsKey(input) ? _spriteMappings[input] : input);
            this.keySprite.SetSprite(out_value);
        }
        else
        {
            string out_value = string.Empty;
            this.CleanKBName(input, out out_value);
            this.keySprite.SetSprite("Keyboard_White_" + out_value);
        }

        this.keySprite.renderer.enabled = true;
    }

    public void SetDisplay(ControllerPollingInfo display)
    {
        this.SetDisplay(display.elementIdentifierName);
    }


    /// <summary>
    /// Looks up the lowercased name but keeps the original text when nothing matches. For example,
    /// "Left Shift" becomes "left shift" and maps to Shift, while "Space" stays "Space".
    /// </summary>
    private void CleanKBName(string input, out string output)
    {
        output = input;
        input = input.ToLower();
        if (_mouseValues.ContainsKey(input))
        {
            output = _mouseValues[input];
        }
        if (_spriteMappings.ContainsKey(input))
        {
            output = _spriteMappings[input];
        }
    }
}
