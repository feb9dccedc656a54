/*
 * Sets the pause screen's keyboard and mouse icons from the current bindings. Awake builds a table
 * from lowercase Rewired element names to sprite suffixes and fetches the system player's keyboard
 * and mouse maps. It then calls AssignToMap for each icon with an action ID. AssignToMap finds the
 * bound element, and CleanKBName turns that element's name into a sprite suffix.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Rewired;

public class PauseBindingskeyboard : MonoBehaviour {

    public tk2dSprite MoveLeft;
    public tk2dSprite MoveRight;
    public tk2dSprite MoveUp;
    public tk2dSprite MoveDown;
    public tk2dSprite Action;
    public tk2dSprite Reload;
    public tk2dSprite Melee;
    public tk2dSprite Sprint;
    public tk2dSprite Grenade;
    public tk2dSprite FireWeapon;
    public tk2dSprite ChangeWeapon;

    Dictionary<string,string> _mouseValues;
    Dictionary<string, string> _spriteMappings;

    Rewired.ControllerMap _keyboardMap;
	Rewired.ControllerMap _mouseMap;

    // Use this for initialization
    void Awake()
    {
        _mouseValues = new Dictionary<string, string>();
        _spriteMappings = new Dictionary<string, string>();

        // These keys are lowercase because CleanKBName lowercases the element name before the
        // lookup; both wheel directions share one sprite.
        _mouseValues.Add("mouse wheel +", "Mouse_Middle");
        _mouseValues.Add("mouse wheel -", "Mouse_Middle");
        _mouseValues.Add("mouse wheel", "Mouse_Middle");
        _mouseValues.Add("left shift", "Shift");
        _mouseValues.Add("asterisk", "Shift");
        _mouseValues.Add("right shift", "Shift");
        _mouseValues.Add("left mouse button", "Mouse_Left");
        _mouseValues.Add("right mouse button", "Mouse_Right");

        _spriteMappings.Add("Left Shift", "Shift");
        _spriteMappings.Add("Right Shift", "Shift");

        _keyboardMap = CentralHQ.SystemInput.controllers.maps.GetFirstMapInCategory(Rewired.ControllerType.Keyboard, 0, 2);
		_mouseMap = CentralHQ.SystemInput.controllers.maps.GetFirstMapInCategory(Rewired.ControllerType.Mouse, 0, 2);

        AssignToMap(ChangeWeapon, 15);
        AssignToMap(FireWeapon, 16);
        AssignToMap(Grenade, 23);
        AssignToMap(Action, 37);
        AssignToMap(Melee, 24);
        AssignToMap(MoveDown, 28);
        AssignToMap(MoveUp, 29);
        AssignToMap(MoveRight, 27);
        AssignToMap(MoveLeft, 30);
        AssignToMap(Reload, 25);
        AssignToMap(Sprint, 38);

    }

    void AssignToMap(tk2dSprite spriteRef, int actionIndex)
    {
        ActionElementMap elem = null;
        
        
		// A mouse binding takes priority: the keyboard map is searched only when no mouse element
		// carries the action. In each map, the last match wins.
		if(_mouseMap != null)
		{
			foreach(var m in _mouseMap.AllMaps)
			{
				if (m.actionId == actionIndex)
					elem = m;
			}
		}


        if (elem == null)
        {
			foreach(var m in _keyboardMap.AllMaps)
			{
				if (m.actionId == actionIndex)
					elem = m;
			}
        }

		string cleanName = string.Empty;

		// If neither map binds the action, elem is null and this throws.
		CleanKBName(elem.elementIdentifierName, out cleanName);

		// For example, an element named "Left Mouse Button" is lowercased, found in the table as
		// "Mouse_Left", and gives the sprite "Keyboard_White_Mouse_Left".
		spriteRef.SetSprite("Keyboard_White_" + cleanName);
    }


    void CleanKBName(string input, out string output)
    {

        // Names with no table entry pass through in their original casing; only the lookup key is
        // lowercased.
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
