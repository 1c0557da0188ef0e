using Rewired;
using UnityEngine;

/// <summary>
/// One binding slot of an action (main or alternative) and the input bound to it: a key for the
/// keyboard, an element of other controllers. Unbound is elementId -1 and no key.
/// </summary>
public struct InputConfigAssignment
{
	public int inputAction;
	public bool altInput;
	public ControllerElementType elementType;
	public int elementId;
	public KeyCode keyCode;

	public InputConfigAssignment SetNone()
	{
		elementType = ControllerElementType.Button;
		elementId = -1;
		keyCode = KeyCode.None;
		return this;
	}

	public bool IsNone()
	{
		return elementId == -1 && keyCode == KeyCode.None;
	}

	/// <summary>The same input on the same slot.</summary>
	public bool SameAs(InputConfigAssignment other)
	{
		return inputAction == other.inputAction && altInput == other.altInput && SameInputAs(other);
	}

	/// <summary>The same key or element, whatever the slot.</summary>
	public bool SameInputAs(InputConfigAssignment other)
	{
		if (keyCode != KeyCode.None || other.keyCode != KeyCode.None) {
			return keyCode == other.keyCode;
		}
		return elementType == other.elementType && elementId == other.elementId;
	}
}
