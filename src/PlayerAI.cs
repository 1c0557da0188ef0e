/*
 * Drives a computer-controlled player. Once per think interval it clears the previous input and
 * runs UpdateStateAI, which picks or keeps a behaviour state and presses inputs; between intervals
 * it holds the last input. The constructor sets the interval and many chances and thresholds from
 * the AI level, and level 0 borrows level 4's numbers and runs in MIRROR. SwitchState draws a new
 * state at random from a pool built from ball speed, distances and team context. SetAIState gives
 * each state a target position, distance thresholds and a random duration, with the target clamped
 * to the stage. CheckPanic can force PANIC, and CheckCollision runs after each state step to
 * choose defensive or offensive reactions.
 */
using UnityEngine;

/// <summary>
/// Difficulty-tuned AI built on VolleyballAI; most tuning fields and helpers it assigns or calls,
/// such as MoveToPosition and CheckCollisionDefensive, are inherited.
/// </summary>
public class PlayerAI : VolleyballAI
{
    // AI Difficulty dependent
    private int minFrameInterval;               // AI reaction time expressed in frames
    /// <summary>
    /// Upper bound of the random duration SetAIState gives the HUG state.
    /// </summary>
    private floatf maxHugStateDuration;         // Seconds until AI switches from hugging to something else
    /// <summary>
    /// Read by the STANDBY, HUG and GET_BALL cases of UpdateStateAI, which fall back to IDLE when
    /// the opponent comes inside spacingDistanceIn or hugLimit.
    /// </summary>
    private bool dontGetCloseToOpponent;        // Only for level 1 and 2, to compensate their fairly awkward swing animation
    /// <summary>
    /// Compared with the distance to the opponent in the STANDBY and GET_BALL cases; closer than
    /// this sends a timid AI to IDLE.
    /// </summary>
    private floatf spacingDistanceIn;           // Threshold when AI leaves spacing mode
    /// <summary>
    /// Recomputed every think tick as half the stage width minus one, so on a 20 unit wide stage
    /// spacing lasts until the AI is 9 units from its reference point.
    /// </summary>
    private floatf spacingDistanceOut;          // Threshold when AI enters spacing mode
    /// <summary>
    /// SwitchState offers HUG only when the opponent is farther than this, and timid levels leave
    /// HUG for IDLE once closer than this.
    /// </summary>
    protected floatf hugLimit;                  // Distance threshold to enter hugging
    /// <summary>
    /// When true, the priority checks in UpdateStateAI switch to BALLSPACING whenever
    /// BallHitstunDanger reports a close ball in hitstun; only levels 5 and up set it.
    /// </summary>
    private bool moveAwayFromHitstunBall;       // Move out of a close ball that is in hitstun

