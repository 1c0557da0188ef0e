using System;
using UnityEngine;
using Rewired;

/**
* Stores the bare minimum to save/resume state. Used for challenge mode.
**/
public struct ResumeState {
	// Progress in challenge mode
	public int challengeNr;
	public int challengeContinues;
	public bool challengeResultLost;
	
	// Game Settings
	// Defined this way to circumvent limitatons of GameSettings.
	public TutorialType tutorialType;
	public OnlineMode onlineMode;
	public GameMode gameMode;
	// Points is stocks when usePoints is false.
	public int stocksOrPoints;
	public bool usePoints;
	public int time;
	public bool ballTagging;
	public int minSpeed;
	public BallType ballType;
	public int energy;
	
	// Player settings
	public ResumeStatePlayerData[] playerData;
	
	
	
	/* Game Settings */
	public void FillFromGameSettings() {
		onlineMode = GameSettings.onlineMode;
		
		GameSettings gs = GameSettings.current;
		
		gameMode = gs.gameMode;
		usePoints = gs.usePoints;
		
		if (usePoints) {
			// -1 stands for infinite points; ApplyToGameSettings reads any negative value back as
			// pointsInfinite.
			stocksOrPoints = (gs.pointsInfinite) ? -1 : gs.points;
		}
		else {
			stocksOrPoints = gs.stocks;
		}
		
		// -1 marks an infinite timer, so a real time of 0 or more round-trips unchanged.
		time = (gs.timeInfinite) ? -1 : gs.time;
		ballTagging = gs.ballTagging;
		minSpeed = gs.minSpeed;
		ballType = gs.ballType;
		energy = gs.energy;
	}
	
	/// <summary>
	/// A negative points or time value only sets the infinite flag and leaves the stored number as
	/// it was, so the value behind an infinite setting is not restored.
	/// </summary>
	public void ApplyToGameSettings() {
		GameSettings.onlineMode = onlineMode;
		
		GameSettings gs = GameSettings.current;
		
		gs.gameMode = gameMode;
		gs.usePoints = usePoints;
		
		if (usePoints) {
			if (stocksOrPoints < 0) {
				gs.pointsInfinite = true;
			}
			else {
				gs.points = stocksOrPoints;
			}
		}
		else {
			gs.stocks = stocksOrPoints;
		}
		
		if (time < 0) {
			gs.timeInfinite = true;
		}
		else {
			gs.time = time;
		}
		
		gs.ballTagging = ballTagging;
		gs.ballType = ballType;
		gs.minSpeed = minSpeed;
		gs.energy = energy;
	}
	
	/* Players */
	public void FillFromPlayers() {
		// Always exactly four slots, matching the loops in ApplyToPlayers, which expects
		// playerData to be filled first.
		playerData = new ResumeStatePlayerData[4];
		for (int p=0; p<4; p++) {
			playerData[p].FillFromPlayer(Player.Get(p));
		}
	}
	
	public void ApplyToPlayers() {
		for (int p=0; p<4; p++) {
			playerData[p].ApplyToPlayer(Player.Get(p));
		}
		// Lights are refreshed from current controllers, which is why controller input is not
		// stored per slot.
		Player.UpdateLights();
	}
}

public struct ResumeStatePlayerData {
	public Character character;
	public CharacterVariant variant;
	public Team team;
	public string name;
	public int aiLevel;
	// We don't even save input, since we do Player.UpdateLights() anyway.
	
	public void FillFromPlayer(Player player) {
		// Slots not in the match are saved as Character.NONE, which ApplyToPlayer reads as "leave
		// the match".
		character = (player.inMatch)? player.characterSelected : Character.NONE;
		variant = player.variant;
		team = player.team;
		name = player.name ?? "";
		// -1 marks a human player; any value above -1 restores the slot as AI.
		aiLevel = (player.isAI)? player.aiLevel : -1;
	}
	
	public void ApplyToPlayer(Player player) {
		// Joining or leaving must happen first because the branch below checks inMatch.
		player.JoinMatch( character != Character.NONE, "applytoplayer" );
		if (player.inMatch) {
			player.characterSelected = character;
			player.variant = variant;
			player.team = team;
			// Runs after characterSelected and variant are set so it resolves from the restored
			// values.
			player.DetermineCharacter();
			
			player.name = name;
			player.isAI = aiLevel > -1;
			if (player.isAI) {
				player.aiLevel = aiLevel;
			}
		}
		else {
			player.Reset();
		}
	}
}
