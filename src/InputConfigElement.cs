/*
 * Represents one player's cell in a row of the input configuration screen and keeps its button in
 * step with that player's InputConfigController. What the cell does depends on the row type and on
 * inputAction: cells with an action number react to hover, and the other cells react to clicks.
 * Hovering while editing points the controller's waitingElement at this cell. UpdateLooks reads
 * the controller's editing flag and current bindings to choose the label, and SetText picks the
 * font size from the label length.
 */
using Rewired;
using UnityEngine;

public class InputConfigElement
{
	public InputConfigController inputConfigController;

	public LLButton button;

	public int inputAction;

	public bool altInput;

	public InputConfigBarType inputConfigBarType;

	public InputConfigAssignment curAssignment;

	/// <summary>
	/// A non-negative _inputAction gets hover handlers only, and a negative one gets a click
	/// handler only, so action cells never respond to clicks here.
	/// </summary>
	public InputConfigElement(LLButton _button, InputConfigController _inputConfigController, int _inputAction, bool _altInput, InputConfigBarType _inputConfigBarType)
	{
		button = _button;
		inputConfigController = _inputConfigController;
		inputAction = _inputAction;
		altInput = _altInput;
		inputConfigBarType = _inputConfigBarType;
		if (inputAction >= 0)
		{
			button.onHover = ButtonHover;
			button.onHoverOut = ButtonHoverOut;
		}
		else
		{
			button.onClick = ButtonClick;
		}
	}

	private void ButtonHover(int playerNr)
	{
		// Outside edit mode, hovering leaves waitingElement untouched, so nothing can be picked
		// for rebinding.
		if (inputConfigController.isEditing)
		{
			inputConfigController.waitingElement = this;
		}
	}

	private void ButtonHoverOut(int playerNr)
	{
		if (inputConfigController.isEditing)
		{
			inputConfigController.waitingElement = null;
		}
	}

	private void ButtonClick(int playerNr)
	{
		// Only the player who owns this column can trigger its buttons, which stops one player's
		// cursor from driving another's settings.
		if (inputConfigController.index != playerNr)
		{
			return;
		}
		switch (inputConfigBarType)
		{
		case InputConfigBarType.BUTTON1:
			inputConfigController.Button1();
			break;
		case InputConfigBarType.BUTTON2:
			inputConfigController.Button2();
			break;
		case InputConfigBarType.MOVEMENT:
		{
			if (inputConfigController.reControllerType != ControllerType.Keyboard)
			{
				break;
			}
			// Steps to the next MovementKeys value and wraps to ARROWS on reaching MAX, so
			// repeated clicks cycle through every layout.
			MovementKeys movementKeys = InputHandler.movementKeys + 1;
			if (movementKeys == MovementKeys.MAX)
			{
				movementKeys = MovementKeys.ARROWS;
			}
			InputHandler.SetMovementKeys(movementKeys);
			GameStatesOptions.UpdateLooksInputConfig(inputConfigController);
			break;
		}
		}
	}

	public void UpdateLooks()
	{
		switch (inputConfigBarType)
		{
		case InputConfigBarType.ACTION:
		{
			SetText(InputHandler.GetControlName(inputConfigController, inputAction, altInput));
			// The button state and hover are reset only when the active state disagrees with edit
			// mode, so repeated calls do not keep cancelling the hover.
			if (button.CanClick() != inputConfigController.isEditing)
			{
				button.SetActive(inputConfigController.isEditing);
				button.OnHoverOut(-1);
			}
			break;
		}
		case InputConfigBarType.EMPTY:
			SetText(string.Empty);
			button.SetActive(false);
			break;
		case InputConfigBarType.TITLES:
			SetText(inputConfigController.controllerName);
			button.colDisabled = OptionsBarInputConfig.HEADER_COLOR;
			button.SetActive(false);
			break;
		case InputConfigBarType.BUTTON1:
			if (inputConfigController.isEditing)
			{
				SetTextCode("OPTIONS_BT_SAVE");
			}
			else
			{
				SetTextCode("OPTIONS_BT_CHANGE");
			}
			break;
		case InputConfigBarType.BUTTON2:
			if (inputConfigController.isEditing)
			{
				SetTextCode("OPTIONS_BT_CANCEL");
			}
			else
			{
				SetTextCode("BT_USE_DEFAULTS");
			}
			break;
		case InputConfigBarType.MOVEMENT:
			if (inputConfigController.reControllerType != ControllerType.Keyboard)
			{
				button.SetActive(false);
				button.visible = false;
			}
			else
			{
				// The text code is built from the enum's name, so each MovementKeys value needs a
				// matching OPTIONS_MOVEMENT_ entry.
				SetTextCode(string.Concat("OPTIONS_MOVEMENT_", InputHandler.movementKeys));
				button.SetActive(inputConfigController.isEditing);
			}
			break;
		}
	}

	public void SetConflict(bool conflict)
	{
		button.SetRed(conflict);
	}

	private void SetTextCode(string code)
	{
		SetText(TextHandler.Get(code));
	}

	/// <summary>
	/// Counts the characters outside brace pairs, where the closing brace itself is counted. For
	/// example, "{X}AB" gives 3 and gets size 18, while a nine-character label gets 14.
	/// </summary>
	private void SetText(string str)
	{
		int visibleCount = 0;
		bool insideBraces = false;
		foreach (char c in str)
		{
			if (c == '{')
			{
				insideBraces = true;
			}
			if (c == '}')
			{
				insideBraces = false;
			}
			if (!insideBraces)
			{
				visibleCount++;
			}
		}
		button.SetText(str, (visibleCount <= 8) ? 18 : 14);
	}
}