    /// <summary>
    /// Reads team, game mode and ball references, then fills every difficulty field from the level
    /// so the AI is fully configured before its first think tick. Any level above 6, or a negative
    /// one, takes the final else branch.
    /// </summary>
    public PlayerAI(PlayerEntity _body, int _aiLevel)
    {
        body = _body;
        aiLevel = _aiLevel;
        // The world singleton is cached here and used later for stage bounds, goal centers and
        // spawn points.
        world = World.instance;
        powerupHandler = world.powerupHandler;
        team = body.playerData.team;
        // Volleyball mode bypasses the normal state machine entirely; UpdateStateAI hands every
        // tick to VolleyBallBehavior.
        volleyball = GameSettings.current.gameMode == GameMode.VOLLEYBALL;
        // Team mode counts only when the team has more than one member, which later changes how
        // SwitchState picks states.
        teamMode = (GameSettings.current.gameMode == GameMode.TEAM && PlayerHandler.TeamMemberCount(team) > 1);
        if (volleyball)
            frontVolleyPlayer = PlayerHandler.instance.HasMostCenterSpawnPointOfTeam(body);
        // RED defends GOAL_0 and every other team GOAL_1.
        myGoal = team == Team.RED ? AgainstBoxType.GOAL_0 : AgainstBoxType.GOAL_1;

        // STANDBY is set before jumpRange, spacingDistanceIn and the ball are assigned, so
        // SetAIState still sees defaults for them here; it skips TurnToBall while ball is null.
        SetAIState(AIState.STANDBY);
        jumpRange = 3f;
        hitboxOffset = 0.55f;
        spacingDistanceIn = 3.0f;
        // spacingDistanceOut is set per cycle because stage size gets changed during gameuptime
        distanceTresholdY = 0.4f;
        ball = BallHandler.instance.GetBall();
        debugBox = new Box(Vector2f.zero, Vector2f.zero, body.moveBox.bounds.size, BoxType.HURTBOX);
        debugBallBox = new Box(Vector2f.zero, Vector2f.zero, new Vector2f(16, 16) * World.FPIXEL_SIZE, BoxType.BALLBOX);
        // A speed threshold large enough that the fly-speed comparisons in CheckPanic,
        // CheckCollision and CanSpecial that use it pass only for enormous speeds.
        floatf infiniteFailChance = (floatf)9999999;
        int level = aiLevel;
        // Debug, set aiLevel for practice mode as desired
        if (aiLevel == 0)
        {
            // Only the local copy changes; aiLevel stays 0, which the rest of the class checks to
            // select mirror behaviour.
            level = 4;
        }

        wantsToExpress = Expression.NONE;
        // Default for every level; only the top level lowers it further below.
        speedIncreaseChanceToFail = 0.001f;
        // Level 1 will mainly hug the opponent, Level 2 will also move a little bit around, both will just mostly move up and down idle to get the ball
        if (level == 1)
        {
            // Level 1 values: lowest smash chance, slowest thinking at 5 frames, highest miss
            // chances and no parrying.
            smashChance = 0.05f;
            grabChance = 0.15f;
            specialChance = 0.0f;
            maxHugStateDuration = 0.5f;
            dontGetCloseToOpponent = true;
            weakerAfterSpeed = 8;
            skipChance = 0.8f;
            minFrameInterval = 5;
            canAimDirectly = false;
            canGetEnergyState = false;
            chanceToMissSpecialBall = 1f;
            chanceToMissShortHitstunBall = 0.9f;
            chanceToMissDownBuntedBall = 0.9f;
            chanceToMissPitchedBall = 0.9f;
            randomAimChance = 0.1f;
            reSwingTime = 0.6f;
            // A hug limit of 2 units combined with dontGetCloseToOpponent makes this level back
            // off to IDLE whenever it comes within 2 units while hugging.
            hugLimit = 2f;
            directBallCertainKillOnSpeed = 30f;

            panicSwingChance = 0.25f;
            panicSwingInterval = 0.3f;
            randomSwingChance = 0.5f;
            randomSwingInterval = 0.20f;
            approxSwingChance = 1f;
            approxSwingInterval = 0.05f;
            crouchDefenceChance = 0.1f;
            parryBehavior = AIParryBehavior.DONT;
            moveAwayFromHitstunBall = false;

            // Panics at a fly speed of 24, so most opponent balls that curve or sit in player
            // hitstun send this level running.
            panicOnSpeed = 24;
            stopHittingDuringPanicSpeed = 50;
            canReturnBallAfterTime = 0.3f;
            impressedAtSpeed = 40;
            canBeImpressed = true;
            chanceToExpress = 0.4f;
            chanceToTauntAfterKill = 0.1f;
            wrongDirectionChance = 0.4f;
            chanceToSwingEarlyAtHostileParry = 0.4f;
            chanceToHithostileParry = 0.6f;
            chanceToCounterParry = 0f;
            playVolleyLaidBackChance = 0.9f;
            unresponsiveChance = 0.5f;
            unresponsiveDuration = 0.5f;
        }
        else if (level == 2)
        {
            // Level 2 thinks every 4 frames and, unlike level 1, may enter GET_ENERGY.
            smashChance = 0.07f;
            grabChance = 0.15f;
            specialChance = 0.0f;
            maxHugStateDuration = 0.5f;
            dontGetCloseToOpponent = true;
            weakerAfterSpeed = 11;
            skipChance = 0.75f;
            minFrameInterval = 4;
            canAimDirectly = false;
            canGetEnergyState = true;
            chanceToMissSpecialBall = 0.85f;
            chanceToMissShortHitstunBall = 0.8f;
            chanceToMissDownBuntedBall = 0.9f;
            chanceToMissPitchedBall = 0.8f;
            randomAimChance = 0.15f;
            reSwingTime = 0.45f;
            hugLimit = 1.8f;
            directBallCertainKillOnSpeed = 50f;

            panicSwingChance = 0.25f;
            panicSwingInterval = 0.25f;
            randomSwingChance = 0.45f;
            randomSwingInterval = 0.25f;
            approxSwingChance = 0.9f;
            approxSwingInterval = 0.1f;
            crouchDefenceChance = 0.1f;
            parryBehavior = AIParryBehavior.DONT;
            moveAwayFromHitstunBall = false;

            panicOnSpeed = 35;
            stopHittingDuringPanicSpeed = 70;
            canReturnBallAfterTime = 0.25f;
            impressedAtSpeed = 100;
            canBeImpressed = true;
            chanceToExpress = 0.4f;
            chanceToTauntAfterKill = 0.1f;
            wrongDirectionChance = 0.3f;
            chanceToSwingEarlyAtHostileParry = 0.35f;
            chanceToHithostileParry = 0.55f;
            chanceToCounterParry = 0f;
            playVolleyLaidBackChance = 0.8f;
            unresponsiveChance = 0.45f;
            unresponsiveDuration = 0.45f;
        }
        // Level 3 will parry sometimes and be stronger, also dash around more in idle mode
        else if (level == 3)
        {
            // Level 3 is the first to have a nonzero special chance and FULL parry behaviour with
            // an 8 percent parry chance.
            smashChance = 0.1f;
            grabChance = 0.15f;
            specialChance = 0.2f;
            maxHugStateDuration = 0.6f;
            dontGetCloseToOpponent = true;
            weakerAfterSpeed = 14;
            skipChance = 0.7f;
            minFrameInterval = 4;
            canAimDirectly = false;
            canGetEnergyState = true;
            chanceToMissSpecialBall = 0.75f;
            chanceToMissShortHitstunBall = 0.7f;
            chanceToMissDownBuntedBall = 0.8f;
            chanceToMissPitchedBall = 0.7f;
            randomAimChance = 0.2f;
            reSwingTime = 0.35f;
            hugLimit = 1.5f;
            directBallCertainKillOnSpeed = 100f;

            panicSwingChance = 0.3f;
            panicSwingInterval = 0.25f;
            randomSwingChance = 0.4f;
            randomSwingInterval = 0.3f;
            approxSwingChance = 0.7f;
            approxSwingInterval = 0.15f;
            crouchDefenceChance = 0.08f;
            parryBehavior = AIParryBehavior.FULL;
            parryOnShortenedBall = false;
            parryChance = 0.08f;
            moveAwayFromHitstunBall = false;

            panicOnSpeed = 50;
            stopHittingDuringPanicSpeed = 100;
            canReturnBallAfterTime = 0.2f;
            impressedAtSpeed = 200;
            canBeImpressed = true;
            chanceToExpress = 0.4f;
            chanceToTauntAfterKill = 0.1f;
            wrongDirectionChance = 0.2f;
            chanceToSwingEarlyAtHostileParry = 0.3f;
            chanceToHithostileParry = 0.5f;
            chanceToCounterParry = 0f;
            playVolleyLaidBackChance = 0.7f;
            unresponsiveChance = 0.4f;
            unresponsiveDuration = 0.4f;
        }
        // Level 4 now will follow the ball more often and command the distance between opponent and ball
        // this level is already has very accurate response times, so it will rarely miss, but will mainly hit without aiming
        else if (level == 4)
        {
            // Level 4 is the first that may approach the opponent freely and aim directly; aiLevel
            // 0 also uses these numbers.
            smashChance = 0.2f;
            grabChance = 0.15f;
            specialChance = 0.3f;
            maxHugStateDuration = 0.8f;
            dontGetCloseToOpponent = false;
            weakerAfterSpeed = 17;
            skipChance = 0.65f;
            minFrameInterval = 3;
            canAimDirectly = true;
            canGetEnergyState = true;
            chanceToMissSpecialBall = 0.65f;
            chanceToMissShortHitstunBall = 0.6f;
            chanceToMissDownBuntedBall = 0.7f;
            chanceToMissPitchedBall = 0.6f;
            randomAimChance = 0.3f;
            reSwingTime = 0.24f;
            hugLimit = 1.2f;
            directBallCertainKillOnSpeed = 250f;

            panicSwingChance = 0.4f;
            panicSwingInterval = 0.22f;
            randomSwingChance = 0.35f;
            randomSwingInterval = 0.35f;
            approxSwingChance = 0.5f;
            approxSwingInterval = 0.2f;
            crouchDefenceChance = 0.06f;
            parryBehavior = AIParryBehavior.FULL;
            parryOnShortenedBall = false;
            parryChance = 0.08f;
            moveAwayFromHitstunBall = false;

            panicOnSpeed = 80;
            stopHittingDuringPanicSpeed = 250;
            canReturnBallAfterTime = 0.08f;
            impressedAtSpeed = 300;
            canBeImpressed = true;
            chanceToExpress = 0.4f;
            chanceToTauntAfterKill = 0.1f;
            wrongDirectionChance = 0.1f;
            chanceToSwingEarlyAtHostileParry = 0.25f;
            chanceToHithostileParry = 0.45f;
            chanceToCounterParry = 0f;
            playVolleyLaidBackChance = 0.6f;
            unresponsiveChance = 0.35f;
            unresponsiveDuration = 0.35f;
        }
        // From level 5 on AI will switch between riddle players and move more often to the opponent when hostile ball
        else if (level == 5)
        {
            // Level 5 parries at the end of hitstun, parries shortened balls, steps away from
            // close hitstun balls and may counter hostile parries.
            smashChance = 0.4f;
            grabChance = 0.15f;
            specialChance = 0.35f;
            maxHugStateDuration = 1f;
            dontGetCloseToOpponent = false;
            weakerAfterSpeed = 20;
            skipChance = 0.6f;
            minFrameInterval = 3;
            canAimDirectly = true;
            canGetEnergyState = true;
            chanceToMissSpecialBall = 0.5f;
            chanceToMissShortHitstunBall = 0.5f;
            chanceToMissDownBuntedBall = 0.6f;
            chanceToMissPitchedBall = 0.5f;
            randomAimChance = 0.35f;
            reSwingTime = 0.15f;
            hugLimit = 0.9f;
            directBallCertainKillOnSpeed = 400f;

            panicSwingChance = 0.4f;
            panicSwingInterval = 0.2f;
            randomSwingChance = 0.3f;
            randomSwingInterval = 0.4f;
            approxSwingChance = 0.2f;
            approxSwingInterval = 0.25f;
            crouchDefenceChance = 0.04f;
            parryBehavior = AIParryBehavior.AT_END;
            parryOnShortenedBall = true;
            parryChance = 0.18f;
            moveAwayFromHitstunBall = true;

            // canReturnBallAfterTime is zero from this level upward.
            panicOnSpeed = 140;
            stopHittingDuringPanicSpeed = 400;
            canReturnBallAfterTime = 0;
            impressedAtSpeed = 500;
            canBeImpressed = true;
            chanceToExpress = 0.4f;
            chanceToTauntAfterKill = 0.1f;
            wrongDirectionChance = 0f;
            chanceToSwingEarlyAtHostileParry = 0.25f;
            chanceToHithostileParry = 0.4f;
            chanceToCounterParry = 0.2f;
            playVolleyLaidBackChance = 0.5f;
            unresponsiveChance = 0.3f;
            unresponsiveDuration = 0.3f;
        }
        // Level 6 notches skill up a tiny bit more
        else if (level == 6)
        {
            // Level 6 thinks every 2 frames, allows hugs of up to 3 seconds and parries both at
            // the start and at the end.
            smashChance = 0.5f;
            grabChance = 0.15f;
            specialChance = 0.4f;
            maxHugStateDuration = 3f;
            dontGetCloseToOpponent = false;
            weakerAfterSpeed = 24;
            skipChance = 0.4f;
            minFrameInterval = 2;
            canAimDirectly = true;
            canGetEnergyState = true;
            chanceToMissSpecialBall = 0.35f;
            chanceToMissShortHitstunBall = 0.35f;
            chanceToMissDownBuntedBall = 0.5f;
            chanceToMissPitchedBall = 0.35f;
            randomAimChance = 0.35f;
            reSwingTime = 0.08f;
            hugLimit = 0.7f;
            directBallCertainKillOnSpeed = 1000f;

            panicSwingChance = 0.4f;
            panicSwingInterval = 0.15f;
            randomSwingChance = 0.25f;
            randomSwingInterval = 0.45f;
            approxSwingChance = 0.1f;
            approxSwingInterval = 0.30f;
            crouchDefenceChance = 0.03f;
            parryBehavior = AIParryBehavior.AT_START_AND_END;
            parryOnShortenedBall = true;
            parryChance = 0.35f;
            moveAwayFromHitstunBall = true;

            panicOnSpeed = 500;
            stopHittingDuringPanicSpeed = 1000;
            canReturnBallAfterTime = 0;
            impressedAtSpeed = 1000;
            canBeImpressed = true;
            chanceToExpress = 0.4f;
            chanceToTauntAfterKill = 0.1f;
            wrongDirectionChance = 0f;
            chanceToSwingEarlyAtHostileParry = 0.2f;
            chanceToHithostileParry = 0.3f;
            chanceToCounterParry = 0.3f;
            playVolleyLaidBackChance = 0.4f;
            unresponsiveChance = 0.2f;
            unresponsiveDuration = 0.2f;
        }
        // Level 7 is our highly skilled AI player which likes to smash but not to parry too much
        else
        {
            // Top level: thinks every frame, never swings at random or approximately, and its
            // panic thresholds are set to infiniteFailChance.
            smashChance = 0.7f;
            grabChance = 0.15f;
            specialChance = 0.5f;
            maxHugStateDuration = 4f;
            dontGetCloseToOpponent = false;
            weakerAfterSpeed = 50;
            skipChance = 0.2f;
            minFrameInterval = 1;
            canAimDirectly = true;
            canGetEnergyState = true;
            chanceToMissSpecialBall = 0.2f;
            chanceToMissShortHitstunBall = 0.2f;
            chanceToMissDownBuntedBall = 0.3f;
            chanceToMissPitchedBall = 0.2f;
            randomAimChance = 0.35f;
            reSwingTime = 0.04f;
            // With zero, the distance test in SwitchState offers HUG at any distance greater than
            // zero.
            hugLimit = 0;// Dont hug too much
            directBallCertainKillOnSpeed = infiniteFailChance; // Dont try to avoid it, prefer to try it above all else

            panicSwingChance = 0.4f;
            panicSwingInterval = 0.15f;
            // A zero chance combined with a full second interval means random and approximate
            // swings are switched off at this level.
            randomSwingChance = 0f;
            randomSwingInterval = 1.0f;
            approxSwingChance = 0f;
            approxSwingInterval = 1.0f;
            crouchDefenceChance = 0.02f;
            parryBehavior = AIParryBehavior.AT_START_AND_END;
            parryOnShortenedBall = true;
            parryChance = 0.35f;
            moveAwayFromHitstunBall = true;

            // Both panic thresholds use the huge value, so CheckPanic practically never triggers
            // on speed and CheckCollision practically never stops hitting during PANIC.
            panicOnSpeed = infiniteFailChance;
            stopHittingDuringPanicSpeed = infiniteFailChance;
            canReturnBallAfterTime = 0;
            impressedAtSpeed = 10000;
            canBeImpressed = true;
            chanceToExpress = 0.4f;
            chanceToTauntAfterKill = 0.1f;
            wrongDirectionChance = 0f;
            // Overrides the shared default assigned before the level branches.
            speedIncreaseChanceToFail = 0.0001f;
            chanceToSwingEarlyAtHostileParry = 0.1f;
            chanceToHithostileParry = 0.2f;
            chanceToCounterParry = 0.4f;
            playVolleyLaidBackChance = 0.3f;
            unresponsiveChance = 0.1f;
            unresponsiveDuration = 0.1f;
        }

        // Story boss muss nicht andauernd sprechen
        if (body.character == Character.BOSS && GameSettings.isStory)
        {
            // Applies after the level branches so it wins over every level's chanceToExpress.
            chanceToExpress = 0;
        }

        // Turns frames into seconds assuming 60 frames per second: level 1 gets 5/60, about 0.083
        // s, and the top level 1/60.
        thinkInterval = minFrameInterval * (1.0f / 60.0f);
        // Parry and special flags start cleared; the parry branch of UpdateStateAI only acts once
        // doParry is set elsewhere.
        doParry = false;
        parryHoldLength = 0;
        parryStartAtRemainingTime = 0;
        activateSpecial = false;
        inHitStun = false;
        activateSpecialAtTime = 0;
        // No response to a hostile parry has been chosen yet.
        decidedHostileParryResponse = AIhostileParryBehavior.NOT_DECIDED;

        // Level 0 replaces the STANDBY set above, and SwitchState keeps returning it to MIRROR.
        if (aiLevel == 0)
            SetAIState(AIState.MIRROR);
    }

