using System.Collections.Generic;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

// is used in a list by GameStatesOptions
//
// This class could be generalized more, but I didn't, I only did the little changes needed
// to switch modes between keyboard and gamepad. It also controls UI and the two buttons on the right,
// for resetting to default or cancel editing.
public class InputConfigController
{
    public Controller controller;
    public LLCursor cursor;
    public string controllerName;
    public InputConfigElement waitingElement; // want to input
    public bool isEditing; // in keybinding mode
    public ControllerMap map;
    public int index;
    public ControllerType reControllerType;

    private List<InputConfigAssignment> configPrev;
    private MovementKeys movementKeysPrev;

    public InputConfigController(Controller _controller, string _controllerName)
    {
        controller = _controller;
        map = controller.GetMap();
        index = controller.GetNr(false);
        reControllerType = controller.GetReControllerType();
        controllerName = _controllerName;
        cursor = new LLCursor(null, "Ctrl" + index);
        cursor.SetState(CursorState.FOCUS);
        cursor.inputConfigController = this;

        waitingElement = null;
        isEditing = false;
    }

    /// <summary>
    /// Toggles editing. Entering takes a snapshot for cancel; leaving writes the live map to the
    /// save.
    /// </summary>
    public void Button1()
    {
        if (isEditing) {
            isEditing = false;

            // save on finish editing; this is a good combined time. it has been committed on the fly so
            // this won't break anything
            InputConfig.SaveInputConfig(index, controller.GetHardwareName(), InputConfig.GetInputConfig(map));
        } else {
            // The snapshot is taken before any rebinding, so cancel can return to the state that
            // held when editing began.
            configPrev = InputConfig.GetInputConfig(map);

            if (reControllerType == ControllerType.Keyboard) {
                // Movement keys are saved only for the keyboard, because cancel restores them only
                // for the keyboard.
                movementKeysPrev = InputHandler.movementKeys;
            }

            isEditing = true;
        }

        GameStatesOptions.UpdateLooksInputConfig(this);
    }

    /// <summary>
    /// While editing this cancels. Otherwise it resets to the default layout and saves right away.
    /// </summary>
    public void Button2()
    {
        if (isEditing) {
            // cancel editing
            InputConfig.SetInputConfig(map, reControllerType, configPrev);
            if (reControllerType == ControllerType.Keyboard) {
                InputHandler.SetMovementKeys(movementKeysPrev);
            }
            isEditing = false;
        } else {
            // reset to default
            var hardwareName = controller.GetHardwareName();
            InputConfig.SetInputConfig(map, reControllerType, InputHandler.GetDefaultConfig(hardwareName));
            // The saved config is read back from the map after the defaults are applied, so the
            // save matches what the map actually holds.
            InputConfig.SaveInputConfig(index, hardwareName, InputConfig.GetInputConfig(map));
            // The reset sets arrow keys whatever the controller type, unlike cancel, which only
            // touches movement keys for the keyboard.
            InputHandler.SetMovementKeys(MovementKeys.ARROWS);
        }

        GameStatesOptions.UpdateLooksInputConfig(this);
    }
}
