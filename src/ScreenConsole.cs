/*
 * A developer console screen that keeps a shared static log of text lines, shows a window of
 * nLines of them in a label, and runs typed commands. OnOpen connects the input field's end-edit
 * event to ExecCommand and builds the keyword table. ExecCommand splits the input on spaces and
 * dispatches it either to that table or, in the story comic state, to a fixed switch of comic
 * commands, then appends the echo and result through AddLog. DoUpdate notices log growth, handles
 * Escape and PageUp/PageDown scrolling, and rebuilds the label when logChanged is set. The static
 * Toggle opens or closes the console on layer 2 while hiding and later restoring the screens on
 * layers 0 and 1.
 */
using System.Collections.Generic;
using Rewired;
using RobustNetworking;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScreenConsole : ScreenBase {
	/// <summary>
	/// Pairs a keyword with its usage text and handler. A handler returns the message to log, an
	/// empty string to log nothing more, or null to make ExecCommand log "Usage: " plus desc.
	/// </summary>
	private class ConsoleCommand {
		public delegate string commandFuncDelegate(List<string> vars);
		public string keyword;
		public string desc;
		public commandFuncDelegate commandFunc;

		public ConsoleCommand(string _command, string _desc, commandFuncDelegate _commandFunc) {
			keyword = _command;
			desc = _desc;
			commandFunc = _commandFunc;
		}
	}

	public TextMeshProUGUI lbLog;
	public TMP_InputField edCommand;
	/// <summary>
	/// Height of the visible window in lines; the label shows indices linesDelta-(nLines-1) through
	/// linesDelta.
	/// </summary>
	public int nLines;
	/// <summary>
	/// Static, so lines added while the console is closed are shown on the next open; AddLog only
	/// appends and nothing here removes entries.
	/// </summary>
	static List<string> linesLog = new List<string>(50);
	/// <summary>
	/// Dirty flag: DoUpdate rebuilds lbLog.text only when it is set, then clears it.
	/// </summary>
	static bool logChanged = false;
	/// <summary>
	/// Toggle opens the console when this is null and otherwise closes the screen it refers to.
	/// </summary>
	static ScreenConsole screenConsole;
	/// <summary>
	/// Record whether the screens on layers 0 and 1 were active before Toggle hid them, so that
	/// closing reactivates only the ones that were.
	/// </summary>
	static bool l0Active;
	static bool l1Active;

	static public bool consoleOpen;

	/// <summary>
	/// Index of the newest line in the window; while atEnd is true, it follows the end of the log
	/// as lines arrive.
	/// </summary>
	int linesDelta;
	int linesCountPrev;
	bool atEnd;
	/// <summary>
	/// While a page key is held, scroll accumulates and moves one line each time it passes 1.
	/// scrollSpeed grows with hold time, so scrolling speeds up.
	/// </summary>
	float scroll, scrollSpeed;
	List<ConsoleCommand> commands;
	static StandaloneInputModule unityInput;

	/// <summary>
	/// AddLog does not set logChanged; an open console notices the new line on its next DoUpdate by
	/// comparing counts.
	/// </summary>
	static public void AddLog(string str) {
		Debug.Log(str);
		linesLog.Add(str);
	}

	/// <summary>
	/// A new SubmitEvent replaces whatever was on onEndEdit, so ExecCommand becomes its only
	/// listener. linesCountPrev = -1 forces the first DoUpdate to treat the log as changed. The
	/// command table is rebuilt on every open.
	/// </summary>
	public override void OnOpen(ScreenType screenTypePrev) {
		TMP_InputField.SubmitEvent submitEvent = new TMP_InputField.SubmitEvent();
		submitEvent.AddListener(ExecCommand);
		edCommand.onEndEdit = submitEvent;
		linesDelta = linesLog.Count - 1;
		linesCountPrev = -1;
		logChanged = true;
		atEnd = true;
		FocusInput();

		// Kept static for Toggle, which enables it on open and disables it on close.
		unityInput = (StandaloneInputModule)FindObjectOfType(typeof(StandaloneInputModule));

		commands = new List<ConsoleCommand>();
		commands.Add(new ConsoleCommand("help", "help: Show all commands, help <command>: Show command usage", CmdHelp));
		commands.Add(new ConsoleCommand("addcurrency", "addcurrency <amount>: adds currency to player balance", CmdAddCurrency));
	}

	/// <summary>
	/// Clears the field and focuses it again, so another command can be typed straight away;
	/// ExecCommand calls this after every command.
	/// </summary>
	void FocusInput() {
		edCommand.text = string.Empty;
		edCommand.ActivateInputField();
		edCommand.Select();
	}

	/// <summary>
	/// Linear, exact and case-sensitive search. The first match wins if keywords repeat, and null
	/// is returned when none matches.
	/// </summary>
	ConsoleCommand GetCommand(string keyword) {
		for(int i = 0; i < commands.Count; i++) {
			ConsoleCommand command = commands[i];
			if(command.keyword == keyword)
				return command;
		}
		return null;
	}

	/// <summary>
	/// The consoleOpen check and the empty check mean end-edit events that arrive while closed, or
	/// with blank text, log nothing.
	/// </summary>
	void ExecCommand(string command) {
		if(!consoleOpen)
			return;

		command = command.Trim();
		if(command == string.Empty)
			return;

		// Splitting on single spaces keeps empty tokens. For example, "addcurrency  5" gives vars
		// ['', '5'], so TryParse fails on '' and the result is "Invalid number".
		List<string> vars = new List<string>(command.Split(' '));
		string cmd = vars[0];
		vars.RemoveAt(0);

		string error = string.Empty;
		// Outside the story comic, only the table is consulted, and a null handler result becomes
		// the usage line.
		if(GameStates.GetCurrent() != GameState.STORY_COMIC) {
			ConsoleCommand consoleCommand = GetCommand(cmd);
			if(consoleCommand == null)
				error = "Unknown command: " + command + " (use 'help' to see all commands)";
			else {
				error = consoleCommand.commandFunc(vars);
				if(error == null)
					error = "Usage: " + consoleCommand.desc;
			}

		} else { // COMIC COMMANDS
			switch(cmd) {
				case "spawn": error = CmdComicSpawn(vars); break;
				case "shake":
					// The shake case re-splits with a limit of 5, so anything past the fourth
					// argument stays joined. For example, "shake set 1 2 x y" gives
					// ['set','1','2','x y'].
					List<string> shakeVars = new List<string>(command.Split(new char[] { ' ' }, 5));
					shakeVars.RemoveAt(0);
					error = CmdComicShake(shakeVars);
					break;
				case "?":
				case "help":
					error = CmdComicHelp();
					break;
				default:
					error = "Unknown command: " + command + " (use ? for help)";
					break;
			}
		}

		// Log message
		AddLog("> " + command);
		// The echo of the command is always logged; the result follows only when it is non-empty.
		if(error != string.Empty)
			AddLog(error);
		FocusInput();
	}

	public override void DoUpdate() {
		base.DoUpdate();

		if(Input.GetKeyDown(KeyCode.Escape)) {
			// Closing is deferred to a coroutine that toggles a frame later.
			StartCoroutine(CClose());
		}

		// This catches lines added by AddLog from anywhere, since AddLog does not mark the log
		// dirty.
		if(linesLog.Count != linesCountPrev) {
			linesCountPrev = linesLog.Count;
			logChanged = true;
		}

		if(atEnd && logChanged) {
			linesDelta = linesLog.Count - 1;
		}

		// Logscroll
		if(Input.GetKeyDown(KeyCode.PageDown) || Input.GetKeyDown(KeyCode.KeypadPageDown) || Input.GetKeyDown(KeyCode.PageUp) || Input.GetKeyDown(KeyCode.KeypadPageUp)) {
			// Setting scroll above 1 makes the first step happen on the press frame itself,
			// because the GetKey branch below runs in the same frame.
			scroll = 1.1f;
		}
		if(Input.GetKey(KeyCode.PageDown) || Input.GetKey(KeyCode.KeypadPageDown)) {
			// At 60 fps with scrollSpeed 1, scroll gains about 4*1/60 ≈ 0.067 per frame, so the
			// next step comes after roughly 15 frames. scrollSpeed rises by 4 per second held, so
			// later steps come sooner.
			scrollSpeed += Time.deltaTime * 4;
			scroll += Time.deltaTime * scrollSpeed * 4;
			if(scroll > 1) {
				scroll = 0;
				linesDelta++;
				if(linesDelta > linesLog.Count - 1)
					linesDelta = linesLog.Count - 1;
				logChanged = true;
				atEnd = linesDelta == linesLog.Count - 1;
			}
		} else if(Input.GetKey(KeyCode.PageUp) || Input.GetKey(KeyCode.KeypadPageUp)) {
			scrollSpeed += Time.deltaTime * 4;
			scroll += Time.deltaTime * scrollSpeed * 4;
			if(scroll > 1) {
				scroll = 0;
				linesDelta--;
				// Scrolling up stops at nLines-1 so the window stays full. The second clamp
				// handles short logs: with nLines 10 and 5 lines, linesDelta goes to 9, then to 4.
				if(linesDelta < nLines - 1)
					linesDelta = nLines - 1;
				if(linesDelta > linesLog.Count - 1)
					linesDelta = linesLog.Count - 1;
				logChanged = true;
				atEnd = linesDelta == linesLog.Count - 1;
			}
		} else {
			// Releasing both keys resets the acceleration.
			scrollSpeed = 1;
			scroll = 0;
		}

		if(logChanged) {
			lbLog.text = string.Empty;
			if(linesLog.Count > 0) {
				int lineEnd = linesDelta;
				int lineStart = lineEnd - (nLines - 1);
				if(lineStart < 0) lineStart = 0;
				string logStr = string.Empty;
				for(int i = lineStart; i <= lineEnd; i++) {
					if(i < 0) {
						Debug.Log(i + " < 0");
					} else if(i >= linesLog.Count) {
						Debug.Log(i + " >= " + linesLog.Count);
					}

					logStr += linesLog[i];
					if(i < lineEnd)
						logStr += "\n";
				}
				lbLog.text = logStr;
			}
			logChanged = false;
		}
	}

	/// <summary>
	/// Toggles only if the console is still open when the delayed frame arrives, so a close already
	/// done in between does not turn into a reopen.
	/// </summary>
	IEnumerator<YieldInstruction> CClose() {
		yield return null;

		// Toggle
		if(consoleOpen)
			Toggle();
	}

	/// <summary>
	/// Opening records and hides layers 0 and 1, then opens the console on layer 2. Closing closes
	/// it and restores only the layers that were active. consoleOpen is updated before the screen
	/// is opened or closed.
	/// </summary>
	public static void Toggle() {
		if(screenConsole == null) {
			consoleOpen = true;
			l0Active = DeactivateLayer(0);
			l1Active = DeactivateLayer(1);
			screenConsole = UIScreen.Open(ScreenType.CONSOLE, 2) as ScreenConsole;
			unityInput.enabled = true;
		} else {
			consoleOpen = false;
			UIScreen.Close(screenConsole);
			ReactivateLayer(0, l0Active);
			ReactivateLayer(1, l1Active);
			unityInput.enabled = false;
		}
	}

	/// <summary>
	/// Returns false when the layer has no screen, so ReactivateLayer later leaves that layer
	/// alone.
	/// </summary>
	static bool DeactivateLayer(int layer) {
		ScreenBase scr = UIScreen.GetScreen(layer);
		if(scr == null)
			return false;
		bool wasActive = scr.GetActive();
		scr.SetActive(false);
		return wasActive;
	}
	static void ReactivateLayer(int layer, bool wasActive) {
		if(wasActive)
			UIScreen.GetScreen(layer).SetActive(true);
	}

	/// <summary>
	/// Gives the win to the main player. It caps infinite points at 3, gives the main player the
	/// full point count in point mode, or drops each rival to one stock in stock mode, then sets
	/// every rival DEAD.
	/// </summary>
	string CmdWin(List<string> vars) {
		if(GameStates.GetCurrent() != GameState.GAME)
			return "'win': can only be done in game";

		// setting pointsInfinite to false adds an extra point only if pointsInfinite is toggled from ON to OFF...
		if(GameSettings.current.pointsInfinite) {
			GameSettings.current.pointsInfinite = false;
			GameSettings.current.points = 3;
		}
		int mainPlayerNr = GetMainPlayerNr();
		Player.ForAllInMatch(p => {
			if(p.nr == mainPlayerNr) {
				if(GameSettings.current.usePoints)
					p.playerEntity.playerData.kills = GameSettings.current.points;
			} else {
				if(!GameSettings.current.usePoints)
					p.playerEntity.playerData.stocks = 1;
			}
		});
		Player.ForAllInMatch(p => {
			if(p.nr != mainPlayerNr) {
				p.playerEntity.SetPlayerState(PlayerState.DEAD, string.Empty, HitPauseState.NONE, HitstunState.NONE);
			}
		});

		return "You won!";
	}
	/// <summary>
	/// Mirror of CmdWin: the main player is left at one stock (or rivals get full points) and only
	/// the main player is set DEAD.
	/// </summary>
	string CmdLose(List<string> vars) {
		if(GameStates.GetCurrent() != GameState.GAME)
			return "'lose': can only be done in game";
		
		// setting pointsInfinite to false adds an extra point only if pointsInfinite is toggled from ON to OFF...
		if(GameSettings.current.pointsInfinite) {
			GameSettings.current.pointsInfinite = false;
			GameSettings.current.points = 3;
		}
		int mainPlayerNr = GetMainPlayerNr();
		Player.ForAllInMatch(p => {
			if(p.nr == mainPlayerNr) {
				if(!GameSettings.current.usePoints)
					p.playerEntity.playerData.stocks = 1;
			} else {
				if(GameSettings.current.usePoints)
					p.playerEntity.playerData.kills = GameSettings.current.points;
			}
		});
		Player.ForAllInMatch(p => {
			if(p.nr == mainPlayerNr) {
				p.playerEntity.SetPlayerState(PlayerState.DEAD, string.Empty, HitPauseState.NONE, HitstunState.NONE);
			}
		});

		return "You lost...";
	}
	string CmdReset(List<string> vars) {
		BallHandler.instance.SpawnBall(0);
		BG.SetState(BGState.NORMAL, true);
		return "Ball Reset";
	}

	/// <summary>
	/// With no argument, it reports the flag. Otherwise it writes through ref, so each caller
	/// changes the field it names directly. For example, "off" clears it, and any word other than
	/// 0, off or disabled sets it.
	/// </summary>
	string Toggle(List<string> vars, ref bool var, string on, string off) {
		if(vars.Count == 0)
			return "Currently " + (!var ? "disabled" : "enabled");
		var = GetEnable(vars[0]);
		return !var ? off : on;
	}
	bool GetEnable(string str) {
		switch(str) {
			case "0":
			case "off":
			case "disabled":
				return false;
			default: return true;
		}
	}
	string CmdUnlockAll(List<string> vars) {
		return Toggle(vars, ref DebugSettings.instance.allUnlocked, 
			"Everything unlocked (shouldn't overwrite savedata)",
			"Unlocks back to saved state");
	}
	string CmdFrameLog(List<string> vars) {
		return Toggle(vars, ref DebugSettings.instance.createFrameLogs,
			"Enabled logging frames for online games (creates a log for each match)",
			"Disabled logging frames for online games");
	}
	string CmdInputChaos(List<string> vars) {
		return Toggle(vars, ref InputHandler.inputChaos,
			"Enabled input chaos",
			"Disabled input chaos");
	}
	string CmdSyncReliable(List<string> vars) {
		return Toggle(vars, ref PeerImplementation.syncPacketSendReliable,
			"Enabled syncr",
			"Disabled syncr");
	}
	string CmdPseudoLoc(List<string> vars) {
		return Toggle(vars, ref TextHandler.pseudoLoc,
			"Using pseudo-localization on next non-english language select",
			"Using normal localization on next non-english language select");
	}
	/// <summary>
	/// The listed names run from ULTRA_SHOT up to but not including MAX. MAX is reported as
	/// "random" and NONE as "none". A null vars returns the full usage text.
	/// </summary>
	string CmdPowerUp(List<string> vars) {
		// Build available powerups string
		string powerups = string.Empty;
		for(Powerup p = Powerup.ULTRA_SHOT; p < Powerup.MAX; p++)
			powerups += p + ", ";
		if(powerups == string.Empty) powerups = "<none>";
		else powerups = powerups.Substring(0, powerups.Length - 2);
		if(vars == null)
			return "powerup <code> [ultra]: only this powerup will be selected from now on (add ultra to let is always be ultra). For online, all players must select the same or it desyncs. Use 'powerup random' to set back to random. Available powerups: " + powerups;

		if(vars.Count == 0) {
			string ret = DebugSettings.instance.powerups.ToString();
			if(DebugSettings.instance.powerups == Powerup.MAX)
				ret = "random";
			if(DebugSettings.instance.powerups == Powerup.NONE)
				ret = "none";
			ret = "Current powerup: " + ret;
			if(DebugSettings.instance.everyPowerupUltra)
				ret += ", always ultra";
			return ret;
		}
		if(vars[0].ToLower() == "random") {
			DebugSettings.instance.powerups = Powerup.MAX;
			DebugSettings.instance.everyPowerupUltra = false;
			return "Will select random powerups";
		} else {
			try {
				bool ultra = vars.Count > 1 && vars[1] == "ultra";
				// The parse ignores case; an unknown name throws and lands in the catch, which
				// lists the valid names.
				Powerup pow = (Powerup)System.Enum.Parse(typeof(Powerup), vars[0], true);
				DebugSettings.instance.powerups = pow;
				DebugSettings.instance.everyPowerupUltra = ultra;
				return "Will select powerup " + pow + (ultra ? ", always ultra" : string.Empty);
			} catch {
				return "Unknown powerup '" + vars[0] + "', use 'random' or one of " + powerups;
			}
		}
	}
	/// <summary>
	/// Reading works anywhere, but setting requires the online lobby, the host role, and a value
	/// from 0 to 59.
	/// </summary>
	string CmdInputDelay(List<string> vars) {
		if(vars.Count == 0)
			return "Current input delay: " + Sync.inputDelay;

		if(GameStates.GetCurrent() != GameState.LOBBY_ONLINE)
			return "Can only be done in online lobby";
		if(!P2P.isHost)
			return "Can only be done by host";

		int inputDelay;
		if(int.TryParse(vars[0], out inputDelay) && inputDelay >= 0 && inputDelay < 60) {
			Sync.inputDelay = inputDelay;
			return "Set input delay to " + inputDelay;
		}
		return "Can't set input delay to '" + vars[0] + "' :/";
	}

	/// <summary>
	/// Moves player 0's x by 0.1 only on this machine.
	/// </summary>
	string CmdDesync(List<string> vars) {
		if(GameStates.GetCurrent() != GameState.GAME || !GameSettings.isOnline)
			return "Can only be done during an online game";
		PlayerEntity player = Player.Get(0).playerEntity;
		if(player == null)
			return "Player entity 0 is null";
		player.SetPositionX(player.GetPosition().x + (floatf)0.1m);
		return "Desynced";
	}

	/// <summary>
	/// A lone name enables the hud. A second word goes through GetEnable, so "hud &lt;name&gt; off"
	/// disables it.
	/// </summary>
	string CmdHud(List<string> vars) {
		if(vars.Count < 1)
			return "Supply a name of a debughud";
		bool enabled = vars.Count == 1 || GetEnable(vars[1]);
		UIScreen.SetDebugHudEnabled(vars[0], enabled);
		return (!enabled ? "Disabled debughud " : "Enabled debughud ") + vars[0];
	}
	string CmdShow(List<string> vars) {
		return CmdSetCamera(vars, true);
	}
	string CmdHide(List<string> vars) {
		return CmdSetCamera(vars, false);
	}
	/// <summary>
	/// Takes exactly one argument, or for "hide bg" also three colour values; anything else returns
	/// null, which ExecCommand turns into usage. Failed TryParse leaves a channel at 0, so "hide bg
	/// 0 255 0" clears to green.
	/// </summary>
	string CmdSetCamera(List<string> vars, bool enable) {
		if(vars.Count == 1 || (!enable && vars.Count == 4 && vars[0] == "bg")) {
			string action = !enable ? "Hiding" : "Showing";
			if(vars[0] == "ui") {
				GameCamera.instance.GetComponent<Camera>().enabled = enable;
				GameCamera.instance.transform.GetChild(1).GetComponent<Camera>().enabled = enable;
				return action + " UI";
			} else if(vars[0] == "gameplay") {
				GameCamera.instance.transform.GetChild(0).GetComponent<Camera>().enabled = enable;
				return action + " gameplay";
			} else if(vars[0] == "bg") {
				int r = 0, g = 0, b = 0;
				if(vars.Count == 4) {
					int.TryParse(vars[1], out r);
					int.TryParse(vars[2], out g);
					int.TryParse(vars[3], out b);
				}

				Camera cam = GameCamera.instance.transform.GetChild(2).GetComponent<Camera>();
				cam.cullingMask = !enable ? 0 : 114689;
				cam.clearFlags = CameraClearFlags.SolidColor;
				cam.backgroundColor = new Color(r / 255f, g / 255f, b / 255f);
				return action + " bg" + (!enable ? " " + r + ", " + g + ", " + b : string.Empty);
			}
		}
		return null;
	}
	/// <summary>
	/// Reads the first argument as a float and stores it as the camera's standard distance.
	/// </summary>
	string CmdCamDistZ(List<string> vars) {
		BG.instance.maxPosZ = float.Parse(vars[0]);
		return "cam standard distance set to: " + vars[0];
	}
	string CmdCamDistY(List<string> vars) {
		BG.instance.maxPosY = float.Parse(vars[0]);
		return "cam standard height set to: " + vars[0];
	}
	/// <summary>
	/// Only the exact string "1" turns the option on.
	/// </summary>
	string CmdCamNoLimitY(List<string> vars) {
		BG.instance.noLowLimitOnCam = vars[0] == "1";
		return "no limit set to: " + vars[0];
	}

	string CmdMenu(List<string> vars) {
		// Set before the state change so that the intro skips its logos.
		ScreenIntroTitle.skipLogos = true;
		GameStates.Set(GameState.INTRO, false);
		return "Jumped to main menu";
	}

	/// <summary>
	/// A missing argument returns null, so the usage line is logged. Progress is saved right after
	/// the currency is added.
	/// </summary>
	string CmdAddCurrency(List<string> vars) {
		if(vars.Count == 0)
			return null;
		int amount;
		if(int.TryParse(vars[0], out amount)) {
			Progress.AddCurrency(amount);
			SaveData.Save(SaveDataPart.PROGRESS, SaveDataTarget.SKIP_WHEN_OFFLINE);
			return "added " + amount + " currency, total: " + Progress.GetCurrency();
		}
		return "Invalid number";
	}

	/// <summary>
	/// Sets Unity's masterTextureLimit, where 0 is full resolution and each step halves it.
	/// </summary>
	string CmdSetTextureQuality(List<string> vars) {
		int amount;
		if(int.TryParse(vars[0], out amount)) {
			QualitySettings.masterTextureLimit = amount;
			return "set texture limit to: " + amount;
		}
		return "Invalid number";
	}
	string CmdProfile(List<string> vars) {
		return "Profile command doesn't work anymore for this Unity version - fix it";
	}

	string CmdComicHelp() {
		return "Available commands: 'spawn' to add an actor or prop, 'line' to add lines (try without parameters to get usage help), 'shake' to set or remove shake effect";
	}
	/// <summary>
	/// For props, the whole list including "prop" is passed on once the model is found. For actors,
	/// the character and optional variant are parsed ignoring case, and the variant defaults to
	/// DEFAULT.
	/// </summary>
	string CmdComicSpawn(List<string> vars) {
		if(vars.Count == 0)
			return "Usage: spawn <character>[ <charactervariant>], or: spawn prop <modelName> <matName> optional:outlineoff\nExamples: spawn nitro_cop alt2, spawn prop ball ballMat outlineoff";
		if(vars[0] == "prop") {
			if(vars.Count < 2)
				return "Usage: spawn prop <modelName> <matName> optional:outlineoff";
			if(ModelValues.CanFindGameModel(vars[1]))
				return GameStatesStoryComic.ConsoleSpawnProp(vars);
			return "Can't find game model " + vars[1];
		} else {
			Character character;
			CharacterVariant characterVariant = CharacterVariant.DEFAULT;
			try {
				character = (Character)System.Enum.Parse(typeof(Character), vars[0], true);
			} catch {
				return "Character '" + vars[0] + "' not recognized";
			}
			if(vars.Count > 1) {
				try {
					characterVariant = (CharacterVariant)System.Enum.Parse(typeof(CharacterVariant), vars[1], true);
				} catch {
					return "CharacterVariant '" + vars[1] + "' not recognized";
				}
			}
			return GameStatesStoryComic.ConsoleSpawnActor(character, characterVariant);
		}
	}
	/// <summary>
	/// "set" drops its keyword and needs two floats; "del" removes the shake; a bare integer such
	/// as "shake 4" is passed to ConsoleSetLineNum.
	/// </summary>
	string CmdComicShake(List<string> vars) {
		string usage = "Usage: shake #, shake set (float)duration (float)intensity, shake del";
		if(vars.Count == 0)
			return usage;
		switch(vars[0]) {
			case "set":
				vars.RemoveAt(0);
				if(vars.Count < 2)
					return usage;
				if(float.TryParse(vars[0], out float dur) && float.TryParse(vars[1], out float str))
					return GameStatesStoryComic.ConsoleScreenShakeSet(dur, str);
				return "Invalid parameters, should be: (float)duration (float)intensity " + vars[0] + "," + vars[1];
			case "del":
				return GameStatesStoryComic.ConsoleScreenShakeRemove();
			default:
				int i;
				if(int.TryParse(vars[0], out i))
					return GameStatesStoryComic.ConsoleSetLineNum(i);
				return usage;
		}
	}

	/// <summary>
	/// Joins tokens with no separator and splits at the first '#'. For example, tokens ['a#b','c']
	/// give speaker "a" and text "bc"; without '#', the speaker is empty.
	/// </summary>
	void GetSpeakerAndText(List<string> vars, out string speaker, out string text) {
		text = string.Concat(vars.ToArray());
		speaker = string.Empty;
		int devIndex = text.IndexOf('#');
		if(devIndex >= 0) {
			speaker = text.Substring(0, devIndex);
			text = text.Substring(devIndex + 1);
		}
	}

	/// <summary>
	/// The last player in match order whose controller reports IsAll wins; if none does, the result
	/// is 0.
	/// </summary>
	int GetMainPlayerNr() {
		int nr = 0;
		Player.ForAllInMatch(p => {
			if(p.controller.IsAll())
				nr = p.nr;
		});
		return nr;
	}

	/// <summary>
	/// Lists every keyword joined by ", ", with the trailing separator cut off. With an argument,
	/// it returns that command's desc instead.
	/// </summary>
	string CmdHelp(List<string> vars) {
		if(vars.Count == 0) {
			string s = "Available commands: ";
			foreach(ConsoleCommand command in commands) {
				s += command.keyword + ", ";
			}
			s = s.Substring(0, s.Length - 2);
			s += "; use 'help <command>' to get info about a command";
			return s;
		}

		ConsoleCommand consoleCommand = GetCommand(vars[0]);
		if(consoleCommand == null)
			return "Unknown command '" + vars[0] + "'";

		return consoleCommand.desc;
	}

	/// <summary>
	/// Rejects null, missing or empty ids before starting the stats download for that user.
	/// </summary>
	string CmdDownloadStatsForUser(List<string> vars) {
		if(vars == null || vars.Count == 0 || string.IsNullOrEmpty(vars[0]))
			return "Invalid user ID";
		GameStates.instance.Stats.DownloadStatsForOpponent(vars[0]);
		return "downloading stats for user " + vars[0];
	}
}