    /// <summary>
    /// Runs every frame. It gates full decisions behind thinkInterval and repeats held input on the
    /// frames between them, then runs the hitpause reaction when the body is in hitpause.
    /// </summary>
    public virtual void UpdateBrain()
    {
        // Captured before any decision so the hitpause check below is given the state from the
        // start of this frame.
        HitPauseState hitpauseWasActive = body.playerData.hitPauseState;
        // The timer grows by the fixed frame time and keeps the remainder after each think, so
        // over many frames the think rate matches thinkInterval without drifting.
        intervalTimer += World.FDELTA_TIME;
        if (intervalTimer >= thinkInterval)
        {
            // Input is cleared only when a new decision is made; otherwise the last decision is
            // repeated by SetNewInputToHold.
            ClearInput();
            UpdateStateAI();
            // Subtracting instead of resetting keeps overshoot: with an interval of 0.05 and a
            // timer of 0.06, the next think comes 0.04 later.
            intervalTimer -= thinkInterval;
        }
        else
        {
            SetNewInputToHold();
        }

        if (body.IsInHitpause(hitpauseWasActive))
        {
            // Runs every frame while in hitpause, independent of the think interval.
            UpdateHitpause();
        }
    }

    // This function is called each possible frame if enough ticks occured since last one to take an action
    // It is one side of two core AI functions and decides about state changes and their resulting specific inputs
    // The other core function 'CheckCollision' is called every frame by its own
    public virtual void UpdateStateAI()
    {
        // Returns before any timer moves, so state timers pause while the body is out of the
        // match.
        if (!body.IsActivelyInMatch())
            return;
        if(volleyball)
        {
            VolleyBallBehavior();
            return;
        }

        // Timers drop by thinkInterval because that is the time passed between two calls of this
        // method.
        aiStateTimer -= thinkInterval;
        if(aiStateTimer <= 0)
            SwitchState();

        // Swing timers are clamped at zero so they never go negative across long waits.
        offensiveSwingTimer -= thinkInterval;
        if (offensiveSwingTimer <= 0)
            offensiveSwingTimer = 0;
        defensiveSwingTimer -= thinkInterval;
        if (defensiveSwingTimer <= 0)
            defensiveSwingTimer = 0;

        // React depend on the powerup
        if (PowerupHandler.instance.GetMatchPowerup() != Powerup.NONE)
        {
            // An active match powerup takes over the whole tick, skipping panic, state and
            // collision checks.
            PowerupBehavoir();
            return;
        }

        // The opponent is the hostile player closest to the ball, not to this body.
        opponent = PlayerHandler.instance.GetClosestHostilePlayer(ball.GetPosition(), team);
        Vector2f pos = body.GetPosition();
        // Without a ball in play, ballPos is the origin, and opponentPos stays off screen so
        // distance checks against it come out large.
        Vector2f ballPos = (ball.IsActivelyInMatch()) ? ball.GetPosition() : Vector2f.zero;
        // Goal position matters only in STRIKERS; other modes use the origin.
        Vector2f myGoalPos = (GameSettings.current.gameMode != GameMode.STRIKERS) ? Vector2f.zero : world.GetGoalCenter(team);
        Vector2f opponentPos = World.OFF_SCREEN_POSITION;
        // oppPos takes the opponent position even when the ball is out of play, which MIRROR
        // needs; opponentPos does not.
        Vector2f oppPos = World.OFF_SCREEN_POSITION;
        opponentPosForHitstun = World.OFF_SCREEN_POSITION;
        if (opponent != null)
        {
            oppPos = opponent.GetPosition();
            if (ball.IsActivelyInMatch())
                opponentPosForHitstun = opponentPos = opponent.GetPosition();
        }

        // Need to update the position when the map size changes while the AI is in an Idle state
        standOnGroundPos = world.stageMin.y + body.moveBox.bounds.extents.y;
        // Half the current stage width minus one, recomputed here because the stage size can
        // change mid-match.
        spacingDistanceOut = World.instance.stageSize.x / 2.0f - 1.0f;

        // This var is used to exclude updating too lately
        bool stateChanged = false;
        HitPauseState hitpauseWasActive = body.playerData.hitPauseState;

        // Check the AI is Panicking, if it is PANIC state does not work against the ball
        if (aiState != AIState.PANIC && aiLevel != 0)
            CheckPanic();

        // no abilitylock, its for specials in lock state
        Ability ability = body.GetCurrentAbility();
        // A swing already under way is driven by UpdateSwing until it connects; a swinging ability
        // that has already hit something, outside hitpause, falls through every branch and
        // produces no input this tick.
        if(ability != null && ability.isSwingingTypeAbility && !body.playerData.hitSomething)
        {
            UpdateSwing();
        }
        // Currently the AI things if the player is in hitstun its too dangerous to do anything beside parry or dodge
        else if (body.IsInHitpause() && opponent != null)
        {
            // still look where opp is
            if (doParry && hitpauseWasActive == HitPauseState.SWING_PAUSE)
            {
                // The parry is skipped when a special is planned and energy is full.
                if (!activateSpecial || !body.HasFullEnergy())
                {
                    if (!ball.ballData.fromShortendHitstun || parryOnShortenedBall)
                    {
                        // The bunt is held only when the ball flies faster than 15 px, the
                        // remaining hitstun is below parryStartAtRemainingTime and the hitstun
                        // timer is still below parryHoldLength, which opens a window of time for
                        // the press.
                        if (ball.GetPixelFlySpeed(false) > 15 && body.RemainingHitstunTime() < parryStartAtRemainingTime && body.abilityData.hitstunTimer < parryHoldLength)
                        {
                            SetInput(InputAction.BUNT, 100, true);
                        }
                    }
                }
            }
        }
        // Player ability is locked up without bunt stance
        else if(ability == null || !ability.isSwingingTypeAbility)
        {
            reSwingTimer -= thinkInterval;
            if (reSwingTimer <= 0)
                reSwingTimer = 0;

            // Priority overrides: the first matching condition changes state, and each skips
            // itself when already in its target state so timers are not restarted every tick.
            if (aiLevel != 0)
            {
                // A serve that is safe to take moves the AI to WAIT_TO_SERVE; SwitchState later
                // turns that into GET_BALL.
                if (CanServe() && aiState != AIState.GET_BALL && aiState != AIState.WAIT_TO_SERVE)
                {
                    // if opponents turn and we should not, get ready to catch it
                    SetAIState(AIState.WAIT_TO_SERVE);
                }
                else if (BallServeDanger() && aiState != AIState.BALLSPACING)
                {
                    // if out turn but we should not, spacing to ball that is wanted to get bunted down from court
                    SetAIState(AIState.BALLSPACING);
                }
                else if (!ball.IsActivelyInMatch() && aiState != AIState.RETURN)
                {
                    // if ball is not in match, just stay at our goal and look at players to eat ball
                    SetAIState(AIState.RETURN);
                }
                else if (moveAwayFromHitstunBall &&
                     BallHitstunDanger(pos, ballPos) &&
                     aiState != AIState.BALLSPACING &&
                     aiState != AIState.COUNTER_GRAB_BALL &&
                     aiState != AIState.HIT_HOSTILE_PARRY &&
                     aiState != AIState.PANIC)
                {
                    // if we are in a close hitstun ball danger, move away
                    SetAIState(AIState.BALLSPACING);
                }
                else if (aiState != AIState.DEFEND_GOAL && GameSettings.current.gameMode == GameMode.STRIKERS && ball.IsActivelyInMatch() && ball.ballData.team != team &&
                    floatf.Abs(ballPos.x - myGoalPos.x) < floatf.Abs(pos.x - myGoalPos.x))
                {
                    // if the ball is closer to our goal than we are, get back to goal to stop better
                    SetAIState(AIState.DEFEND_GOAL);
                }
            }
            // Per-state behaviour for this tick; state timers are handled above, and SwitchState
            // runs when they expire.
            switch (aiState)
            {
                case AIState.STANDBY:
                    // STANDBY only watches distance: a timid AI closer than spacingDistanceIn to
                    // the opponent moves to IDLE.
                    if (opponent != null && dontGetCloseToOpponent)
                    {
                        if ((pos - opponentPos).magnitude < spacingDistanceIn)
                            SetAIState(AIState.IDLE);
                    }
                    break;
                case AIState.RETURN:
                    {
                        // Movement pauses while an expression or taunt plays so the animation is
                        // not cut off.
                        if (!body.IsExpressingOrTaunting())
                        {
                            MoveToPosition(targetPosition);
                            if (movementDone)
                            {
                                // Once at the spot and facing the ball, a pending expression plays
                                // first; only without one does the AI crouch.
                                if (IsTurnedToBall())
                                {
                                    if(wantsToExpress != Expression.NONE)
                                    {
                                        Express(wantsToExpress);
                                    }
                                    else
                                    {
                                        SetAIState(AIState.CROUCHED);
                                    }
                                }
                                else TurnToBall();
                            }
                        }

                        // Also need to express when waitign for the ball to return to our court with power balls
                        if (wantsToExpress == Expression.TAUNT)
                        {
                            Express(wantsToExpress);
                        }
                    }
                    break;
                case AIState.DEFEND_GOAL:
                    {
                        MoveToPosition(targetPosition);
                        if (movementDone)
                        {
                            // If the ball is still nearer the goal than the AI, it attacks the
                            // ball; otherwise it holds position facing it.
                            if (floatf.Abs(ballPos.x - myGoalPos.x) < floatf.Abs(pos.x - myGoalPos.x))
                            {
                                MoveToHitBall(Side.NONE);
                            }
                            else
                            {
                                TurnToBall();
                            }
                        }
                    }
                    break;
                case AIState.IDLE:
                    MoveToPosition(targetPosition);
                    if (movementDone)
                    {
                        TurnToBall();
                    }
                    break;
                case AIState.WAIT_TO_SERVE:
                    if (wantsToExpress != Expression.NONE)
                        Express(wantsToExpress);
                    break;
                case AIState.MOVEAROUND:
                    MoveToPosition(targetPosition);
                    // On arrival a new target is drawn: x at least 1 unit inside each wall, y at
                    // ground plus 0.5, and in 30 percent of draws y between 1.5 and jumpRange
                    // above the stage floor, which invites a jump.
                    if (movementDone)
                    {
                        float randomX = Random.Range((float)world.stageMin.x + 1.0f, (float)world.stageMax.x - 1.0f);
                        Vector2f newTargetPos = new Vector2f(randomX, world.stageMin.y + 0.5f);
                        if (Random.value > 0.7f)
                        {
                            newTargetPos.y = Random.Range((float)world.stageMin.y + 1.5f, (float)(world.stageMin.y + jumpRange));
                        }
                        targetPosition = newTargetPos;
                    }
                    break;
                case AIState.SPACING:
                case AIState.BALLSPACING:
                    // BALLSPACING uses the same logic with the ball as the point to keep away
                    // from.
                    if (aiState == AIState.BALLSPACING)
                        opponentPos = ballPos;
                    // Spacing continues until the AI is at least spacingDistanceOut away, then it
                    // faces the ball and picks a new state.
                    if ((pos - opponentPos).magnitude < spacingDistanceOut)
                    {
                        Spacing(opponentPos, pos);
                    }
                    else
                    {
                        TurnToBall();
                        SwitchState();
                    }
                    break;
                case AIState.MOVEAWAYFROMPOS:
                    // Backs away from targetPosition, which SetAIState took from the target
                    // argument.
                    MoveAwayFromPosition(targetPosition);
                    break;
                case AIState.GET_ENERGY:
                    {
                        // A dangerous serve ends energizing at once.
                        if (BallServeDanger())
                        {
                            SwitchState();
                        }
                        else
                        {
                            // Wait between us
                            if (ballPos.x > pos.x)
                            {
                                // The target sits hitboxOffset (0.55) from the ball on the side
                                // facing the AI, so the AI waits next to the ball between it and
                                // itself.
                                targetPosition = ballPos - new Vector2f(hitboxOffset, 0);
                            }
                            else
                            {
                                targetPosition = ballPos + new Vector2f(hitboxOffset, 0);
                            }
                            distanceTreshold = 0.7f;
                            // If the opponent gets within 1 unit of the ball, the AI spaces off
                            // when the ball is its own team's, or idles otherwise; a full energy
                            // bar ends the state through SwitchState.
                            if (opponent != null && (ballPos - opponentPos).magnitude < 1.0f)
                            {
                                if (ball.ballData.team == team)
                                    SetAIState(AIState.SPACING);
                                else
                                    SetAIState(AIState.IDLE);
                            }
                            else if (body.HasFullEnergy())
                            {
                                SwitchState();
                            }
                            // Still moves this tick toward the target computed above, even when
                            // the state was just changed.
                            MoveToPosition(targetPosition);
                        }
                    }
                    break;
                case AIState.HUG:
                    {
                        if (BallServeDanger())
                        {
                            SwitchState();
                        }
                        else
                        {
                            // Hug opponent, only target it when this is the closest ball option and not in our half of the field
                            if (opponent != null && Math.Dot((ballPos - pos).normalized, opponentPos - ballPos) > 0.4f)
                            {
                                targetPosition = opponentPos;
                                // The distance threshold is 4 once within 3 units of the opponent
                                // and 3 otherwise.
                                if (DistanceToTargetPos() <= 3)
                                {
                                    distanceTreshold = 4;
                                }
                                else
                                {
                                    distanceTreshold = 3;
                                }
                                MoveToPosition(targetPosition);
                            }
                            else
                            {
                                MoveToHitBall(Side.NONE);
                            }

                            // Timid levels abandon the hug once inside hugLimit.
                            if (opponent != null && dontGetCloseToOpponent)
                            {
                                if ((pos - opponentPos).magnitude < hugLimit)
                                    SetAIState(AIState.IDLE);
                            }
                        }
                    }
                    break;
                case AIState.GET_BALL:
                    // Checks run in order: too close to the opponent for a timid level, then serve
                    // danger, then chase the ball.
                    if (opponent != null && dontGetCloseToOpponent && (pos - opponentPos).magnitude < spacingDistanceIn)
                    {
                        SetAIState(AIState.IDLE);
                    }
                    else if (BallServeDanger())
                    {
                        SwitchState();
                    }
                    else
                    {
                        MoveToHitBall(Side.NONE);
                    }
                    break;
                case AIState.COUNTER_GRAB_BALL:
                case AIState.HIT_HOSTILE_PARRY:
                    // Both parry-related states last only while the ball is in hostile hitstun.
                    if (!BallHostileHitstun())
                        SwitchState();
                    else
                        MoveToHostileParryBall(Side.NONE);
                    break;
                case AIState.CONTROL_SOUNDBALL:
                    // Control lasts while the ball is ours and either still a sound ball or in
                    // soundwave stun; during the stun the hitpause reaction drives input.
                    if (ball.ballData.team != team || (ball.ballData.ballState != BallState.SOUNDBALL && !ball.IsNowInSoundwaveStun()))
                    {
                        SwitchState();
                    }
                    else if (ball.ballData.ballState != BallState.SOUNDBALL)
                    {
                        UpdateHitpause();
                    }
                    break;
                case AIState.CONTROL_PONGBALL:
                    // Pong control continues through both pong stun states as well as the pong
                    // ball state itself.
                    if (ball.ballData.team != team || (ball.ballData.ballState != BallState.PONGBALL && ball.ballData.hitstunState != HitstunState.PONGWALL_STUN && ball.ballData.hitstunState != HitstunState.PONG_STUN))
                    {
                        SwitchState();
                    }
                    else if (ball.ballData.ballState != BallState.PONGBALL)
                    {
                        UpdateHitpause();
                    }
                    break;
                case AIState.CONTROL_EATENBALL:
                    if (ball.ballData.team != team || ball.ballData.hitstunState != HitstunState.EATEN_STUN)
                    {
                        SwitchState();
                    }
                    else if (body.playerData.abilityState == "CROC_BALL_SPIT_WIND_UP")
                    {
                        UpdateHitpause();
                    }
                    else
                    {
                        MoveToPosition(targetPosition);
                        if (movementDone)
                        {
                            float randomX = Random.Range((float)world.stageMin.x + 1.0f, (float)world.stageMax.x - 1.0f);
                            Vector2f newTargetPos = new Vector2f(randomX, world.stageMin.y + 0.5f);
                            if (Random.value > 0.7f)
                            {
                                newTargetPos.y = Random.Range((float)world.stageMin.y + 1.5f, (float)(world.stageMin.y + jumpRange));
                            }
                            targetPosition = newTargetPos;
                        }
                    }
                    break;
                case AIState.CROUCHED:
                    // While an opponent ball is predicted to reach the standing hurtbox within the
                    // prediction range, once the crouch-out time in frames is added, the timer is
                    // held at 0.2 s so the crouch continues.
                    if (ball.IsActivelyInMatch() && !ball.GetIsServing() &&
                        ball.ballData.team != team &&
                        BallPrediction.Get(AgainstBoxType.HURT_STAND, body).numFramesUntilImpact + (int)(body.crouchOutDuration * 60) < ImpactPrediction.DefaultPredictionRange)
                    {
                        aiStateTimer = 0.2f;
                    }
                    stateChanged = true;
                    // Keeping reSwingTimer at its full value blocks a quick re-swing straight out
                    // of the crouch.
                    reSwingTimer = reSwingTime;
                    break;
                case AIState.PANIC:
                    // PANIC runs to the escape point and picks a new state on arrival.
                    MoveToPosition(targetPosition);
                    if (movementDone)
                        SwitchState();
                    break;
                case AIState.MIRROR:
                    if (opponent == null)
                    {
                        // With no opponent the AI returns to its spawn x on the ground and faces
                        // stage center once there.
                        targetPosition = new Vector2f(body.GetSpawnPoint().x, standOnGroundPos);
                        distanceTresholdY = 0.4f;
                        if (movementDone)
                            TurnToCenterStage();
                    }
                    else
                    {
                        Vector2f oppTarPos = oppPos;
                        // Negating x mirrors the opponent across the line x = 0: an opponent at
                        // (3.2, 1) gives a target of (-3.2, 1).
                        oppTarPos.x = -oppTarPos.x;
                        targetPosition = oppTarPos;
                        distanceTresholdY = 0.1f;

                        // During wall climbs the opposite direction is pressed so the mirrored
                        // body presses into the mirrored wall.
                        if (opponent.playerData.abilityState == "CROC_CLIMB_L")
                            SetInput(InputAction.RIGHT, 100);
                        else if (opponent.playerData.abilityState == "CROC_CLIMB_R")
                            SetInput(InputAction.LEFT, 100);
                        if (movementDone)
                            TurnAwayFrom(opponent.playerData.heading);
                    }
                    MoveToPosition(targetPosition);
                    break;
                default:
                    break;
            }

            // Runs after the state step every tick the state machine is active, so ball reactions
            // can override movement input.
            CheckCollision();
            if (stateChanged)
                SetInput(InputAction.DOWN, 100);
        }
    }

