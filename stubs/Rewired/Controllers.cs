// Stand-in for the input plug-in's controllers and maps: a controller (the keyboard; joysticks
// would be others, none are connected here), and the maps that bind its keys to actions.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
	public class Controller
	{
		public int id;
		public string name;
		public string hardwareName;
		public ControllerType type;

		internal Controller(int id, string name, ControllerType type)
		{
			this.id = id;
			this.name = name;
			this.hardwareName = name;
			this.type = type;
		}
	}

	public sealed class Keyboard : Controller
	{
		internal Keyboard() : base(0, "Keyboard", ControllerType.Keyboard) { }
	}

	public sealed class Joystick : Controller
	{
		public bool supportsVibration;

		internal Joystick(int id, string name) : base(id, name, ControllerType.Joystick) { }

		public void SetVibration(float leftMotorLevel, float rightMotorLevel) { }
	}

	/// <summary>One binding in a map: a key (or element) that drives an action, with its pole for axes.</summary>
	public class ActionElementMap
	{
		public int id;
		public int actionId;
		public ControllerElementType elementType;
		public int elementIdentifierId;
		public KeyCode keyCode;
		public Pole axisContribution;

		public string elementIdentifierName { get { return keyCode != KeyCode.None ? keyCode.ToString() : "Element " + elementIdentifierId; } }
	}

	/// <summary>The bindings of one controller for one player.</summary>
	public class ControllerMap
	{
		private static int nextElementMapId = 1;
		private readonly List<ActionElementMap> maps = new List<ActionElementMap>();

		public ControllerType controllerType;
		public int controllerId;
		public bool enabled = true;

		internal ControllerMap(ControllerType controllerType, int controllerId)
		{
			this.controllerType = controllerType;
			this.controllerId = controllerId;
		}

		public IEnumerable<ActionElementMap> ElementMapsWithAction(int actionId)
		{
			foreach (ActionElementMap m in maps.ToArray()) {
				if (m.actionId == actionId) yield return m;
			}
		}

		public bool CreateElementMap(ElementAssignment a)
		{
			ActionElementMap m = new ActionElementMap { id = nextElementMapId++ };
			Fill(m, a);
			maps.Add(m);
			return true;
		}

		public bool ReplaceElementMap(ElementAssignment a)
		{
			ActionElementMap m = maps.Find(x => x.id == a.elementMapId);
			if (m == null) return false;
			Fill(m, a);
			return true;
		}

		public bool DeleteElementMap(int elementMapId)
		{
			return maps.RemoveAll(x => x.id == elementMapId) > 0;
		}

		public bool DeleteButtonMapsWithAction(int actionId)
		{
			return maps.RemoveAll(x => x.actionId == actionId) > 0;
		}

		private static void Fill(ActionElementMap m, ElementAssignment a)
		{
			m.actionId = a.actionId;
			m.elementType = a.elementType;
			m.elementIdentifierId = a.elementIdentifierId;
			m.keyCode = a.keyboardKey;
			m.axisContribution = a.axisContribution;
		}

		private static bool Held(KeyCode k, bool previous)
		{
			return previous ? UnityEngine.Keyboard.WasHeld(k) : UnityEngine.Keyboard.IsHeld(k);
		}

		/// <summary>The value of the action on this map: +1/-1 from held keys by their pole, 0 when none is held.</summary>
		internal float Value(int actionId, bool previous)
		{
			if (!enabled || controllerType != ControllerType.Keyboard) return 0f;
			float v = 0f;
			foreach (ActionElementMap m in maps) {
				if (m.actionId != actionId || m.keyCode == KeyCode.None) continue;
				if (Held(m.keyCode, previous)) v += m.axisContribution == Pole.Negative ? -1f : 1f;
			}
			return Mathf.Clamp(v, -1f, 1f);
		}

		internal bool Pressed(int actionId, bool previous)
		{
			if (!enabled || controllerType != ControllerType.Keyboard) return false;
			foreach (ActionElementMap m in maps) {
				if (m.actionId == actionId && m.keyCode != KeyCode.None && Held(m.keyCode, previous)) return true;
			}
			return false;
		}
	}
}
