// Stand-in for the input plug-in's players: each reads the actions of the maps of the controllers
// it owns; player 0 owns the keyboard.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
	public class Player
	{
		public int id;
		public string name;
		public readonly ControllerHelper controllers;

		internal Player(int id, string name)
		{
			this.id = id;
			this.name = name;
			controllers = new ControllerHelper();
		}

		private bool Pressed(int actionId, bool previous)
		{
			foreach (ControllerMap m in controllers.maps.all) {
				if (m.Pressed(actionId, previous)) return true;
			}
			return false;
		}

		public bool GetButton(int actionId) { return Pressed(actionId, false); }

		public bool GetButtonDown(int actionId) { return Pressed(actionId, false) && !Pressed(actionId, true); }

		public float GetAxis(int actionId)
		{
			float v = 0f;
			foreach (ControllerMap m in controllers.maps.all) v += m.Value(actionId, false);
			return Mathf.Clamp(v, -1f, 1f);
		}

		public class ControllerHelper
		{
			public readonly MapHelper maps = new MapHelper();
			public readonly PollingHelper polling;
			internal readonly List<Controller> owned = new List<Controller>();

			internal ControllerHelper()
			{
				polling = new PollingHelper(this);
			}

			public bool hasKeyboard { get { return owned.Exists(c => c.type == ControllerType.Keyboard); } }
			/// <summary>
			/// Always empty in this stub, unlike Rewired, which lists the joysticks assigned to the
			/// player.
			/// </summary>
			public IList<Joystick> Joysticks { get { return new Joystick[0]; } }
			public bool ContainsController(Controller c) { return owned.Contains(c); }

			internal void Add(Controller c, ControllerMap map)
			{
				owned.Add(c);
				if (map != null) maps.all.Add(map);
			}
		}

		public class MapHelper
		{
			internal readonly List<ControllerMap> all = new List<ControllerMap>();

			public IEnumerable<ControllerMap> GetMaps(ControllerType type, int controllerId)
			{
				foreach (ControllerMap m in all.ToArray()) {
					if (m.controllerType == type && m.controllerId == controllerId) yield return m;
				}
			}

			public IEnumerable<ControllerMap> GetAllMaps(ControllerType type)
			{
				foreach (ControllerMap m in all.ToArray()) {
					if (m.controllerType == type) yield return m;
				}
			}
		}

		public class PollingHelper
		{
			private readonly ControllerHelper controllers;

			internal PollingHelper(ControllerHelper controllers) { this.controllers = controllers; }

			/// <summary>The first key pressed down this frame on the player's keyboard.</summary>
			public ControllerPollingInfo PollAllControllersOfTypeForFirstElement(ControllerType type)
			{
				ControllerPollingInfo info = new ControllerPollingInfo { controllerType = type };
				if (type != ControllerType.Keyboard || !controllers.hasKeyboard) return info;
				foreach (KeyCode k in UnityEngine.Keyboard.Held) {
					if (UnityEngine.Keyboard.WasHeld(k) || k >= KeyCode.Mouse0 && k <= KeyCode.Mouse2) continue;
					info.success = true;
					info.keyboardKey = k;
					info.elementType = ControllerElementType.Button;
					info.elementIdentifierName = k.ToString();
					return info;
				}
				return info;
			}
		}
	}
}
