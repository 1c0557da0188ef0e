/*
 * Keeps a fixed table of four player slots and the per-slot state used in character selection and
 * matches: character and variant choice, team, controller, AI flag and match status. Init must run
 * before the other static members, because Get and the ForAll helpers index the array directly.
 * Changes to match status recompute the two static counters through UpdatePlayersInfo. Changes to
 * the AI flag or team push controller light colours to the platform through UpdateLight or
 * UpdateLights. Variant helpers look at the other selected in-match players so that two players
 * with the same character avoid sharing a variant.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Player
{
	// public static variables
	public const int MAX_PLAYERS = 4;
	/// <summary>
	/// Filled by Init, and every static helper indexes slots 0..3 directly, so calls made before
	/// Init reach null entries.
	/// </summary>
	private static Player[] players = new Player[MAX_PLAYERS];
	/// <summary>
	/// Recomputed by UpdatePlayersInfo and counts slots whose status is IN_MATCH or DISCONNECTED.
	/// </summary>
	public static int nPlayersJoinedMatch = 0;
	/// <summary>
	/// Counts only IN_MATCH slots, so it never exceeds nPlayersJoinedMatch.
	/// </summary>
	public static int nPlayersInMatch = 0;

	// player nr (in game settings)
	public int nr;				// 0 .. 3

	// my name
	public string name;

	// character
	private Character mCharacter;
	/// <summary>
	/// Remembers that RANDOM was picked, so that character can later hold a rolled character while
	/// characterSelected still reports RANDOM.
	/// </summary>
	private bool mCharacterRandom;
	public CharacterVariant variant;

	// player controller
	public Controller controller;

	// mouse position
	public LLCursor cursor;

	// character head hacks
	private int _headUpSelectionProgress;
	/// <summary>
	/// Progress indices into the fixed sequences of BiggerHeadActivated and SmallerHeadActivated;
	/// they persist between calls and go back to 0 on a miss or on completion.
	/// </summary>
	private int _headDownSelectionProgress;

	// match as...
	public PlayerEntity playerEntity;

	// player status
	private enum PlayerStatus { NONE, IN_MATCH, DISCONNECTED };
	private bool mIsAI;
	/// <summary>
	/// NONE means not joined; DISCONNECTED still counts as joined but not as in match.
	/// </summary>
	private PlayerStatus playerStatus;
	private Team mTeam;

	// local or online
	public bool isLocal;
	// uid of the peer
	public string ip;
	public int port;
	public Peer peer;

	// other
	public bool ready;
	public bool selected;

	// cpu player
	public int cpuSelecting = -1;

	// AI level
	public int aiLevel = 1;

	// constructor
	private Player( int i )
	{
		nr = i;
		isLocal = true;
		// The team starts as the slot number, so slot 2 gets (Team)2.
		mTeam = (Team)i;
		variant = CharacterVariant.DEFAULT;
	}

	// character
	public Character character
	{
		get { return mCharacter; }
		set { mCharacter = value; }
	}

	public Character characterSelected
	{
		// For example, after RANDOM is selected and DetermineCharacter rolls a character,
		// character returns the rolled one while this still returns RANDOM.
		get { return mCharacterRandom ? Character.RANDOM : mCharacter; }
		set {
			mCharacter = value;
			// Any value other than RANDOM clears the flag, so a concrete pick undoes the random
			// state.
			mCharacterRandom = value == Character.RANDOM;
		}
	}

	public bool characterSelectedRandom { get { return mCharacterRandom; } }

	// local peer
	public LocalPeer localPeer { get { return !isLocal || peer == null ? null : P2P.localPeer; } }

	// check whether cpu player mode
	public bool isAI {
		get { return mIsAI; }
		set {
			// Setting the flag refreshes every controller light through the static UpdateLights.
			mIsAI = value;
			UpdateLights();
		}
	}

	public bool joinedMatch { get { return playerStatus != PlayerStatus.NONE; } }
	public bool inMatch { get { return playerStatus == PlayerStatus.IN_MATCH; } }
	public bool disconnected { get { return playerStatus == PlayerStatus.DISCONNECTED; } }

	// put player in/out of match
	public void JoinMatch( bool join, string tmp = "---" )
	{
		if ( join && playerStatus != PlayerStatus.IN_MATCH )
			Debug.Log( "JoinMatch P" + nr + ", context: " + tmp );

		// Passing false sets NONE rather than DISCONNECTED; LeaveMatch is the call that keeps the
		// slot counted as joined.
		playerStatus = join ? PlayerStatus.IN_MATCH : PlayerStatus.NONE;
		UpdateLights();
		UpdatePlayersInfo();
	}

	// player leaves the match, but may reconnect
	public void LeaveMatch()
	{
		// A slot that never joined stays NONE, while IN_MATCH and DISCONNECTED both become
		// DISCONNECTED; unlike JoinMatch, lights are not refreshed here.
		if ( playerStatus == PlayerStatus.NONE )
			return;

		playerStatus = PlayerStatus.DISCONNECTED;
		UpdatePlayersInfo();
	}

	// update players info
	static void UpdatePlayersInfo()
	{
		nPlayersInMatch = nPlayersJoinedMatch = 0;

		for ( int i = 0; i < MAX_PLAYERS; ++i ) {
			if ( Get( i ).joinedMatch )
				nPlayersJoinedMatch++;
			if ( Get( i ).inMatch )
				nPlayersInMatch++;
		}
	}

	/// <summary>
	/// Lazily yields all four slots in order, including slots that have not joined.
	/// </summary>
	public static IEnumerable<Player> EPlayers()
	{
		for ( int i = 0; i < MAX_PLAYERS; i++ )
			yield return players[i];
	}

	// work on all players and do something
	public static void ForAll( Action<Player> func )
	{
		for ( int i = 0; i < MAX_PLAYERS; ++i )
			func( players[i] );
	}

	public static void ForAllJoinedMatch( Action<Player> func )
	{
		for ( int i = 0; i < MAX_PLAYERS; ++i ) {
			Player player = players[i];
			if ( player.joinedMatch )
				func( player );
		}
	}

	public static void ForAllInMatch( Action<Player> func )
	{
		for ( int i = 0; i < MAX_PLAYERS; ++i ) {
			Player player = players[i];
			if ( player.inMatch )
				func( player );
		}
	}

	/// <summary>
	/// Same filter as the Player overload, but it passes the playerEntity field instead.
	/// </summary>
	public static void ForAllInMatch( Action<PlayerEntity> func )
	{
		for ( int i = 0; i < MAX_PLAYERS; ++i ) {
			Player player = players[i];
			if ( player.inMatch )
				func( player.playerEntity );
		}
	}

	public static void ForAllInTeam( Team team, Action<PlayerEntity> func )
	{
		for ( int i = 0; i < MAX_PLAYERS; ++i ) {
			Player player = players[i];
			// Filters like ForAllInMatch and additionally by team.
			if ( player.inMatch && player.team == team )
				func( player.playerEntity );
		}
	}

	// team
	public Team team
	{
		get { return mTeam; }
		set {
			// Only a real change refreshes this player's light; UpdateLights is not called, so
			// controllers without a player are left as they were.
			if ( mTeam != value ) {
				mTeam = value;
				UpdateLight();
			}
		}
	}

	/// <summary>
	/// Creates fresh Player objects, so calling it again discards all earlier slot state.
	/// </summary>
	public static void Init()
	{
		for ( int i = 0; i < MAX_PLAYERS; ++i )
			players[i] = new Player( i );

		// With every status NONE, both counters become 0.
		UpdatePlayersInfo();
	}

	public static void ResetAll()
	{
		// Needs Init first, and Reset calls controller.SetNone, so each controller field must
		// already be assigned.
		for ( int i = 0; i < MAX_PLAYERS; ++i )
			players[i].Reset();

		UpdateLights();
		UpdatePlayersInfo();
	}

	// reset player (initial)
	public void Reset()
	{
		mIsAI = false;
		aiLevel = 1;
		// Goes through the characterSelected setter so the random flag is also cleared, since NONE
		// is not RANDOM.
		characterSelected = Character.NONE;
		playerStatus = PlayerStatus.NONE;
		controller.SetNone();
	
		isLocal = true;
		mTeam = (Team)nr;
		variant = CharacterVariant.DEFAULT;
		ResetName();
		
		// cpu player
		cpuSelecting = -1;
		
		// other
		selected = ready = false;
	}

	public void ResetName()
	{
		// Uses nr + 1 so that slot 0 shows as player 1 in the localized default name.
		name = TextHandler.Get( "PLAYER_DEFAULT_NAME", (nr + 1).ToString() );
	}

	// get player by nr
	public static Player Get( int playerNr )
	{
		// handle UID mismatch error
		if ( playerNr == -1 )
			return null;

		// Any value outside 0..3 other than -1 throws IndexOutOfRangeException.
		return players[playerNr];
	}

	public void SetCursorActive( bool active, float relX = -1, float relY = -1 )
	{
		// The position is applied only when SetActive returns true and both coordinates were
		// given; the -0.5 threshold treats the default -1 as not given while still allowing 0.
		if ( cursor.SetActive( active ) && relX > -0.5f && relY > -0.5f ) {
			cursor.SetRelPos( relX, relY );
		}
	}

#region lights control
	// update lights for all players
	public static void UpdateLights()
	{
		// Returns early when called before Init has filled the table.
		if ( players[0] == null ) {
			return;
		}

		// Bitmask of controller numbers that received a player light; bit n is set for controller
		// n.
		int controllerNrs = 0;

		ForAll( player => {
			if ( player.UpdateLight() ) {
				// get player controller nr

				int nr = player.controller.GetNr( true );
				// Negative numbers from GetNr are skipped, so no shift by a negative count
				// happens.
				if ( nr >= 0 )
					controllerNrs |= 1 << nr;
			}
		} );

		// set remaining lights to inactive
		for ( int i = 0; i < MAX_PLAYERS; i++ ) {
			// Walks bits 0..3 by shifting right; with mask 0b0101, controllers 1 and 3 are set to
			// INACTIVE.
			if ( ( controllerNrs & 1 ) == 0 )
				Platform.current.SetLight( Controller.FromNr( i, true ), ControllerLight.INACTIVE );
			controllerNrs >>= 1;
		}
	}

	// set player lights
	public bool UpdateLight()
	{
		// Returns false without a controller, so UpdateLights leaves that player's mask bit clear.
		if ( controller.IsNone() )
			return false;

		// playerLight = inactive
		ControllerLight light = ControllerLight.INACTIVE;

		// These UI control modes take precedence over the team colour; outside a match, and
		// without these modes, the light stays INACTIVE.
		if ( UIInput.uiControl == UIControl.ALL_CONTROL || UIInput.uiControl == UIControl.MAIN_POINTER ) {
			// playerLight = active
			light = ControllerLight.ACTIVE;
		}
		else if ( inMatch ) {
			switch ( team ) {
			case Team.RED:		light = ControllerLight.RED;	break;
			case Team.BLUE:		light = ControllerLight.BLUE;	break;
			case Team.GREEN:	light = ControllerLight.GREEN;	break;
			case Team.YELLOW:	light = ControllerLight.YELLOW;	break;
			}
		}

		Platform.current.SetLight( controller, light );
		return true;
	}

	// reset team
	public void ResetTeam( GameMode gameMode, bool changeAnyway = false )
	{
		// In STRIKERS, slot 3 on team 2 becomes team 3 % 2 = 1, and slot 2 becomes team 0.
		switch ( gameMode ) {
		case GameMode.STRIKERS:
		case GameMode.VOLLEYBALL:
			// reset to team 0/1 if too high team nr
			if ( (int)team > 1 || changeAnyway )
				team = (Team)( nr % 2 );
			break;

		// TEAM mode keeps whichever of the teams is set unless changeAnyway forces a reset; every
		// other mode gives each slot its own team.
		case GameMode.TEAM:
			if ( changeAnyway )
				team = (Team)( nr % 2 );
			break;

		default:
			team = (Team)nr;
			break;
		}
	}

	public void CheckCheats( Character character )
	{
		// no cheats in online
		if ( GameSettings.isOnline )
			return;

		// check *head* cheat
		int headSize = GameSettings.current.Get( GameSetting.HEAD_SIZE );

		// if Halloween: biggest head
		DateTime now = DateTime.Now;
		// During a fixed local-time window the head size is forced to -2; neither sequence tracker
		// is called then, so cheat progress freezes during that window.
		if ( now.Month == 10 && now.Day == 31 && now.Hour >= 23 ||
			 now.Month == 11 && now.Day == 1 && now.Hour <= 1 )
			GameSettings.current.Set( GameSetting.HEAD_SIZE, -2 );

		// check *bigger head* cheat
		else if ( BiggerHeadActivated( character ) && headSize < 5 ) {
			// Reached when the bigger sequence completes with head size below 5, so this path caps
			// the size at 5.
			AudioHandler.PlaySfx( Sfx.SPECIAL_READY );
			GameSettings.current.Set( GameSetting.HEAD_SIZE, headSize + 1 );

		// check *smaller head* cheat
		} else if ( SmallerHeadActivated( character ) && headSize > -1 ) {
			// Evaluated whenever the bigger branch did not fire; it lowers the size while above
			// -1, so only the timed override reaches -2.
			AudioHandler.PlaySfx( Sfx.DEFLECT );
			GameSettings.current.Set( GameSetting.HEAD_SIZE, headSize - 1 );
		}
	}

	public bool BiggerHeadActivated( Character character )
	{
		// Seven picks in order; the smaller sequence is its exact reverse.
		Character[] bigSequence = new Character[] {
			Character.BOOM, Character.CANDY, Character.ROBOT, Character.KID,
			Character.RANDOM, Character.RANDOM, Character.RANDOM
		};

		bool pressed = false;
		// A wrong pick resets progress to 0 without counting itself, so BOOM followed by BOOM
		// leaves progress at 0.
		if ( character == bigSequence[_headUpSelectionProgress] ) {
			_headUpSelectionProgress++;
			if ( _headUpSelectionProgress == bigSequence.Length ) {
				_headUpSelectionProgress = 0;
				pressed = true;
			}

		} else
			_headUpSelectionProgress = 0;

		return pressed;
	}

	public bool SmallerHeadActivated( Character character )
	{
		Character[] smallSequence = new Character[] {
			Character.RANDOM, Character.RANDOM, Character.RANDOM,
			Character.KID, Character.ROBOT, Character.CANDY, Character.BOOM
		};

		bool pressed = false;
		if ( character == smallSequence[_headDownSelectionProgress] ) {
			_headDownSelectionProgress++;
			if ( _headDownSelectionProgress == smallSequence.Length ) {
				_headDownSelectionProgress = 0;
				pressed = true;
			}

		} else
			_headDownSelectionProgress = 0;

		return pressed;
	}

	public Team GetNextTeam( GameMode gameMode, int prevNext = 1 )
	{
		// Non-team modes return the current team, and team modes cycle through 2 teams for
		// STRIKERS and VOLLEYBALL, otherwise 4.
		if ( !Rules.IsTeamMode( gameMode ) )
			return team;

		int temp = (int)team;
		temp += prevNext;
		int max = gameMode == GameMode.STRIKERS || gameMode == GameMode.VOLLEYBALL ? 2 : 4;
		// Wraps both ways: team 1 + 1 in STRIKERS gives 2, which becomes 0, and team 0 - 1 in a
		// four-team mode becomes 3.
		if ( temp >= max )
			temp = 0;
		if ( temp < 0 )
			temp = max - 1;

		return (Team)temp;
	}

	public Character GetRandomCharacter( bool any )
	{
		// With any set, the pick comes from the first ten Character values regardless of unlocks;
		// the int Range excludes its maximum, so the result is 0..9.
		return any ?
			(Character)UnityEngine.Random.Range( 0, 10 )
			: GetRandomCharacter();
	}

	// pick a random character
	public Character GetRandomCharacter( Character[] skipCharacters = null )
	{
		// Local players query unlocks with -1, while online players use their slot number.
		var unlocked = Progress.GetUnlockedCharacters( isLocal ? -1 : nr );

		// remove all skipped characters
		if ( skipCharacters != null ) {
			for ( int i = 0; i < skipCharacters.Length; i++ )
				unlocked.Remove( skipCharacters[i] );
		}

		return unlocked[UnityEngine.Random.Range( 0, unlocked.Count )];
	}

	// get first variant not used by other players
	public CharacterVariant GetVariantFirst()
	{
		return GetVariantFirst( character );
	}

	public CharacterVariant GetVariantFirst( Character forCharacter )
	{
		if ( forCharacter == Character.NONE || forCharacter == Character.RANDOM )
			return CharacterVariant.DEFAULT;

		List<CharacterVariant> used = new List<CharacterVariant>( Player.MAX_PLAYERS );
		foreach ( var variant in EVariantsUsedBySameCharacters( nr, forCharacter ) )
			used.Add( variant );

		// get first that is not already used by others (or self)
		CharacterVariant variant2 = CharacterVariant.DEFAULT;
		// Starts at DEFAULT and steps up until a value is unused, ignoring unlocks; if DEFAULT and
		// the next value are taken, the third value is returned.
		for ( int v = (int)variant2; used.Contains( variant2 ); variant2 = (CharacterVariant)v ) {
			v++;
		}

		return variant2;
	}

	// get next/prev variant way from current
	public CharacterVariant GetVariantNext( int prevNext = 1 )
	{
		if ( character == Character.NONE || character == Character.RANDOM )
			return CharacterVariant.DEFAULT;

		var unlocked = Progress.GetUnlockedVariants( character, isLocal ? -1 : nr );

		List<CharacterVariant> used = new List<CharacterVariant>( Player.MAX_PLAYERS );
		foreach ( var variant in EVariantsUsedBySameCharacters( nr, character ) )
			used.Add( variant );

		// get next, not already used by other
		int index = unlocked.IndexOf( variant ), size = unlocked.Count;
		// Tries at most size steps; if every variant is taken, it ends on the starting index, logs
		// a warning and returns that variant anyway.
		for ( int i = 0; i < unlocked.Count; i++ ) {
			index = ( index + prevNext + size ) % size;
			if ( !used.Contains( unlocked[index] ) )
				break;
		}

		if ( used.Contains( unlocked[index] ) )
			Debug.LogWarning( "Couldn't find good next palette" );

		return unlocked[index];
	}

	// pick a random palette (any if required)
	public CharacterVariant GetVariantRandom( bool any = false )
	{
		if ( character == Character.NONE || character == Character.RANDOM )
			Debug.LogWarning( "GetVariantRandom: " + ToString() + " has character " + character );

		List<CharacterVariant> unlocked;
		if ( any ) {
			unlocked = new List<CharacterVariant>();
			// With any set, the list holds the first eight variants starting at DEFAULT and
			// ignores unlocks.
			for ( CharacterVariant variant = CharacterVariant.DEFAULT; (int)variant < 8; variant++ )
				unlocked.Add( variant );
		}
		else
			unlocked = Progress.GetUnlockedVariants( character, isLocal ? -1 : nr );

		foreach ( var variant2 in EVariantsUsedBySameCharacters( nr, character ) )
			if ( unlocked.Contains( variant2 ) )
				unlocked.Remove( variant2 );

		return unlocked[UnityEngine.Random.Range( 0, unlocked.Count )];
	}

	public CharacterVariant GetVariantFixed()
	{
		if ( character == Character.NONE || character == Character.RANDOM )
			return CharacterVariant.DEFAULT;

		List<CharacterVariant> used = new List<CharacterVariant>( Player.MAX_PLAYERS );
		foreach ( var variant in EVariantsUsedBySameCharacters( nr, character ) )
			used.Add( variant );

		// Keeps the current variant unless another player holds it, in which case it steps forward
		// with GetVariantNext.
		if ( used.Contains( variant ) )
			return GetVariantNext();

		return variant;
	}

	/// <summary>
	/// Only other players who are in match and have selected count; disconnected players and
	/// players still choosing do not block a variant.
	/// </summary>
	static IEnumerable<CharacterVariant> EVariantsUsedBySameCharacters( int playerNr, Character character )
	{
		// random is special, can't do it
		if ( character == Character.RANDOM )
			yield break;

		foreach ( Player p in players ) {
			// is character the same as ours?
			if ( p.nr == playerNr || !p.inMatch || !p.selected )
				continue;
			if ( p.character == character )
				yield return p.variant;
		}
	}

	public void DetermineCharacter( Character[] skipCharacters = null )
	{
		// Order matters here, because GetVariantRandom reads character and so must run after the
		// character is rolled.
		if ( characterSelectedRandom ) {
			character = GetRandomCharacter( skipCharacters );
			variant = GetVariantRandom();
		}
	}

	public void ClearDetermine()
	{
		// Undoes DetermineCharacter and restores RANDOM; the random flag stays set throughout.
		if ( characterSelectedRandom ) {
			character = Character.RANDOM;
			variant = CharacterVariant.DEFAULT;
		}
	}
#endregion

	// for debugging
	public override string ToString()
	{
		return "P" + nr + " (" + playerStatus + ")";
	}

	public static string GetRandomName()
	{
		// With min and max both 2, the name is always exactly two distinct words joined with no
		// separator.
		return	RandomName(
			2, 2,
				// disco, wild, top gun, super, ez, wicked
			"Style", "Rage", "Supreme", "Ace", "Zero", "Trash",
				// netrunner, biker, rebel, helghast
			"Slick", "Bomber", "Rebel", "Renegade", "Street", "Wicked",
			"Sick", "Mecha", "Future" );
	}

	private static string RandomName( int min, int max, params string[] parts )
	{
		var temp = new List<string>( parts );
		string result = string.Empty;

		// pick n elements
		int nParts = UnityEngine.Random.Range( min, max + 1 );
		for ( int i = 0; i < nParts; i++ ) {
			int index = UnityEngine.Random.Range( 0, temp.Count );
			result += temp[index];
			// Removing the picked word keeps the same word from being chosen twice.
			temp.RemoveAt( index );
		}

		return result;
	}
}
