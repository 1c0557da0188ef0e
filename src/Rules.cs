using UnityEngine;
using System.Collections.Generic;

public abstract class Rules
{
	public static ActivityState isActive;

	public static Rules current;

	/// <summary>
	/// Replaces the current rule set and leaves the match PAUSED, so hits, deaths and goals are
	/// ignored until GameStarted runs. A mode not listed keeps the previous rule set.
	/// </summary>
	public static void Set(GameMode gameMode)
	{
		switch (gameMode)
		{
			case GameMode.FREE_FOR_ALL:
			// 1v1 uses the free-for-all rules unchanged.
			case GameMode._1v1:
				Rules.current = new RulesFFA();
				break;
			case GameMode.TEAM:
				Rules.current = new RulesTeam();
				break;
			case GameMode.STRIKERS:
				Rules.current = new RulesStrikers();
				break;
			case GameMode.TRAINING:
 				Rules.current = new RulesTraining();
				break;
			case GameMode.TUTORIAL:
 				Rules.current = new RulesTutorial();
				break;
			case GameMode.VOLLEYBALL:
				Rules.current = new RulesVolleyball();
				break;
		}
		isActive = ActivityState.PAUSED;
	}

	public virtual bool ShouldShowScore()
	{
		return true;
	}

	public virtual bool ShouldSpawnBall()
	{
		return true;
	}

	public virtual bool ShouldShowBurst()
	{
		return true;
	}

	public virtual bool ShowDamagePotential (Team ballTeam, Team playerTeam)
	{
		// With ball tagging off every ball shows damage potential; with it on, only a ball tagged
		// by another team does.
		return (!GameSettings.current.ballTagging || (ballTeam != playerTeam && ballTeam != Team.NONE));
	}

	//-- Virtual Functions

	// This function should be replaced if the ordering is not done by the following rules:
	//		First winning team if usePoints - higher points receives "higher ordering/place" and the losing(or tied) team lower
	//		Else higher stocks
	//		If stocks are equal, other team wins. Unless no team still has stocks, alive character wins.
	public abstract void GetWinners(out List<Player> winners, out List<Player> losers, out bool tied);

	public abstract string GetWinnerName(Player p);

	// Should this player be eligible for spawning when winning a burst with lack of stocks?
	public abstract bool ShouldSpawnPlayer(int stocks);

	// Will be called when a player has disconnect and, bool disconnect will be true
	// Should not depend on this player to still be in the game though.
	public abstract void PlayerLeft(bool disconnect);

	public abstract void GetHitsOuts(Player player, out int hits, out int outs);

	public abstract void GetHudInfo(PlayerEntity playerEntity, out int hudStocks, out int hudPoints);

	//-- Protected Virtual Functions

	protected abstract bool _CanHit(Team ballTeam, Team playerTeam);

	protected abstract void _PlayerDied(PlayerEntity victim, PlayerEntity killer, ref int playerIdToServe);

	protected virtual void _BallHitGoal(Team goalByTeam, PlayerEntity p)
	{
	}

	protected virtual void _GameStarted()
	{
	}

	//-- Interface Functions

	public bool CanHit(Team ballTeam, Team playerTeam)
	{
		// Hits are refused outside the ACTIVE state, whatever the mode's own rule says.
		if (isActive != ActivityState.ACTIVE)
		{
			return false;
		}

		return this._CanHit(ballTeam, playerTeam);
	}

