using System;
using System.Collections.Generic;
using Rewired;
using UnityEngine;

/// <summary>
/// The players' input. Each world frame UpdateInput reads the game actions of the local human
/// players from their controllers; the AI sets its players' input with SetInput. GetInput tells
/// whether an action is held, or newly pressed this frame. Also the controllers: which Rewired
/// player owns which device, their bindings (the defaults, the saved ones, the movement keys) and
/// the names of the controls for the texts.
/// </summary>
public static class InputHandler
{
	public static Rewired.Player rePlayerSystem { get { return ReInput.players.GetSystemPlayer(); } }
	public static Rewired.Player rePlayerMouseKeyboard { get { return ReInput.players.GetPlayer(0); } }

	public static MovementKeys movementKeys = MovementKeys.ARROWS;

	/// <summary>Debug: the local players' input is replaced by random presses.</summary>
	public static bool inputChaos;

	public static Action<Controller, Joystick> onControllerAdded;
	public static Action<Controller, Joystick> onControllerRemoved;

	private static readonly int[,] held = new int[Player.MAX_PLAYERS, InputAction.nGameActions];
	private static readonly int[,] pressed = new int[Player.MAX_PLAYERS, InputAction.nGameActions];
	private static readonly bool[,] heldBefore = new bool[Player.MAX_PLAYERS, InputAction.nGameActions];

	private static readonly KeyCode[][] movementKeyCodes = {
		null,
		new[] { KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.RightArrow },
		new[] { KeyCode.W, KeyCode.S, KeyCode.A, KeyCode.D },
		new[] { KeyCode.Z, KeyCode.S, KeyCode.Q, KeyCode.D },
		new[] { KeyCode.Keypad8, KeyCode.Keypad2, KeyCode.Keypad4, KeyCode.Keypad6 }
	};

	// ===========================================================================================
	// game input

	public static bool GetInput(Player player, int action, bool newDown)
	{
		if (player == null || action < 0 || action >= InputAction.nGameActions) {
			return false;
		}
		int i = InputAction.ActionToIndex(action);
		return (newDown ? pressed[player.nr, i] : held[player.nr, i]) > 0;
	}

	public static void SetInput(Player player, int action, int value, bool newDown)
	{
		int i = InputAction.ActionToIndex(action);
		if (newDown) {
			pressed[player.nr, i] = value;
		} else {
			// As for the local players, a hold that was not down the frame before is a new press.
			if (value > 0 && !heldBefore[player.nr, i]) pressed[player.nr, i] = value;
			held[player.nr, i] = value;
		}
		heldBefore[player.nr, i] = value > 0;
	}

	/// <summary>Reads the game actions of the local human players in the match from their controllers.</summary>
	public static void UpdateInput()
	{
		Player.ForAllInMatch(delegate(Player player) {
			if (player.isAI || !player.isLocal) {
				return;
			}
			for (int i = 0; i < InputAction.nGameActions; i++) {
				int action = InputAction.IndexToAction(i);
				bool down = inputChaos ? UnityEngine.Random.value < 0.2f : player.controller.GetButton(action);
				held[player.nr, i] = down ? 100 : 0;
				pressed[player.nr, i] = (down && !heldBefore[player.nr, i]) ? 100 : 0;
				heldBefore[player.nr, i] = down;
			}
		});
	}

	/// <summary>After a frame: a new press counts for one frame only.</summary>
	public static void SetCurrentInputToPrevious()
	{
		for (int p = 0; p < Player.MAX_PLAYERS; p++) {
			for (int i = 0; i < InputAction.nGameActions; i++) {
				pressed[p, i] = 0;
			}
		}
	}

	/// <summary>Any key or button pressed this frame, with the Rewired id of the player whose device it is.</summary>
	public static bool GetAnyButtonDown(out int joystickId)
	{
		bool down = GetAnyButtonDown();
		joystickId = down ? GetFirstJoystickId() : -1;
		return down;
	}

	public static bool GetAnyButtonDown()
	{
		return !GameStates.IgnoreInput() && Input.anyKeyDown;
	}

	/// <summary>The Rewired id of the player that owns the first device.</summary>
	public static int GetFirstJoystickId()
	{
		return GetRePlayerWithReController(ReInput.controllers.GetLastActiveController()).id;
	}

