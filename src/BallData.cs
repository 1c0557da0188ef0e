/*
 * Holds the per-ball state layered on the bouncing data, and copies or packs it together with the
 * base. Load copies this class's fields from another instance and then calls base.Load. Pack
 * writes its own fields only when extensive is true, and in every case then calls base.Pack, so
 * the base values follow in the same SendableState.
 */
using System;
using UnityEngine;

[Serializable]
public class BallData : BouncingData {
    public int cuffBallOwner;

    [NonSerialized]
    public floatf gravityBallSpeed;
    public int combo;
    public int[] volleyballCombos;
    [NonSerialized]
    public floatf glowRotation;
    [NonSerialized]
    public floatf stateTimer;
    public floatf ballAngle;

    public BallData(int maxVisuals)
        : base(maxVisuals) {
        glowRotation = stateTimer = gravityBallSpeed = 0;
        // A value of -1 means no cuff owner; IsActiveCuffedBall in GetHitBallEntity treats any
        // other value as an active cuffed ball.
        cuffBallOwner = -1;
        specialHitVertWall = specialHitHoriWall = false;
        combo = 0;

        // Load and Pack both index exactly four entries, so every instance involved must have at
        // least four slots.
        volleyballCombos = new int[4];
    }
    public override void Load(EntityData load) {
        // The argument must be a BallData or a subclass; any other EntityData throws
        // InvalidCastException here.
        BallData bD = (BallData)load;
        combo = bD.combo;
        cuffBallOwner = bD.cuffBallOwner;
        gravityBallSpeed = bD.gravityBallSpeed;
        glowRotation = bD.glowRotation;
        stateTimer = bD.stateTimer;
        ballAngle = bD.ballAngle;
        for (int i = 0; i < 4; i++) {
            volleyballCombos[i] = bD.volleyballCombos[i];
        }
        base.Load(load);
    }
    public override void Pack(SendableState p, bool extensive) {
        if (extensive) {
            p.AddInt(combo, "Ball.combo");
            p.AddInt(cuffBallOwner, "Ball.bubbleBallOwner");
            p.AddFloatf(gravityBallSpeed, "Ball.gravityBallSpeed");
            p.AddFloatf(glowRotation, "Ball.glowRotation");
            p.AddFloatf(stateTimer, "Ball.stateTimer");
            for (int i = 0; i < 4; i++) {
                p.AddInt(volleyballCombos[i], "Ball.volleyballCombos" + i);
            }
        }
        base.Pack(p, extensive);
    }
}
