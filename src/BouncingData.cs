/*
 * Carries the wall-bounce, pong-aim and hit-timing state of bouncing entities, layered on
 * HitableData. Load copies every field of another BouncingData, including canHitPlayer from a base
 * class, and then calls base.Load. Pack writes ballState on every call, writes the other fields
 * only when extensive is true, and then hands off to base.Pack. The order of the AddX calls sets
 * the order of the values in the packed state.
 */
using System;
using UnityEngine;

[Serializable]
public class BouncingData : HitableData {
    public bool specialHitVertWall;
    public bool specialHitHoriWall;
    public BallState ballState;
    public bool fromDownBunt;
    public bool fromSpecial;
    public Side wallGrindSide;
    public Side lastWall;
    public bool hitHorizontalWall;
    public int showDirection;
    public Vector2f ballScale;
    public int pongTurnSide;
    public Side pongAim;
    [NonSerialized]
    public floatf turnSpeed;
    public floatf specialTimeSinceHit;
    public floatf timeSinceHit;
    public BouncingData(int maxVisuals)
        : base(maxVisuals)
    {
        // Every bouncing entity starts out of the game; a subclass such as GetHitBallEntity moves
        // it to another state after construction.
        ballState = BallState.NOT_INGAME;
        hitHorizontalWall = false;
        // Side.NONE marks that no wall, grind side or pong aim has been recorded yet.
        wallGrindSide = lastWall = pongAim = Side.NONE;
        pongTurnSide = showDirection = 0;
        turnSpeed = specialTimeSinceHit = timeSinceHit = 0;
        fromDownBunt = fromSpecial = canHitPlayer = false;
        specialHitVertWall = specialHitHoriWall;
    }

    public override void Load(EntityData load) {
        BouncingData bD = (BouncingData)load;
        // canHitPlayer is declared higher in the hierarchy but is copied here along with this
        // class's own fields.
        canHitPlayer = bD.canHitPlayer;
        specialHitVertWall = bD.specialHitVertWall;
        specialHitHoriWall = bD.specialHitHoriWall;
        ballState = bD.ballState;
        fromSpecial = bD.fromSpecial;
        fromDownBunt = bD.fromDownBunt;
        wallGrindSide = bD.wallGrindSide;
        lastWall = bD.lastWall;
        specialTimeSinceHit = bD.specialTimeSinceHit;
        timeSinceHit = bD.timeSinceHit;
        hitHorizontalWall = bD.hitHorizontalWall;
        showDirection = bD.showDirection;
        ballScale = bD.ballScale;
        pongTurnSide = bD.pongTurnSide;
        pongAim = bD.pongAim;
        turnSpeed = bD.turnSpeed;
        base.Load(load);
    }
    public override void Pack(SendableState p, bool extensive) {
        // ballState is packed before the extensive check, so even a light pack carries the ball's
        // state.
        p.AddInt((int)ballState, "Bouncable.ballState");
        if (extensive) {
            p.AddBool(canHitPlayer, "Bouncable.canHitPlayer");
            p.AddBool(specialHitVertWall, "Bouncable.specialHitVertWall");
            p.AddBool(specialHitHoriWall, "Bouncable.specialHitHoriWall");
            p.AddBool(fromSpecial, "Bouncable.fromSpecial");
            p.AddBool(fromDownBunt, "Bouncable.fromDownBunt");
            p.AddInt((int)wallGrindSide, "Bouncable.wallGrindSide");
            p.AddInt((int)lastWall, "Bouncable.lastWall");
            p.AddBool(hitHorizontalWall, "Bouncable.hitHorizontalWall");
            // These two timers are declared in this class but are packed under the "Hitable." key
            // prefix.
            p.AddFloatf(specialTimeSinceHit, "Hitable.specialTimeSinceHit");
            p.AddFloatf(timeSinceHit, "Hitable.timeSinceHit");
            p.AddInt(showDirection, "Bouncable.showDirection");
            p.AddInt(pongTurnSide, "Bouncable.pongTurnSide");
            p.AddInt((int)pongAim, "Bouncable.pongAim");
            p.AddFloatf(turnSpeed, "Bouncable.turnSpeed");
        }
        base.Pack(p, extensive);
    }
}
