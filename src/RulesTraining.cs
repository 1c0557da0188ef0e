/*
 * Rules with no outcome: a death only starts the next burst and leaves stats untouched, and
 * PlayerLeft does nothing. Score and burst display are off, every player may spawn, and GetWinners
 * returns null lists with tied set to true.
 */
using System.Collections.Generic;

public class RulesTraining : Rules
{
	public RulesTraining()
	{
	}

	//-- Virtual Functions
	protected override bool _CanHit(Team ballTeam, Team playerTeam)
	{
		return !(ballTeam == playerTeam);
	}

	protected override void _PlayerDied(PlayerEntity victim, PlayerEntity killer, ref int playerIdToServe)
	{
		this.NextBurst();
	}

	public override void PlayerLeft(bool disconnect)
	{
	}

	//-- Overriding Functions
	public override void GetWinners(out List<Player> winners, out List<Player> losers, out bool tied)
	{
		//No winner in training
		winners = null;
		losers = null;
		tied = true;
	}

	public override string GetWinnerName(Player p)
	{
		//No winner in training
		return string.Empty;
	}

	public override bool ShouldShowScore()
	{
		return false;
	}

	public override bool ShouldShowBurst()
	{
		return false;
	}

	public override bool ShouldSpawnPlayer(int stocks)
	{
		return true;
	}

	public override void GetHitsOuts(Player player, out int hits, out int outs)
	{
		hits = -1;
		outs = -1;
	}

	public override void GetHudInfo(PlayerEntity playerEntity, out int hudStocks, out int hudPoints)
	{
		//No points in training
		hudStocks = hudPoints = 0;
	}
}
