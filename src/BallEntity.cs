/*
 * Runs one ball in play. It holds tuning speeds and durations, a set of named visuals (a 2D sprite
 * with trail, a 3D model, and glow, grind, shock, bunt, candy, bubble and cuff overlays), a
 * hitbox, and a state machine driven through ballData. SetBallState is where every state change is
 * entered: it resets the timer and collision flags, hides overlays that don't belong to the new
 * state, sets the starting velocity, and then picks animations through SetStateAnimation.
 * UpdateState runs every tick and either recomputes velocity from flyDirection and a speed for
 * that state, or steps through the appear, serve and stick timelines, or works the chain with a
 * CopPlayer. The scale and rotation overrides copy values into ballData so that LoadedState can
 * restore the visuals after a saved state is loaded.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using TMPro;


public class BallEntity : GetHitBallEntity
{
    public static int MAX_VISUALS = 11;


    public BallEntity()
    {

    }

    /// <summary>
    /// Calls base first so the assignments below replace any defaults it sets. Speeds are counts
    /// times World.FPIXEL60_SIZE. Accelerations carry an extra factor of 60 because they are
    /// applied per second through World.FDELTA_TIME, as gravityForce is in the BUNTED case of
    /// UpdateState.
    /// </summary>
    public override void SetEntityValues()
    {
        base.SetEntityValues();

        floatf pixel = World.FPIXEL60_SIZE;
        // One sixtieth of a second, used to count stun durations in ticks. For example,
        // wallStunDuration = 4 * delta ≈ 0.067 s and cuffedWallStunDuration = 20 * delta ≈ 0.333
        // s.
        floatf delta = floatf.one / (floatf)60m;

        // Given in seconds, not in ticks.
        deadDuration = (floatf)1.5m;
        wallStunDuration = delta * 4;
        pongWallStunDuration = delta * 8;
        cuffedWallStunDuration = delta * 20;

        // These fixed speeds are used as they are: soundBallSpeed on entering SOUNDBALL and
        // pongBallSpeed on entering PONGBALL. Neither one depends on flySpeed.
        soundBallSpeed = (floatf)32m * pixel;
        pongBallSpeed = (floatf)34m * pixel;

        wallGrindAcc = (floatf)3.8m * pixel * 60;
        wallGrindSpeed = (floatf)38.0m * pixel;
        // Candy speed is clamped on both sides. For example, a flySpeed of 60 units becomes 50 and
        // a flySpeed of 10 becomes 20, both in UpdateState and on entering CANDYBALL.
        candyBallMaxSpeed = (floatf)50.0m * pixel;
        candyBallMinSpeed = (floatf)20m * pixel;
        pitchedBallMinSpeed = (floatf)42m * pixel;
        // These lines use float literals times World.FPIXEL60_SIZE, which is the same unit as the
        // pixel alias above.
        invisiballSpeed = 30f * World.FPIXEL60_SIZE;
        kickflipBallMinSpeed = 35f * World.FPIXEL60_SIZE;
        graffitiBallMinSpeed = 30f * World.FPIXEL60_SIZE;
        snipeBallMinSpeed= 20f * World.FPIXEL60_SIZE;
        cuffBallSpeed = 40f * World.FPIXEL60_SIZE;
        cuffBallMaxSpeed = 70f * World.FPIXEL60_SIZE;

        // Inside the bubble the ball crawls at 5 units. On the way out, flySpeed is clamped to the
        // 32..70 range in the BUBBLEBALL_OUT case.
        bubbleBallInSpeed = 5f * World.FPIXEL60_SIZE;
        bubbleBallOutMinSpeed = 32f * World.FPIXEL60_SIZE;
        bubbleBallOutMaxSpeed = 70f * World.FPIXEL60_SIZE;

        // In BUNTED, each tick subtracts gravityForce * FDELTA_TIME from velocity.y. With a 1/60 s
        // tick that is 0.5 pixel units per tick, down to a floor of -maxGravity (15 units).
        gravityForce = ((floatf)0.5m * pixel) * 60;
        maxGravity = ((floatf)15m) * pixel;

        // A million units is far above every other speed here, so this bound does not limit normal
        // play.
        maxFlySpeed = ((floatf)1000000m) * pixel;
        // Read from the current match settings when values are set. CleanUp and the entry to READY
        // reset flySpeed to this value.
        minFlySpeed = GameSettings.current.minSpeed * pixel;

        ballType = BallType.REGULAR;
    }

    /// <summary>
    /// Cell size of the ball sprite sheet. main2D uses it as its frame size.
    /// </summary>
    public static Vector2i GetFrameSize()
    {
        return new Vector2i(64, 64);
    }

    /// <summary>
    /// Registers every named visual that GetVisual and PlayAnim look up elsewhere in this class.
    /// Each overlay is put to "off" right after it is set up, so at first only the ball itself
    /// shows. The render queue values (1999 glow, 1998 grind, shock and bubble, 1900 bunt) order
    /// the overlays, since Unity draws lower queue values earlier.
    /// </summary>
    public override void SetEntityVisuals()
    {
        entityLayer = Layer.GAMEPLAY;

        ballSprite = "ball";

        SetVisualSprite("main2D", ballSprite, Team.NONE, true, false,
            GetFrameSize(), Vector2i.zero, 0, false, 1f, Layer.GAMEPLAY);

        // The trail belongs to the ball's 2D sprite. It is later refreshed through main2D
        // (UpdateBallShadowAndTrail, AlignTrailGraphic) and switched on and off by
        // CheckTrailActive.
        AddBallTrail(90);

        //glow
        SetVisualSprite("glowVisual", "serveGlowEffect_1", false, false,
            new Vector2i(200, 200), default, 0f, true, 0f, Layer.GAMEPLAY);

        // The 200x200 glow sheet is shrunk to 0.64, which is 128 pixels across.
        GetVisual("glowVisual").SetScale(Vector3.one * 0.64f);
        GetVisual("glowVisual").SetAllMaterialsRenderQueue(1999);

        List<int> frames;
        frames = new List<int>();
        frames.Add(0);
        frames.Add(1);
        frames.Add(2);
        frames.Add(3);
        frames.Add(4);
        frames.Add(5);
        frames.Add(6);
        frames.Add(7);
        frames.Add(8);
        frames.Add(9);
        frames.Add(10);
        frames.Add(11);
        frames.Add(12);
        frames.Add(13);
        frames.Add(14);
        frames.Add(15);

        // A 16-frame glow loop at speed 20. UpdateAnimatableEntity turns it on while the ball is
        // serving or stuck to a player.
        AddSpriteAnim("glow", frames, 20, true, true);

        PlayAnim("off", "glowVisual");

        SetVisualSprite("grindVisual", "ballGrind", false, false,
            new Vector2i(256, 256), default, 0f, true, 0f, Layer.GAMEPLAY);
        GetVisual("grindVisual").SetAllMaterialsRenderQueue(1998);

        SetVisualSprite("shockVisual", "spark_circle_sheet", false, false, 
            new Vector2i(200, 200), default, 0f, true, 0f, Layer.GAMEPLAY);

        var shockVisual = GetVisual("shockVisual");
        shockVisual.SetScale(Vector3.one);

        // A fresh list holding the 12 frames of the spark sheet used by the shock overlay.
        frames = new List<int>();
        frames.Add(0);
        frames.Add(1);
        frames.Add(2);
        frames.Add(3);
        frames.Add(4);
        frames.Add(5);
        frames.Add(6);
        frames.Add(7);
        frames.Add(8);
        frames.Add(9);
        frames.Add(10);
        frames.Add(11);

        // Played on shockVisual only while the SHOCK powerup is active (see
        // UpdateAnimatableEntity).
        AddSpriteAnim("shock", frames, 20, true, true);

        PlayAnim("off", "shockVisual");
        GetVisual("shockVisual").SetAllMaterialsRenderQueue(1998);

        //Bunt Effects
        SetVisualSprite("buntVisual", "buntEffect", false, false,
            new Vector2i(128, 128), default, 0f, true, 0f, Layer.GAMEPLAY);

        var buntVisual = GetVisual("buntVisual");
        buntVisual.SetScale(Vector3.one * 0.6f);
        buntVisual.SetAllMaterialsRenderQueue(1900);

        // Five bunt frames at speed 30. SetStateAnimation plays them when entering BUNTED, and
        // SetBallState turns them off in every other state.
        frames = new List<int>();
        frames.Add(0);
        frames.Add(1);
        frames.Add(2);
        frames.Add(3);
        frames.Add(4);

        AddSpriteAnim("bunt", frames, 30, true, true);

        PlayAnim("off", "buntVisual");

        //special balls
        SetVisualModel("candyBallVisual", ModelValues.GameModel("candyBall",
            new string[] { "candyBallMat" }, 1f, 0, string.Empty), true, true);

        // Automatic flipping is off. SetStateAnimation picks direction itself with candyRight or
        // candyLeft, based on the sign of flyDirection.x.
        GetVisual("candyBallVisual").flipMode = FlipMode.NOT_AUTO;

        //bubbleball
        SetVisualSprite("bubbleVisual", "bubble", false, false, new Vector2i(256, 256), 
            default, 0f, true, 0f, Layer.GAMEPLAY);

        // For any name other than "main", the SetScale override below passes straight to base, so
        // only this visual is scaled.
        SetScale(0.7f, "bubbleVisual");

        GetVisual("bubbleVisual").flipMode = FlipMode.NOT_AUTO;
        GetVisual("bubbleVisual").SetAllMaterialsRenderQueue(1998);

        //cuffball
        SetVisualModel("cuffVisual", ModelValues.GameModel("cuff",
            new string[] { "cuffMat" }, 1f, 0, string.Empty), false, true);

        // As with the candy model, direction comes from the cuffRight and cuffLeft animations
        // rather than automatic flipping.
        GetVisual("cuffVisual").flipMode = FlipMode.NOT_AUTO;

        SetScale(0.84f, "cuffVisual");

        PlayAnim("off", "cuffVisual");

        //Regular Ball
        SetVisualModel("main", ModelValues.GameModel("ball",
            new string[] { "ballMat", "multiballMat" }), false, true);

        // The neutral scale that pong, wall-grind, sticking and several powerup animations restore
        // through SetScale(standardScale, "main").
        standardScale = 1f;
        GetVisual("main").flipMode = FlipMode.NOT_AUTO;
    }

    /// <summary>
    /// Runs after the main visuals each frame. A flying cuffed ball has its cuff model turned to
    /// point from the last hitter toward the ball, so the chain follows the line between them. The
    /// angle is left alone during hitstun. In the bubble stuns and in BUBBLEBALL, the bubble is
    /// held upright at 0.
    /// </summary>
    protected override void UpdateSecondaryVisuals()
    {
        GetVisual("main2D").UpdateBallShadowAndTrail(this);

        if(IsActiveCuffedBall() && ballData.ballState != BallState.HITSTUN)
        {
            // The direction is the ball's position minus the hitter's position. For example,
            // hitter (0,0) and ball (3,3) give (3,3), which Math.DirectionToAngle turns into the
            // angle applied below.
            Vector2f dir = GetPosition() - GetLastPlayerHitter().GetPosition();
            SetLocalRotation((float)Math.DirectionToAngle(dir), "cuffVisual");
        }
        else if(ballData.hitstunState == HitstunState.BUBBLE_STUN ||
            ballData.hitstunState == HitstunState.BUBBLE_WALL_STUN ||
            ballData.ballState == BallState.BUBBLEBALL)
        {
            SetLocalRotation(0, "bubbleVisual");
        }
    }

    /// <summary>
    /// Switches main2D to normal2D for a moment and then back to off. In between, each trail
    /// segment gets UVs for the given heading, plus main2D's parent local rotation and its own
    /// local scale, so the trail copies match the sprite's orientation.
    /// </summary>
    public override void AlignTrailGraphic(Side heading)
    {
        PlayAnim("normal2D", "main2D");

        Visual main2D = GetVisual("main2D");

        Quaternion localRot = main2D.tf.parent.localRotation;
        Vector3 localScale = main2D.tf.localScale;

        // Nothing is touched unless a trail exists and is currently active.
        if (main2D.hasTrail && main2D.trailActive)
        {
            // The loop count comes from objectsTrail, and meshFilterTrail and transformsTrail are
            // read at the same index, so all three arrays need matching lengths.
            for (int n = 0; n < main2D.objectsTrail.Length; n++)
            {
                main2D.UpdateUv(main2D.meshFilterTrail[n].mesh, heading);                
                main2D.transformsTrail[n].localRotation = localRot;
                main2D.transformsTrail[n].localScale = localScale;
            }
        }

        PlayAnim("off", "main2D");
    }

    public override void SetEntityBoxes()
    {
        // A 20x20 box in World.FPIXEL_SIZE units, centred on the ball with no offset. Kept in
        // hitbox for the CUFFEDBALL_STAY overlap test and the debug gizmos.
        hitbox = AddBox(new Box(GetPosition(), Vector2f.zero, new Vector2f(20, 20) * World.FPIXEL_SIZE, BoxType.HITBOX));
    }

    /// <summary>
    /// Static, so the idle sequence can be built without a ball instance. It returns the 12 frames
    /// and passes the playback speed (15) back through the out parameter.
    /// </summary>
    public static List<int> GetIdleAnim(out floatf speed)
    {
        speed = 15m;

        List<int> frames;
        frames = new List<int>();
        frames.Add(0);
        frames.Add(1);
        frames.Add(2);
        frames.Add(3);
        frames.Add(4);
        frames.Add(5);
        frames.Add(6);
        frames.Add(7);
        frames.Add(8);
        frames.Add(9);
        frames.Add(10);
        frames.Add(11);

        return frames;
    }

    /// <summary>
    /// Builds the sprite animations after the visuals exist. normal2D starts on main2D and grind
    /// starts on grindVisual right away, but UpdateAnimatableEntity switches grind on or off every
    /// frame afterwards.
    /// </summary>
    public override void SetEntityAnimations()
    {
        floatf idleSpeed;
        var frames = GetIdleAnim(out idleSpeed);
        AddSpriteAnim("normal2D", frames, idleSpeed, true, true);
        PlayAnim("normal2D", "main2D");

        frames = new List<int>();
        frames.Add(0);
        frames.Add(1);
        frames.Add(2);
        frames.Add(3);
        frames.Add(4);
        frames.Add(5);
        AddSpriteAnim("grind", frames, 30m, true, true);
        PlayAnim("grind", "grindVisual");

        frames = new List<int>();
        frames.Add(0);
        frames.Add(1);
        frames.Add(2);
        frames.Add(3);
        frames.Add(4);
        frames.Add(5);
        frames.Add(6);
        frames.Add(7);
        frames.Add(8);
        frames.Add(9);
        frames.Add(10);
        frames.Add(11);

        // Both bubble animations are registered with speed 0. The SetAnimInfo calls below give
        // them their real speeds (21 and 30), and the startup, which does not loop, is chained
        // into the looping "bubble".
        AddSpriteAnim("bubbleStartup", frames, 0f, true, true);

        frames = new List<int>();
        frames.Add(12);
        frames.Add(13);
        frames.Add(14);

        AddSpriteAnim("bubble", frames, 0f, true, true);

        // The fourth argument names the animation that follows the startup, so SetStateAnimation
        // only has to start "bubbleStartup".
        SetAnimInfo("bubbleStartup", 21f, false, "bubble");
        PlayAnim("off", "bubbleVisual");

        SetAnimInfo("bubble", 30f, true);

        // Called after the bubble settings. The heal and transform entries that follow set
        // playback info, and healIn is chained into healIdle.
        AddClipsToAnimInfo();

        SetAnimInfo("healIn", 1m, false, "healIdle");
        SetAnimInfo("transformLeft", 1m, false);
        SetAnimInfo("transformRight", 1m, false);
    }

    /// <summary>
    /// CleanUp runs first because it sets lastHitterIndex to NO_PLAYER_INDEX. Swapping the two
    /// steps would wipe out toPlayer. APPEAR then starts the appear → serve sequence run by
    /// UpdateState.
    /// </summary>
    public void Spawn(int toPlayer)
    {
        CleanUp();
        ballData.lastHitterIndex = toPlayer;
        SetBallState(BallState.APPEAR);
    }

    /// <summary>
    /// Resets rally data before a new spawn. cuffBallOwner goes back to -1, which is the value
    /// LoadedState checks for. combo goes to 0 and the volleyball combos get a new array of four
    /// zeros. All four overlays are hidden, the ball faces down, and the main model is sized for
    /// speed 0.
    /// </summary>
    public virtual void CleanUp()
    {
        ballData.flySpeed = minFlySpeed;
        ballData.velocity = Vector2f.zero;
        ballData.lastHitterIndex = World.NO_PLAYER_INDEX;
        ballData.lastVictimIndex = World.NO_PLAYER_INDEX;
        ballData.isDirect = false;
        ballData.fromSpecial = false;
        ballData.fromShortendHitstun = false;
        ballData.fromDownBunt = false;
        ballData.cuffBallOwner = -1;

        ballData.combo = 0;

        ballData.volleyballCombos = new int[4];

        PlayAnim("off", "bubbleVisual");
        PlayAnim("off", "cuffVisual");
        PlayAnim("off", "grindVisual");
        PlayAnim("off", "buntVisual");

        TurnToDirection(Vector2f.down);
        SizeToSpeed(0, "main");
    }

    /// <summary>
    /// Called once per tick. timeSinceHit stops during hitstun, while stateTimer always advances
    /// and is reset to 0 in SetBallState. Most states rebuild velocity every tick as flyDirection
    /// times a speed for that state, so a change to flySpeed or flyDirection takes effect on the
    /// next tick.
    /// </summary>
    public override void UpdateState()
    {
        if (ballData.ballState != BallState.HITSTUN)
        {
            // Left frozen during hitstun, so it only counts time the ball spends free.
            ballData.timeSinceHit += World.FDELTA_TIME;
        }

        ballData.stateTimer += World.FDELTA_TIME;

        UpdatePowerups();

        switch (ballData.ballState)
        {
            // ACTIVE has no floor or ceiling applied here. Any limits on flySpeed are set wherever
            // it is written.
            case BallState.ACTIVE:
                ballData.velocity = ballData.flyDirection * ballData.flySpeed;
                break;
            case BallState.CUFFEDBALL:
                ballData.velocity = ballData.flyDirection * cuffBallSpeed;
                break;
            case BallState.BUBBLEBALL:
                ballData.velocity = ballData.flyDirection * bubbleBallInSpeed;
                UpdateBubbleBall();
                break;
            case BallState.BUBBLEBALL_OUT:
                // Clamp example: a flySpeed of 80 units comes out at 70, and a flySpeed of 10
                // comes out at 32.
                ballData.velocity = ballData.flyDirection * floatf.Clamp(ballData.flySpeed, bubbleBallOutMinSpeed, bubbleBallOutMaxSpeed);
                UpdateBubbleBall();
                break;
            case BallState.GRAFFITIBALL:
                // Max only gives a floor. For example, a flySpeed of 25 becomes 30 here, while 45
                // stays 45.
                ballData.velocity = ballData.flyDirection * floatf.Max(ballData.flySpeed, graffitiBallMinSpeed);
                break;
            // The last hitter steers the shock ball with the direction inputs. Opposite inputs
            // cancel, and with no input held the old direction is kept. Each tick adds 2 units
            // along the direction, and the total speed is capped at 14.
            case BallState.SHOCKBALL:
                SizeToSpeed(0, "main");

                PlayerEntity lastPlayer = GetLastPlayerHitter();

                Vector2f dir = Vector2f.zero;
                dir.x += lastPlayer.GetInput(InputAction.RIGHT) ? 1 : 0;
                dir.x -= lastPlayer.GetInput(InputAction.LEFT) ? 1 : 0;
                dir.y += lastPlayer.GetInput(InputAction.UP) ? 1 : 0;
                dir.y -= lastPlayer.GetInput(InputAction.DOWN) ? 1 : 0;

                // Normalising gives diagonal input the same unit length as straight input. For
                // example, right and up give (1,1), which becomes about (0.707, 0.707).
                dir = dir.normalized;

                if (dir != Vector2f.zero)
                {
                    ballData.flyDirection = dir;
                }

                ballData.velocity += ballData.flyDirection * 2m * World.FPIXEL60_SIZE;

                // Cap example: velocity (13,0) plus an up push of (0,2) gives (13,2), about 13.15,
                // which is kept. After a few more pushes the length passes 14 and is scaled back
                // to 14 along the same heading.
                if (ballData.velocity.magnitude > 14m * World.FPIXEL60_SIZE)
                {
                    ballData.velocity = 14m * World.FPIXEL60_SIZE * ballData.velocity.normalized;
                }
                break;
            case BallState.CANDYBALL:
                ballData.velocity = ballData.flyDirection * floatf.Clamp(ballData.flySpeed, candyBallMinSpeed, candyBallMaxSpeed);
                break;
            case BallState.PITCHEDBALL:
                ballData.velocity = ballData.flyDirection * floatf.Max(ballData.flySpeed, pitchedBallMinSpeed);
                break;
            case BallState.SHADOWBALL:
                // The shadow ball ignores flySpeed and always moves at invisiballSpeed.
                ballData.velocity = ballData.flyDirection * invisiballSpeed;
                break;
            case BallState.KICKFLIPBALL:
                ballData.velocity = ballData.flyDirection * floatf.Max(ballData.flySpeed, kickflipBallMinSpeed);
                break;
            case BallState.SNIPEBALL:
                ballData.velocity = ballData.flyDirection * floatf.Max(ballData.flySpeed, snipeBallMinSpeed);
                break;
            // Pong, wall-grind and sound balls compute their motion in their own Update methods.
            case BallState.PONGBALL:
                UpdatePongBall();
                break;
            case BallState.WALLGRINDBALL:
                UpdateWallGrindBall();
                break;
            case BallState.SOUNDBALL:
                UpdateSoundBall();
                break;
            // The four sticking states share one handler, which uses the state passed in to pick
            // speed, cuff handling and timeout.
            case BallState.STICK_TO_PLAYER:
            case BallState.STICK_TO_PLAYER_SERVE:
            case BallState.STICK_TO_PLAYER_CUFFED:
            case BallState.STICK_TO_PLAYER_POWERUP:
                UpdateSticking(ballData.ballState);
                break;
            // The returning cuff ball is caught when it is within 0.5 units of the cop's sticking
            // point or when its hitbox overlaps the cop's moveBox. It is then snapped in place,
            // both it and the cop are stopped, the cop is told the cuff is back, and the ball is
            // handed over as STICK_TO_PLAYER_CUFFED. Until then the chain keeps retracting every
            // tick.
            case BallState.CUFFEDBALL_STAY:
                CopPlayer copPlayer = PlayerHandler.instance.GetPlayerEntity(ballData.cuffBallOwner) as CopPlayer;
                Vector2f stickPos = copPlayer.GetStickingBallPos();
                Vector2f displacement = stickPos - GetPosition();

                if(displacement.magnitude < 0.5m || hitbox.Intersects(copPlayer.moveBox, true, true))
                {
                    SetPosition(stickPos);
                    ballData.velocity = Vector2f.zero;
                    copPlayer.CuffReturned(this);
                    copPlayer.playerData.velocity = Vector2f.zero;
                    copPlayer.GiveBall(BallState.STICK_TO_PLAYER_CUFFED, this);
                }
                else
                {
                    copPlayer.RetractChain();
                }
                break;
            // Serve timeline. The glow turns 100 units per second. After 0.5 s the ball falls at
            // 15 units per tick until it is 105 pixel units above the stage floor. It is then
            // pinned at 90 and held there. At 2.5 s volleyball launches it upward as BUNTED, and
            // other modes set it READY.
            case BallState.SERVE:
                ballData.glowRotation += World.FDELTA_TIME * 100m;

                if(ballData.stateTimer >= 0.5m)
                {
                    // In volleyball a teamless ball just hovers here. break leaves the whole
                    // switch each tick until a team is assigned.
                    if(GameSettings.current.gameMode == GameMode.VOLLEYBALL && GetTeam() == Team.NONE)
                    {
                        break;
                    }

                    Vector2f ballPos = GetPosition();

                    // The pinned height (90) is below the drop limit (105), so once the ball is
                    // pinned this branch is not taken again and the ball stays put.
                    if (ballPos.y > world.stageMin.y + 105m * World.FPIXEL_SIZE)
                    {
                        ballData.velocity = new Vector2f(0, -15m * World.FPIXEL60_SIZE);
                    }
                    else
                    {
                        SetPosition(new Vector2f(GetPosition().x, world.stageMin.y + 90m * World.FPIXEL_SIZE));
                        ballData.velocity = Vector2f.zero;

                        // stateTimer counts from when SERVE was entered, so the 2.5 s includes the
                        // 0.5 s wait and the fall.
                        if(ballData.stateTimer >= 2.5m)
                        {
                            SetPosition(new Vector2f(GetPosition().x, world.stageMin.y + 90m * World.FPIXEL_SIZE));
                            
                            if (GameSettings.current.gameMode == GameMode.VOLLEYBALL)
                            {
                                effectHandler.CreateServeEndEffect(GetPosition(), ballData.team);
                                ballData.flyDirection = Vector2f.up;
                                SetBallState(BallState.BUNTED);
                                break;
                            }
                            else
                            {
                                effectHandler.CreateServeEndEffect(GetPosition(), ballData.team);
                                SetBallState(BallState.READY);
                            }
                       }
                    }
                }
                break;
            // After 0.8 s SERVE is entered first, so its entry work runs (spawn position, corpses
            // made non-colliding, energy reset). Only then is the ball handed to the last hitter
            // as a serve stick.
            case BallState.SERVE_TO_STICK:
                ballData.glowRotation += World.FDELTA_TIME * 100m;

                if (ballData.stateTimer >= 0.8m)
                {
                    SetBallState(BallState.SERVE);
                    GetLastPlayerHitter().GiveBall(BallState.STICK_TO_PLAYER_SERVE, this);
                }
                break;
            case BallState.READY:
                ballData.velocity = Vector2f.zero;
                break;
            // Both appear states wait 0.5 s and then choose the next step. The debug flag forces a
            // teamless serve. Volleyball and strikers always serve. Otherwise a ball with a team
            // goes to SERVE_TO_STICK, and a teamless ball serves.
            case BallState.APPEAR:
            case BallState.APPEAR_HIGH:

                if(ballData.stateTimer >= 0.5m)
                {
                    if (DebugSettings.instance.noPlayerServe)
                    {
                        SetToTeam(Team.NONE);
                        SetBallState(BallState.SERVE);
                        break;
                    }

                    if (GameSettings.current.gameMode == GameMode.VOLLEYBALL || GameSettings.current.gameMode == GameMode.STRIKERS)
                    {
                        SetBallState(BallState.SERVE);
                    }
                    else if (GetTeam() != Team.NONE)
                    {
                        SetBallState(BallState.SERVE_TO_STICK);
                    }
                    else
                    {
                        SetBallState(BallState.SERVE);
                    }     
                }
                break;
            // For a cuffed ball in wall stun, the cop's chain extends while hitstunTimer is at
            // least 0.1 below hitstunDuration, and retracts otherwise. With the cuffed wall stun
            // of 20/60 ≈ 0.333 s, retraction starts once the timer passes about 0.233.
            case BallState.HITSTUN:
                UpdateHitstun();

                if(ballData.hitstunState == HitstunState.WALL_STUN && IsActiveCuffedBall())
                {
                    CopPlayer copPlayer2 = PlayerHandler.instance.GetPlayerEntity(ballData.lastHitterIndex) as CopPlayer;

                    if(copPlayer2 != null)
                    {
                        if (ballData.hitstunTimer + 0.1m <= ballData.hitstunDuration)
                        {
                            copPlayer2.ExtendChain();
                        }
                        else
                        {
                            copPlayer2.RetractChain();
                        }
                    }
                }

                break;
            // Only the vertical part changes, so a bunt keeps its sideways speed while gravity
            // pulls it down to the -maxGravity floor.
            case BallState.BUNTED:
                ballData.velocity.y -= gravityForce * World.FDELTA_TIME;
                if (ballData.velocity.y < -maxGravity) { ballData.velocity.y = -maxGravity; }
                break;
            case BallState.STANDBY:
            case BallState.DEAD:
            case BallState.NOT_INGAME:

                // If a cuffed ball leaves play, the cop's cuff is interrupted every tick it stays
                // in one of these states.
                if(IsActiveCuffedBall())
                {
                    CopPlayer copPlayer3 = PlayerHandler.instance.GetPlayerEntity(ballData.lastHitterIndex) as CopPlayer;

                    if(copPlayer3 != null)
                    {
                        copPlayer3.InterruptCuff(this);
                    }
                }

                break;
        }
    }

    /// <summary>
    /// Pulls the ball to the last hitter's sticking point. The point is raised by ballIndex * 0.3,
    /// so balls 0, 1 and 2 sit at +0, +0.3 and +0.6 instead of overlapping. The ball moves toward
    /// it at speed 10, or at cuffBallSpeed when cuffed, and snaps in once it is within 1 unit. The
    /// heal powerup, powerup animations and release timeouts are then applied.
    /// </summary>
    public void UpdateSticking(BallState ballState)
    {
        PlayerEntity player = PlayerHandler.instance.GetPlayerEntity(ballData.lastHitterIndex);

        Vector2f stickPos = player.GetStickingBallPos();
        stickPos.y += ballIndex * 0.3m;
        Vector2f displacement = stickPos - GetPosition();
        // The plain value 10 is not scaled by the pixel factor, unlike the cuff speed.
        floatf speed = (ballState == BallState.STICK_TO_PLAYER_CUFFED) ? cuffBallSpeed : 10;
        ballData.velocity = displacement.normalized * speed;


        if (displacement.magnitude < 1)
        {
            SetPosition(stickPos);
            ballData.velocity = Vector2f.zero;

            if (MatchPowerupIs(Powerup.HEAL))
            {
                // healIn chains into healIdle, and both names contain "heal", so this test starts
                // healIn and its sound only once rather than every tick.
                if(!GetAnimDataOfVisual("main").currentAnim.Contains("heal"))
                {
                    PlayAnim("healIn", "main");
                    PlaySfx(Sfx.POWERUP_HEAL);
                }

                // Healing is scaled by the tick length, so one second stuck to a player adds 0.15
                // HP.
                player.AddHP(0.15m * World.FDELTA_TIME);
            }

            if (ballState == BallState.STICK_TO_PLAYER_CUFFED)
            {
                (player as CopPlayer).CuffReturned(this);
            }
        }
        else if (ballState == BallState.STICK_TO_PLAYER_CUFFED)
        {
            (player as CopPlayer).RetractChain();
        }

        // The powerup animation is chosen again every tick, so a change of heading switches
        // between the Right and Left versions while the ball is held.
        Powerup powerup2 = powerupHandler.GetMatchPowerup();

        if (powerup2 == Powerup.SHOCK)
        {
            if (player.playerData.heading == Side.RIGHT)
            {
                PlayAnim("rcRight", "main");
            }
            else
            {
                PlayAnim("rcLeft", "main");
            }
        }
        else if(MatchPowerupIsRandomAngle())
        {
            PlayAnim("randomStil", "main");
        }
        else if(MatchPowerupIsWarp())
        {
            if (player.playerData.heading == Side.RIGHT)
            {
                PlayAnim("warpRight", "main");
            }
            else
            {
                PlayAnim("warpLeft", "main");
            }
        }
        else if (powerup2 == Powerup.MULTIBALL)
        {
            PlayAnim("multiball", "main");
        }
        else if (powerup2 == Powerup.INVISIBLE)
        {
            PlayAnim("ultraStill", "main");
        }
        else if (powerup2 == Powerup.PHANTOM)
        {
            PlayAnim("phantomStill", "main");
        }

        // stateTimer was reset when the sticking state was entered. A serve stick is released
        // after 3.5 s, a powerup stick never times out here, and the other sticking states release
        // after 1.5 s.
        if (ballState == BallState.STICK_TO_PLAYER_SERVE)
        {
            if (ballData.stateTimer > 3.5m)
            {
                Unstick();
            }
        }
        else if (ballState != BallState.STICK_TO_PLAYER_POWERUP)
        {
            if (ballData.stateTimer > 1.5m)
            {
                Unstick();
            }
        }
    }

    /// <summary>
    /// Forces the holder to drop the ball. Its abilities are interrupted and its state is set to
    /// GRAB_LOSE_BALL. It is pushed 12 units away from the ball's side, or 7.2 in the air: a ball
    /// to the right of the player gives -12. The ball then gets a deflect effect and sound, is
    /// bunted, and its cuff overlay is hidden.
    /// </summary>
    public void Unstick()
    {
        var lastHitter = GetLastPlayerHitter();
        lastHitter.InterruptAbilities();
        lastHitter.SetAbilityState("GRAB_LOSE_BALL");

        Vector2f ballPos = GetPosition();
        // When the ball is exactly level with the player in x, the test is false and the push goes
        // to +1, to the right.
        floatf dir = ballPos.x > lastHitter.GetPosition().x ? -1f : 1f;

        if (!lastHitter.OnGround())
        {
            dir *= 0.6m;
        }

        lastHitter.abilityData.velocity = new Vector2f(12 * dir, 0);

        EffectHandler.instance.CreateDeflectHitEffect(GetPosition(), GetTeam());
        PlaySfx(Sfx.DEFLECT);
        bouncingData.flyDirection = Vector2f.up;
        SetBallState(BallState.BUNTED);
        PlayAnim("off", "cuffVisual");
    }

    /// <summary>
    /// Per-frame overlay control, skipped while the ball is out of play. In a powerup match the
    /// glow shows only for a powerup stick. An active SHOCK chooses rcRight when velocity.x &gt; 0
    /// and rcLeft otherwise, including at zero. Without powerups the glow shows while serving or
    /// stuck (except for a cuffed stick), but never during SERVE_TO_STICK.
    /// </summary>
    public override void UpdateAnimatableEntity()
    {
        if (ballData.ballState == BallState.NOT_INGAME ||
            ballData.ballState == BallState.STANDBY)
        {
            return;
        }

        if (PowerupInMatch())
        {
            if (ballData.ballState == BallState.STICK_TO_PLAYER_POWERUP)
            {
                PlayAnim("glow", "glowVisual");
            }
            else
            {
                PlayAnim("off", "glowVisual");
            }

            if (MatchPowerupIs(Powerup.SHOCK, PowerupPhase.ACTIVE))
            {
                if (ballData.velocity.x > 0)
                {
                    PlayAnim("rcRight", "main");
                }
                else
                {
                    PlayAnim("rcLeft", "main");
                }

                PlayAnim("shock", "shockVisual");
            }
            else if (MatchPowerupIs(Powerup.INVISIBLE, PowerupPhase.ACTIVE))
            {
                PlayAnim("off", "glowVisual");
            }
        }
        else
        {
            if ((GetIsServing() ||
                IsStickingToPlayer() && ballData.ballState != BallState.STICK_TO_PLAYER_CUFFED) &&
                ballData.ballState != BallState.SERVE_TO_STICK)
            {
                PlayAnim("glow", "glowVisual");
            }
            else
            {
                PlayAnim("off", "glowVisual");
                PlayAnim("off", "shockVisual");
            }
        }

        // Grind sparks need all of these: more than 0.2 s of hitstun left, a pixel speed over 100,
        // a hit made by a player, a stun that is neither eaten nor teleport, and no active parry
        // on the hitter.
        if(RemainingHitstunTime() > 0.2m && GetPixelFlySpeed() > 100 && 
            InHitstunByAPlayer() && ballData.hitstunState != HitstunState.EATEN_STUN &&
            ballData.hitstunState != HitstunState.TELEPORT_STUN &&
            GetLastPlayerHitter().playerData.parryActiveTimer == 0)
        {
            PlayAnim("grind", "grindVisual");
        }
        else
        {
            PlayAnim("off", "grindVisual");
        }

        // Called last, so the base update sees the animations chosen above.
        base.UpdateAnimatableEntity();
    }

    /// <summary>
    /// The entry point for every state change. The order matters. States are written first and the
    /// flags default to true. The timer is reset and CheckTrailActive reads the new state. Overlays
    /// that don't belong are hidden, the entry code for the state runs, the invisible powerup hides
    /// the model, and ActivateBoxes runs last to match the final flags.
    /// </summary>
    public override void SetBallState(BallState ballState, HitstunState hitstunState = HitstunState.NONE)
    {
        ballData.hitstunState = hitstunState;
        ballData.ballState = ballState;

        ballData.hasStageCollision = true;
        ballData.canBeHitByPlayer = true;
        ballData.canHitPlayer = true;

        ballData.stateTimer = 0;

        CheckTrailActive();

        // In CANDYBALL or a candy stun the candy model replaces the ball, so the main model is
        // hidden. In every other case the candy model is hidden.
        if(ballState != BallState.CANDYBALL &&
            hitstunState != HitstunState.CANDY_STUN)
        {
            PlayAnim("off", "candyBallVisual");
        }
        else
        {
            PlayAnim("off", "main");
        }

        // The cuff overlay stays up only in HITSTUN, CUFFEDBALL and STICK_TO_PLAYER_CUFFED.
        // CUFFEDBALL_STAY hides it here, and SetStateAnimation then plays cuffRight or cuffLeft on
        // it again.
        switch (ballState)
        {
            case BallState.HITSTUN:
                break;
            case BallState.CUFFEDBALL:
                break;
            case BallState.STICK_TO_PLAYER_CUFFED:
                break;
            default:
                PlayAnim("off", "cuffVisual");
                break;
        }

        if(ballState != BallState.BUBBLEBALL)
        {
            PlayAnim("off", "bubbleVisual");
        }

        if (ballState != BallState.BUNTED)
        {
            PlayAnim("off", "buntVisual");
        }

        switch (ballState)
        {
            case BallState.ACTIVE:
                ballData.velocity = ballData.flyDirection * ballData.flySpeed;
                TurnToDirection(ballData.flyDirection);
                SizeToSpeed(ballData.flySpeed, "main");
                SetStateAnimation(ballState, hitstunState);
                break;
            case BallState.CUFFEDBALL:
                ballData.velocity = ballData.flyDirection * ballData.flySpeed;
                SetParentRotation(0, "main");
                SizeToSpeed(0, "main");
                SetStateAnimation(ballState, hitstunState);
                break;
            // Pong moves at a fixed speed, and its aim side and grind side are cleared so each
            // pong starts with neither set.
            case BallState.PONGBALL:
                ballData.velocity = ballData.flyDirection * pongBallSpeed;
                SetScale(standardScale, "main");
                ballData.pongAim = Side.NONE;
                ballData.wallGrindSide = Side.NONE;
                break;
            case BallState.WALLGRINDBALL:
                ballData.velocity = Vector2f.zero;
                SetScale(standardScale, "main");
                break;
            case BallState.CANDYBALL:
                ballData.specialHitVertWall = false;
                ballData.specialHitHoriWall = false;
                ballData.velocity = ballData.flyDirection * floatf.Clamp(ballData.flySpeed, candyBallMinSpeed, candyBallMaxSpeed);
                TurnToDirection(ballData.flyDirection);
                SizeToSpeed(floatf.Min(ballData.flySpeed, candyBallMaxSpeed), "main");
                SetStateAnimation(ballState, hitstunState);
                break;
            case BallState.BUBBLEBALL:
                ballData.velocity = ballData.flyDirection * bubbleBallInSpeed;
                TurnToDirection(ballData.flyDirection);
                SizeToSpeed(0, "main");
                SetStateAnimation(ballState, hitstunState);
                break;
            // These states share the turning, sizing and animation steps. Each one sets its own
            // velocity floor or clamp. For example, SNIPEBALL with a flySpeed of 10 moves at
            // max(10, 20) = 20, but SizeToSpeed still gets the raw flySpeed of 10.
            case BallState.GRAFFITIBALL:
            case BallState.KICKFLIPBALL:
            case BallState.BUBBLEBALL_OUT:
            case BallState.PITCHEDBALL:
            case BallState.SOUNDBALL:
            case BallState.SNIPEBALL:

                if (ballState == BallState.GRAFFITIBALL)
                {
                    ballData.velocity = ballData.flyDirection * floatf.Max(ballData.flySpeed, graffitiBallMinSpeed);
                }

                if (ballState == BallState.KICKFLIPBALL)
                {
                    ballData.velocity = ballData.flyDirection * floatf.Max(ballData.flySpeed, kickflipBallMinSpeed);
                }

                if (ballState == BallState.SOUNDBALL)
                {
                    ballData.velocity = ballData.flyDirection * soundBallSpeed;
                }

                if (ballState == BallState.SNIPEBALL)
                {
                    ballData.velocity = ballData.flyDirection * floatf.Max(ballData.flySpeed, snipeBallMinSpeed);
                }

                if (ballState == BallState.PITCHEDBALL)
                {
                    ballData.velocity = ballData.flyDirection * floatf.Max(ballData.flySpeed, pitchedBallMinSpeed);
                }

                if (ballState == BallState.BUBBLEBALL_OUT)
                {
                    ballData.velocity = ballData.flyDirection * floatf.Clamp(ballData.flySpeed, bubbleBallOutMinSpeed, bubbleBallOutMaxSpeed);
                }

                TurnToDirection(ballData.flyDirection);
                SizeToSpeed(ballData.flySpeed, "main");
                SetStateAnimation(ballState, hitstunState);
                break;
            case BallState.SHOCKBALL:
                SizeToSpeed(0, "main");
                break;
            case BallState.SHADOWBALL:
                ballData.velocity = ballData.flyDirection * invisiballSpeed;
                TurnToDirection(new Vector2f(-1, 0));
                SizeToSpeed(0, "main");
                ballData.canHitPlayer = false;
                break;
            // The ball is parked off screen with no collision while the appear effect plays at the
            // spawn point. APPEAR_HIGH below does the same entry work.
            case BallState.APPEAR:
                ballData.canHitPlayer = false;
                ballData.canBeHitByPlayer = false;
                ballData.hasStageCollision = false;
                ballData.velocity = Vector2f.zero;
                SetPosition(World.OFF_SCREEN_POSITION);

                effectHandler.CreateBallAppearEffect(ballHandler.GetBallSpawnPos(), ballData.team);

                break;
            case BallState.APPEAR_HIGH:
                ballData.canHitPlayer = false;
                ballData.canBeHitByPlayer = false;
                ballData.hasStageCollision = false;
                ballData.velocity = Vector2f.zero;
                SetPosition(World.OFF_SCREEN_POSITION);

                effectHandler.CreateBallAppearEffect(ballHandler.GetBallSpawnPos(), ballData.team);
                break;
            // Placed at the spawn point, where players can hit it but it cannot hit them. Corpses
            // stop colliding and every player's energy is reset for the new serve.
            case BallState.SERVE:
                ballData.canHitPlayer = false;
                SetPosition(ballHandler.GetBallSpawnPos());
                ItemHandler.instance.SetAllCorpsesToNonColliding();
                PlayerHandler.instance.ResetAllPlayersEnergy();
                SetStateAnimation(ballState, hitstunState);
                break;
            case BallState.SERVE_TO_STICK:
                ballData.canHitPlayer = false;
                SetPosition(ballHandler.GetBallSpawnPos());
                ItemHandler.instance.SetAllCorpsesToNonColliding();
                playerHandler.ResetAllPlayersEnergy();
                SetStateAnimation(ballState, hitstunState);
                break;
            // Speed drops back to the minimum and the team is cleared, so the next touch decides
            // who owns the ball.
            case BallState.READY:
                ballData.canHitPlayer = false;
                ballData.flySpeed = minFlySpeed;
                SetToTeam(Team.NONE);
                SetStateAnimation(ballState, hitstunState);
                break;
            // Stage collision is off so the held ball can follow the player's sticking point. It
            // can still be hit (which is how it gets knocked loose), but it cannot hit anyone.
            case BallState.STICK_TO_PLAYER:
            case BallState.STICK_TO_PLAYER_SERVE:
            case BallState.STICK_TO_PLAYER_CUFFED:
            case BallState.STICK_TO_PLAYER_POWERUP:
                TurnToDirection(new Vector2f(0, -1));
                SetScale(standardScale, "main");

                ballData.hasStageCollision = false;
                ballData.canBeHitByPlayer = true;
                ballData.canHitPlayer = false;
                SetStateAnimation(ballState, hitstunState);
                break;
            case BallState.CUFFEDBALL_STAY:
                ballData.velocity = Vector2f.zero;
                TurnToDirection(new Vector2f(0, -1));
                SetScale(standardScale, "main");

                ballData.hasStageCollision = false;
                ballData.canBeHitByPlayer = false;
                ballData.canHitPlayer = false;
                SetStateAnimation(ballState, hitstunState);
                break;
            // Bunt-type stuns aim the ball straight up. TurnToDirection reads the velocity before
            // it is set to zero below, so swapping those steps would point the model nowhere.
            case BallState.HITSTUN:

                if(InBuntTypeStun(hitstunState))
                {
                    ballData.flyDirection = Vector2f.up;
                }

                ballData.hasStageCollision = false;
                ballData.canBeHitByPlayer = false;
                ballData.canHitPlayer = false;

                if( GetShowDirection() && !IsActiveCuffedBall())
                {
                    TurnToDirection(ballData.velocity);
                    SizeToSpeed(ballData.flySpeed, "main");
                }

                ballData.velocity = Vector2f.zero;
                SetStateAnimation(ballState, hitstunState);
                break;
            // Launches at 16 units along flyDirection. From then on the BUNTED case of UpdateState
            // adds gravity every tick. A downward bunt also notifies the tutorial.
            case BallState.BUNTED:
                ballData.canHitPlayer = false;
                ballData.velocity = ballData.flyDirection * 16m * World.FPIXEL60_SIZE;

                if(ballData.flyDirection == Vector2f.down)
                {
                    Tutorial.PlayerBuntedDownBall();
                }

                TurnToDirection(new Vector2f(-1, 0));
                SizeToSpeed(0, "main");
                SetStateAnimation(ballState, hitstunState);
                break;
            case BallState.STANDBY:
            case BallState.NOT_INGAME:
                ballData.hasStageCollision = false;
                ballData.canBeHitByPlayer = false;
                ballData.canHitPlayer = false;
                ballData.velocity = Vector2f.zero;
                SetPosition(World.OFF_SCREEN_POSITION);
                // Pushes the off-screen position to the Unity transform now, not on a later
                // update.
                UpdateUnityTransform();
                break;
            // Also forces the background back to normal and sets flySpeed to 0, so nothing carries
            // over to the next spawn.
            case BallState.DEAD:
                ballData.hasStageCollision = false;
                ballData.canBeHitByPlayer = false;
                ballData.canHitPlayer = false;
                BG.SetState(BGState.NORMAL, true);
                ballData.hasStageCollision = false;
                ballData.flySpeed = 0;
                ballData.velocity = Vector2f.zero;
                SetPosition(World.OFF_SCREEN_POSITION);
                break;
        }

        // In a match with the invisible powerup, in any phase, the model stays hidden whatever
        // animation was chosen above.
        if(MatchPowerupIs(Powerup.INVISIBLE, PowerupPhase.ANY))
        {
            PlayAnim("off", "main");
        }

        ActivateBoxes();
    }

    /// <summary>
    /// False while the ball is dead, parked, out of the game, or still appearing. CheckTrailActive
    /// uses this test.
    /// </summary>
    public override bool IsActivelyInMatch()
    {
        return ballData.ballState != BallState.DEAD &&
            ballData.ballState != BallState.STANDBY &&
            ballData.ballState != BallState.NOT_INGAME &&
            ballData.ballState != BallState.APPEAR &&
            ballData.ballState != BallState.APPEAR_HIGH;
    }

    /// <summary>
    /// The trail shows only when all three hold: pixel speed above 50; the ball is in play and not
    /// bunted, wall-grinding, in pong or shadow, with no invisible powerup; and, during hitstun,
    /// direction display is on. Here it is checked on every state change and on load.
    /// </summary>
    public void CheckTrailActive()
    {
        var speedCond = GetPixelFlySpeed() > 50;
        var stateCond = IsActivelyInMatch()
            && ballData.ballState != BallState.BUNTED
            && ballData.ballState != BallState.WALLGRINDBALL
            && ballData.ballState != BallState.PONGBALL
            && ballData.ballState != BallState.SHADOWBALL
            && !MatchPowerupIs(Powerup.INVISIBLE, PowerupPhase.ANY);
        var showDirCond = ballData.ballState != BallState.HITSTUN || GetShowDirection();

        SetBallTrailActive(speedCond && stateCond && showDirCond);
    }

    /// <summary>
    /// For "main", the scale is saved in ballData.ballScale and also applied to main2D, so the 3D
    /// model and the 2D sprite stay the same size and LoadedState can restore it. Other names pass
    /// straight to base.
    /// </summary>
    public override void SetScale(float scale, string visualName = "main")
    {
        if(visualName == "main")
        {
            floatf s = scale;
            ballData.ballScale = new Vector2f(s, s);
            base.SetScale(scale, visualName + "2D");
        }

        base.SetScale(scale, visualName);
    }

    public override void SetScale(Vector3 scale, string visualName = "main")
    {
        if (visualName == "main")
        {
            // A cast from Vector3 to Vector2f, so only x and y are kept in ballData.
            ballData.ballScale = (Vector2f)scale;
            base.SetScale(scale, visualName + "2D");
        }

        base.SetScale(scale, visualName);
    }

    /// <summary>
    /// Works the same way as SetScale: the angle for "main" is saved in ballData.ballAngle and
    /// mirrored onto main2D.
    /// </summary>
    public override void SetParentRotation(float angle, string visualName = "main")
    {
        if (visualName == "main")
        {
            ballData.ballAngle = angle;
            base.SetParentRotation(angle, visualName + "2D");
        }

        base.SetParentRotation(angle, visualName);
    }

    /// <summary>
    /// Rebuilds what the loaded data cannot hold directly. Trail and boxes are worked out again
    /// from the loaded state, and the team is applied again. A cuffed ball reattaches to its cop
    /// and takes the cop's main material. Angle and scale are then applied again from ballData
    /// through the overrides above.
    /// </summary>
    public override void LoadedState()
    {
        base.LoadedState();
        CheckTrailActive();
        ActivateBoxes();

        SetToTeam(ballData.team);

        if(ballData.cuffBallOwner != -1)
        {
            CopPlayer copPlayer = PlayerHandler.instance.GetPlayerEntity(ballData.cuffBallOwner) as CopPlayer;

            if(copPlayer != null)
            {
                copPlayer.MendCuff(this);

                GetVisual("cuffVisual").SetMainMaterials(new Material[] { copPlayer.GetVisual("main").GetMainMaterial(0) });
            }
        }

        SetParentRotation((float)ballData.ballAngle, "main");
        // Vector2f → Vector2 → Vector3 gives z = 0, and the Vector3 override writes the same x and
        // y back into ballScale.
        SetScale((Vector3)(Vector2)ballData.ballScale, "main");
        ResetMainVisualOffset();
    }

    public void UpdatePowerups()
    {
    }

    /// <summary>
    /// Ends a powerup. Abilities tied to the ball are stopped first. Extra multiball balls (index
    /// other than 0) are removed. For the main ball a powerup holder loses its grab, and unless the
    /// ball is in a kill-player stun it gets a shockwave, speed 30 and an upward bunt. In a
    /// kill-player stun it is left as it is.
    /// </summary>
    public void PowerupTimeUp()
    {
        SafelyStop();

        Powerup powerup = powerupHandler.GetLastPowerup();

        if (powerup == Powerup.MULTIBALL && ballIndex != 0)
        {
            SetBallState(BallState.NOT_INGAME);
            return;
        }

        if(ballData.ballState == BallState.STICK_TO_PLAYER_POWERUP)
        {
            GetLastPlayerHitter().SetAbilityState("GRAB_LOSE_BALL");
        }

        if(ballData.hitstunState != HitstunState.KILL_PLAYER_STUN)
        {
            effectHandler.CreateSpecialShockwaveEffect(GetPosition());
            BG.SetState(BGState.NORMAL);
            SetFlySpeed(30, true);

            if (powerup == Powerup.INVISIBLE)
            {
                effectHandler.CreateInvisiblePoofEffect(GetPosition());
            }

            bouncingData.flyDirection = Vector2f.up;
            SetBallState(BallState.BUNTED);
        }
    }

    /// <summary>
    /// Interrupts only when the last hitter exists, is tracking this ball and is in the middle of
    /// an ability, so a player doing something unrelated is left alone.
    /// </summary>
    public void SafelyStop()
    {
        PlayerEntity lastHitter = GetLastPlayerHitter();

        if (lastHitter != null && lastHitter.IsTracked(this) && lastHitter.DoingAbility())
        {
            lastHitter.InterruptAbilities();
        }
    }

    /// <summary>
    /// The same guarded interrupt, then the ball is parked in STANDBY, which moves it off screen
    /// and turns off every collision flag.
    /// </summary>
    public void SafelyPutAway()
    {
        SafelyStop();
        SetBallState(BallState.STANDBY);
    }

    /// <summary>
    /// Chooses animations from the state, the hitstun kind and the current match powerup. Candy,
    /// shadow and eaten stuns hide the model. Pong stuns freeze it, and pong-wall stun also turns
    /// off direction display. Bubble stuns start the bubble overlay, which then loops on its own.
    /// Cuffed and candy states face right when flyDirection.x ≥ 0. BUNTED plays a deflect variant
    /// and, except with invisible, the bunt overlay.
    /// </summary>
    public void SetStateAnimation(BallState state, HitstunState hitstunState)
    {
        Powerup powerup = PowerupHandler.instance.GetMatchPowerup();

        switch (state)
        {
            case BallState.HITSTUN:

                if( hitstunState == HitstunState.CANDY_STUN ||
                    hitstunState == HitstunState.SHADOWBALL_STUN ||
                    hitstunState == HitstunState.EATEN_STUN)
                {
                    PlayAnim("off", "main");
                    break;
                }

                if(hitstunState == HitstunState.PONG_STUN)
                {
                    PlayAnim("still", "main");
                }
                else if(hitstunState == HitstunState.BUBBLE_STUN || hitstunState == HitstunState.BUBBLE_WALL_STUN)
                {
                    PlayAnim("bubbleStartup", "bubbleVisual");
                }
                else if(hitstunState == HitstunState.PONGWALL_STUN)
                {
                    PlayAnim("still", "main");
                    DontShowDirection();
                }
                else if (PowerupInMatch())
                {
                    if (powerup == Powerup.SHOCK)
                    {
                        if (GetLastPlayerHitter().playerData.heading == Side.RIGHT)
                        {
                            PlayAnim("rcRight", "main");
                        }
                        else
                        {
                            PlayAnim("rcLeft", "main");
                        }
                    }
                    else if(MatchPowerupIsRandomAngle())
                    {
                        PlayAnim("randomStil", "main");
                    }
                    else if(powerup == Powerup.MULTIBALL)
                    {
                        SetScale(standardScale, "main");
                        PlayAnim("multiball", "main");
                    }
                    else if(MatchPowerupIsWarp())
                    {
                        if(GetLastPlayerHitter().playerData.heading == Side.RIGHT)
                        {
                            PlayAnim("warpRight", "main");
                        }
                        else
                        {
                            PlayAnim("warpLeft", "main");
                        }

                    }
                    else if(powerup == Powerup.INVISIBLE)
                    {
                        PlayAnim("ultraStill", "main");
                    }
                    else if(powerup == Powerup.PHANTOM)
                    {
                        PlayAnim("phantomStill", "main");
                    }
                }
                else
                {
                    PlayAnim("normal", "main");

                }
                break;
            case BallState.CUFFEDBALL:
            case BallState.CUFFEDBALL_STAY:
                PlayAnim("normal", "main");

                // A zero x direction counts as right.
                if(ballData.flyDirection.x >= 0)
                {
                    PlayAnim("cuffRight", "cuffVisual");
                }
                else
                {
                    PlayAnim("cuffLeft", "cuffVisual");
                }
                break;
            case BallState.CANDYBALL:

                if (ballData.flyDirection.x >= 0)
                {
                    PlayAnim("off", "main");
                    PlayAnim("candyRight", "candyBallVisual");
                }
                else
                {
                    PlayAnim("off", "main");
                    PlayAnim("candyLeft", "candyBallVisual");
                }

                break;
            case BallState.STANDBY:
            case BallState.DEAD:
            case BallState.NOT_INGAME:
                break;
            default:

                // The inner switch separates the states that have powerup variants (ACTIVE and
                // BUNTED) from all the rest, which just play "normal".
                switch (state)
                {
                    case BallState.ACTIVE:

                        if (MatchPowerupIsRandomAngle())
                        {
                            SetScale(standardScale, "main");
                            PlayAnim("randomNormal", "main");
                        }
                        else if(MatchPowerupIsWarp())
                        {
                            PlayAnim("warpNormal", "main");
                        }
                        else if(powerup == Powerup.MULTIBALL)
                        {
                            SetScale(standardScale, "main");
                            PlayAnim("multiball", "main");
                        }
                        else if (powerup == Powerup.INVISIBLE)
                        {
                            PlayAnim("ultraNormal", "main");
                        }
                        else if(powerup == Powerup.PHANTOM)
                        {
                            PlayAnim("phantomNormal", "main");
                        }
                        else
                        {
                            PlayAnim("normal", "main");
                        }
                       
                        break;
                    case BallState.BUNTED:

                        if (powerup != Powerup.NONE)
                        {
                            if (MatchPowerupIsRandomAngle())
                            {
                                SetScale(standardScale, "main");
                                PlayAnim("randomDeflect", "main");
                            }
                            else if(MatchPowerupIsWarp())
                            {
                                PlayAnim("warpDeflect", "main");
                            }
                            else if (powerup == Powerup.MULTIBALL)
                            {
                                SetScale(standardScale, "main");
                                PlayAnim("multiball", "main");
                            }
                            else if (powerup == Powerup.INVISIBLE)
                            {
                                PlayAnim("ultraDeflect", "main");
                            }
                            else if (powerup == Powerup.PHANTOM)
                            {
                                PlayAnim("phantomDeflect", "main");
                            }
                        }
                        else
                        {
                            PlayAnim("deflect", "main");
                        }

                        if(powerup != Powerup.INVISIBLE)
                        {
                            PlayAnim("bunt", "buntVisual");
                        }
                        break;
                    default:
                        PlayAnim("normal", "main");
                        break;
                }

                break;
        }
    }

    public void HandlePowerupHit(HitstunState hitstunGiven)
    {
    }

    /// <summary>
    /// Unity editor gizmo callback. It draws only when world.drawDebug is on and the gameplay
    /// camera is drawing. The hitbox is outlined in blue, and a red box of the same size is drawn
    /// at each position in trailPosList1.
    /// </summary>
    void OnDrawGizmos()
    {
        if (!world.drawDebug) { return; }
        if (Camera.current != GameCamera.gameplayCam) { return; }

        if(hitbox != null)
        {
            Gizmos.color = Color.blue;

            Gizmos.DrawWireCube((Vector2)hitbox.bounds.center, (Vector2)hitbox.bounds.size);

            for (int i = 0; i < trailPosList1.Count; ++i)
            {
                Gizmos.color = Color.red;

                Gizmos.DrawWireCube((Vector2)trailPosList1[i], (Vector2)hitbox.bounds.size);
            }
        }
    }
}