    /// <summary>
    /// Returns true and enters PANIC when an opponent ball is either fast and liable to change
    /// course, or direct and faster than directBallCertainKillOnSpeed. Example at level 1: an
    /// opponent ball at 30 px that is curving and not bunted passes the 24 threshold.
    /// </summary>
    private bool CheckPanic()
    {
        bool ballFromOpponent = (ball.ballData.team != team);
        bool ballIsDirectlyFast = ball.ballData.isDirect && ball.GetPixelFlySpeed() > directBallCertainKillOnSpeed;
        bool ballMayChange = !ball.HasStraightMovement() || ball.InHitstunByAPlayer();
        // Bunted balls never count as fast, whatever their speed.
        bool ballIsFast = ball.GetPixelFlySpeed() >= panicOnSpeed && !(ball.ballData.ballState == BallState.BUNTED);
        if (ballFromOpponent && ((ballIsFast && ballMayChange) || ballIsDirectlyFast))
        {
            SetAIState(AIState.PANIC);
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Chooses the next state. Mirror and out-of-play cases return early, then serve and panic, and
    /// the rest is a random pick among candidates the current situation allows.
    /// </summary>
    private void SwitchState()
    {
        if (aiLevel == 0)
        {
            SetAIState(AIState.MIRROR);
            return;
        }
        if (!ball.IsActivelyInMatch())
        {
            SetAIState(AIState.STANDBY);
            return;
        }

        // Candidates are collected into a fixed array and counted by index; the int overload of
        // Random.Range excludes its upper bound, so picks draw from the first index entries.
        AIState[] possibleStates = new AIState[21];
        int index = 0;
        // A ball at 200 px or faster in swing stun removes IDLE, STANDBY, HUG and GET_BALL from
        // the candidates.
        bool isHardHitPhase = ball.GetPixelFlySpeed() >= 200 && ball.ballData.hitstunState == HitstunState.SWING_STUN;
        // Leaving WAIT_TO_SERVE while the serve is safe always means going for the ball.
        if (CanServe() && aiState == AIState.WAIT_TO_SERVE)
        {
            // if opponents turn and we should not, get ready to catch it
            SetAIState(AIState.GET_BALL);
            return;
        }
        else if (CheckPanic())
        {
            return;
        }
        // Idle go!
        if (aiState != AIState.IDLE && !isHardHitPhase)
        {
            possibleStates[index] = AIState.IDLE;
            index++;
        }
        if (aiState != AIState.STANDBY && !isHardHitPhase)
        {
            possibleStates[index] = AIState.STANDBY;
            index++;
        }
        // Dash around a little bit
        if (aiState != AIState.MOVEAROUND && Random.value > 0.5f)
        {
            possibleStates[index] = AIState.MOVEAROUND;
            index++;
        }
        // Space before opponent snipes
        if (opponent != null && aiState != AIState.SPACING)
        {
            Vector2f distToOpp = body.GetPosition() - opponent.GetPosition();
            if (distToOpp.magnitude < spacingDistanceOut)
            {
                possibleStates[index] = AIState.SPACING;
                index++;
            }
        }
        // Move out of slow ball
        if (aiState != AIState.BALLSPACING && ball.GetPixelFlySpeed() <= 50 && ball.ballData.team != team)
        {
            Vector2f distToBall = body.GetPosition() - ball.GetPosition();
            if (distToBall.magnitude < spacingDistanceOut)
            {
                possibleStates[index] = AIState.BALLSPACING;
                index++;
            }
        }
        // With more than two players outside team mode, levels up to 5 pick from only the passive
        // pool in 60 percent of calls; in team mode with more than one living teammate the same
        // happens 70 percent of the time.
        if (!teamMode && aiLevel <= 5 && PlayerHandler.AmountPlayersIngame() > 2 && Random.value > 0.4f)
        {
            SetAIState(possibleStates[Random.Range(0, index)]);
        }
        else if (teamMode && PlayerHandler.TeamMemberAliveCount(team) > 1 && Random.value > 0.3f)
        {
            SetAIState(possibleStates[Random.Range(0, index)]);
        }
        else
        {
            // Otherwise active states join the pool: energizing needs no full bar and a ball that
            // is slow or our own.
            if (canGetEnergyState && !BallServeDanger() && aiState != AIState.GET_ENERGY && !body.HasFullEnergy())
            {
                // Only switch to energizing when ball is still close
                if (ball.GetPixelFlySpeed() < 50 || ball.ballData.team == team)
                {
                    possibleStates[index] = AIState.GET_ENERGY;
                    index++;
                }
            }
            if (opponent != null && !BallServeDanger() && aiState != AIState.HUG && aiState != AIState.GET_BALL && !isHardHitPhase)
            {
                Vector2f distToOpp = body.GetPosition() - opponent.GetPosition();
                // Hugging is offered only when the opponent is farther than hugLimit.
                if (distToOpp.magnitude > hugLimit)
                {
                    possibleStates[index] = AIState.HUG;
                    index++;
                }
            }
            if (!BallServeDanger() && aiState != AIState.GET_BALL && aiState != AIState.HUG && !isHardHitPhase)
            {
                possibleStates[index] = AIState.GET_BALL;
                index++;
            }

            // Active candidates share the draw with the passive ones already collected, so a pool
            // of IDLE, STANDBY and GET_BALL gives each a one in three chance.
            SetAIState(possibleStates[Random.Range(0, index)]);
        }
    }

    // This is the difficulty dependent function to figure out the current state switch
    public override void SetAIState(AIState _aiState, Vector2f target = default)
    {
        aiState = _aiState;
        floatf randomX;
        Vector2f pos = body.GetPosition();
        // randomX starts as the current x; only PANIC moves it.
        randomX = pos.x;
        floatf middle = 0;
        floatf stageXMin = World.instance.stageMin.x;
        floatf stageXMax = World.instance.stageMax.x;
        floatf stageYMax = World.instance.stageMax.y;
        floatf stageYMin = World.instance.stageMin.y;
        // In STRIKERS, DEFEND_GOAL aims 2 units inside the edge on the team's own side: near
        // stageMax for BLUE and near stageMin for others.
        if (GameSettings.current.gameMode == GameMode.STRIKERS && aiState == AIState.DEFEND_GOAL)
        {
            if(team == Team.BLUE)
            {
                middle = stageXMax - 2.0f;
            }
            else
            {
                middle = stageXMin + 2.0f;
            }
        }
        else
        {
            // When AI wants to return, it should stand around there
            if (body.GetSpawnPoint().x > 0)
            {
                // Outside that case the anchor is this player's spawn point x.
                middle = World.instance.playerSpawnPoints[body.playerIndex].x;
            }
            else
            {
                middle = World.instance.playerSpawnPoints[body.playerIndex].x;
            }
        }

        switch (aiState)
        {
            case AIState.STANDBY:
                targetPosition = new Vector2f(randomX, standOnGroundPos);
                distanceTreshold = 1.0f;
                // The state lasts a random 0.5 to 2 s before SwitchState runs.
                aiStateTimer = Random.Range(0.5f, 2.0f);
                break;
            case AIState.IDLE:
                // IDLE picks any x across the full stage width on the ground.
                targetPosition = new Vector2f(stageXMin + Random.Range(0f, (float)World.instance.stageSize.x), standOnGroundPos);
                distanceTreshold = 1.2f;
                aiStateTimer = Random.Range(0.5f, 3.0f);
                break;
            case AIState.RETURN:
                targetPosition = new Vector2f(middle, standOnGroundPos);
                distanceTreshold = 1.2f;
                aiStateTimer = 4.0f;
                break;
            case AIState.DEFEND_GOAL:
                // Goal defence stands at the anchor x at stage center height.
                targetPosition = new Vector2f(middle, World.instance.GetStageCenter().y);
                distanceTreshold = 0.9f;
                distanceTresholdY = 0.4f;
                aiStateTimer = Random.Range(0.5f, 3.0f);
                break;
            case AIState.MOVEAROUND:
                // 30 percent of the time the target is lifted to jumpRange above the floor.
                targetPosition = new Vector2f(Random.Range((float)stageXMin + 1.0f, (float)stageXMax - 1.0f), standOnGroundPos);
                if (Random.value > 0.7f)
                {
                    targetPosition.y = world.stageMin.y + jumpRange;
                }
                distanceTreshold = 1.0f;
                aiStateTimer = Random.Range(1.5f, 2.5f);
                break;
            // Spacing states need no target; UpdateStateAI moves relative to the opponent or the
            // ball every tick.
            case AIState.SPACING:
                distanceTreshold = 1.0f;
                aiStateTimer = Random.Range(1.5f, 4.0f);
                break;
            case AIState.BALLSPACING:
                distanceTreshold = 1.0f;
                aiStateTimer = Random.Range(1.0f, 4.0f);
                break;
            case AIState.MOVEAWAYFROMPOS:
                // Uses the caller's target, which is the zero vector when none is passed.
                targetPosition = target;
                distanceTreshold = 0;
                aiStateTimer = Random.Range(0.5f, 1.0f);
                break;
            case AIState.GET_ENERGY:
                targetPosition = new Vector2f(randomX, standOnGroundPos);
                distanceTreshold = 1.0f;
                aiStateTimer = Random.Range(2f, 5f);
                break;
            case AIState.HUG:
                // These states start at the current x on the ground; their per-tick handling in
                // UpdateStateAI then sets their own targets.
                targetPosition = new Vector2f(randomX, standOnGroundPos);
                distanceTreshold = 1.0f;
                aiStateTimer = Random.Range(1f, (float)maxHugStateDuration);
                break;
            case AIState.GET_BALL:
            case AIState.COUNTER_GRAB_BALL:
            case AIState.HIT_HOSTILE_PARRY:
                targetPosition = new Vector2f(randomX, standOnGroundPos);
                distanceTreshold = 1.0f;
                if (aiState == AIState.COUNTER_GRAB_BALL || aiState == AIState.HIT_HOSTILE_PARRY)
                {
                    // Parry-related chases use tighter 0.5 thresholds on both axes to get closer
                    // to the ball.
                    distanceTresholdY = 0.5f;
                    distanceTreshold = 0.5f;
                }
                aiStateTimer = Random.Range(2f, 5f);
                break;
            case AIState.CROUCHED:
                targetPosition = new Vector2f(randomX, standOnGroundPos);
                distanceTreshold = 1.0f;
                // A short fixed crouch that UpdateStateAI extends while a ball threat remains.
                aiStateTimer = 0.3f;
                break;
            case AIState.CONTROL_SOUNDBALL:
            case AIState.CONTROL_PONGBALL:
            case AIState.CONTROL_EATENBALL:
                targetPosition = new Vector2f(randomX, standOnGroundPos);
                distanceTreshold = 1.0f;
                aiStateTimer = 4.0f; // Twice the ability length
                break;
            case AIState.PANIC:
                // I still want to move a little bit when panicking
                {
                    // randomX is first pulled back so a 4 unit run either way stays inside the
                    // stage. On a stage from -10 to 10, x = 8 becomes 6, and a run of -2.7 gives a
                    // target of 3.3. If the stage is narrower than 10 units both tests can hold
                    // and the second assignment wins.
                    if (randomX + 4 > stageXMax - 1)
                    {
                        randomX = stageXMax - 4;
                    }
                    if (randomX - 4 < stageXMin + 1)
                    {
                        randomX = stageXMin + 4;
                    }
                    // The run distance is 1.5 to 4 units, mirrored in half the cases, with a 25
                    // percent chance of a jump-height target.
                    floatf runAway = (floatf)Random.Range(1.5f, 4.0f);
                    if (Random.value > 0.5f)
                        runAway = runAway * -1;
                    targetPosition = new Vector2f(randomX + runAway, standOnGroundPos);
                    if (Random.value > 0.75f)
                    {
                        targetPosition.y = world.stageMin.y + jumpRange;
                    }
                    aiStateTimer = Random.Range(0.8f, 3.0f);
                    // A tight x threshold with a loose y threshold of 1.5 lets the escape count as
                    // reached at any height.
                    distanceTreshold = 0.4f;
                    distanceTresholdY = 1.5f;
                }
                break;
            case AIState.MIRROR:
                if (opponent == null)
                {
                    targetPosition = new Vector2f(body.GetSpawnPoint().x, standOnGroundPos);
                    distanceTreshold = 0.4f;
                }
                else
                {
                    // Same mirroring as in UpdateStateAI: the opponent's x is negated.
                    Vector2f oppTarPos = opponent.GetPosition();
                    oppTarPos.x = -oppTarPos.x;
                    targetPosition = oppTarPos;
                    distanceTresholdY = 0.05f;
                }
                distanceTreshold = 0.3f;
                aiStateTimer = 5.0f;
                break;
            case AIState.WAIT_TO_SERVE:
                targetPosition = new Vector2f(middle, standOnGroundPos);
                distanceTreshold = 1.2f;
                // 60 percent of waits last up to 0.3 s, the rest up to 2.5 s.
                aiStateTimer = (Random.value > 0.4f) ? Random.Range(0f, 0.3f) : Random.Range(0f, 2.5f);
                break;
            default:
                break;
        }

        // Don't go to the border and stuck in the wall
        if (targetPosition.x > stageXMax)
            targetPosition.x = stageXMax;
        if (targetPosition.x < stageXMin)
            targetPosition.x = stageXMin;
        if (targetPosition.y > stageYMax)
            targetPosition.y = stageYMax;
        if (targetPosition.y < stageYMin)
            targetPosition.y = stageYMin;
        // Skipped when there is no ball yet, as during construction.
        if (ball != null && ball.IsActivelyInMatch())
            TurnToBall();
    }

    /// <summary>
    /// Chooses the ball reaction after the state step. Parry-related states use their own checks
    /// only, the defensive check comes before the offensive one, and a true result from either ends
    /// the method.
    /// </summary>
    public virtual void CheckCollision()
    {
        if (!ball.IsActivelyInMatch())
            return;

        // Check collision can propably now be place before updating the offensive swing flag etc.
        if (aiState == AIState.PANIC)
        {
            // A panicking AI does not try to hit balls faster than stopHittingDuringPanicSpeed or
            // balls from a special.
            if (ball.GetPixelFlySpeed() > stopHittingDuringPanicSpeed || ball.ballData.fromSpecial)
            {
                return;
            }
        }
        if (aiState == AIState.COUNTER_GRAB_BALL)
        {
            CheckParryGrab();
            return;
        }
        else if (aiState == AIState.HIT_HOSTILE_PARRY)
        {
            CheckHostileParryHit();
            return;
        }

        // PANIC skips the defensive reaction and goes straight to the offensive check.
        if (aiState != AIState.PANIC && CheckCollisionDefensive())
            return;

        // Offensive hits are attempted only when the serve is not dangerous.
        if (!BallServeDanger() && CheckCollisionOffensive())
            return;
    }

    private bool CanServe()
    {
        // True only for an in-play ball being served that BallServeDanger does not flag.
        return ball.IsActivelyInMatch() && ball.GetIsServing() && !BallServeDanger();
    }

    public bool CanSpecial()
    {
        // Random.value is never below zero, so levels with a specialChance of 0 never pass; the
        // speed test also refuses specials once the ball reaches the panic speed.
        return (Random.value < specialChance && ball.GetPixelFlySpeed() < panicOnSpeed);
    }
}
