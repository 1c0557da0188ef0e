/// <summary>
/// Extends the randomly timed special with steering during kickflip hits and its own collision
/// order. UpdateHitpause needs opponent, ball and a nonzero opponentPosForHitstun. CheckCollision
/// handles the grab and parry states first, then defensive hits, then a jump into a predicted
/// kickflip contact, then offensive hits, and stops at the first that acts.
/// </summary>
public class RobotAI : PlayerAI
{

    public RobotAI(PlayerEntity _body, int _aiLevel) : base(_body, _aiLevel)
    {
        jumpRange = (floatf)40 / (floatf)10;
    }

    public override void ActivateSwing(int inputAction, int framesTillImpact = 100)
    {
        base.ActivateSwing(inputAction, framesTillImpact);
        activateSpecial = CanSpecial();
        inHitStun = false;
        activateSpecialAtTime = (floatf)0;
    }

    public override void UpdateHitpause()
    {
        // If any of this is missing, everything is skipped, including the base update and the
        // special.
        if (opponent == null || ball == null || opponentPosForHitstun == Vector2f.zero)
        {
            return;
        }
        string state = body.playerData.abilityState;
        // During kickflip hits with direct aiming, steering replaces the base hit-pause update.
        if (canAimDirectly && (state == "ROBOT_KICKFLIP_HIT" || state == "ROBOT_KICKFLIP_SMASH_HIT"))
        {
            Vector2f opponentPos = opponent.GetPosition();
            // Picks the direction of the opponent relative to the ball, and an equal x picks LEFT.
            if (opponentPos.x > ball.GetPosition().x)
            {
                SetInput(InputAction.RIGHT, 100, false);
            }
            else
            {
                SetInput(InputAction.LEFT, 100, false);
            }
        }
        else
        {
            base.UpdateHitpause();
        }
        if (body.playerData.hitPauseState == 0 && body.HasFullEnergy() && activateSpecial)
        {
            if (!inHitStun)
            {
                inHitStun = true;
                activateSpecialAtTime = (floatf)UnityEngine.Random.value * body.RemainingHitstunTime();
            }
            if (body.RemainingHitstunTime() < activateSpecialAtTime)
            {
                Swing();
            }
        }
    }

    public override void GetUpAboveJumpRange()
    {
        Jump();
        if (!body.OnGround() && body.IsInApex(body.playerData.velocity.y))
        {
            SetInput(InputAction.JUMP, 100);
        }
    }

    public override void CheckCollision()
    {
        if (!ball.IsActivelyInMatch())
        {
            return;
        }

        // In panic, fast balls and balls from a special are left alone.
        if (aiState == AIState.PANIC)
        {
            if (ball.GetPixelFlySpeed(true) > stopHittingDuringPanicSpeed || ball.ballData.fromSpecial)
            {
                return;
            }
        }

        if (aiState == AIState.COUNTER_GRAB_BALL)
        {
            CheckParryGrab();
            return;
        }

        if (aiState == AIState.HIT_HOSTILE_PARRY)
        {
            CheckHostileParryHit();
            return;
        }

        // Defensive hits are skipped only in panic, and a true result means it acted.
        if (aiState != AIState.PANIC)
        {
            if (CheckCollisionDefensive())
            {
                return;
            }
        }

        // A kickflip is considered only while rising or when more than 0.5 above stageMin.y.
        if (body.playerData.velocity.y > (floatf)0 || body.GetPosition().y > world.stageMin.y + (floatf)0.5m)
        {
            if (body.HasFullEnergy() && specialChance > 0f && ball.GetPixelFlySpeed(true) < panicOnSpeed)
            {
                if (BallPrediction.Get(AgainstBoxType.HIT_KICKFLIP, body).IsInPredictionRange(11))
                {
                    // A grounded body also gets DOWN before JUMP, and offensiveSwingTimer is then
                    // set to 0.5.
                    if (body.OnGround())
                    {
                        SetInput(InputAction.DOWN, 100);
                    }
                    SetInput(InputAction.JUMP, 100);
                    offensiveSwingTimer = (floatf)5 / 10;
                    return;
                }
            }
        }

        // Offensive hits are skipped while BallServeDanger reports true.
        if (!BallServeDanger())
        {
            if (CheckCollisionOffensive())
            {
                return;
            }
        }

    }

}
