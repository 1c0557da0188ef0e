/*
 * Builds an options row that holds one button per connected controller for a single input action
 * or row type. Each button sits in the column given by its controller's index, up to five columns.
 * AddController and RemoveController create or destroy the buttons, and both resize the bar
 * through UpdateBar. Lookups go from a controller or a cursor to its InputConfigElement by linear
 * search. This lets the options screen update, highlight and read back one player's cell without
 * touching the others.
 */
using System;
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class OptionsBarInputConfig : OptionsBar
{
	[Header("InputConfig")]
	public GameObject pfOptionsBarInputConfigButton;

	[NonSerialized]
	public bool altInput;

	[NonSerialized]
	public InputConfigBarType inputConfigBarType;

	private const int MAX_COLUMNS = 5;

	public float buttonOffset = 110f;

	/// <summary>
	/// Stays -1 for rows that are not bindable actions, and that makes InputConfigElement give
	/// those cells click handlers instead of hover handlers.
	/// </summary>
	[NonSerialized]
	public int inputAction = -1;

	private List<InputConfigElement> inputElements;

	/// <summary>
	/// Also used by InputConfigElement as the disabled color of title cells.
	/// </summary>
	public static Color HEADER_COLOR = new Color(0.7f, 0.7f, 0.7f);

	public override void Init(string text, ConfigVar configVar, Msg msg)
	{
		curText = text;
		msgAction = msg;
		linkedConfigVar = configVar;
		isEnabled = true;
		TextHandler.SetText(lbText, curText);
		lbText.color = HEADER_COLOR;
		inputElements = new List<InputConfigElement>(4);
	}

	public void AddController(InputConfigController inputConfigController)
	{
		// Caps the row at five cells, the same number as MAX_COLUMNS.
		if (inputElements.Count >= 5)
		{
			return;
		}
		Transform transform = UnityEngine.Object.Instantiate(pfOptionsBarInputConfigButton).transform;
		transform.SetParent(imBar.transform, false);
		transform.localScale = Vector3.one;
		LLButton component = transform.GetComponent<LLButton>();
		component.Init();
		component.SetFontSize(TextHandler.GetFontSize("MENU_SETTING"));
		// Mouse hover is ignored unless that controller includes the mouse, so a gamepad player's
		// cell is not selected by someone else's pointer.
		component.ignoreMouseHover = !inputConfigController.controller.IncludesMouse();
		if (inputConfigBarType == InputConfigBarType.MOVEMENT && inputConfigController.reControllerType != ControllerType.Keyboard)
		{
			component.SetActive(false);
		}
		// The element takes the bar's current inputAction, altInput and row type, so those fields
		// must be set before controllers are added.
		inputElements.Add(new InputConfigElement(component, inputConfigController, inputAction, altInput, inputConfigBarType));
		UpdateBar();
		UpdateButton(inputConfigController);
	}

	public void RemoveController(InputConfigController inputConfigController)
	{
		int elementIndex = GetElementIndex(inputConfigController);
		if (elementIndex >= 0)
		{
			// The button's GameObject is destroyed before the element is dropped from the list,
			// and UpdateBar then shrinks the bar to fit the remaining indexes.
			UnityEngine.Object.Destroy(inputElements[elementIndex].button.gameObject);
			inputElements.RemoveAt(elementIndex);
			UpdateBar();
		}
	}

	private int GetElementIndex(InputConfigController inputConfigController)
	{
		for (int i = 0; i < inputElements.Count; i++)
		{
			if (inputElements[i].inputConfigController == inputConfigController)
			{
				return i;
			}
		}
		return -1;
	}

	private void UpdateBar()
	{
		int columnCount = 0;
		for (int i = 0; i < inputElements.Count; i++)
		{
			// The width follows the highest controller index rather than the number of cells, so a
			// gap stays if lower indexes are missing.
			columnCount = Mathf.Max(columnCount, inputElements[i].inputConfigController.index + 1);
		}
		// Example: with buttonOffset 110 and indexes up to 2, columnCount is 3 and the bar is 180 + 330 =
		// 510 wide.
		float length = 180f + (float)columnCount * buttonOffset;
		imBar.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, length);
		for (int j = 0; j < inputElements.Count; j++)
		{
			// Cell x positions start at 200, so index 1 with offset 110 sits at 310.
			inputElements[j].button.transform.localPosition = new Vector3(200f + (float)inputElements[j].inputConfigController.index * buttonOffset, 0f, 0f);
		}
	}

	public override void GetControls(ref List<LLClickable> list, LLClickable curFocus, LLCursor cursor)
	{
		// Each cursor gets only its own controller's button as a navigation target, and gets
		// nothing if it has no controller or no cell in this row.
		InputConfigController inputConfigController = GetInputConfigController(cursor);
		int elementIndex = GetElementIndex(inputConfigController);
		if (elementIndex >= 0)
		{
			list.Add(inputElements[elementIndex].button);
		}
	}

	public override LLClickable GetDefaultFocus(LLCursor cursor)
	{
		// Only the first-button row offers a default focus.
		if (inputConfigBarType != InputConfigBarType.BUTTON1)
		{
			return null;
		}
		InputConfigController inputConfigController = GetInputConfigController(cursor);
		int elementIndex = GetElementIndex(inputConfigController);
		if (elementIndex >= 0)
		{
			return inputElements[elementIndex].button;
		}
		return null;
	}

	private InputConfigController GetInputConfigController(LLCursor cursor)
	{
		for (int i = 0; i < GameStatesOptions.inputConfigControllers.Count; i++)
		{
			InputConfigController inputConfigController = GameStatesOptions.inputConfigControllers[i];
			if (inputConfigController.cursor == cursor)
			{
				return inputConfigController;
			}
		}
		return null;
	}

	public void UpdateButton(InputConfigController inputConfigController)
	{
		int elementIndex = GetElementIndex(inputConfigController);
		if (elementIndex >= 0)
		{
			InputConfigElement inputConfigElement = inputElements[elementIndex];
			var v = default(InputConfigAssignment);
			// Clears the stored assignment to none and redraws the cell from the current bindings.
			inputConfigElement.curAssignment = v.SetNone();
			inputElements[elementIndex].UpdateLooks();
		}
	}

	public string GetCurControlText(InputConfigController inputConfigController)
	{
		int elementIndex = GetElementIndex(inputConfigController);
		if (elementIndex < 0)
		{
			return "???";
		}
		string text = inputElements[elementIndex].button.GetText();
		// For a TextMeshPro sprite tag, skips the 14 characters of <sprite name=" and keeps
		// everything up to the next quote, so a label like <sprite name="A"> returns A. Plain
		// labels are returned as they are, and "???" is returned when the controller has no cell.
		int spriteTagIndex = text.IndexOf("<sprite name");
		if (spriteTagIndex >= 0)
		{
			text = text.Substring(spriteTagIndex + 14);
			text = text.Substring(0, text.IndexOf("\""));
		}
		return text;
	}

	public void SetConflict(InputConfigController inputConfigController, bool conflict)
	{
		int elementIndex = GetElementIndex(inputConfigController);
		if (elementIndex >= 0)
		{
			inputElements[elementIndex].SetConflict(conflict);
		}
	}
}
