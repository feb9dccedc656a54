/*
 * Fills the pause screen's gamepad labels with the names of the actions bound to each button.
 * Start reads the joystick map of the pause menu's owner and builds a table from action name to
 * the name of the element bound to that action ID. For each labelled button, it then finds the
 * action whose element matches and sets the label's language key through GetKeyFor.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using System;
using Rewired;

public class PauseBindingsGamepad : MonoBehaviour {


    public TFLabel LB;
    public TFLabel LT;
    public TFLabel RB;
    public TFLabel RT;
    public TFLabel XBut;
    public TFLabel YBut;
    public TFLabel ABut;
    public TFLabel BBut;
    public TFLabel StartButton;
    Rewired.ControllerMap _map;

    // Use this for initialization
    void Start()
    {

        PlayerController theMan = ((PauseMenu)FindObjectOfType(typeof(PauseMenu))).MenuOwner;

        var layout = new Dictionary<string, string>();
        int acti = theMan.ActiveIndex;
        // The owner's ActiveIndex picks both the Rewired player and the controller ID for the map
        // lookup.
        _map = CentralHQ.AllPlayerInputs[acti].controllers.maps.GetFirstMapInCategory(ControllerType.Joystick, acti, 2);

        layout.Add("Reload", GetMapping(25));
        layout.Add("SwapWeapon", GetMapping(15));
        layout.Add("ThrowGrenade", GetMapping(23));
        layout.Add("Sprint", GetMapping(38));
        layout.Add("FireWeapon", GetMapping(14));
        layout.Add("Interact", GetMapping(37));
        layout.Add("Melee", GetMapping(24));

        // First throws InvalidOperationException if no listed action is bound to that element.
        // Contains lets trigger and shoulder names carry extra text, while the face buttons below
        // must match exactly.
        LT.LanguageKeyIndex= GetKeyFor(layout.Where(p => p.Value.Contains("Left Trigger")).Select(p => p.Key).First());
        RT.LanguageKeyIndex = GetKeyFor(layout.Where(p => p.Value.Contains("Right Trigger")).Select(p => p.Key).First());
        LB.LanguageKeyIndex = GetKeyFor(layout.Where(p => p.Value.Contains("Left Shoulder")).Select(p => p.Key).First());
        RB.LanguageKeyIndex = GetKeyFor(layout.Where(p => p.Value.Contains("Right Shoulder")).Select(p => p.Key).First());
        XBut.LanguageKeyIndex = GetKeyFor(layout.Where(p => p.Value == "X").Select(p => p.Key).First());
        BBut.LanguageKeyIndex = GetKeyFor(layout.Where(p => p.Value == "B").Select(p => p.Key).First());
        ABut.LanguageKeyIndex = GetKeyFor(layout.Where(p => p.Value == "A").Select(p => p.Key).First());

    }

    string GetMapping(int actionIndex)
    {
        ActionElementMap elem = null;

        print("binding " + actionIndex);

        if (elem == null)
        {
            // With no break, the last matching element wins; if no element carries the action ID,
            // elem stays null and reading its name throws.
            foreach (ActionElementMap m in _map.AllMaps)
            {
                if (m.actionId == actionIndex)
                    elem = m;
            }
        }



        return elem.elementIdentifierName;
    }

    int GetKeyFor(string name)
    {

        // Maps an action name to its label's language key index; unknown names return 0.
        switch (name)
        {
            case "Reload":
                return 700;
            case "SwapWeapon":
                return 701;
            case "ThrowGrenade":
                return 710;
            case "Sprint":
                return 720;
            case "FireWeapon":
                return 730;
            case "Interact":
                return 740;
            case "Melee":
                return 750;
            default:
                return 0;
        }
    }

}
