using UnityEngine;

public class RulesStrikers : RulesTeam
{
	public RulesStrikers() : base()
	{
	}

	protected override bool _CanHit(Team ballTeam, Team playerTeam)
	{
		// Players are never hit in this mode; points come only from goals.
		return false;
	}

	/// <summary>
	/// Deaths change nothing here, so neither stocks nor the server are affected.
	/// </summary>
	protected override void _PlayerDied(PlayerEntity victim, PlayerEntity killer, ref int playerIdToServe)
	{
		
	}

	protected override void _BallHitGoal(Team goalByTeam, PlayerEntity p)
	{
		// The scorer gets a personal point only when the scorer is on the scoring team.
		if (p.GetTeam() == goalByTeam)
		{
			p.playerData.points++;
		}

		int goalTeamPoints = 0;
		Player.ForAllInTeam(goalByTeam, (PlayerEntity teamMember) => {
			teamMember.playerData.teamPoints++;
			goalTeamPoints = teamMember.playerData.teamPoints;
		});

		World.instance.goalAnim[(int)goalByTeam].PlayCustom("hitGoal", WrapMode.Once);

		// Reads goalByTeam's teamPoints as taken in the team loop above, so an own goal is
		// checked against the credited team's total.
		if (goalTeamPoints >= GameSettings.current.points && !GameSettings.current.pointsInfinite)
		{
			// End match
			this.GameDone();
		}
		else
		{
			// Start next burst
			this.NextBurst();
		}
	}


	public override bool ShouldSpawnPlayer(int stocks)
	{
		return true;
	}

	protected override int GetScore(Player player)
	{
		if (player.playerEntity == null)
		{
			return int.MinValue;
		}

		return player.playerEntity.playerData.points;
	}

	public override void GetHitsOuts(Player player, out int hits, out int outs)
	{
		hits = player.playerEntity.playerData.points;
		// -1 marks outs as not used in this mode.
		outs = -1;
	}
}
