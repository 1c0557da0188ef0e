/*
 * Free-for-all rules: every death adds a death to the victim and a kill to the killer. In points
 * mode the killer gains a point and the match ends once the target is reached, unless points are
 * infinite; otherwise the victim loses a stock. The ref parameter is firstLosingPlayerOfBurst,
 * passed in by Rules.PlayerDied, which then calls PlayerLeft. That call ends the match when a
 * single team keeps stocks, or starts the next burst when a single team is alive. GetWinners ranks
 * players through the overridable GetScore.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RulesFFA : Rules {
	public RulesFFA()
	{
	}

	//-- Virtual Functions
	protected override bool _CanHit(Team ballTeam, Team playerTeam)
	{
		return !(ballTeam == playerTeam);
	}

	protected override void _PlayerDied(PlayerEntity victim, PlayerEntity killer, ref int playerIdToServe)
	{
		victim.playerData.deaths++;
		if (killer != null)
		{
			killer.playerData.kills++;
		}

		if (GameSettings.current.usePoints)
		{
			if (killer != null)
			{
				killer.playerData.points++;

				ShowPointGained(killer.playerIndex);

				if (killer.playerData.points >= GameSettings.current.points && !GameSettings.current.pointsInfinite)
				{
					this.GameDone();
				}
			}
		}
		else
		{
			if (!DebugSettings.instance.dontLoseStocks)
			{
				victim.playerData.stocks--;
			}
		}

		// Only the first death of a burst picks the server; a victim out of stocks in stock mode
		// is skipped, so a later victim may serve.
		if (playerIdToServe == World.NO_PLAYER_INDEX)
		{
			if (victim.playerData.stocks > 0 || GameSettings.current.usePoints)
			{
				playerIdToServe = victim.playerIndex;
			}
		}
	}

	public override void PlayerLeft(bool disconnect)
	{
		if (PlayerHandler.SingleTeamLeftWithStocks())
		{
			this.GameDone(disconnect);
			return;
		}

		if (PlayerHandler.SingleTeamLeftAlive(false))
		{
			this.NextBurst();
		}
	}

	
	protected int CompareGetScoreHighToLow(Player p1, Player p2)
	{
		// Negating CompareTo sorts high to low; CompareTo only returns -1, 0 or 1, so negation
		// cannot overflow.
		return -GetScore(p1).CompareTo(GetScore(p2));
	}

	protected virtual int GetScore(Player player)
	{
		if (player.playerEntity == null)
		{
			// A missing entity gets the lowest possible score, so it sorts last and ties only with
			// other missing entities.
			return int.MinValue;
		}

		PlayerData playerData = player.playerEntity.playerData;

		if (GameSettings.current.usePoints)
		{
			// Points dominate and deaths only break ties: 3 points and 2 deaths give 2998, above 2
			// points and 0 deaths at 2000.
			return 1000 * playerData.points - playerData.deaths;
		}
		else
		{
			int stocks = playerData.stocks;
			if (player.disconnected)
			{
				// A disconnected player counts as out of stocks, so only their kills remain: 5
				// kills give 5.
				stocks = 0;
			}
			return 1000 * stocks + playerData.kills;
		}
	}

	//-- Overriding Functions

	public override void GetWinners(out List<Player> winners, out List<Player> losers, out bool tied)
	{
		winners = new List<Player>(4);
		losers = new List<Player>(4);
			
		List<Player> sortedPlayers = new List<Player>(4);

		Player.ForAllJoinedMatch((Player player) => {
			sortedPlayers.Add(player);
		});

		sortedPlayers.Sort(CompareGetScoreHighToLow);

		// Index 0 assumes at least one joined player.
		int highestScore = GetScore(sortedPlayers[0]);

		foreach (Player p in sortedPlayers)
		{
			if (GetScore(p) == highestScore)
			{
				winners.Add(p);
			}
			else
			{
				losers.Add(p);
			}
		}

		// Every player equal to the top score is a winner, so two players on 2005 are both winners
		// and tied is true.
		tied = winners.Count > 1;
	}

	public override string GetWinnerName(Player p)
	{
		return Assets.GetCharacterName(p.character);
	}

	public override bool ShouldSpawnPlayer(int stocks)
	{
		if (GameSettings.current.usePoints)
		{
			return true;
		}
		return stocks > 0;
	}

	public override void GetHitsOuts(Player player, out int hits, out int outs)
	{
		hits = player.playerEntity.playerData.kills;
		outs = player.playerEntity.playerData.deaths;
	}

	public override void GetHudInfo(PlayerEntity playerEntity, out int hudStocks, out int hudPoints)
	{
		hudStocks = playerEntity.playerData.stocks;
		hudPoints = playerEntity.playerData.points;
	}
}
