/*
 * Plays volleyball as a CPU player on top of the powerup AI. Each think, VolleyBallBehavior first
 * checks the ball: when it is out of play, the player walks back to spawn. Otherwise it measures
 * the ball against the net and the stage center at x 0, and rerolls a mood on a timer. It then
 * decides whether this player takes the ball, given its role and team mates, and continues a
 * swing, parries, chases and hits, or retreats. VolleyballHitpause picks directional input during
 * hitpause.
 */
using System;
using UnityEngine;


public class VolleyballAI : PowerupAI
{
    /*
    Configs affecting play
    */
    public AgainstBoxType myGoal;
    /// <summary>
    /// A front player takes balls near the net; a back player takes balls away from it.
    /// </summary>
    public bool frontVolleyPlayer = true;
    /// <summary>
    /// This is rerolled on every normal mood change. While it is true, balls on the other half are
    /// left alone.
    /// </summary>
    public bool layBackVolley = true;
    public float playVolleyLaidBackChance;
    public float unresponsiveChance;
    public floatf unresponsiveDuration;
    /// <summary>
    /// This is how long a normal mood lasts before the next roll, counted down by thinkInterval.
    /// </summary>
    private floatf volleyMoodChangeTime = (floatf)1.8m;
    /// <summary>
    /// While this is set, shouldPlayBall is forced false, so the player only retreats to spawn.
    /// </summary>
    private bool unresponsive;




