/*
 * Keeps the game's persistent state in static fields and moves it between memory and storage one
 * part at a time: progress, config settings, input bindings, resume state and resume user id.
 * CLoad and CSave are coroutines with two paths. When the platform uses PlayerPrefs (and, for
 * PROGRESS, only if it also uses them for progress), each value is read or written under its own
 * named key through a per-instance cache that skips unchanged writes. Otherwise a part is
 * serialized with BinaryWriter/BinaryReader into a byte array for the platform's load and save
 * coroutines. Init must run before any load, save or config call, and the static Save needs the
 * instance set in Awake.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Rewired;
using System.IO;
using System;

// SaveData offers Load, Save, Get and Set for parts of game-specific data. It uses Platform and PlayerPrefs.

public class SaveData : MonoBehaviour
{
	public static int xp;
	public static int currency;
	public static int matchesPlayed;
	public static int stagesUnlocked;
	public static int musicUnlocked;
	public static int modesUnlocked;
	public static int charactersUnlocked;
	public static int[] skinsUnlocked;
	public static int[] skinsAvaliableforUnlocking;
	/// <summary>
	/// SetDefault and the PlayerPrefs load create this with 10 entries, but the binary ReadPart
	/// sizes it to the stored count.
	/// </summary>
	public static int[] charactersCompletedArcade;
	/// <summary>
	/// Kept as a single string: one PlayerPrefs key, or one length-prefixed string in the binary
	/// layout.
	/// </summary>
	public static string eventsCompleted = "";
	public static bool firstTimePlaying;
	public static AudioTrack musicSelected;
	/// <summary>
	/// When true, loads with SKIP_WHEN_OFFLINE only apply defaults and saves with SKIP_WHEN_OFFLINE
	/// write nothing. Binary saves and loads with MACHINE_WHEN_OFFLINE use machine storage.
	/// </summary>
	public static bool dontLoadOrSave = false;

	/// <summary>
	/// Written as the user id in the RESUMESTATE_USERID part when the platform reports a null or
	/// empty user id.
	/// </summary>
	public const string RESUME_ID_NONE = "[NONE]";

	/// <summary>
	/// Cleared at the start of each PlayerPrefs-path CSave and set by any SetPP that really changes
	/// a value. It decides whether CSavePlayerPrefs runs at the end.
	/// </summary>
	private bool ppChanged = false;
	/// <summary>
	/// Mirrors of every PlayerPrefs key read or written through this instance. After the first
	/// access, a key's value comes from here and not from PlayerPrefs, and SetPP compares against
	/// it to skip identical writes.
	/// </summary>
	private Dictionary<string, int> ppIntCache = new Dictionary<string, int>();
	private Dictionary<string, string> ppStringCache = new Dictionary<string, string>();

	// READ ONLY config settings; WRITE in main Init() function
	private class ConfigSetting
	{
		public ConfigVar configVar; // enum
		/// <summary>
		/// defaultValue is fixed when Init registers the setting. curValue is what GetConfig
		/// returns, and the Reset methods copy defaultValue back into it.
		/// </summary>
		public int defaultValue;
		public int curValue;

		public ConfigSetting(ConfigVar _configVar, int _defaultValue)
		{
			configVar = _configVar;
			curValue = defaultValue = _defaultValue;
		}
	}
	/// <summary>
	/// Created and filled by Init. GetConfig, SetConfig and ResetConfig index it directly, so a
	/// ConfigVar that Init did not add, other than NONE, throws KeyNotFoundException.
	/// </summary>
	private static Dictionary<ConfigVar, ConfigSetting> configSettings;
	/// <summary>
	/// Identifies one binding slot: a player, an action, and whether it is the alternate binding.
	/// </summary>
	private struct InputConfigKey
	{
		public int playerId;
		public int inputAction;
		public bool altInput;

		public InputConfigKey( int _playerId, int _inputAction, bool _altInput)
		{
			playerId = _playerId;
			inputAction = _inputAction;
			altInput = _altInput;
		}

		/// <summary>
		/// Packs the fields: playerId shifted by 6, inputAction shifted by 1, alt in the low bit.
		/// For example, player 2, action 5, alt true gives 128 + 10 + 1 = 139. Dictionary lookups
		/// still compare all fields through the default struct equality, so hashes that coincide do
		/// not merge keys.
		/// </summary>
		public override int GetHashCode()
		{
			return (playerId << 6) + (inputAction << 1) + (altInput ? 1 : 0);
		}
	}
	/// <summary>
	/// The bound control, its id and the key code, all kept as plain ints so they serialize
	/// directly.
	/// </summary>
	private struct InputConfigValue
	{
		public int control;
		public int controlId;
		public int keyCode;

		public InputConfigValue( int _control, int _controlId, int _keyCode )
		{
			control = _control;
			controlId = _controlId;
			keyCode = _keyCode;
		}

		public override int GetHashCode()
		{
			// For example, control 1, controlId 2, keyCode 3 gives 65536 + 2048 + 3 = 67587.
			return (control << 16) + (controlId << 10) + keyCode;
		}
	}
	/// <summary>
	/// The outer key is the controller type name, and the inner map holds that type's bindings per
	/// slot. Init creates it, and the loaders clear and refill it.
	/// </summary>
	private static Dictionary<string, Dictionary<InputConfigKey, InputConfigValue>> inputConfigs; // <controller type name, player id, input action, inputIsAlt


	/// <summary>
	/// Loaded and saved only when RESUMESTATE is asked for by name. ALL never includes it.
	/// </summary>
	public static ResumeState resumeState;
	/// <summary>
	/// These four are filled only by the binary ReadPart of RESUMESTATE_USERID. The PlayerPrefs
	/// path has no branch for that part.
	/// </summary>
	public static string resumeStateUserId;
	public static string resumeStateUserName;
	public static ulong resumeStateJoystickId;
	public static GameState resumeStateGameState;

	public static SaveData instance = null;

	void Awake()
	{
		// instance is passed by ref so the call can assign it. The static Save uses instance to
		// start its coroutine.
		GameStates.CheckSingleton(this, ref instance);
	}

	//-------------------- 
	public static void Init()
	{
		configSettings = new Dictionary<ConfigVar, ConfigSetting>();
		AddSetting(ConfigVar.SCREEN_SHAKE, 1);
		AddSetting(ConfigVar.SCREEN_FLICKER, 1);
		// Rumble defaults to on (1) only when the platform reports SHOULD_RUMBLE.
		AddSetting(ConfigVar.RUMBLE, Platform.current.settingRumbleCapabilities == RumbleCapabilities.SHOULD_RUMBLE ? 1 : 0);
		AddSetting(ConfigVar.LANGUAGE, (int)Platform.current.GetDefaultLanguage());
		AddSetting(ConfigVar.VOLUME_GLOBAL, 100);
		AddSetting(ConfigVar.VOLUME_SFX, 100);
		AddSetting(ConfigVar.VOLUME_MUSIC, 100);
		AddSetting(ConfigVar.VOLUME_VOICE, 100);
		AddSetting(ConfigVar.VOLUME_MUTE, 0);
		AddSetting(ConfigVar.VSYNC, 0);
		AddSetting(ConfigVar.MSAA, 2);
		AddSetting(ConfigVar.SHADOWRES, 1); // medium
		AddSetting(ConfigVar.FULLSCREEN, 1);
		// The array must be non-empty. Its last element supplies the default width, height and
		// refresh rate.
		Resolution[] resolutions = Utility.GetAvailableResolutions();
		var highestResInSupportedList = resolutions[resolutions.Length - 1];
		AddSetting(ConfigVar.RESOLUTION_WIDTH, highestResInSupportedList.width);
		AddSetting(ConfigVar.RESOLUTION_HEIGHT, highestResInSupportedList.height);
		AddSetting(ConfigVar.RESOLUTION_RR, highestResInSupportedList.refreshRate);
		AddSetting(ConfigVar.FIRST_TIME_PLAYING, 1);

		inputConfigs = new Dictionary<string, Dictionary<InputConfigKey, InputConfigValue>>();
	}

	/// <summary>
	/// Dictionary.Add throws on a duplicate key, so each ConfigVar can be registered only once per
	/// Init.
	/// </summary>
	private static void AddSetting(ConfigVar var, int defaultValue)
	{
		ConfigSetting cs = new ConfigSetting(var, defaultValue);
		configSettings.Add(var, cs);
	}

	//--------------------
	public IEnumerator CLoad(SaveDataPart part, SaveDataTarget target = SaveDataTarget.SKIP_WHEN_OFFLINE, Action funcFailed = null)
	{
		if (dontLoadOrSave && target == SaveDataTarget.SKIP_WHEN_OFFLINE)
		{
			// The game is being played in a way where loading and saving does not happen - Use only defaults.
			SetDefault(part);
			yield break;
		}


		// Taken when the platform uses PlayerPrefs. PROGRESS additionally needs
		// usePlayerPrefsForProgress, and otherwise falls through to the binary path below.
		if (Platform.current.usePlayerPrefs && 
			(part != SaveDataPart.PROGRESS || Platform.current.usePlayerPrefsForProgress))
		{
			if (part == SaveDataPart.ALL || part == SaveDataPart.PROGRESS)
			{
				if (!Platform.current.usePlayerPrefsForProgress)
				{
					// This nested call for PROGRESS fails the condition above, so it runs the
					// binary path while the rest of ALL continues from PlayerPrefs.
					yield return StartCoroutine(CLoad(SaveDataPart.PROGRESS, target, funcFailed));
				}
				else
				{
					// A key that is missing from PlayerPrefs reads as 0 here.
					xp = GetPPInt("Xp");
					currency = GetPPInt("Currency");
					matchesPlayed = GetPPInt("Matches");
					eventsCompleted = GetPPString("EventsCompleted");
					charactersUnlocked = GetPPInt("CharactersUnlocked");
					// Always 10 entries, under keys SkinsUnlocked0 to SkinsUnlocked9.
					skinsUnlocked = new int[10];
					for (int i = 0; i < skinsUnlocked.Length; ++i)
					{
						skinsUnlocked[i] = GetPPInt("SkinsUnlocked" + i);
					}
					skinsAvaliableforUnlocking = new int[10];
					for (int i = 0; i < skinsAvaliableforUnlocking.Length; ++i)
					{
						skinsAvaliableforUnlocking[i] = GetPPInt("SkinsAvaliableforUnlocking" + i);
					}
					charactersCompletedArcade = new int[10];
					for (int i = 0; i < charactersCompletedArcade.Length; ++i)
					{
						charactersCompletedArcade[i] = GetPPInt("charactersCompletedArcade" + i);
					}
					modesUnlocked = GetPPInt("ModesUnlocked");
					musicUnlocked = GetPPInt("MusicUnlocked");
					stagesUnlocked = GetPPInt("StagesUnlocked");
					// With no stored key this reads false, whereas SetDefault sets true.
					firstTimePlaying = GetPPBool("FirstTimePlaying");
				}
			}
			if (part == SaveDataPart.ALL || part == SaveDataPart.INPUT)
			{
				// InputConfigN holds the number of controller types. Type i's name is under
				// "InputConfig"+i. Each binding key is prefix_player_action followed by the alt
				// digit, for example "InputConfig0_1_71" for player 1, action 7, alt. The value
				// looks like "2_0_5" (control_controlId_keyCode).
				int n = GetPPInt("InputConfigN");
				inputConfigs.Clear();
				for (int user = 0; user < n; ++user)
				{
					string prefix = "InputConfig" + user;
					string controllerType = GetPPString( prefix );
					inputConfigs[ controllerType ] = new Dictionary<InputConfigKey, InputConfigValue>();
					var inputConfigsForController = inputConfigs[ controllerType ];

					// Only players 0 to 4 and actions from EConfigurables are looked up, so stored
					// keys for any other slot are never read.
					for ( int playerId = 0; playerId < 5; ++playerId )
					{
						foreach ( var action in InputAction.EConfigurables())
						{
							for ( int altInput = 0; altInput < 2; ++altInput )
							{
								string s = GetPPString( prefix + "_" + playerId + "_" + action + altInput );
								// An empty string, a value without exactly three parts, or a part
								// that is not an integer skips that slot silently.
								if ( s == "" )
									continue;
								var values = s.Split('_');
								if ( values.Length != 3 )
									continue;
								int control;
								if ( !int.TryParse( values[0], out control ))
									continue;
								int controlId;
								if ( !int.TryParse( values[1], out controlId ))
									continue;
								int keyCode;
								if ( !int.TryParse( values[2], out keyCode ))
									continue;
								inputConfigsForController[ new InputConfigKey(playerId, action, altInput == 1) ] = new InputConfigValue( (int)control, (int)controlId, (int)keyCode );
							}
						}
					}
				}
				// Called only after inputConfigs has been rebuilt. Movement keys then fall back to
				// ARROWS when the key is missing.
				InputHandler.ResetControllers();
				InputHandler.SetMovementKeys((MovementKeys) GetPPInt("MovementKeys", (int)MovementKeys.ARROWS));
			}
			if (part == SaveDataPart.ALL || part == SaveDataPart.CONFIG)
			{
				foreach (var setting in configSettings)
				{
					ConfigVar configVar = setting.Key;
					ConfigSetting cs = setting.Value;
					// The key is "ConfigSetting" plus the enum's integer, and the Init default is
					// used when the key is absent.
					cs.curValue = GetPPInt("ConfigSetting" + (int)configVar, cs.defaultValue);
				}

				musicSelected = (AudioTrack)GetPPInt("MusicSelected", (int)AudioTrack.NONE);
			}
			// Keys ResumeState01 to ResumeState13, plus ResumeStateP{i}00 to 04 for each of the
			// four players.
			if (part == SaveDataPart.RESUMESTATE)
			{
				resumeState = new ResumeState();
				resumeState.challengeNr = GetPPInt("ResumeState01");
				resumeState.challengeContinues = GetPPInt("ResumeState02");
				resumeState.challengeResultLost = GetPPBool("ResumeState03");
				resumeState.onlineMode = (OnlineMode)GetPPInt("ResumeState04");
				resumeState.gameMode = (GameMode)GetPPInt("ResumeState05");
				resumeState.stocksOrPoints = GetPPInt("ResumeState06");
				resumeState.usePoints = GetPPBool("ResumeState07");
				resumeState.time = GetPPInt("ResumeState08");
				resumeState.ballTagging = GetPPBool("ResumeState09");
				resumeState.minSpeed = GetPPInt("ResumeState10");
				resumeState.ballType = (BallType)GetPPInt("ResumeState11");
				resumeState.energy = GetPPInt("ResumeState12");
				resumeState.tutorialType = (TutorialType)GetPPInt("ResumeState13");
				resumeState.playerData = new ResumeStatePlayerData[4];
				for( int i = 0; i < 4; ++i )
				{
					string prefix = "ResumeStateP" + i;
					resumeState.playerData[i].character = (Character)GetPPInt(prefix + "00");
					resumeState.playerData[i].variant = (CharacterVariant)GetPPInt(prefix + "01");
					resumeState.playerData[i].team = (Team)GetPPInt(prefix + "02");
					resumeState.playerData[i].name = GetPPString(prefix + "03");
					resumeState.playerData[i].aiLevel = GetPPInt(prefix + "04");
				}
			}
			
			yield break;
		} // endif
		{
		// Binary path. ALL runs PROGRESS, CONFIG and INPUT one after another, each with its own
		// storage read and its own failure handling.
		if (part == SaveDataPart.ALL)
		{
				yield return StartCoroutine( CLoad(SaveDataPart.PROGRESS, target, funcFailed) );
				yield return StartCoroutine( CLoad(SaveDataPart.CONFIG, target, funcFailed) );
				yield return StartCoroutine( CLoad(SaveDataPart.INPUT, target, funcFailed) );
		}
		else
		{
				// The buffer size handed to the platform. 300 stays in effect for any part without
				// a case below.
				int maxSize = 300;
				switch (part)
				{
				case SaveDataPart.PROGRESS:
					maxSize = SizeOfPart(SaveDataPart.PROGRESS);
					break;
				case SaveDataPart.CONFIG:
					maxSize = SizeOfPart(SaveDataPart.CONFIG);
					break;
				case SaveDataPart.INPUT:
					maxSize = SizeOfPart(SaveDataPart.INPUT);
					break;
				case SaveDataPart.RESUMESTATE:
					maxSize = 1000;
					break;
				case SaveDataPart.RESUMESTATE_USERID:
					maxSize = 100;
					break;
				}

				// Machine storage is used for MACHINE, or for MACHINE_WHEN_OFFLINE while
				// dontLoadOrSave is set. SKIP_WHEN_OFFLINE has already returned in that state.
				bool machineStorage = target == SaveDataTarget.MACHINE || (target == SaveDataTarget.MACHINE_WHEN_OFFLINE && dontLoadOrSave );
				byte[] data = null;
				// The callback stores the bytes in a captured local. data stays null if the
				// platform passes null or never calls back.
				yield return StartCoroutine(Platform.current.CLoadData(maxSize, part, machineStorage, (_data) =>
				{
					data = _data;
				}));


				// Failure means either no data, or ReadPart returning false because the stream
				// ended early.
				bool ok = data != null;
				if (ok)
				{
					using (var stream = new MemoryStream(data))
					{
						using (var reader = new System.IO.BinaryReader(stream))
						{
							ok = ReadPart(reader, part);
						}
					}
				}

				// Defaults are applied before funcFailed runs, so the callback sees the reset
				// values.
				if (!ok)
				{
					Debug.Log("Couldn't load " + part + ", set to default values");
					SetDefault(part);
					if (funcFailed != null)
					{
						funcFailed();
					}
				}
			}
		}
	}

	// --- I can't remember why a functioning Save couldn't be written as a standard method.
	// --- As a static, it is called like this: SaveData.Save(type) from any script.
	public static void Save(SaveDataPart part, SaveDataTarget target = SaveDataTarget.SKIP_WHEN_OFFLINE)
	{
		// The coroutine runs on the singleton, so instance must already exist. Callers cannot wait
		// for it to finish.
		instance.StartCoroutine(instance.CSave(part, target));
	}

	/// <summary>
	/// Mirrors CLoad's routing: the same PlayerPrefs condition, the same nested PROGRESS call, and
	/// the same ALL expansion on the binary path.
	/// </summary>
	public IEnumerator CSave(SaveDataPart part, SaveDataTarget target = SaveDataTarget.SKIP_WHEN_OFFLINE)
	{
		if (dontLoadOrSave && target == SaveDataTarget.SKIP_WHEN_OFFLINE)
		{
			// The game is being played in a way where loading and saving does not happen - just skip serializing.
			yield break;
		}

		if (Platform.current.usePlayerPrefs && 
			(part != SaveDataPart.PROGRESS || Platform.current.usePlayerPrefsForProgress))
		{
			// On the PlayerPrefs path, a MACHINE target writes nothing at all.
			if ( target == SaveDataTarget.MACHINE )
				yield break;
			ppChanged = false;
			if (part == SaveDataPart.ALL || part == SaveDataPart.PROGRESS)
			{
				if (!Platform.current.usePlayerPrefsForProgress)
				{
					// Falls to the binary path for PROGRESS. That path does not touch ppChanged,
					// so the flag still reflects only the PlayerPrefs keys of this call.
					yield return StartCoroutine(CSave(SaveDataPart.PROGRESS, target));
				}
				else
				{
					SetPP("Xp", xp);
					SetPP("Currency", currency);
					SetPP("Matches", matchesPlayed);
					SetPP("EventsCompleted", eventsCompleted);
					SetPP("CharactersUnlocked", charactersUnlocked);
					// Writes as many entries as each array holds, while the PlayerPrefs load
					// always reads indices 0 to 9.
					for (int i = 0; i < skinsUnlocked.Length; ++i)
					{
						SetPP("SkinsUnlocked" + i, skinsUnlocked[i]);
					}
					for (int i = 0; i < skinsAvaliableforUnlocking.Length; ++i)
					{
						SetPP("SkinsAvaliableforUnlocking" + i, skinsAvaliableforUnlocking[i]);
					}
					for (int i = 0; i < charactersCompletedArcade.Length; ++i)
					{
						SetPP("charactersCompletedArcade" + i, charactersCompletedArcade[i]);
					}
					SetPP("ModesUnlocked", modesUnlocked);
					SetPP("MusicUnlocked", musicUnlocked);
					SetPP("StagesUnlocked", stagesUnlocked);
					SetPP("FirstTimePlaying", firstTimePlaying);
				}
			}
			if (part == SaveDataPart.ALL || part == SaveDataPart.CONFIG)
			{
				foreach (var setting in configSettings)
				{
					ConfigVar configVar = setting.Key;
					ConfigSetting cs = setting.Value;
					SetPP("ConfigSetting" + (int)configVar, cs.curValue);
				}
				SetPP("MusicSelected", (int)musicSelected);
			}
			if (part == SaveDataPart.ALL || part == SaveDataPart.INPUT)
			{
				// Controller types are renumbered from 0 in dictionary enumeration order on every
				// save. The loader reads only InputConfigN entries.
				SetPP("InputConfigN", inputConfigs.Keys.Count);
				int user = 0;
				foreach (var controllerType in inputConfigs.Keys)
				{
					string prefix = "InputConfig" + user++;
					SetPP(prefix, controllerType);

					Dictionary<InputConfigKey, InputConfigValue> controllerTypeData = inputConfigs[controllerType];
					foreach( var pair in controllerTypeData )
					{
						var key = pair.Key;
						var value = pair.Value;
						// Uses the same key and value format that CLoad parses with Split('_').
						SetPP( prefix + "_" + key.playerId + "_" + key.inputAction + (key.altInput ? "1" : "0"),
							value.control + "_" + value.controlId + "_" + value.keyCode );
					}
				}
				SetPP("MovementKeys", (int)InputHandler.movementKeys);
			}
			if (part == SaveDataPart.RESUMESTATE)
			{
				SetPP("ResumeState01", resumeState.challengeNr);
				SetPP("ResumeState02", resumeState.challengeContinues);
				SetPP("ResumeState03", resumeState.challengeResultLost);
				SetPP("ResumeState04", (int)resumeState.onlineMode);
				SetPP("ResumeState05", (int)resumeState.gameMode);
				SetPP("ResumeState06", resumeState.stocksOrPoints);
				SetPP("ResumeState07", resumeState.usePoints);
				SetPP("ResumeState08", resumeState.time);
				SetPP("ResumeState09", resumeState.ballTagging);
				SetPP("ResumeState10", resumeState.minSpeed);
				SetPP("ResumeState11", (int)resumeState.ballType);
				SetPP("ResumeState12", resumeState.energy);
				SetPP("ResumeState13", (int)resumeState.tutorialType);
				for( int i = 0; i < 4; ++i )
				{
					string prefix = "ResumeStateP" + i;
					var playerData = resumeState.playerData[i];
					SetPP(prefix + "00", (int)playerData.character);
					SetPP(prefix + "01", (int)playerData.variant);
					SetPP(prefix + "02", (int)playerData.team);
					SetPP(prefix + "03", playerData.name);
					SetPP(prefix + "04", playerData.aiLevel);
				}
			}
			
			// SLOWFLUSH writes no values and only asks the platform to flush PlayerPrefs.
			if (part == SaveDataPart.SLOWFLUSH)
			{
				Platform.current.PlayerPrefsFlush();
			}

			// If no SetPP changed anything, CSavePlayerPrefs is not called.
			if ( ppChanged )
			{
				Debug.Log( "Settings changed, save" );
				yield return StartCoroutine( Platform.current.CSavePlayerPrefs() );
			}
			yield break;
		} // endif
		{
			// On the binary path SLOWFLUSH does nothing.
			if (part == SaveDataPart.SLOWFLUSH)
			{
				yield break;
			}
			if (part == SaveDataPart.ALL)
			{
				yield return StartCoroutine( CSave( SaveDataPart.PROGRESS, target ) );
				yield return StartCoroutine( CSave( SaveDataPart.CONFIG, target ) );
				yield return StartCoroutine( CSave( SaveDataPart.INPUT, target ));
			}
			else
			{
				// The whole part is serialized to memory first. Disposing the writer flushes it
				// into the stream, and MemoryStream.ToArray still works after the stream is
				// closed.
				byte[] data;

				using (var stream = new MemoryStream())
				{
					using (var writer = new System.IO.BinaryWriter(stream))
					{
						WritePart(writer, part);
					}
					data = stream.ToArray();
				}

				bool machineStorage = target == SaveDataTarget.MACHINE || (target == SaveDataTarget.MACHINE_WHEN_OFFLINE && dontLoadOrSave );
				// WritePart has already written the blank CLEAR payload. Renaming the part
				// afterwards stores that payload in the RESUMESTATE_USERID slot, so a later load
				// reads the cleared values.
				if (part == SaveDataPart.RESUMESTATE_USERID_CLEAR)
				{
					part = SaveDataPart.RESUMESTATE_USERID;
				}
				yield return StartCoroutine(Platform.current.CSaveData( data, part, machineStorage));
				if ( !machineStorage && dontLoadOrSave && target == SaveDataTarget.MACHINE_WHEN_OFFLINE )
				{
					yield return StartCoroutine(Platform.current.CSaveData( data, part, true));
				}
			}
		}
	}

	/// <summary>
	/// The cache wins over def: only the first read of a key uses def. For example, GetPPInt("X",
	/// 5) on a missing key caches 5, and a later GetPPInt("X") also returns 5.
	/// </summary>
	int GetPPInt( string key, int def = 0 )
	{
		int result;
		if ( ppIntCache.TryGetValue( key, out result ))
		{
			return result;
		}

		result = PlayerPrefs.GetInt( key, def );
		ppIntCache[ key ] = result;
		return result;
	}

	/// <summary>
	/// Same caching rule as GetPPInt, for string keys.
	/// </summary>
	string GetPPString( string key, string def = "" )
	{
		string result;
		if ( ppStringCache.TryGetValue( key, out result ))
		{
			return result;
		}

		result = PlayerPrefs.GetString( key, def );
		ppStringCache[ key ] = result;
		return result;
	}

	/// <summary>
	/// Any nonzero stored value counts as true, and a missing key counts as false.
	/// </summary>
	bool GetPPBool( string key )
	{
		return GetPPInt( key ) != 0;
	}

	/// <summary>
	/// A key not yet seen by this instance is always written and marks a change, even when
	/// PlayerPrefs already holds the same value.
	/// </summary>
	void SetPP( string key, int val )
	{
		int oldVal;
		if ( ppIntCache.TryGetValue( key, out oldVal ) && oldVal == val )
		{
			return;
		}

		ppIntCache[ key ] = val;
		ppChanged = true;
		PlayerPrefs.SetInt( key, val );
	}

	void SetPP( string key, string val )
	{
		string oldVal;
		if ( ppStringCache.TryGetValue( key, out oldVal ) && oldVal == val )
		{
			return;
		}

		ppStringCache[ key ] = val;
		ppChanged = true;
		PlayerPrefs.SetString( key, val );
	}

	/// <summary>
	/// Stored as 1 or 0 through the int overload, so it shares the int cache.
	/// </summary>
	void SetPP( string key, bool val )
	{
		SetPP( key, val ? 1 : 0 );
	}


	//------------------
	public static int GetConfig(ConfigVar var)
	{
		if (var == ConfigVar.NONE)
		{
			return 0;
		}
		
		ConfigSetting cs = configSettings[var];
		return cs.curValue;
	}

	/// <summary>
	/// Only changes memory. The value persists once Save(SaveDataPart.CONFIG) runs.
	/// </summary>
	public static void SetConfig(ConfigVar var, int value)
	{
		if (var == ConfigVar.NONE)
		{
			return;
		}

		ConfigSetting cs = configSettings[var];
		cs.curValue = value;
	}

	// Reset to default value. Returns default value.
	public static int ResetConfig(ConfigVar var)
	{
		if (var == ConfigVar.NONE)
		{
			return 0;
		}

		ConfigSetting cs = configSettings[var];
		cs.curValue = cs.defaultValue;
		return cs.defaultValue;
	}

	/// <summary>
	/// Only the registered settings are reset. musicSelected is reset by SetDefault(CONFIG).
	/// </summary>
	public static void ResetAllConfig()
	{
		foreach (var setting in configSettings)
		{
			ConfigSetting cs = setting.Value;
			cs.curValue = cs.defaultValue;
		}
	}

	/// <summary>
	/// With no binding for the controller type or slot, the outputs stay at -1, -1 and KeyCode 0
	/// (KeyCode.None).
	/// </summary>
	public static void GetInputConfig( string controllerType, int playerId, int inputAction, bool altInput, out int control, out int controlId, out UnityEngine.KeyCode keyCode )
	{
		control = controlId = -1;
		keyCode = 0;

		InputConfigValue result;
		Dictionary<InputConfigKey, InputConfigValue> forController;
		if ( inputConfigs.TryGetValue( controllerType, out forController) && forController.TryGetValue( new InputConfigKey( playerId, inputAction, altInput), out result ) )
		{
			control = result.control;
			controlId = result.controlId;
			keyCode = (KeyCode)result.keyCode;
		}
	}

	/// <summary>
	/// Creates the per-controller map on first use and overwrites any existing binding for the
	/// slot. Nothing is stored until Save(SaveDataPart.INPUT).
	/// </summary>
	public static void SetInputConfig( string controllerType, int playerId, int inputAction, bool altInput, int control, int controlId, UnityEngine.KeyCode keyCode )
	{
		if ( !inputConfigs.ContainsKey( controllerType ))
		{
			inputConfigs[ controllerType ] = new Dictionary<InputConfigKey, InputConfigValue>();
		}

		inputConfigs[ controllerType ][new InputConfigKey(playerId, inputAction, altInput)] =
			new InputConfigValue( control, controlId, (int)keyCode );
	}
	

	//------------------
	public void SetDefault(SaveDataPart part)
	{
		switch (part)
		{
		case SaveDataPart.ALL:
			SetDefault(SaveDataPart.PROGRESS);
			SetDefault(SaveDataPart.CONFIG);
			SetDefault(SaveDataPart.INPUT);
			break;
		case SaveDataPart.PROGRESS:
			currency = matchesPlayed = xp = 0;
			eventsCompleted = "\0";
			skinsUnlocked = new int[10];
			for (int i = 0; i < skinsUnlocked.Length; ++i)
			{
				skinsUnlocked[i] = 0;
			}
			skinsAvaliableforUnlocking = new int[10];
			for (int i = 0; i < skinsAvaliableforUnlocking.Length; ++i)
			{
				skinsAvaliableforUnlocking[i] = 0;
			}
			charactersCompletedArcade = new int[10];
			for (int i = 0; i < charactersCompletedArcade.Length; ++i)
			{
				charactersCompletedArcade[i] = 0;
			}
			charactersUnlocked = 0;
			modesUnlocked = 0;
			stagesUnlocked = 0;
			musicUnlocked = 0;
			firstTimePlaying = true;
			break;
		case SaveDataPart.CONFIG:
			ResetAllConfig();
			musicSelected = AudioTrack.NONE;
			break;
		case SaveDataPart.INPUT:
			// Resetting input also puts movement keys back to ARROWS.
			inputConfigs.Clear();
			InputHandler.SetMovementKeys(MovementKeys.ARROWS);
			break;
		default:
			Debug.LogError("Can't default data part " + part);
			break;
		}
	}

	/// <summary>
	/// Returns true after resetting the part when the stored version differs from
	/// Assets.versionSave. ReadPart then returns true, so a version mismatch counts as a successful
	/// load.
	/// </summary>
	bool WrongVersion(int version, SaveDataPart part)
	{
		if (version != Assets.versionSave)
		{
			SetDefault(part);
			Debug.Log("SaveVersion " + version + ", cleaning " + part);
			return true;
		}
		return false;
	}

	/// <summary>
	/// The read order must match WritePart field for field. Only EndOfStreamException becomes
	/// false, and any other exception propagates to CLoad.
	/// </summary>
	bool ReadPart(System.IO.BinaryReader reader, SaveDataPart part)
	{
		try
		{
			int version;
			switch (part)
			{
			case SaveDataPart.PROGRESS:
				version = reader.ReadInt32();
				if (WrongVersion(version, SaveDataPart.PROGRESS))
				{
					return true;
				}
				xp = reader.ReadInt32();
				currency = reader.ReadInt32();
				matchesPlayed = reader.ReadInt32();
				eventsCompleted = reader.ReadString();
				charactersUnlocked = reader.ReadInt32();
				// This one count applies to both skin arrays. Entries beyond index 9 are not read
				// into them.
				int skinTotal = reader.ReadInt32();
				skinsUnlocked = new int[10];
				for (int i = 0; i < skinsUnlocked.Length; ++i)
				{
					skinsUnlocked[i] = 0;
				}
				for (int i = 0; i < skinTotal && i < skinsUnlocked.Length; ++i)
				{
					skinsUnlocked[i] = reader.ReadInt32();
				}
				skinsAvaliableforUnlocking = new int[10];
				for (int i = 0; i < skinsAvaliableforUnlocking.Length; ++i)
				{
					skinsAvaliableforUnlocking[i] = 0;
				}
				for (int i = 0; i < skinTotal && i < skinsAvaliableforUnlocking.Length; ++i)
				{
					skinsAvaliableforUnlocking[i] = reader.ReadInt32();
				}
				// This count is reused for the arcade array, which is sized to the stored count
				// and not to 10.
				skinTotal = reader.ReadInt32();
				charactersCompletedArcade = new int[skinTotal];
				for (int i = 0; i < skinTotal; ++i)
				{
					charactersCompletedArcade[i] = reader.ReadInt32();
				}
				modesUnlocked = reader.ReadInt32();
				musicUnlocked = reader.ReadInt32();
				stagesUnlocked = reader.ReadInt32();
				firstTimePlaying = reader.ReadBoolean();
				break;
			case SaveDataPart.CONFIG:
				version = reader.ReadInt32();
				if (WrongVersion(version, SaveDataPart.CONFIG))
				{
					return true;
				}
				// Pairs whose ConfigVar is not registered are read and dropped. Registered
				// settings that are missing from the data keep their current values.
				int n = reader.ReadInt32();
				for (int i = 0; i < n; ++i)
				{
					ConfigVar configVar = (ConfigVar)reader.ReadInt32();
					int curValue = reader.ReadInt32();
					if (configSettings.ContainsKey(configVar))
					{
						ConfigSetting cs = configSettings[configVar];
						cs.curValue = curValue;
					}
				}
				// And a few non-settings that logically belong with settings:
				musicSelected = (AudioTrack)reader.ReadInt32();
				break;
			case SaveDataPart.INPUT:
				version = reader.ReadInt32();
				if (WrongVersion(version, SaveDataPart.INPUT))
				{
					return true;
				}
				inputConfigs.Clear();
				// For each controller type: its name, then for each of players 0 to 4 a list of
				// records (action, alt, control, controlId, keyCode) ended by -1. For example, one
				// binding for player 0 is five ints, then -1, then four more -1 markers for
				// players 1 to 4.
				n = reader.ReadInt32();
				// eg. Xbox
				for (int i = 0; i < n; ++i)
				{
					string controllerType = reader.ReadString();
					var inputConfigsForController = new Dictionary<InputConfigKey, InputConfigValue>();
					// eg. P1
					for ( int playerId = 0; playerId < 5; ++playerId )
					{
						int action = reader.ReadInt32();
						while ( action != -1 )
						{
							// eg. Start
							int altInput = reader.ReadInt32();
							int control = reader.ReadInt32();
							int controlId = reader.ReadInt32();
							int keyCode = reader.ReadInt32();
							inputConfigsForController[ new InputConfigKey( playerId, action, altInput == 1) ] =
								new InputConfigValue( control, controlId, keyCode );
							action = reader.ReadInt32();
						}
					}
					inputConfigs[ controllerType ] = inputConfigsForController;
				}
				InputHandler.SetMovementKeys((MovementKeys)reader.ReadInt32());
				break;
			// This part has no version header. Here tutorialType is the fourth field, which
			// differs from the PlayerPrefs key numbering, so only WritePart's order governs this
			// layout.
			case SaveDataPart.RESUMESTATE:
				resumeState = new ResumeState();
				resumeState.challengeNr = reader.ReadInt32();
				resumeState.challengeContinues = reader.ReadInt32();
				resumeState.challengeResultLost = reader.ReadBoolean();
				resumeState.tutorialType = (TutorialType)reader.ReadInt32();
				resumeState.onlineMode = (OnlineMode)reader.ReadInt32();
				resumeState.gameMode = (GameMode)reader.ReadInt32();
				resumeState.stocksOrPoints = reader.ReadInt32();
				resumeState.usePoints = reader.ReadBoolean();
				resumeState.time = reader.ReadInt32();
				resumeState.ballTagging = reader.ReadBoolean();
				resumeState.minSpeed = reader.ReadInt32();
				resumeState.ballType = (BallType)reader.ReadInt32();
				resumeState.energy = reader.ReadInt32();
				resumeState.playerData = new ResumeStatePlayerData[4];
				for (int i = 0; i < 4; ++i)
				{
					resumeState.playerData[i].character = (Character)reader.ReadInt32();
					resumeState.playerData[i].variant = (CharacterVariant)reader.ReadInt32();
					resumeState.playerData[i].team = (Team)reader.ReadInt32();
					resumeState.playerData[i].name = reader.ReadString();
					resumeState.playerData[i].aiLevel = reader.ReadInt32();
				}
				break;
			case SaveDataPart.RESUMESTATE_USERID:
				resumeStateUserId = reader.ReadString();
				resumeStateUserName = reader.ReadString();
				resumeStateJoystickId = reader.ReadUInt64();
				// The game state is stored as one byte.
				resumeStateGameState = (GameState)reader.ReadByte();
				break;
			default:
				Debug.LogError("Can't read data part " + part);
				break;
			}
			// The default case also returns true after logging.
			return true;
		}
		catch (EndOfStreamException e)
		{
			Debug.LogWarning("ReadPart: Reached end of stream while reading " + part + " (" + e.Message + ")");
			return false;
		}
	}

	/// <summary>
	/// Gives the buffer size CLoad requests from the platform. For PROGRESS, the fixed terms add up
	/// to 1164 bytes. For INPUT, with one four-character type name and three configurable actions:
	/// 8 + (8 + 5*3*2*20 + 4) + 4 = 624 bytes.
	/// </summary>
	int SizeOfPart(SaveDataPart part)
	{
		int size = 0;
		switch (part)
		{
		case SaveDataPart.PROGRESS:
			size += sizeof(Int32);	// version
			size += sizeof(Int32);
			size += sizeof(Int32);
			size += sizeof(Int32);	// Count of Strings
			size += 1000;	// Strings (Arbitrary 1000 byte length)
			size += sizeof(Int32);	// Int
			size += sizeof(Int32);	// How many skins are Unlocked
			size += 10 * sizeof(Int32); // skinsUnlocked Array
			size += 10 * sizeof(Int32); // skinsAvaliableforUnlocking Array
			size += sizeof(Int32);	// How many charactersCompletedArcade are Unlocked
			size += 10 * sizeof(Int32); // charactersCompletedArcade Array
			size += sizeof(Int32);
			size += sizeof(Int32);
			size += sizeof(Int32);
			size += sizeof(Int32);
			break;
		case SaveDataPart.CONFIG:
			size += sizeof(Int32);	// version
			size += sizeof(Int32);
			foreach (var item in configSettings) // pairs are Int32 enum and Int32 value
			{
				size += 2 * sizeof(Int32);
			}
			break;
		case SaveDataPart.INPUT:
			size += sizeof(Int32);	// version
			size += sizeof(Int32);
			foreach( var controlType in inputConfigs.Keys )
			{
				// Counts two bytes per character of the type name.
				size += controlType.Length * 2;
				for ( int playerId = 0; playerId < 5; ++playerId )
				{
					foreach (var inputAction in InputAction.EConfigurables())
					{
						for (int altInput = 0; altInput < 2; ++altInput)
						{
							size += 5 * sizeof(Int32);
						}
					}
				}
				size += sizeof(Int32);
			}
			size += sizeof(Int32);
			break;
		}

		return size;
	}

	/// <summary>
	/// Every part except the two resume parts starts with Assets.versionSave, which ReadPart checks
	/// through WrongVersion.
	/// </summary>
	void WritePart(System.IO.BinaryWriter writer, SaveDataPart part)
	{
		switch (part)
		{
		case SaveDataPart.PROGRESS:
			writer.Write(Assets.versionSave);
			writer.Write(xp);
			writer.Write(currency);
			writer.Write(matchesPlayed);
			writer.Write(eventsCompleted);
			writer.Write(charactersUnlocked);
			// This single count is also what ReadPart uses for skinsAvaliableforUnlocking.
			writer.Write(skinsUnlocked.Length);
			for (int i = 0; i < skinsUnlocked.Length; ++i)
			{
				writer.Write(skinsUnlocked[i]);
			}
			for (int i = 0; i < skinsAvaliableforUnlocking.Length; ++i)
			{
				writer.Write(skinsAvaliableforUnlocking[i]);
			}
			writer.Write(charactersCompletedArcade.Length);
			for (int i = 0; i < charactersCompletedArcade.Length; ++i)
			{
				writer.Write(charactersCompletedArcade[i]);
			}
			writer.Write(modesUnlocked);
			writer.Write(musicUnlocked);
			writer.Write(stagesUnlocked);
			writer.Write(firstTimePlaying);
			break;
		case SaveDataPart.CONFIG:
			writer.Write(Assets.versionSave);
			int n = configSettings.Keys.Count;
			writer.Write(n);
			foreach (var setting in configSettings)
			{
				ConfigVar configVar = setting.Key;
				ConfigSetting cs = setting.Value;
				writer.Write((int)configVar);
				writer.Write(cs.curValue);
			}
			// Non-settings to add: What music was chosen
			writer.Write((int)musicSelected);
			break;
		case SaveDataPart.INPUT:
			writer.Write(Assets.versionSave);
			n = inputConfigs.Keys.Count;
			writer.Write(n);
			foreach( var controlType in inputConfigs.Keys )
			{
				writer.Write( controlType );
				var inputConfigsForController = inputConfigs[ controlType ];
				// Only bound slots are written, and a -1 marker follows each of the five players.
				// ReadPart's while loop stops on that marker.
				for ( int playerId = 0; playerId < 5; ++playerId )
				{
					foreach (var inputAction in InputAction.EConfigurables())
					{
						for (int altInput = 0; altInput < 2; ++altInput)
						{
							InputConfigValue icf;
							if ( inputConfigsForController.TryGetValue( new InputConfigKey(playerId, inputAction, altInput == 1), out icf ))
							{
								writer.Write( inputAction );
								writer.Write( altInput );
								writer.Write( icf.control );
								writer.Write( icf.controlId );
								writer.Write( icf.keyCode );
							}
						}
					}
					writer.Write( -1 );
				}
			}
			writer.Write( (int)InputHandler.movementKeys );
			break;
		case SaveDataPart.RESUMESTATE:
			writer.Write(resumeState.challengeNr);
			writer.Write(resumeState.challengeContinues);
			writer.Write(resumeState.challengeResultLost);
			writer.Write((int)resumeState.tutorialType);
			writer.Write((int)resumeState.onlineMode);
			writer.Write((int)resumeState.gameMode);
			writer.Write(resumeState.stocksOrPoints);
			writer.Write(resumeState.usePoints);
			writer.Write(resumeState.time);
			writer.Write(resumeState.ballTagging);
			writer.Write(resumeState.minSpeed);
			writer.Write((int)resumeState.ballType);
			writer.Write(resumeState.energy);
			for( int i = 0; i < 4; ++i )
			{
				var playerData = resumeState.playerData[i];
				writer.Write((int)playerData.character);
				writer.Write((int)playerData.variant);
				writer.Write((int)playerData.team);
				writer.Write(playerData.name);
				writer.Write(playerData.aiLevel);
			}
			break;
		// Takes the user from the platform and records INTRO instead of the current state while
		// the attract sequence runs.
		case SaveDataPart.RESUMESTATE_USERID:
			{
				string userId;
				string userName;
				UInt64 inputDeviceId;
				Platform.current.GetPlatformUser(out userId, out userName, out inputDeviceId);
				if (string.IsNullOrEmpty(userId))
				{
					userId = RESUME_ID_NONE;
				}
				var gameState = GameStates.GetCurrent();
				if (GameStatesGame.attractSequence)
				{
					gameState = GameState.INTRO;
				}
				writer.Write(userId);
				// BinaryWriter.Write(string) throws on null, so a missing user name is written as
				// an empty string.
				writer.Write(userName ?? "");
				writer.Write(inputDeviceId);
				writer.Write((byte)gameState);
			}
			break;
		// Writes blank ids, a zero device id and TITLE. CSave stores this under the
		// RESUMESTATE_USERID slot.
		case SaveDataPart.RESUMESTATE_USERID_CLEAR:
			writer.Write("");
			writer.Write("");
			writer.Write((ulong)0);
			writer.Write((byte)GameState.TITLE);
			break;
		default:
			Debug.LogError("Can't save data part " + part);
			break;
		}
	}
}
