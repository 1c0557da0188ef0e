// Stand-in for the input plug-in's value types: controller and element kinds, axis ranges and
// poles, modifier keys, element assignments, polling results and controller templates.
using System;
using UnityEngine;

namespace Rewired
{
	public enum ControllerType { Keyboard, Mouse, Joystick, Custom }
	public enum ControllerElementType { Axis, Button, CompoundElement }
	public enum AxisRange { Full, Positive, Negative }
	public enum Pole { Positive, Negative }
	[Flags] public enum ModifierKeyFlags { None = 0, LeftControl = 1, RightControl = 2, LeftShift = 4, RightShift = 8, LeftAlt = 16, RightAlt = 32 }

	public interface IControllerTemplate { }
	public interface IControllerTemplateAxis { }

	/// <summary>What to bind in a map: an element of a controller (or a key) to an action.</summary>
	public struct ElementAssignment
	{
		public ControllerType type;
		public ControllerElementType elementType;
		public int elementIdentifierId;
		public AxisRange axisRange;
		public KeyCode keyboardKey;
		public ModifierKeyFlags modifierKeyFlags;
		public int actionId;
		public Pole axisContribution;
		public bool invert;
		public int elementMapId;

		public ElementAssignment(ControllerType type, ControllerElementType elementType, int elementIdentifierId, AxisRange axisRange, KeyCode keyboardKey, ModifierKeyFlags modifierKeyFlags, int actionId, Pole axisContribution, bool invert, int elementMapId)
		{
			this.type = type;
			this.elementType = elementType;
			this.elementIdentifierId = elementIdentifierId;
			this.axisRange = axisRange;
			this.keyboardKey = keyboardKey;
			this.modifierKeyFlags = modifierKeyFlags;
			this.actionId = actionId;
			this.axisContribution = axisContribution;
			this.invert = invert;
			this.elementMapId = elementMapId;
		}
	}

	/// <summary>The first element pressed on a controller, as a poll finds it.</summary>
	public struct ControllerPollingInfo
	{
		public bool success;
		public ControllerType controllerType;
		public int controllerId;
		public ControllerElementType elementType;
		public int elementIdentifierId;
		public string elementIdentifierName;
		public KeyCode keyboardKey;
	}
}
