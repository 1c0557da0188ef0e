/*
 * Drives a CPU player through a powerup match, one think at a time. PowerupBehavoir refreshes the
 * nearest hostile player, the positions and the floor height, and keeps any unfinished swing
 * going. It then switches on the active powerup to space out, chase the ball, steer a shock shot
 * or fall into timed random swings. Movement works through fields shared with the base class: a
 * call sets targetPosition, and the next check reads movementDone.
 */
using System;
using UnityEngine;

public class PowerupAI : CombatAI
{
    #region Powerup Behaviour

    public void PowerupBehavoir()
    {
        // The opponent is the hostile player nearest the ball, not the one nearest this body.
        opponent = PlayerHandler.instance.GetClosestHostilePlayer(ball.GetPosition(), team);
        Powerup powerup = powerupHandler.GetMatchPowerup();
        bool theyHaveBall = ball.GetTeam() != team;
        // True when this body made the last hit, whoever is near the ball now.
        bool haveBall = ball.ballData.lastHitterIndex == body.playerIndex;
        Vector2f myPos = body.GetPosition();
        // This is the height at which the body's move box rests on the floor: the stage bottom
        // plus half the box height.
        standOnGroundPos = world.stageMin.y + body.moveBox.bounds.extents.y;
        Vector2f ballPos = ball.GetPosition();
        // Both positions are replaced only when an opponent exists and the ball is in play;
        // otherwise Spacing receives the off-screen point.
        Vector2f opponentPos = World.OFF_SCREEN_POSITION;
        opponentPosForHitstun = World.OFF_SCREEN_POSITION;

        if (opponent != null)
        {
            if (ball.IsActivelyInMatch())
            {
                opponentPosForHitstun = opponent.GetPosition();
                opponentPos = opponentPosForHitstun;
            }
        }

        HitPauseState hitPauseState = body.playerData.hitPauseState;
        bool powrupStarting = powerupHandler.InStartPhase();
        bool getBallImmediately = powrupStarting && haveBall;

        Ability ability = body.GetCurrentAbility();
        // A swing that has not connected yet keeps being updated before the powerup case adds its
        // own inputs.
        if (ability != null && ability.isSwingingTypeAbility && !body.playerData.hitSomething)
        {
            UpdateSwing();
        }

        switch (powerup)
        {
            case Powerup.HEAL:
                if (haveBall)
                {
                    Spacing(opponentPos, myPos);
                }
                else
                {
                    distanceTreshold = hitboxOffset;
                    // While approaching, the vertical tolerance spans the whole stage height. It
                    // drops to 0.1 only once the floor position is reached and MoveToHitBall takes
                    // over.
                    distanceTresholdY = world.stageSize.y;
                    if (UnityEngine.Random.value > 0.97f)
                    {
                        Jump();
                    }
                    targetPosition = ballPos;
                    targetPosition.y = standOnGroundPos;
                    MoveToPosition(targetPosition);
                    if (movementDone)
                    {
                        distanceTresholdY = 0.1f;
                        MoveToHitBall(Side.NONE);
                        AnySwingIfBallIsHere();
                    }

                }
                break;
            case Powerup.INVISIBLE:
            case Powerup.RANDOM_ANGLE:
            case Powerup.SUPER_RANDOM_ANGLE:
            case Powerup.PHANTOM:
                if (aiState != AIState.PANIC)
                {
                    SetAIState(AIState.PANIC);
                }
                MoveToPosition(targetPosition);
                if (movementDone)
                {
                    SetAIState(AIState.PANIC);
                }
                // During the start phase, random swings happen only if this body already hit last.
                if (!powerupHandler.InStartPhase() || getBallImmediately)
                {
                    randomSwingTimer += thinkInterval;
                    // The timer grows by one think interval per call. With an interval of 0.25 and
                    // a panic interval of 0.6, it passes on the third think (0.75), resets and
                    // rolls panicSwingChance.
                    if (randomSwingTimer > panicSwingInterval)
                    {
                        randomSwingTimer = 0;
                        CheckCompleteRandomSwing(panicSwingChance);
                    }
                }
                break;
            case Powerup.SHOCK:
                if (powrupStarting)
                {
                    if (getBallImmediately)
                    {
                        AnySwingIfBallIsHere();
                    }
                    else
                    {
                        Spacing(ballPos, myPos);
                    }
                }
                else if (haveBall)
                {
                    // After hitting last, this pushes the shocked ball toward the enemy hurtbox
                    // one axis at a time. For example, a hurtbox spanning x 2 to 3 with the ball
                    // at x 1 gives RIGHT.
                    if (opponent != null && opponent.GetCurrentlyActiveHurtbox() != null)
                    {
                        Boundsf enemyHurtbox = opponent.GetCurrentlyActiveHurtbox().bounds;

                        if (enemyHurtbox.min.x > ballPos.x)
                        {
                            SetInput(InputAction.RIGHT, 100);
                        }
                        if (enemyHurtbox.max.x < ballPos.x)
                        {
                            SetInput(InputAction.LEFT, 100);
                        }
                        if (enemyHurtbox.min.y > ballPos.y)
                        {
                            SetInput(InputAction.UP, 100);
                        }
                        if (enemyHurtbox.max.y < ballPos.y)
                        {
                            SetInput(InputAction.DOWN, 100);
                        }
                    }
                }
                else
                {
                    Spacing(ballPos, myPos);
                }
                break;
            case Powerup.ULTRA_SHOT:
            case Powerup.MULTIBALL:
            case Powerup.WARP:
            case Powerup.SUPER_WARP:
                if (aiState != AIState.PANIC)
                {
                    SetAIState(AIState.PANIC);
                }
                MoveToPosition(targetPosition);
                if (movementDone)
                {
                    SetAIState(AIState.PANIC);
                }
                // Unlike the group above, these swings are not held back during the start phase.
                // On thinks when the timer has not elapsed, a predicted hit is still taken.
                randomSwingTimer += thinkInterval;

                if (randomSwingTimer > panicSwingInterval)
                {
                    randomSwingTimer = 0;
                    CheckCompleteRandomSwing(panicSwingChance);
                }
                else
                {
                    AnySwingIfBallIsHere();
                }
                break;
        }

    }


    /// <summary>
    /// Both sides are checked. A ball to the right of the body gets the right swing checked first.
    /// </summary>
    public void AnySwingIfBallIsHere()
    {
        Vector2f ballPos = ball.GetPosition();
        bool closerToLeft = ballPos.x > body.GetPosition().x;

        if (closerToLeft)
        {
            AnySwingCheckRight();
            AnySwingCheckLeft();
        }
        else
        {
            AnySwingCheckLeft();
            AnySwingCheckRight();
        }
    }

    private void AnySwingCheckRight()
    {
        // The frames until impact are passed on so that ActivateSwing can time the swing.
        ImpactPrediction prediction = BallPrediction.Get(AgainstBoxType.HIT_RIGHT_SWING, body);
        if (prediction.IsInPredictionRange(11))
        {
            ActivateSwing(InputAction.RIGHT, prediction.numFramesUntilImpact);
        }
    }

    private void AnySwingCheckLeft()
    {
        ImpactPrediction prediction = BallPrediction.Get(AgainstBoxType.HIT_LEFT_SWING, body);
        if (prediction.IsInPredictionRange(11))
        {
            ActivateSwing(InputAction.LEFT, prediction.numFramesUntilImpact);
        }
    }
    #endregion  
}