	public void BallHitPlayer(BallEntity ball)
	{
		// Once one team is left alive or someone has reached full points, the burst is closed here
		// and the ball is not reactivated.
		if (PlayerHandler.SingleTeamLeftAlive(GameStatesGame.isBossFight) || PlayerHandler.AnybodyGotFullPoints())
		{
			PowerupHandler.instance.BurstEnds();
			BallHandler.instance.BurstEnds();
			return;
		}

		// Shock takes precedence over a cuffed ball, and a cuffed ball returns to its cuff owner
		// rather than becoming active.
		if (PowerupHandler.instance.PowerupIs(Powerup.SHOCK, PowerupPhase.ANY))
		{
			ball.SetBallState(BallState.SHOCKBALL);
		}
		else if (ball.IsActiveCuffedBall())
		{
			PlayerHandler.instance.GetPlayerEntity(ball.ballData.cuffBallOwner).GiveBall(BallState.STICK_TO_PLAYER_CUFFED, ball);
		}
		else
		{
			ball.SetBallState(BallState.ACTIVE);
		}
	}

	public void PlayerDied(PlayerEntity victim, PlayerEntity killer)
	{
		if (isActive != ActivityState.ACTIVE)
		{
			return;
		}

		// The mode's rule may set the burst's first losing player, who then serves; PlayerLeft
		// runs afterwards so the end-of-match check sees the updated stocks.
		this._PlayerDied(victim, killer, ref PlayerHandler.instance.playerHandlerData.firstLosingPlayerOfBurst);
		this.PlayerLeft(false);
	}

	public void GameStarted()
	{
		isActive = ActivityState.ACTIVE;
		this._GameStarted();
	}

	public void BallHitGoal(Team goalByTeam, int playerIndex)
	{
		if (isActive != ActivityState.ACTIVE)
		{
			return;
		}

		// The mode's goal handling runs before the server is chosen, and it may already start the
		// next burst or end the match.
		this._BallHitGoal(goalByTeam, Player.Get(playerIndex).playerEntity);

		if (goalByTeam == Player.Get(playerIndex).team)
		{
			// Only a goal scored into the scorer's own team's goal skips the point effect.
			this.ShowPointGained(playerIndex);
		}

		// Any team other than RED maps to RED, so this assumes exactly two teams.
		Team otherTeam = goalByTeam == Team.RED ? Team.BLUE : Team.RED;

		// Only the first loss of a burst picks the server; later goals in the same burst keep it.
		if (PlayerHandler.instance.playerHandlerData.firstLosingPlayerOfBurst == World.NO_PLAYER_INDEX)
		{
			PlayerHandler.instance.playerHandlerData.firstLosingPlayerOfBurst = PlayerHandler.instance.GetPlayerOfTeam(otherTeam).playerIndex;
		}
	}

	public void PowerupIsOverWithoutBall()
	{
		if (isActive != ActivityState.ACTIVE)
		{
			return;
		}

		// When one team is already left alive, the burst end is handled elsewhere, so no second
		// NextBurst is sent.
		if (!PlayerHandler.SingleTeamLeftAlive(false))
		{
			this.NextBurst();
		}
	}

	public void NextBurst()
	{
		// Online, the burst change goes through Sync so all clients advance together.
		if (GameSettings.isOnline)
		{
			Sync.NextBurst();
		}
		else
		{
			GameStatesGame.instance.NextBurst();
		}
	}

	public void GameDone(bool disconnect = false)
	{
		// The attract sequence never ends a match.
		if (GameStatesGame.attractSequence)
		{
			return;
		}

		if (GameSettings.isOnline)
		{
			Sync.GameDone(disconnect);
		}
		else
		{
			GameStatesGame.instance.GameDone(disconnect);
		}
	}

	protected void ShowPointGained(int playerIndex)
	{
		EffectHandler.instance.CreatePlusPointEffect(Vector2f.zero, playerIndex, PlayerHandler.instance.GetLeadingPlayerInPoints() == playerIndex);
	}

	public static bool IsTeamMode(GameMode gameMode)
	{
		// Volleyball counts as a team mode but gets no team outline.
		return gameMode == GameMode.TEAM || gameMode == GameMode.STRIKERS || gameMode == GameMode.VOLLEYBALL;
	}

	public static bool IsTeamOutlineEnabled(GameMode gameMode)
	{
		return (gameMode == GameMode.TEAM || gameMode == GameMode.STRIKERS);
	}
}