    public void VolleyBallBehavior()
    {
        if (!ball.IsActivelyInMatch())
        {
            VolleyballReturnToPosition();
            return;
        }
        Vector2f ballPos = ball.GetPosition();
        opponent = PlayerHandler.instance.GetClosestHostilePlayer(ball.GetPosition(), team);
        opponentPosForHitstun = opponent.GetPosition();
        float stageCenterX = 0f;
        // Both height tests use the top of the net, with a margin of 0.25 for the ball and 0.15
        // for this body.
        bool ballLow = ballPos.y < world.volleybalNetBox.max.y + 0.25f;
        bool amLow = body.GetPosition().y < world.volleybalNetBox.max.y + 0.15f;
        // For the red team, the home side is LEFT and facing RIGHT points at the net; for blue it is
        // the reverse.
        Side rightSide = team == Team.RED ? Side.LEFT : Side.RIGHT;
        Side leftSide = team == Team.RED ? Side.RIGHT : Side.LEFT;

        bool ballOnMyHalf = (rightSide == Side.LEFT) ? ballPos.x < stageCenterX : ballPos.x > stageCenterX;
        // This is measured from the ball. For blue, it is true when the ball lies more than stage
        // width / 3.5 right of center. Red replaces it with width / 3.3 to the left, so a width of
        // 14 gives x above 4, or x below about -4.24.
        bool imTooCloseToNet = ballPos.x > stageCenterX + (world.stageSize.x / 3.5f);
        bool ballIsHardToReachDueToLowness = ballLow && floatf.Abs(ballPos.x - stageCenterX) < 0.2f;

        if (rightSide == Side.LEFT)
        {
            imTooCloseToNet = ballPos.x < stageCenterX - (world.stageSize.x / 3.3f);
        }

        PlayerEntity fellowPlayer = PlayerHandler.instance.GetClosestFriendlyPlayer(ballPos, body.GetTeam());
        // These are the touches this player has left; after one touch, comboLeft is 2.
        int comboLeft = 3 - ball.ballData.volleyballCombos[body.playerIndex];

        aiStateTimer -= thinkInterval;
        // When the timer expires, one roll chooses between two moods. One is an unresponsive spell
        // lasting unresponsiveDuration. The other is a normal mood that rerolls layBackVolley and
        // lasts volleyMoodChangeTime.
        if (aiStateTimer <= 0)
        {
            if (UnityEngine.Random.value < unresponsiveChance)
            {
                unresponsive = true;
                aiStateTimer = unresponsiveDuration;
            }
            else
            {
                layBackVolley = UnityEngine.Random.value < playVolleyLaidBackChance;
                unresponsive = false;
                aiStateTimer = volleyMoodChangeTime;
            }
        }

        // The ball counts as near the net within a quarter of the stage width from center, so a
        // width of 14 means |x| below 3.5.
        bool ballNearNet = floatf.Abs(ballPos.x) < world.stageSize.x * 0.25f;
        bool shouldPlayBall = (frontVolleyPlayer && ballNearNet) || (!frontVolleyPlayer && !ballNearNet);

        // A player without team mates always plays. Otherwise, a player outside its role still
        // takes a ball on its half if it is the closest friendly player and the next closest team
        // mate is over 2.5 from the ball.
        if (PlayerHandler.instance.HasTeamMates(body) == false)
            shouldPlayBall = true;
        else if (ballOnMyHalf && !shouldPlayBall && fellowPlayer == body)
        {
            PlayerEntity opFellowPlayer = PlayerHandler.instance.GetClosestFriendlyPlayerAsideFrom(ballPos, body.GetTeam(), body);
            Vector2f diff = opFellowPlayer.GetPosition() - ballPos;
            if (diff.magnitude > 2.5f)
                shouldPlayBall = true;
        }
        // This binds as (ball away and laid back) or unresponsive, and it overrides the role
        // checks above.
        if (!ballOnMyHalf && layBackVolley || unresponsive)
        {
            shouldPlayBall = false;
        }
        // -- Logic
        Ability currentAbility = body.GetCurrentAbility();
        // -- <Swinging CurrentAbility>
        if (currentAbility != null && currentAbility.isSwingingTypeAbility && !body.playerData.hitSomething)
        {
            UpdateSwing();
        }

        else if (body.IsInHitpause())
        {
            // A parry bunt needs all of these: a high ball near the net, the body facing the net
            // in swing pause, a special not wanted or energy not full, a shortened ball allowed,
            // and the hitstun timing window.
            if (ballNearNet && !ballLow && body.playerData.heading == leftSide && doParry && body.playerData.hitPauseState == HitPauseState.SWING_PAUSE)
            {
                if (!activateSpecial || !body.HasFullEnergy())
                {
                    if (!ball.ballData.fromShortendHitstun || parryOnShortenedBall)
                    {
                        if (body.RemainingHitstunTime() < parryStartAtRemainingTime && body.abilityData.hitstunTimer < parryHoldLength)
                        {
                            Bunt();
                        }
                    }
                }
            }
        }
        // -- </Swinging CurrentAbility>
        else
        {
            // -- <Movement logic> 
            reSwingTimer -= thinkInterval;
            if (reSwingTimer <= 0)
            {
                reSwingTimer = 0f;
            }
            if (shouldPlayBall)  // I should get the ball
            {
                // On the ground, the body first turns to the ball and does nothing else that
                // think.
                if (body.OnGround() && !IsTurnedToBall())
                {
                    TurnToBall();
                }
                else
                {
                    if (ballOnMyHalf)
                    {
                        // A random swing on the home half ends the think before any movement.
                        randomSwingTimer += thinkInterval;
                        if (randomSwingTimer > randomSwingInterval && UnityEngine.Random.value < randomSwingChance)
                        {
                            randomSwingTimer = 0;
                            Swing();
                            return;
                        }
                    }
                    MoveToHitBall(rightSide);
                    if (movementDone)
                    {
                        TurnToBall();
                    }


                    // -- <Hitting Shit> 
                    if (reSwingTimer <= 0 && CheckVolleyballSwing(leftSide) && ball.RemainingHitstunTime() < 0.5f)
                    {
                        // The cooldown starts before the miss rolls, so a deliberate miss still
                        // waits reSwingTime before trying again.
                        reSwingTimer = reSwingTime;

                        // Each flag on the ball gets its own miss roll, so a ball with several
                        // flags is missed more often.
                        if (ball.ballData.fromDownBunt)
                        {
                            if (UnityEngine.Random.value < chanceToMissDownBuntedBall)
                            {
                                return;
                            }
                        }
                        if (ball.ballData.fromSpecial)
                        {
                            if (UnityEngine.Random.value < chanceToMissSpecialBall)
                            {
                                return;
                            }
                        }
                        if (ball.ballData.fromShortendHitstun)
                        {
                            if (UnityEngine.Random.value < chanceToMissShortHitstunBall)
                            {
                                return;
                            }
                        }

                        if (ball.ballData.ballState == BallState.PITCHEDBALL)
                        {
                            if (UnityEngine.Random.value < chanceToMissPitchedBall)
                            {
                                return;
                            }
                        }
                        ClearInputExceptJump();
                        // A player who is not low may grab instead of swinging while the last
                        // hitter's parry is still active.
                        if (ball.ballData.hitstunState != HitstunState.NONE &&
                            ball.GetLastPlayerHitter().playerData.parryActiveTimer > 0 &&
                            amLow == false && UnityEngine.Random.value < chanceToCounterParry)
                        {
                            Grab();
                        }
                        else if (ballIsHardToReachDueToLowness ||
                                 (imTooCloseToNet && (ball.ballData.ballState != BallState.BUNTED || comboLeft >= 2)))
                        {
                            SetInput(rightSide != Side.RIGHT ? InputAction.RIGHT : InputAction.LEFT);
                            Bunt();
                        }
                        else
                        {

                            if (!body.OnGround())
                            {
                                body.playerData.heading = leftSide;
                            }
                            // Up adds a smash, with probability smashChance, when the ball sits
                            // within 0.25 of center on the home side or beyond it. For blue, that
                            // is any x below center + 0.25.
                            if (rightSide == Side.RIGHT)
                            {
                                if (ballPos.x < World.instance.GetStageCenter().x + 0.25f && UnityEngine.Random.value < smashChance)
                                {
                                    SetInput(InputAction.UP);
                                }
                            }
                            if (rightSide == Side.LEFT)
                            {
                                if (ballPos.x > World.instance.GetStageCenter().x - 0.25f && UnityEngine.Random.value < smashChance)
                                {
                                    SetInput(InputAction.UP);
                                }
                            }
                            Swing();
                        }
                    }
                }

            }
            else if (shouldPlayBall == false)
            {

                // Outside its turn, the player waits at its spawn x on the floor, with a tolerance
                // of 1.2 on both axes.
                targetPosition = new Vector2f(world.playerSpawnPoints[body.playerIndex].x, standOnGroundPos);
                distanceTreshold = distanceTresholdY = 1.2f;
                MoveToPosition(targetPosition);
                if (movementDone)
                {
                    TurnToBall();
                }
            }
        }
    }  