	// ===========================================================================================
	// controllers

	public static Controller GetLastActiveController()
	{
		Rewired.Player rePlayer = GetRePlayerWithReController(ReInput.controllers.GetLastActiveController());
		return rePlayer == null ? Controller.none : new Controller(rePlayer);
	}

	public static Rewired.Player GetRePlayerWithReController(Rewired.Controller reController)
	{
		foreach (Rewired.Player rePlayer in ReInput.players.Players) {
			if (rePlayer.controllers.ContainsController(reController)) {
				return rePlayer;
			}
		}
		return rePlayerMouseKeyboard;
	}

	public static Joystick GetJoystick(Rewired.Player rePlayer)
	{
		if (rePlayer == null) {
			return null;
		}
		foreach (Joystick joystick in rePlayer.controllers.Joysticks) {
			return joystick;
		}
		return null;
	}

	public static List<Controller> GetControllers(bool onlyJoysticks)
	{
		List<Controller> list = new List<Controller>();
		ForAllRePlayers(delegate(Rewired.Player rePlayer) {
			if (GetJoystick(rePlayer) != null || (!onlyJoysticks && rePlayer.controllers.hasKeyboard)) {
				list.Add(new Controller(rePlayer));
			}
		});
		return list;
	}

	public static void ForAllRePlayers(Action<Rewired.Player> func)
	{
		foreach (Rewired.Player rePlayer in ReInput.players.Players) {
			func(rePlayer);
		}
	}

	/// <summary>A controller that no player has yet pressed OK: it is handed out in controller.</summary>
	public static bool UnassignedControllerPressed(ref Controller controller)
	{
		foreach (Controller c in GetControllers(false)) {
			bool assigned = false;
			for (int nr = 0; nr < Player.MAX_PLAYERS; nr++) {
				Player p = Player.Get(nr);
				if (p.inMatch && !p.isAI && p.controller == c) {
					assigned = true;
				}
			}
			if (!assigned && c.GetButtonDown(InputAction.OK)) {
				controller = c;
				return true;
			}
		}
		return false;
	}

	/// <summary>Gives each controller its saved bindings, or the defaults where none are saved.</summary>
	public static void ResetControllers()
	{
		ForAllRePlayers(delegate(Rewired.Player rePlayer) {
			Controller controller = new Controller(rePlayer);
			ControllerMap map = controller.GetMap();
			if (map == null) {
				return;
			}
			string hardwareName = controller.GetHardwareName();
			ControllerType reControllerType = controller.GetReControllerType();
			List<InputConfigAssignment> config = InputConfig.LoadInputConfig(controller.GetNr(false), hardwareName, reControllerType);
			if (config.Count == 0) {
				config = GetDefaultConfig(hardwareName);
			}
			InputConfig.SetInputConfig(map, reControllerType, config);
		});
	}

	// ===========================================================================================
	// bindings

	/// <summary>The keys that move the player; the menus keep the arrows.</summary>
	public static void SetMovementKeys(MovementKeys keys)
	{
		if (keys <= MovementKeys.NONE || keys >= MovementKeys.MAX) {
			keys = MovementKeys.ARROWS;
		}
		movementKeys = keys;
		Rewired.Player rePlayer = rePlayerMouseKeyboard;
		if (rePlayer == null) {
			return;
		}
		KeyCode[] codes = GetMovementKeys();
		int[] actions = { InputAction.UP, InputAction.DOWN, InputAction.LEFT, InputAction.RIGHT };
		foreach (ControllerMap map in rePlayer.controllers.maps.GetAllMaps(ControllerType.Keyboard)) {
			for (int i = 0; i < actions.Length; i++) {
				map.DeleteButtonMapsWithAction(actions[i]);
				map.CreateElementMap(new ElementAssignment(ControllerType.Keyboard, ControllerElementType.Button, 0, AxisRange.Full,
					codes[i], ModifierKeyFlags.None, actions[i], Pole.Positive, false, -1));
			}
		}
	}

	public static KeyCode[] GetMovementKeys()
	{
		return movementKeyCodes[(int)movementKeys];
	}

