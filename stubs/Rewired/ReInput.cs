// Stand-in for the input plug-in's entry point (ReInput) and its Input Manager: the manager's view
// lists the players and the keyboard bindings; when it wakes, the players are made, player 0
// gets the keyboard with those bindings. No joystick is ever connected.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Rewired
{
	public static class ReInput
	{
		public const int SYSTEM_PLAYER_ID = 9999999;

		public static readonly PlayerHelper players = new PlayerHelper();
		public static readonly ControllerHelper controllers = new ControllerHelper();

		internal static void Init(string[] playerNames, string[] keyboardBindings)
		{
			players.list.Clear();
			for (int i = 0; i < playerNames.Length; i++) players.list.Add(new Player(i, playerNames[i]));
			players.system = new Player(SYSTEM_PLAYER_ID, "System");
			ControllerMap map = new ControllerMap(ControllerType.Keyboard, 0);
			foreach (string line in keyboardBindings) {
				string[] w = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if (w.Length < 2) continue;
				Pole pole = w.Length > 2 && w[2] == "-" ? Pole.Negative : Pole.Positive;
				map.CreateElementMap(new ElementAssignment(ControllerType.Keyboard, ControllerElementType.Button, 0, AxisRange.Full,
					(KeyCode)Enum.Parse(typeof(KeyCode), w[1]), ModifierKeyFlags.None, int.Parse(w[0], CultureInfo.InvariantCulture), pole, false, -1));
			}
			if (players.list.Count > 0) players.list[0].controllers.Add(controllers.Keyboard, map);
		}

		public class PlayerHelper
		{
			internal readonly List<Player> list = new List<Player>();
			internal Player system;

			public IList<Player> Players { get { return list.AsReadOnly(); } }
			public Player GetPlayer(int playerId) { return playerId == SYSTEM_PLAYER_ID ? system : list.Find(p => p.id == playerId); }
			public Player GetSystemPlayer() { return system; }
		}

		public class ControllerHelper
		{
			public readonly Keyboard Keyboard = new Keyboard();

			/// <summary>The keyboard: the one controller there is.</summary>
			public Controller GetLastActiveController() { return Keyboard; }
		}
	}

	/// <summary>
	/// The Input Manager: playerNames lists the players (player 0 owns the keyboard), and each line
	/// of keyboardBindings is "actionId KeyName" with " -" after it for the negative side of an axis.
	/// </summary>
	public class InputManager : MonoBehaviour
	{
		public string[] playerNames = new string[0];
		public string[] keyboardBindings = new string[0];

		private void Awake()
		{
			ReInput.Init(playerNames, keyboardBindings);
		}
	}
}