    /// <summary>
    /// With ALL, the right box is tested first, and the first impact predicted in range returns
    /// true.
    /// </summary>
    private bool CheckVolleyballSwing(Side side)
    {
        if (side == Side.RIGHT || side == Side.ALL)
        {
            ImpactPrediction prediction = BallPrediction.Get(AgainstBoxType.HIT_RIGHT_SWING, body);
            if (prediction.IsInPredictionRange(11))
            {
                return true;
            }
        }
        if (side == Side.LEFT || side == Side.ALL)
        {
            ImpactPrediction prediction = BallPrediction.Get(AgainstBoxType.HIT_LEFT_SWING, body);
            if (prediction.IsInPredictionRange(11))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// ballLowish means the ball is within 0.2 of center. ballHigh needs that plus a height more
    /// than two ball hitbox heights above the net. Here, ballOnMyHalf means past stage width / 3.5
    /// on the home side for both teams.
    /// </summary>
    public override void VolleyballHitpause()
    {
        Vector2f ballPos = ball.GetPosition();

        float stageCenterX = 0f;
        bool ballLowish = floatf.Abs(ballPos.x - stageCenterX) < 0.2f;

        bool ballHigh = ballPos.y > world.volleybalNetBox.max.y + (ball.hitbox.bounds.size.y * 2) && ballLowish;
        bool ballOnMyHalf = ballPos.x > stageCenterX + (world.stageSize.x / 3.5f);
        bool ballLow = ballPos.y < world.volleybalNetBox.max.y + 0.5f;
        Side rightSide = team == Team.RED ? Side.LEFT : Side.RIGHT;
        if (rightSide == Side.LEFT)
        {
            ballOnMyHalf = ballPos.x < stageCenterX - (world.stageSize.x / 3.5f);
        }
        // A low ball aims up. A bunt-stunned ball also goes toward the net when deep at home, or
        // toward home when near center.
        if (ballLow && !ballHigh)
        {
            SetInput(InputAction.UP);
            if (ball.ballData.hitstunState == HitstunState.BUNT_STUN)
            {
                if (ballOnMyHalf)
                {
                    SetInput(rightSide != Side.LEFT ? InputAction.LEFT : InputAction.RIGHT);
                }
                else if (ballLowish)
                {
                    SetInput(rightSide != Side.LEFT ? InputAction.RIGHT : InputAction.LEFT);
                }
            }
        }
        else
        {
            // A bunt-stunned ball goes toward the net. Facing home adds up, and facing the net
            // with a high ball flips a coin between down and forward.
            if (ball.ballData.hitstunState == HitstunState.BUNT_STUN)
            {
                SetInput(rightSide != Side.LEFT ? InputAction.LEFT : InputAction.RIGHT);
            }
            if (body.playerData.heading == rightSide)
            {
                SetInput(InputAction.UP);
            }
            else if (ballHigh == true)
            {
                if (UnityEngine.Random.value > 0.5f)
                {
                    SetInput(InputAction.DOWN);
                }
                else
                {
                    SetInput(body.playerData.heading != Side.RIGHT ? InputAction.LEFT : InputAction.RIGHT);
                }
            }
        }
    }

    /// <summary>
    /// The player walks to spawn unless expressing or taunting. Once there, it turns to the ball,
    /// then plays the wanted expression or goes idle. A wanted taunt is expressed on every call,
    /// wherever the body stands.
    /// </summary>
    private void VolleyballReturnToPosition()
    {
        if (body.IsExpressingOrTaunting() == false)
        {
            targetPosition = new Vector2f(world.playerSpawnPoints[body.playerIndex].x, standOnGroundPos);
            distanceTreshold = distanceTresholdY = 1.2f;
            MoveToPosition(targetPosition);
            if (movementDone)
            {
                if (IsTurnedToBall())
                {
                    if (wantsToExpress != Expression.NONE)
                    {
                        Express(wantsToExpress);
                    }
                    else
                    {
                        SetAIState(AIState.IDLE);
                    }
                }
                else
                {
                    TurnToBall();
                }
            }
        }
        if (wantsToExpress == Expression.TAUNT)
        {
            Express(wantsToExpress);

        }
    }
}
