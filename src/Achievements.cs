/*
 * Tracks gameplay events to unlock platform achievements: the ball and match code report hits,
 * bunts, wall and goal contacts, speed and finished matches, and each report updates counters kept
 * in the world data and may call Achieve. Achieve passes each request through MayAchieve, which
 * always lets player -1 through and otherwise blocks training and tutorial modes and players the
 * platform does not flag as important. It then sets the achievement only if the platform does not
 * yet report it.
 */
using UnityEngine;

public class Achievements {
	#region ball position
	public Achievements() {
	}

    /// <summary>
    /// The counters live in World.instance.worldData rather than in static fields, so a world
    /// instance must exist whenever they are read or written.
    /// </summary>
    static int lastHitter { get { return World.instance.worldData.achLastHitter; } set { World.instance.worldData.achLastHitter = value; } }
    static int killRowCounter { get { return World.instance.worldData.achKillRowCounter; } set { World.instance.worldData.achKillRowCounter = value; } }
    static int rallyCounter { get { return World.instance.worldData.achRallyCounter; } set { World.instance.worldData.achRallyCounter = value; } }
    static int lastSpeed { get { return World.instance.worldData.achLastSpeed; } set { World.instance.worldData.achLastSpeed = value; } }

    public static void ResetRallyCount() {
        rallyCounter = 0;
    }

	/// <summary>
	/// Counts consecutive hits by alternating players: a repeat by the last hitter restarts the
	/// count at 1, so hits by players 1,2,1,2 give 4 but 1,1 gives 1. Both the previous and the
	/// current hitter get the award. The equality tests fire once per rally as the count passes 20
	/// or 32. Any hit also restarts the kill streak.
	/// </summary>
	public static void PlayerHitBall( int playerNr ) {
        if (lastHitter == playerNr) {
			rallyCounter = 0;
		}
		rallyCounter++;
		if( rallyCounter == 32 && GameSettings.current.gameMode == GameMode.VOLLEYBALL) {
			Achieve(lastHitter, Achievement.VOLLEY_16);
			Achieve(playerNr, Achievement.VOLLEY_16);
        } else if (rallyCounter == 20 && GameSettings.current.gameMode != GameMode.STRIKERS && GameSettings.current.gameMode != GameMode.VOLLEYBALL) {
			Achieve(lastHitter, Achievement.RALLY_10);
			Achieve(playerNr, Achievement.RALLY_10);
		} 
		lastHitter = playerNr;
		killRowCounter = 0;
	}
	
	public static void PlayerBuntedBall( int playerNr ) {
        if (GameSettings.current.gameMode == GameMode.TRAINING || GameSettings.current.gameMode == GameMode.TUTORIAL) {
			return;
		}
		if( lastSpeed >= 1000 ) {
			Achieve(playerNr, Achievement.BUNT_1000);
		} 
    }
	
	public static void BallHitWall() {
		rallyCounter = 0;
	}
	
	/// <summary>
	/// The streak grows only when the victim did not hit the ball last, and only PlayerHitBall
	/// clears it, so three such hits with no one touching the ball in between award the killer.
	/// </summary>
	public static void BallHitPlayer( int victimNr, int killerNr ) {
		rallyCounter = 0;
		if( lastHitter != victimNr ) {
			killRowCounter++;
			if( killRowCounter == 3) {
				Achieve(killerNr, Achievement.KILLED_3);
			}
		}
	}
	
	/// <summary>
	/// lastSpeed is stored in every mode, so the bunt and goal checks see the latest speed; speed
	/// awards go to the last hitter.
	/// </summary>
	public static void UpdateBallSpeed( int speed ) {
        if (GameSettings.current.gameMode != GameMode.TRAINING && GameSettings.current.gameMode != GameMode.TUTORIAL) {
            CheckSpeed(speed, 1000, Achievement.SPEED_1K);
            CheckSpeed(speed, 1000000, Achievement.SPEED_1M);
        }
        lastSpeed = speed;
    }

	static void CheckSpeed( int speed, int target, Achievement ach ) {
		if( speed >= target ) {
			Achieve(lastHitter, ach);
        }
    }
	
	public static void ChallengeCompleted( Character character, int nContinuesUsed ) {
		Achieve(-1, Achievement.COMPLETE_ANY );
		if( nContinuesUsed == 0 ) {
			Achieve(-1, Achievement.COMPLETE_NO_LOSE );
		}
		if( character != Character.RANDOM ) {
			Progress.CharacterCompleteArcadeSet(character);
			if( Progress.DidAllCharactersCompleteArcade()) {
				Achieve(-1, Achievement.COMPLETE_ALL );
			}
		}
	}
	
	public static void GainedLevel( int level ) {
	}
	
	public static void MatchPlayed() {
		int matchesPlayed = SaveData.matchesPlayed + 1;
		SaveData.matchesPlayed = matchesPlayed;

		Debug.Log( "Matches played: " + matchesPlayed);
		if( matchesPlayed >= 100)
			Achieve(-1, Achievement.MATCH_100);
		if( matchesPlayed >= 500)
			Achieve(-1, Achievement.MATCH_500);
		if( matchesPlayed >= 1000)
			Achieve(-1, Achievement.MATCH_1000);
	}
	
	static bool MayAchieve( int playerNr ) {
		if( playerNr == -1 )	// not a specific player
			return true;
			
		if( GameSettings.current.gameMode == GameMode.TRAINING || GameSettings.current.gameMode == GameMode.TUTORIAL) {
			return false;
		}
		Player player = Player.Get(playerNr);
		if( ! Platform.current.IsImportant(player))
			return false;
		
		return true;
	}
	
	static void Achieve( int playerNr, Achievement achievement ) {
		if( ! MayAchieve(playerNr))
			return;

		// GetAchievement is checked first, so repeated calls, such as MatchPlayed's threshold
		// checks after every later match, do not set the achievement again.
		if( ! Platform.current.GetAchievement(achievement) && Platform.current.SetAchievement(achievement)) {
            Debug.Log( "ACHIEVED: " + achievement);
        }
	}
	
	public static void StoryCompleted() {
		Achieve(-1, Achievement.COMPLETE_STORY);
	}
	
	public static void StoryCompletedFully() {
		Achieve(-1, Achievement.COMPLETE_STORY_ALL);
	}
	
	public static void BallHitGoal(int playerNr)
	{
		if (GameSettings.current.gameMode != GameMode.STRIKERS || lastSpeed < 250) return;
		Achieve(playerNr, Achievement.STRIKERS_250);
	}
	#endregion
	
	
	#region Debug
	public static void ResetAll() {
		Platform.current.ResetAchievements();
		Debug.LogWarning("ALL ACHIEVEMENTS RESET");
	}
	#endregion
}
