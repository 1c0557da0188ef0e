/*
 * Team rules: a kill in points mode adds a point to every member of the killer's team, so each
 * member's teamPoints holds the team total, and that total is checked against the target. The next
 * server is chosen only when the victim was the last active member of its team. A teammate with
 * stocks is preferred over the victim. GetWinners totals each team's score and marks every player
 * of each team tied for the top score as a winner.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RulesTeam : RulesFFA
{
	private class TeamInfo
	{
		public int teamScore;
		public List<Player> players;

		public TeamInfo(Team _team)
		{
			this.players = new List<Player>();
			this.teamScore = 0;
		}
	}

	public RulesTeam() : base()
	{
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

				Player.ForAllInTeam(killer.playerData.team, (PlayerEntity teamMember) => {
					teamMember.playerData.teamPoints++;
				});

				ShowPointGained(killer.playerIndex);

				// The killer's teamPoints equals the team total because the loop above raised it
				// on every member.
				if (killer.playerData.teamPoints >= GameSettings.current.points && !GameSettings.current.pointsInfinite)
				{
					// End match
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

		if (playerIdToServe == World.NO_PLAYER_INDEX)
		{
			// If all players in a team is out, play next burst
			bool wasLast = true;
			Player.ForAllInTeam(victim.player.team, (PlayerEntity playerEntity) => {
				if (playerEntity.IsActivelyInMatch() && playerEntity != victim)
				{
					wasLast = false;
				}
			});

			// Inside the loop, the last teammate visited with stocks (or any teammate in points
			// mode) wins; otherwise the victim serves if it still can. If neither can, no server
			// is set.
			if (wasLast)
			{
				int nrMe = -1;
				int nrOther = -1;

				Player.ForAllInTeam(victim.player.team, (PlayerEntity playerEntity) => {
					if (playerEntity == victim)
					{
						if (victim.playerData.stocks > 0 || GameSettings.current.usePoints)
						{
							nrMe = victim.playerIndex;
						}
					}
					else if (playerEntity.playerData.stocks > 0 || GameSettings.current.usePoints)
					{
						nrOther = playerEntity.playerIndex;
					}
				});

				if (nrOther != -1)
				{
					playerIdToServe = nrOther;
				}
				else if (nrMe != -1)
				{
					playerIdToServe = nrMe;
				}
			}
		}
	}

	//-- Virtual Functions

	public override void GetWinners(out List<Player> winners, out List<Player> losers, out bool tied)
	{
		Dictionary<Team, TeamInfo> dictTeams = new Dictionary<Team, TeamInfo>();

		Player.ForAllJoinedMatch((Player player) => {
			TeamInfo teamInfo;
			PlayerData playerData = player.playerEntity.playerData;
			if (!dictTeams.TryGetValue(player.team, out teamInfo))
			{
				teamInfo = new TeamInfo(player.team);
				dictTeams.Add(player.team, teamInfo);
				// teamPoints is shared by all members, so it is read once from the first member
				// seen: 4 team points give 4000.
				if (GameSettings.current.usePoints)
				{
					teamInfo.teamScore = playerData.teamPoints * 1000;
				}
			}

			teamInfo.players.Add(player);
			if (GameSettings.current.usePoints)
			{
				// Each member's deaths are then subtracted, so deaths of 1 and 2 leave 3997; in
				// stock mode the members' GetScore values are summed instead.
				teamInfo.teamScore -= playerData.deaths;
			}
			else
			{
				teamInfo.teamScore += GetScore(player);
			}
		});

		List<Team> sortedTeams = new List<Team>(dictTeams.Keys);

		sortedTeams.Sort( (Team x, Team y) => {
			return -dictTeams[x].teamScore.CompareTo(dictTeams[y].teamScore);
		});

		foreach (TeamInfo teamInfo in dictTeams.Values)
		{
			// Sorting each team's players keeps winners and losers listed team by team, best
			// player first.
			teamInfo.players.Sort(CompareGetScoreHighToLow);
		}
		
		winners = new List<Player>(4);
		losers	= new List<Player>(4);

		int highestScore = dictTeams[sortedTeams[0]].teamScore;
		int nrOfTies = 0;

		foreach (Team t in sortedTeams)
		{
			TeamInfo teamInfo = dictTeams[t];
			bool tie = teamInfo.teamScore == highestScore;

			if (tie)
			{
				nrOfTies++;
			}

			foreach (Player p in teamInfo.players)
			{
				if (tie)
				{
					winners.Add(p);
				}
				else
				{
					losers.Add(p);
				}
			}
		}
		// Ties count teams, not players, so one winning team of three players is not tied.
		tied = nrOfTies > 1;
	}

	public override string GetWinnerName(Player p)
	{
		return Assets.GetTeamName(p.team);
	}

	public override void GetHudInfo(PlayerEntity playerEntity, out int hudStocks, out int hudPoints)
	{
		hudStocks = playerEntity.playerData.stocks;
		// The HUD shows the team total rather than personal points.
		hudPoints = playerEntity.playerData.teamPoints;
	}
}
