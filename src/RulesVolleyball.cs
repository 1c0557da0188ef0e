/*
 * Scores team matches volleyball-style. Each goal gives the scorer a personal point when on the
 * scoring team and a team point to every member of that team. It then either ends the game or
 * starts the next burst. Player deaths change nothing, and rankings use personal points.
 */
using System;
using UnityEngine;

public class RulesVolleyball : RulesTeam
{
    static Action<PlayerEntity> rq;
    public RulesVolleyball()
    {
    }
    /// <summary>
    /// False for every ball-team and player-team pairing.
    /// </summary>
    protected override bool _CanHit(Team ballTeam, Team playerTeam)
    {
        return false;
    }
    protected override void _PlayerDied(PlayerEntity victim, PlayerEntity killer, ref int playerIdToServe)
    { }

    protected override void _BallHitGoal(Team goalByTeam, PlayerEntity p)
    {
        if (p.GetTeam() == goalByTeam)
        {
            p.playerData.points += 1;
        }
        Player.ForAllInTeam(goalByTeam, teamMember => { teamMember.playerData.teamPoints += 1; });

        if (World.instance.playerHandler.GetPlayerOfTeam(goalByTeam) != null)
        {
            // Example: with points 5, a team at 4 that scores reaches 5, so GameDone runs unless
            // pointsInfinite is set.
            if (World.instance.playerHandler.GetPlayerOfTeam(goalByTeam).playerData.teamPoints >= GameSettings.current.points || p.playerData.teamPoints >= GameSettings.current.points)
            {
                if (!GameSettings.current.pointsInfinite)
                {
                    GameDone();
                }
                else
                {
                    NextBurst();
                }
            }
            else
            {
                NextBurst();
            }
        }
        else
        {
            NextBurst();
        }
    }

    public override bool ShouldSpawnPlayer(int stocks)
    {
        return true;
    }
    protected override int GetScore(Player player)
    {
        // Players without an entity get the lowest possible int.
        if (player.playerEntity == null) return int.MinValue;
        return player.playerEntity.playerData.points;
    }
    public override void GetHitsOuts(Player player, out int hits, out int outs)
    {
        hits = player.playerEntity.playerData.points;
        outs = -1;
    }
}
