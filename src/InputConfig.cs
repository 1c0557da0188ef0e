/*
 * Converts between Rewired controller maps, lists of InputConfigAssignment entries and SaveData,
 * with two slots per configurable action: the primary slot (altInput false) and the alternate slot
 * (altInput true). GetInputConfig reads a map into a list, and SetInputConfig writes a list back
 * into a map. SaveInputConfig and LoadInputConfig store and read lists in SaveData, keyed by
 * hardware name and player id.
 */
using System.Collections.Generic;
using Rewired;
using UnityEngine;

// contains methods for dealing with InputConfigAssignments
// (which store and provide data for players)
public class InputConfig
{
    public static ControllerMap GetMap(Rewired.Player rePlayer, ControllerType controllerType)
    {
        // Only the first map of the given type is returned. If the player has none, the result is
        // null.
        foreach (ControllerMap map in rePlayer.controllers.maps.GetAllMaps(controllerType)) {
            return map; // use the first that works
        }
        return null;
    }

    // ===========================================================================================
    // save and load from hard

    public static void SaveInputConfig(int playerId, string hardwareName, List<InputConfigAssignment> config)
    {
        // Entries are stored as they are, including unbound ones, which LoadInputConfig later
        // skips.
        foreach (var e in config) {
            SaveData.SetInputConfig(
                hardwareName, playerId,
                e.inputAction, e.altInput, (int)e.elementType, e.elementId, e.keyCode
            );
        }
    }

    public static List<InputConfigAssignment> LoadInputConfig(
        int playerId, string hardwareName, ControllerType reControllerType)
    {
        var config = new List<InputConfigAssignment>(4);

        // For each configurable action, alt 0 reads the primary slot and alt 1 the alternate slot.
        foreach (int i in InputAction.EConfigurables()) {
            for (int alt = 0; alt < 2; alt++) {
                var altInput = (alt == 1);
                SaveData.GetInputConfig(hardwareName, playerId, i, altInput,
                    out int _elementType, out int _elementId, out KeyCode _keyCode);

                // Keyboard slots count as unbound by a KeyCode.None key code, other controllers by
                // a -1 element id or type. A loaded list can therefore hold fewer than two entries
                // per action.
                if (reControllerType == ControllerType.Keyboard) {
                    if (_keyCode == KeyCode.None) {
                        continue; // skip saved none input
                    }
                } else {
                    if (_elementId == -1 || _elementType == -1) {
                        continue; // skip saved none input
                    }
                }

                // The local is filled field by field, and every field must be set before it can be
                // added to the list.
                InputConfigAssignment e;
                e.inputAction = i;
                e.elementType = (ControllerElementType)_elementType;
                e.elementId = _elementId;
                e.keyCode = _keyCode;
                e.altInput = altInput;
                config.Add(e);
            }
        }
        return config;
    }

    // ===========================================================================================
    // get assignment

    public static InputConfigAssignment GetAssignment(ControllerMap map, int inputAction, bool altInput)
    {
        var map1 = InputHandler.GetActionElementMap(map, inputAction, altInput);
        InputConfigAssignment e;
        // An unmapped slot still yields an entry, marked none but keeping its action and slot.
        // GetInputConfig therefore always returns two entries per action.
        if (map1 == null) {
            e = new InputConfigAssignment().SetNone();
            e.inputAction = inputAction;
            e.altInput = altInput;
        } else {
            e.inputAction = inputAction;
            e.elementType = map1.elementType;
            e.elementId = map1.elementIdentifierId;
            e.keyCode = map1.keyCode;
            e.altInput = altInput;
        }

        return e;
    }

    public static void ClearAssignment(ControllerMap map)
    {
        // Only button maps of configurable actions are deleted. Other actions keep their bindings.
        foreach (int configurableAction in InputAction.EConfigurables()) {
            map.DeleteButtonMapsWithAction(configurableAction);
        }
    }

    public static void SetAssignment(ControllerMap map, ControllerType controllerType, InputConfigAssignment a)
    {
        int elementMapId = GetElementMapId(map, a.inputAction, a.altInput);
        ElementAssignment e = new ElementAssignment(
            controllerType, a.elementType, a.elementId, AxisRange.Full, a.keyCode, ModifierKeyFlags.None,
            a.inputAction, Pole.Positive, false, elementMapId);

        // With no existing element map, a binding is created, and a none entry does nothing. With
        // an existing map, a none entry deletes it, and anything else replaces it using its id.
        if (elementMapId == -1) {
            if (!a.IsNone()) {
                map.CreateElementMap(e);
            }
        } else {
            if (a.IsNone()) {
                map.DeleteElementMap(elementMapId);
            } else {
                map.ReplaceElementMap(e);
            }
        }
    }

    public static int GetElementMapId(ControllerMap map, int inputAction, bool altInput)
    {
        var map1 = InputHandler.GetActionElementMap(map, inputAction, altInput);
        // -1 signals that this action and slot has no element map.
        return map1 == null ? -1 : map1.id;
    }

    // ===========================================================================================
    // get and set the entire config

    // InputConfigController cursor handler uses this
    public static List<InputConfigAssignment> GetInputConfig(ControllerMap map)
    {
        // The order is primary then alternate for each action, following EConfigurables. The
        // capacity is only a starting size.
        List<InputConfigAssignment> r = new List<InputConfigAssignment>(20);

        foreach (int configurableAction in InputAction.EConfigurables()) {
            r.Add(GetAssignment(map, configurableAction, false));

            var e = GetAssignment(map, configurableAction, true);
            r.Add(e);
        }
        return r;
    }

    public static void SetInputConfig(ControllerMap map, ControllerType controllerType, List<InputConfigAssignment> list)
    {
        // Clearing first means actions left out of the list end up unbound instead of keeping
        // their old bindings.
        ClearAssignment(map);

        foreach (var assignment in list) {
            SetAssignment(map, controllerType, assignment);
        }
    }
}