	/// <summary>The default bindings of the configurable actions for a kind of controller.</summary>
	public static List<InputConfigAssignment> GetDefaultConfig(string hardwareName)
	{
		List<InputConfigAssignment> config = new List<InputConfigAssignment>();
		if (hardwareName == ControllerType.Keyboard.ToString()) {
			AddDefault(config, InputAction.SWING, false, KeyCode.X, 0);
			AddDefault(config, InputAction.BUNT, false, KeyCode.C, 0);
			AddDefault(config, InputAction.JUMP, false, KeyCode.Space, 0);
			AddDefault(config, InputAction.GRAB, false, KeyCode.V, 0);
			AddDefault(config, InputAction.TAUNT, false, KeyCode.B, 0);
			AddDefault(config, InputAction.PAUSE, false, KeyCode.Escape, 0);
		} else {
			// Gamepads: the face buttons, a shoulder button and start.
			AddDefault(config, InputAction.SWING, false, KeyCode.None, 2);
			AddDefault(config, InputAction.BUNT, false, KeyCode.None, 1);
			AddDefault(config, InputAction.JUMP, false, KeyCode.None, 0);
			AddDefault(config, InputAction.GRAB, false, KeyCode.None, 5);
			AddDefault(config, InputAction.TAUNT, false, KeyCode.None, 3);
			AddDefault(config, InputAction.PAUSE, false, KeyCode.None, 7);
		}
		return config;
	}

	private static void AddDefault(List<InputConfigAssignment> config, int action, bool alt, KeyCode keyCode, int elementId)
	{
		InputConfigAssignment a;
		a.inputAction = action;
		a.altInput = alt;
		a.keyCode = keyCode;
		a.elementId = elementId;
		a.elementType = keyCode != KeyCode.None ? ControllerElementType.Axis : ControllerElementType.Button;
		config.Add(a);
	}

	/// <summary>The binding of an action in a map: the first one is the main, the second the alternative.</summary>
	public static ActionElementMap GetActionElementMap(ControllerMap map, int inputAction, bool altInput)
	{
		if (map == null) {
			return null;
		}
		int n = 0;
		foreach (ActionElementMap aem in map.ElementMapsWithAction(inputAction)) {
			if (n++ == (altInput ? 1 : 0)) {
				return aem;
			}
		}
		return null;
	}

	// ===========================================================================================
	// names

	public static string GetControlName(Controller controller, int inputAction)
	{
		return ElementName(GetActionElementMap(controller.GetMap(), inputAction, false));
	}

	public static string GetControlName(InputConfigController inputConfigController, int inputAction, bool altInput)
	{
		return ElementName(GetActionElementMap(inputConfigController.map, inputAction, altInput));
	}

	/// <summary>The controls of the four expressions, or empty when none is bound.</summary>
	public static string GetExpressControlName(Controller controller)
	{
		ControllerMap map = controller.GetMap();
		List<string> names = new List<string>();
		foreach (int action in new[] { InputAction.EXPRESS_UP, InputAction.EXPRESS_RIGHT, InputAction.EXPRESS_DOWN, InputAction.EXPRESS_LEFT }) {
			ActionElementMap aem = GetActionElementMap(map, action, false);
			if (aem != null) {
				names.Add(ElementName(aem));
			}
		}
		return string.Join("/", names);
	}

	private static string ElementName(ActionElementMap aem)
	{
		if (aem == null) {
			return "-";
		}
		return TextHandler.GetInputControlName(aem.elementIdentifierName);
	}

	public static string ActionToDesc(int action)
	{
		switch (action) {
		case InputAction.UP: return "up";
		case InputAction.DOWN: return "down";
		case InputAction.LEFT: return "left";
		case InputAction.RIGHT: return "right";
		case InputAction.JUMP: return "jump";
		case InputAction.SWING: return "swing";
		case InputAction.BUNT: return "bunt";
		case InputAction.GRAB: return "grab";
		case InputAction.TAUNT: return "taunt";
		case InputAction.EXPRESS_UP: return "exp_up";
		case InputAction.EXPRESS_DOWN: return "exp_down";
		case InputAction.EXPRESS_LEFT: return "exp_left";
		case InputAction.EXPRESS_RIGHT: return "exp_right";
		default: return action.ToString();
		}
	}
}
