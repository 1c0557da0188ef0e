/*
 * Builds and drives the player character each frame: it sets movement and timing constants,
 * creates hitboxes, hurtboxes, parry boxes and effect visuals, and runs a state machine over
 * PlayerState. UpdateState is the per-frame entry point. It ticks timers, powerups and parry
 * hitstop, then dispatches on the current state and finally checks actions and pending
 * disconnects. SetPlayerState resets hit flags, applies the entry effects of the new state and
 * calls ActivateBoxes last, so the active boxes always match the new ability state. Parry handling
 * spans several methods: UpdateHitPause buffers input, CheckActivateParry and ActivateParry start
 * the parry timer, and UpdateState counts it down and calls TurnOffParry.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PlayerEntity : GetHitPlayerEntity {
    /// <summary>
    /// Hides the base class's static MAX_VISUALS with a player-specific value.
    /// </summary>
    public static new int MAX_VISUALS = 6;
    public PlayerData playerData;
    /// <summary>
    /// Name of a hitbox that OnDrawGizmos draws in red even while it is inactive.
    /// </summary>
    string activeBox = string.Empty;
    private int boxIndex = 0;
    private Box[] originalBoxes;
    public bool boxEditToolActive;
    public bool showOriginalBoxes;
    ArrayList changedBoxes = new ArrayList();
    public string characterIdentifier;
    [System.NonSerialized]

    public Vector2f swishOffset;

    /// <summary>
    /// Counts 0 to 5 and wraps. Both UpdateState and SetOutline advance it, so the outline turns
    /// white for one step in every six.
    /// </summary>
    int outlineFlicker = 0;
    public bool hasUpdatedThisFrame;
    public int pxHeight;
    /// <summary>
    /// Window near the end of hitpause, set to 10 frames. A parry input only buffers while more
    /// than this much hitpause remains, and once less remains the parry timer is re-armed.
    /// </summary>
    public floatf startParryBeforeEndMinusThis;
    /// <summary>
    /// Used as the upper bound in floatf.Min when the parry timer is armed, which caps a parry at
    /// 16 frames.
    /// </summary>
    public floatf minimumParryDuration;

    public Transform headTf;

    public bool disconnecting;
    /// <summary>
    /// Built from a decimal literal, like the other floatf constants in this class.
    /// </summary>
    public Vector2f throwOffset = new Vector2f((floatf)0.8m, 0);

    /// <summary>
    /// Sets identity first, then hands the data to base.Init. Velocity and stocks are assigned
    /// after base.Init returns, so these values are the ones left in place.
    /// </summary>
    public override void Init(object data = null) {
        entityName = "Player";
        entityType = EntityType.PLAYER;

        if (BG.instance.is2D) {
            tiltVisualsForward = 6;
        }


        // An "as" cast gives null when data is not a PlayerData. The later writes to
        // playerData.velocity and stocks then need a real PlayerData.
        playerData = data as PlayerData;
        base.Init(playerData);

        playerData.velocity = new Vector2f(1, 0);

        playerData.stocks = GameSettings.current.stocks;
    }

    /// <summary>
    /// Unity calls LateUpdate after every Update. Work done here therefore runs after the frame's
    /// animation has posed the transforms and is not overwritten by it.
    /// </summary>
    public void LateUpdate() {
        AfterAnimationUpdate();
    }

    public virtual void AfterAnimationUpdate() {
        if (headTf) {
            // Head scale is 1 + setting × 0.5. For example, a HEAD_SIZE of 2 gives a scale of 2
            // and a setting of 0 leaves the head at its normal size.
            headTf.localScale = Vector3.one * (1 + GameSettings.current.Get(GameSetting.HEAD_SIZE) * 0.5f);
        }

        pitchAbility.AfterAnimationUpdate();

        // dropInAbility may be absent, unlike pitchAbility, which is called above without a null
        // check.
        if (dropInAbility != null) {
            dropInAbility.AfterAnimationUpdate();
        }
    }

    /// <summary>
    /// Fills the tuning constants that movement, attacks, parry and hitstun read. Durations come
    /// from frame counts at 60 fps, and speeds are pixel amounts scaled by the world pixel size.
    /// </summary>
    public override void SetEntityValues() {
        floatf PIXEL60_SIZE = World.FPIXEL60_SIZE;
        floatf FRAME = ((floatf)1 / (floatf)60);
        chargeMaxDuration = FRAME * 21;
        getHitKillDuration = framesDuration60fps(26);
        deathRattle = (floatf)0.12m;
        getHitDuration = framesDuration60fps(6);
        parryHitstunDuration = FRAME * 15;
        parryKnockbackDurationStandard = FRAME * 29;
        parryKnockbackSpeed = (floatf)13f * PIXEL60_SIZE;
        deflectVelocity = (floatf)16f * World.FPIXEL_SIZE;
        deflectWindUpDuration = (FRAME * 11);
        slideDeacc = (floatf)13;
        autoSlideDeacc = (floatf)34;
        crouchInDuration = (floatf)0.03m;
        crouchOutDuration = (floatf)0.03m;
        crouchMinDuration = (floatf)0.2m;
        maxAirMove = (floatf)6f;
        extraJumpAmount = 1;
        landDuration = framesDuration60fps(5);
        turnRunFrames = 14;
        preWindUpDuration = framesDuration60fps(6);
        windUpDuration = framesDuration60fps(7);
        swing1Duration = framesDuration60fps(4);
        swing2Duration = framesDuration60fps(3);
        followThroughDuration = framesDuration60fps(8);
        swingReturnDuration = framesDuration60fps(3);
        ;
        preBuntDuration = (framesDuration60fps(4));
        buntInDuration = (framesDuration60fps(10));
        buntWooshDuration = (framesDuration60fps(3));
        buntOutDuration = (framesDuration60fps(8));
        smashWindUpDuration = (framesDuration60fps(5));
        smashReadyDuration = (framesDuration60fps(9));
        smashOverheadSwingDuration = (framesDuration60fps(4));
        smashFrontSwingDuration = (framesDuration60fps(3));
        smashOutDuration = (framesDuration60fps(11));
        expressWindUpDuration = (floatf)0.1m;
        expressCooldownDuration = (floatf)0.12m;
        gravityForce = (floatf)54;
        gravityForceUp = (floatf)1f * PIXEL60_SIZE * 60; 
        gravityForceApex = (floatf)0.3m * PIXEL60_SIZE * 60;
        jumpPower = (floatf)22f * PIXEL60_SIZE;
        groundAcc = groundDeacc = (floatf)2f * PIXEL60_SIZE * 60;
        airDeacc = (floatf)0.4m * PIXEL60_SIZE * 60;
        maxMove = (floatf)11f * PIXEL60_SIZE; ;
        apexIn = (floatf)4f * PIXEL60_SIZE;
        apexOut = -(floatf)4f * PIXEL60_SIZE;
        gravityForceFastFall = (floatf)24f * PIXEL60_SIZE;
        // Falling speed is capped at the same value as the fast-fall speed.
        maxGravity = gravityForceFastFall;
        knockbackGravity = (floatf)58;
        stunGroundDeacc = (floatf)31;
        stunAirDeacc = (floatf)7.2m;
        hitAngleUpForward = hitAngleUp;

        startRunDuration = framesDuration60fps(9);
        // After this line, maxMove ends at 11.5 × PIXEL60_SIZE.
        maxMove += (floatf)0.5f * PIXEL60_SIZE; // Needed to keep speed after runStart()

        // Air acceleration copies the ground acceleration assigned above, so this line must stay
        // after that assignment.
        airAcc = groundAcc;

        //PARRY and DEFLECT
        startParryBeforeEndMinusThis = framesDuration60fps(10);
        minimumParryDuration = framesDuration60fps(16);
        canJumpCancelCharge = true;

    }

    /// <summary>
    /// swishOffset is 16 by 8 pixels converted to world units.
    /// </summary>
    public override void SetEntityVisuals() {
        swishOffset = new Vector2f(16, 8) * World.FPIXEL_SIZE;
        SetVisualSprite("serveIndicatorVisual", "Players/serveIndicator", playerData.team, false, false, new Vector2i(64, 64), new Vector2i(0, 88));
        AddBaseVisuals();
    }

    /// <summary>
    /// Creates the aura, parry and phantom effect visuals. Each one is parked on "off" until
    /// gameplay plays it.
    /// </summary>
    public void AddBaseVisuals() {
        Visual vis;

        //AURA
        silhouetteMat = BundleHandler.LoadFromBundle<Material>(BundleType.MODELS, characterIdentifier + "Mat_Silhouette");
        SetVisualSprite("auraVisual", "aura_" + playerIndex, false, false, new Vector2i(422, 422));
        vis = GetVisual("auraVisual");
        // Unity's default opaque queue is 2000, so a queue of 1999 draws this visual just before
        // ordinary geometry.
        vis.GetMainMaterial(0).renderQueue = 1999;
        vis.SetScale(Vector3.one * 0.75f);
        vis.flipMode = FlipMode.NOT_AUTO;
        vis.SetVisualOffset(new Vector3(0, 0.3f, 0));
        // Frames 0–10 give an 11-frame loop at 24 fps.
        List<int> frames = new List<int>() { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };
        AddSpriteAnim("aura", frames, 24, true, true);
        PlayAnim("off", "auraVisual");


        //PARRY
        SetVisualSprite("parryVisual", "parryActivateEffect", false, false, new Vector2i(256, 256));
        vis = GetVisual("parryVisual");
        vis.flipMode = FlipMode.NOT_AUTO;
        vis.SetScale(Vector3.one);
        vis.GetMainMaterial(0).renderQueue = 1999;


        frames = new List<int>() { 0, 1, 2, 3 };
        List<int> frames2 = new List<int>() { 4, 5, 6, 7 };
        AddSpriteAnim("parry", frames, 24, true, true);
        AddSpriteAnim("parryLoop", frames2, 24, true, true);
        // Links "parry" to "parryLoop". UpdateState restarts "parry" only when "parryLoop" is not
        // already current, so a held parry does not keep replaying the intro.
        SetAnimInfo("parry", 24, false, "parryLoop", 0);
        PlayAnim("off", "parryVisual");


        // The phantom effect follows the same setup as the aura: queue 1999, manual flip, offset
        // upward, and an 8-frame loop at 20 fps.
        SetVisualSprite("phantomVisual", "phantom", false, false, new Vector2i(512, 768));
        vis = GetVisual("phantomVisual");
        vis.GetMainMaterial(0).renderQueue = 1999;
        vis.SetScale(Vector3.one * 0.5f);
        vis.flipMode = FlipMode.NOT_AUTO;
        vis.SetVisualOffset(new Vector3(0, 0.5f, 0));
        frames = new List<int>() { 0, 1, 2, 3, 4, 5, 6, 7 };
        AddSpriteAnim("phantom", frames, 20, true, true);
        PlayAnim("off", "phantomVisual");
    }

    /// <summary>
    /// Sizes and offsets arrive in pixels and are converted here with World.FPIXEL_SIZE. Swing
    /// boxes come first, then the overhead, down-air, bunt and lying boxes are derived from the two
    /// size pairs.
    /// </summary>
    public void SetNormalHitboxes(Vector2f sizeSwing, Vector2f offsetSwing, Vector2f sizeTop, Vector2f offsetTop) {
        floatf PIXEL_SIZE = World.FPIXEL_SIZE;

        SetFrontHitboxesAndParryBoxes(sizeSwing, offsetSwing);

        //SMASH OVERHEAD HITBOX
        CreateHitbox("SMASH_TOP_HITBOX", sizeTop * PIXEL_SIZE, offsetTop * PIXEL_SIZE, "SMASH_OVERHEAD_HIT", true);

        //DOWN AIR HITBOX
        CreateHitbox("DOWN_AIR_HITBOX", new Vector2f(sizeTop.x * PIXEL_SIZE * (floatf)1.1m, 170 * PIXEL_SIZE), new Vector2f(0, -95 * PIXEL_SIZE), "DOWN_AIR_HIT", false);

        //BUNT HITBOX
        PlayerHitbox bunt = CreateHitbox("BUNT_HITBOX", new Vector2f(sizeSwing.x * PIXEL_SIZE, sizeSwing.y * 0.75f * PIXEL_SIZE), new Vector2f(offsetSwing.x * PIXEL_SIZE, (offsetSwing.y - sizeSwing.y * 0.125f) * PIXEL_SIZE),
            "BUNT_HIT", false, (floatf)0.08m);
        // The first bunt box is as wide as the swing box and 0.75 of its height, and its centre
        // sits an eighth of the swing height lower. For example, a swing of size (100,80) at
        // (50,40) gives a bunt box of size (100,60) at (50,30), in pixels.
        bunt.canStealPitchBall = true;
        bunt.bunts = true;
        // The second bunt box is 0.7 of the swing width, sits 1.3 times further out, and its y
        // offset depends only on sizeSwing.y, not offsetSwing.y. For example, with a swing of size
        // (100,80) at (50,40), it gets size (70,60) at (65,50).
        bunt = CreateHitbox("BUNT_HITBOX2", new Vector2f(sizeSwing.x * (floatf)0.7m * PIXEL_SIZE, (40 + sizeSwing.y * 0.25f) * PIXEL_SIZE), new Vector2f(offsetSwing.x * (floatf)1.3m * PIXEL_SIZE, (sizeSwing.y * 0.5f + 20 - sizeSwing.y * 0.125f) * PIXEL_SIZE),
            "BUNT_HIT", false, (floatf)0.08m);
        bunt.canStealPitchBall = true;
        bunt.bunts = true;


        //LIE HURTBOX
        CreateHurtbox("LIE_HURTBOX", new Vector2f(sizeSwing.y, 45) * PIXEL_SIZE, Vector2f.down * 40 * PIXEL_SIZE);
    }

    /// <summary>
    /// The swing, smash-front, grab and counter-parry boxes all share the swing size and offset, so
    /// changing the swing inputs moves all four together.
    /// </summary>
    public void SetFrontHitboxesAndParryBoxes(Vector2f sizeSwing, Vector2f offsetSwing) {
        floatf PIXEL_SIZE = World.FPIXEL_SIZE;

        //SWING HITBOX
        CreateHitbox("NEUTRAL_HITBOX", sizeSwing * PIXEL_SIZE, new Vector2f(offsetSwing.x * PIXEL_SIZE, offsetSwing.y * PIXEL_SIZE), "SWING_HIT", false, 0, "SWING_FULLCHARGE_HIT");

        //SMASH STRIKE HITBOX
        CreateHitbox("SMASH_HITBOX", sizeSwing * PIXEL_SIZE, new Vector2f(offsetSwing.x * PIXEL_SIZE, offsetSwing.y * PIXEL_SIZE), "SMASH_FRONT_HIT", true);

        //PARRY AND COUNTER PARRY BOXES
        parryBox = (AddBox(new Box(GetPosition(), Vector2f.zero, new Vector2f(100, 100) * World.FPIXEL_SIZE, BoxType.OTHER, true)));
        // The parry box is a fixed 100×100 pixels with zero offset. The counter-parry box copies
        // the swing box's size and offset.
        counterParryBox = (AddBox(new Box(GetPosition(), new Vector2f(offsetSwing.x * PIXEL_SIZE, offsetSwing.y * PIXEL_SIZE), sizeSwing * PIXEL_SIZE, BoxType.OTHER, true)));
        // Marked parentless. UpdateState then places parryVisual at the parry box's position
        // relative to the player, so the box's position is read separately rather than assumed to
        // follow the player.
        parryBox.parentless = true;

        //GRAB HITBOX
        PlayerHitbox grab = CreateHitbox("GRAB_HITBOX", sizeSwing * PIXEL_SIZE, offsetSwing * PIXEL_SIZE, "GRAB_HIT", false, (floatf)0.2m);
        // Grabs cannot be parried, unlike the other front hitboxes, and get their own 0.2 value.
        grab.grabs = true;
        grab.cantBeParried = true;
    }

    /// <summary>
    /// Fixed order: outline, timers, powerups and recovery, eating, parry hitstop, grab guard,
    /// state dispatch, action checks, then disconnect handling. The parry timer and the state
    /// updates both read hitstun values that the earlier steps have already changed this frame.
    /// </summary>
    public override void UpdateState() {
        // The outline blinks while the ability state asks for it, while eating, or during any
        // phase of the heal powerup.
        bool blinkColorOutline = GetCurrentAbilityState().blinkColorOutline || playerData.isEatingStuff || MyPowerupIs(Powerup.HEAL,PowerupPhase.ANY);

        SetColorOutlines(blinkColorOutline);
        if (blinkColorOutline) {
            outlineFlicker++;
            outlineFlicker %= 6;
            // outlineFlicker cycles 1,2,3,4,5,0. Only 0 passes "< 1", so one frame in six is white
            // and the rest use the team colour.
            if (outlineFlicker < 1) {
                SetColorOutlinesColor(Color.white);
            } else
                SetColorOutlinesColor(playerData.team);
        } else {
            SetColorOutlinesColor(playerData.team);
        }

        if (playerData.reUseWallTimer > 0) {
            playerData.reUseWallTimer -= World.FDELTA_TIME;

        }

        UpdatePowerups();
        UpdateRecovery();

        if (playerData.isEatingStuff) {
            ((EatAbility)GetAbility("eat")).UpdateEatenBallMove();
        }

        //PARRY ACTIVE HITSTOP CODE
        if (playerData.parryActiveTimer > 0) {
            // Until the parry succeeds, each hitstun timer is wound back by 0.3 of the frame
            // delta. Remaining time is duration minus timer, so this lengthens the pause while the
            // parry is pending.
            if (!playerData.parrySuccess) {
                playerData.hitstunTimer -= World.FDELTA_TIME * (floatf)0.3m;


                // Entries equal to NO_ENTITY_ID are empty slots and are skipped.
                for (int i = 0; i < abilityData.trackedHitEntityID.Count; i++) {
                    if (playerData.trackedHitEntityID[i] == World.NO_ENTITY_ID) {
                        continue;
                    }
                    HitableEntity hitEntity = (HitableEntity)World.instance.GetEntity(playerData.trackedHitEntityID[i]);
                    hitEntity.hitableData.hitstunTimer -= World.FDELTA_TIME * (floatf)0.3m;
                    if (hitEntity.IsBall()) {
                        // Keeps the camera shaking for as long as the ball's stretched hitstun
                        // still has left.
                        GameCamera.instance.KeepShake(((BallEntity)hitEntity).RemainingHitstunTime());
                    }
                }

                // A ball that came from a special skips the deflect animation.
                if (playerData.playerState == PlayerState.HITPAUSE && !GetTrackedBall().ballData.fromSpecial) {
                    GetTrackedBall().PlayAnim("deflect", "main");
                }

                if (GetAnimDataOfVisual("parryVisual").currentAnim != "parryLoop") {
                    PlayAnim("parry", "parryVisual");
                }

                GetVisual("parryVisual").SetVisualOffset(parryBox.GetPosition() - GetPosition());
                if (!playerData.inParryExtendedHitpause) {
                    if (playerData.playerState == PlayerState.HITPAUSE) {
                        // When parry input arrives, or less than 10 frames of pause remain, the
                        // timer is re-armed to min(remaining + 2 frames, 16 frames). For example,
                        // with 8 frames left it becomes 10 frames, so the parry outlasts the pause
                        // by two frames.
                        if (CheckParryInput() || this.RemainingHitstunTime() < startParryBeforeEndMinusThis) {
                            playerData.parryActiveTimer = floatf.Min(RemainingHitstunTime() + framesDuration60fps(2), minimumParryDuration);
                        }
                    }
                }
            }


            // Counts down whether or not the parry succeeded.
            playerData.parryActiveTimer -= World.FDELTA_TIME;
            if (playerData.parryActiveTimer <= 0) {
                BallEntity b = null;
                // TurnOffParry gets the tracked ball only for a parry that lapsed in ordinary
                // hitpause without success. Every other case passes null.
                if (playerData.playerState == PlayerState.HITPAUSE && !playerData.inParryExtendedHitpause && !playerData.parrySuccess) {
                    b = GetTrackedBall();
                }

                TurnOffParry(b);
            }
        }

        if (playerData.grabGuardTimer > 0) {
            playerData.grabGuardTimer -= World.FDELTA_TIME;
        }

        switch (playerData.playerState) {
            case PlayerState.NORMAL:
                Movement();
                Gravity();
                break;
            case PlayerState.ACTION:
                UpdateAbility();
                CheckParry();
                break;
            case PlayerState.SPECIAL:
                UpdateSpecial();
                CheckParry();
                break;
            case PlayerState.EXPRESS:
                UpdateExpress();
                break;
            case PlayerState.HITSTUN:
                UpdateHitstun();
                break;
            case PlayerState.HITPAUSE:
                UpdateHitPause();
                break;
            case PlayerState.STANDBY:
                break;
            case PlayerState.DEAD:
                break;
        }

        if (!playerData.checkedActionsThisFrame) {
            // && binds tighter than ||. Actions are checked in NORMAL, or in ACTION only when the
            // current state can be cancelled by any action. Another path may already have set
            // checkedActionsThisFrame, and then this check is skipped.
            if (playerData.playerState == PlayerState.NORMAL || playerData.playerState == PlayerState.ACTION && GetCurrentAbilityState().canBeCancelledByAnyAction) {
                CheckActions();
            }
        }

        // Cleared so the next frame starts unchecked.
        playerData.checkedActionsThisFrame = false;

        hasUpdatedThisFrame = true;

        // A disconnecting player is not removed during action, special, hitstun, hitpause or dash.
        // Because disconnecting stays set, the check repeats each frame until the player reaches
        // another state, and only then leaves the match.
        if (disconnecting && player.inMatch) {
            switch (playerData.playerState) {
                case PlayerState.ACTION:
                case PlayerState.SPECIAL:
                case PlayerState.HITSTUN:
                case PlayerState.HITPAUSE:
                case PlayerState.DASH:

                    break;
                default:
                    SetPlayerState(PlayerState.DISABLED);
                    player.LeaveMatch();
                    Rules.current.PlayerLeft(true);
                    break;
            }
        }
    }

    public void UpdateParry() {
    }

    /// <summary>
    /// Resets vulnerability and collision to defaults, applies the entry effects of the new state,
    /// then lets hitPauseState and hitstunState override them. The abilityState timer restarts at
    /// zero on every call, including a re-entry into the same state.
    /// </summary>
    public override void SetPlayerState(PlayerState playerState, string abilityState = "",
        HitPauseState hitPauseState = HitPauseState.NONE, HitstunState hitstunState = HitstunState.NONE) {
        PlayerState prevState = playerData.playerState;
        playerData.playerState = playerState;
        playerData.abilityState = abilityState;
        playerData.hitPauseState = hitPauseState;
        playerData.hitstunState = hitstunState;
        playerData.canBeHitByItem = true;
        playerData.canBeHitByBall = true;
        // Players are not hittable by other players by default; no case in this method turns that
        // back on.
        playerData.canBeHitByPlayer = false;
        playerData.hasStageCollision = true;

        switch (playerState) {
            case PlayerState.NORMAL:
                if (!playerData.isEatingStuff) {
                    // While eating, tracked hit IDs are kept, since UpdateState still moves the
                    // eaten ball.
                    ClearTrackedHitEntityID();
                }

                playerData.counterParryActive = false;
                playerData.counteredParry = false;
                playerData.hitSomething = false;
                playerData.bufferedParry = false;
                playerData.bufferedSpecial = false;

                SetHitstunTimer(0);
                moveableData.slideIntoAction = false;
                break;
            case PlayerState.ACTION:
                break;
            case PlayerState.SPECIAL:
                break;
            case PlayerState.CROUCH:
                playerData.counterParryActive = false;
                playerData.counteredParry = false;
                playerData.hitSomething = false;
                playerData.bufferedParry = false;
                playerData.bufferedSpecial = false;
                break;
            case PlayerState.EXPRESS:
                // The taunt counter rises only on entry from another state, and only for the
                // player the platform marks as important.
                if (prevState != PlayerState.EXPRESS && Platform.current.IsImportant(player)) {
                    GameStatesGame.timesTaunted++;
                }
                break;
            case PlayerState.HITPAUSE:
                playerData.canBeHitByItem = true;
                playerData.canBeHitByBall = true;
                playerData.velocity = Vector2f.zero;
                break;
            case PlayerState.HITSTUN:
                // Clash and parry knockback keep their velocity, so the knockback slide carries
                // on. Every other hitstun stops the player.
                if (hitstunState != HitstunState.CLASH_KNOCKBACK_STUN && hitstunState != HitstunState.PARRY_KNOCKBACK_STUN) {
                    playerData.velocity = Vector2f.zero;
                }

                break;
            case PlayerState.STANDBY:
            // Standby and disabled players are made untouchable and without stage collision,
            // stopped, and moved off screen.
            case PlayerState.DISABLED:
                playerData.canBeHitByItem = false;
                playerData.canBeHitByBall = false;
                playerData.canBeHitByPlayer = false;
                playerData.hasStageCollision = false;
                playerData.velocity = new Vector2f(0, 0);
                SetPosition(World.OFF_SCREEN_POSITION);
                break;
            case PlayerState.DEAD:
                // Reports the last hitter when one is recorded, otherwise reports a death with no
                // killer.
                if (playerData.lastHitterIndex != World.NO_PLAYER_INDEX) {
                    Rules.current.PlayerDied(this, GetLastPlayerHitter());
                } else {
                    Rules.current.PlayerDied(this, null);
                }

                GameCamera.instance.StartShake((floatf)0.075m, (floatf)0.11m);
                ItemHandler.instance.DetachItemsOn(playerIndex);
                ItemHandler.instance.SpawnCorpse(playerIndex, GetPosition(), playerData.heading);

                playerData.canBeHitByBall = false;
                playerData.canBeHitByItem = false;
                playerData.canBeHitByPlayer = false;
                playerData.hasStageCollision = false;
                playerData.velocity = new Vector2f(0, 0);
                SetPosition(World.OFF_SCREEN_POSITION);
                // Energy is set to 0, and ActivateParry requires energy above zero, so a dead
                // player cannot parry.
                playerData.energy = 0;
                break;
        }

        playerData.abilityStateTimer = 0;

        if (abilityState != AbilityState.NO_ABILITYSTATE) {
            SetSpecialState(abilityState);
        }


        // Any hitpause state overrides the vulnerability flags set above with invulnerable and
        // stopped, including the HITPAUSE case's true values.
        if (hitPauseState != HitPauseState.NONE) {
            playerData.canBeHitByItem = false;
            playerData.canBeHitByBall = false;
            playerData.canBeHitByPlayer = false;
            playerData.velocity = Vector2f.zero;
        }
        if (hitstunState != HitstunState.NONE) {
            SetHitstunState(hitstunState);
        }



        // Runs last so the active boxes match whatever ability state the steps above settled on.
        ActivateBoxes();
    }

    /// <summary>
    /// A hurtbox is active only when the current ability state lists it. A hitbox also needs
    /// hitSomething to be false when the state switches hitboxes off after a hit. With no ability
    /// state, every box keeps its previous active flag.
    /// </summary>
    public override void ActivateBoxes() {
        if (GetCurrentAbilityState() == null) {
            return;
        }

        foreach (KeyValuePair<string, PlayerBox> pair in hurtboxes) {
            pair.Value.active = GetCurrentAbilityState().hurtboxes.Contains(pair.Key);
        }

        foreach (KeyValuePair<string, PlayerHitbox> pair in hitboxes) {
            pair.Value.active = GetCurrentAbilityState().hitboxes.Contains(pair.Key) && (!GetCurrentAbilityState().hitboxesOffAfterHitSomething || !playerData.hitSomething);
        }
    }

    /// <summary>
    /// Shares outlineFlicker with UpdateState, so every call advances the same six-step white/team
    /// cycle.
    /// </summary>
    public void SetOutline(bool active) {
        Visual vis = GetVisual("main");
        if (!active) {
            vis.SetOutlineOff();
        } else {
            outlineFlicker++;
            outlineFlicker %= 6;
            if (outlineFlicker < 1) {
                vis.SetOutlineColor(Color.white);
            } else
                vis.SetOutlineColor(Assets.GetTeamColor(playerData.team));
        }
    }


    /// <summary>
    /// Returns true for each of the seven listed express ability-state names and false for anything
    /// else.
    /// </summary>
    public bool IsExpressingOrTaunting() {
        switch (playerData.abilityState) {
            case "EXPRESS_TAUNT_PHASE1":
            case "EXPRESS_TAUNT_PHASE2":
            case "EXPRESS_CHALLENGE":
            case "EXPRESS_COMPLIMENT":
            case "EXPRESS_MISTAKE":
            case "EXPRESS_SURPRISE":
            case "EXPRESS_COOLDOWN":



                return true;
            default: return false;
        }


    }

    /// <summary>
    /// The player keeps decelerating and falling while expressing. Taunt phase 1 leads to phase 2
    /// and then to NORMAL, and cooldown leads to NORMAL. Any other expression goes straight to
    /// cooldown on its first update. Each SetPlayerState call resets abilityStateTimer, so every
    /// phase times from zero.
    /// </summary>
    public virtual void UpdateExpress() {
        Deaccelerate();

        playerData.velocity.y = ApplyGravity(playerData.velocity.y, GetInput(InputAction.JUMP));

        playerData.abilityStateTimer += World.FDELTA_TIME;
        if (playerData.abilityState == "EXPRESS_TAUNT_PHASE1") {

            if (playerData.abilityStateTimer > expressTauntPhase1Duration) {
                SetPlayerState(PlayerState.EXPRESS, "EXPRESS_TAUNT_PHASE2");
            }
        } else if (playerData.abilityState == "EXPRESS_TAUNT_PHASE2") {
            if (playerData.abilityStateTimer > expressTauntPhase2Duration) {

                SetPlayerState(PlayerState.NORMAL);
            }
        } else if (playerData.abilityState == "EXPRESS_COOLDOWN") {
            if (playerData.abilityStateTimer > expressCooldownDuration) {

                SetPlayerState(PlayerState.NORMAL);
            }
        } else {
            SetPlayerState(PlayerState.EXPRESS, "EXPRESS_COOLDOWN");

        }

    }

    /// <summary>
    /// During a special pause, an ability flagged to update in it takes the whole frame, and parry
    /// buffering is skipped.
    /// </summary>
    public override void UpdateHitPause() {
        base.UpdateHitPause();
        if (playerData.hitPauseState == HitPauseState.SPECIAL_PAUSE && DoingAbility() && GetCurrentAbility().updateDuringSpecialHitpause) {
            GetCurrentAbility().Update();
            return;
        }
        BallEntity onBall = GetTrackedBall();
        if (onBall == null) {
            return;
        }
        if (!playerData.bufferedParry) {
            // Input only buffers while more than startParryBeforeEndMinusThis of hitpause remains.
            // Closer to the end, UpdateState's re-arm check handles it instead.
            bool lateParry = this.RemainingHitstunTime() > startParryBeforeEndMinusThis;
            // Parries are refused against an active cuffed ball and while any match powerup is in
            // play.
            if (lateParry && CheckParryInput() && !onBall.IsActiveCuffedBall() && MatchPowerupIs(Powerup.NONE, PowerupPhase.ANY)) {
                playerData.bufferedParry = true;
            }
        }
        CheckActivateParry(onBall);
    }

    /// <summary>
    /// A buffered parry fires only with no hitpause state set, a ball that is not in serve stun,
    /// some energy, and no parry already running. Otherwise the buffer stays set and is retried on
    /// later calls.
    /// </summary>
    public void CheckActivateParry(BallEntity ball) {
        if (ball == null) {
            return;
        }
        bool canParry = playerData.hitPauseState == HitPauseState.NONE && ball.hitableData.hitstunState != HitstunState.SERVE_STUN;
        if (playerData.bufferedParry) {
            if (canParry && playerData.energy > 0 && playerData.parryActiveTimer <= 0) {
                ActivateParry(ball);
            }
        }
    }

    /// <summary>
    /// Spends all energy, clears the buffer and success flag, and arms the timer with the same
    /// min(remaining + 2 frames, minimumParryDuration) rule used in UpdateState.
    /// </summary>
    public void ActivateParry(BallEntity onBall) {
        effectHandler.ClearGrabFailEffects();
        abilityData.parrySuccess = false;
        playerData.bufferedParry = false;
        Tutorial.PlayerParriesBall();
        playerData.energy = 0;
        PlaySfx(Sfx.PARRY_ACTIVATE);
        playerData.parryActiveTimer = floatf.Min(RemainingHitstunTime() + framesDuration60fps(2), minimumParryDuration);
        playerData.inParryExtendedHitpause = false;
    }

    public override void UpdateAnimatableEntity() {
        base.UpdateAnimatableEntity();
        UpdateServeIndicator();
    }

    public virtual void UpdateServeIndicator() {
    }


    /// <summary>
    /// Standby, disabled and dead players are not counted as active.
    /// </summary>
    public override bool IsActivelyInMatch() {
        return playerData.playerState != PlayerState.STANDBY && playerData.playerState != PlayerState.DISABLED && playerData.playerState != PlayerState.DEAD;
    }

    /// <summary>
    /// Returns false while the powerup slot has focus, while a shock powerup is active, or while
    /// the camera is animating, before the ability-state rules below are checked.
    /// </summary>
    public override bool CanMove(Side side = Side.NONE) {
        if (powerupHandler.GetFocusIsOnPowerupSlot()) {
            return false;
        }

        if (MyPowerupIs(Powerup.SHOCK,PowerupPhase.ACTIVE)) {
            return false;
        }

        if(GameCamera.isBeingAnimed) {
            return false;
        }

        AbilityState currentAbilityState = GetCurrentAbilityState();
        // Movement needs the heading match when the state restricts it, and the state's ground
        // type to match: BOTH anywhere, AIR only airborne, GROUND only grounded.
        return (!currentAbilityState.canOnlyMoveInHeading || side == abilityData.heading) &&
               (currentAbilityState.moveableOn == AbilityGroundType.BOTH || (currentAbilityState.moveableOn == AbilityGroundType.AIR && !OnGround()) ||
            (currentAbilityState.moveableOn == AbilityGroundType.GROUND && OnGround()));

    }

    /// <summary>
    /// Without stage collision the player is never clamped. Volleyball confines each team to its
    /// own half, and other modes use the base collision.
    /// </summary>
    public override bool StageCollision() {
        if (!hitableData.hasStageCollision) {
            return false;
        }

        if (GameSettings.current.gameMode == GameMode.VOLLEYBALL) {
            Boundsf bounds = GetStageCollisionBox().bounds;
            bool hit = false;

            // Blue is kept between the centre + 0.25 and the stage's right edge, and Red between
            // the left edge and the centre − 0.25. This leaves a 0.5-wide strip at the centre that
            // neither team can enter.
            floatf stageMaxX = playerData.team == Team.BLUE ? world.stageMax.x : (world.GetStageCenter().x - 0.25f);
            floatf stageMinX = playerData.team == Team.RED ? world.stageMin.x : (world.GetStageCenter().x + 0.25f);

            // Only one horizontal side and one vertical side can be corrected per call. Each clamp
            // moves the centre back by the box's half-size so its edge rests on the limit.
            if (bounds.max.x > stageMaxX) {
                SetPositionX(stageMaxX - bounds.extents.x);
                HitWall(Side.RIGHT);
                hit = true;
            } else if (bounds.min.x < stageMinX) {
                SetPositionX(stageMinX + bounds.extents.x);
                HitWall(Side.LEFT);
                hit = true;
            }

            if (bounds.min.y < world.stageMin.y) {
                SetPositionY(world.stageMin.y + bounds.extents.y);
                HitWall(Side.DOWN);
                hit = true;
            } else if (bounds.max.y > world.stageMax.y) {
                SetPositionY(world.stageMax.y - bounds.extents.y);
                HitWall(Side.UP);
                hit = true;
            }

            // Returns true if any side was clamped.
            return hit;
        }

        return base.StageCollision();
    }

    /// <summary>
    /// Returns false when there is no current ability.
    /// </summary>
    public override bool CanSlideInto() {
        Ability ability = this.GetCurrentAbility();
        if (ability == null) {
            return false;
        }
        return ability.canSlideInto;
    }

    /// <summary>
    /// True for the seven knockback hitstun states, where the player slides with its own
    /// deceleration.
    /// </summary>
    public override bool AutoSlide() {
        return playerData.hitstunState == HitstunState.PARRY_KNOCKBACK_STUN || playerData.hitstunState == HitstunState.CLASH_KNOCKBACK_STUN ||
            playerData.hitstunState == HitstunState.HIT_BY_BALL_SMALL_KNOCKBACK_STUN || playerData.hitstunState == HitstunState.HIT_BY_BALL_MEDIUM_KNOCKBACK_STUN ||
            playerData.hitstunState == HitstunState.HIT_BY_BALL_BIG_KNOCKBACK_STUN || playerData.hitstunState == HitstunState.HIT_BY_ITEM_KNOCKBACK_STUN ||
            playerData.hitstunState == HitstunState.HIT_BY_PLAYER_KNOCKBACK_STUN;
    }

    /// <summary>
    /// No-op here. SetPlayerState calls it whenever an ability state is given, so subclasses can
    /// override it to react to that state.
    /// </summary>
    public virtual void SetSpecialState(string abilityState) {

    }

    public virtual void SetBallToPongAngle(HitableEntity hitEntity) {

    }

    public virtual void UpdateSpecial() {

    }

    /// <summary>
    /// Measured only during HITPAUSE; any other state reports 0. Parry timing compares this value
    /// against startParryBeforeEndMinusThis.
    /// </summary>
    public override floatf RemainingHitstunTime() {
        if (playerData.playerState != PlayerState.HITPAUSE) {
            return 0;
        }
        return hitableData.hitstunDuration - hitableData.hitstunTimer;
    }

    /// <summary>
    /// Same formula as RemainingHitstunTime but gated on HITSTUN instead of HITPAUSE.
    /// </summary>
    public floatf RemainingGetHitstunTime() {
        if (playerData.playerState != PlayerState.HITSTUN) {
            return 0;
        }
        return hitableData.hitstunDuration - hitableData.hitstunTimer;
    }

    /// <summary>
    /// Only in training mode: resets the background and big-hit count, flashes an effect at ball 0,
    /// and spawns a ball.
    /// </summary>
    public virtual void DoTauntEffects() {
        if (GameSettings.current.gameMode == GameMode.TRAINING) {
            BG.SetState(BGState.NORMAL);
            ResetBigHitCount();
            EffectHandler.instance.CreateWallHitEffect(BallHandler.instance.GetBall(0).GetPosition());
            PlayerHandler.instance.playerHandlerData.firstLosingPlayerOfBurst = playerIndex;
            BallHandler.instance.SpawnBall();
        }
    }


    /// <summary>
    /// Rebuilds what a loaded snapshot does not restore: active boxes, the main colour, the
    /// silhouette for an ultra-shot powerup, and the parry visuals when the parry timer has already
    /// run out.
    /// </summary>
    public override void LoadedState() {
        base.LoadedState();
        ActivateBoxes();
        GetVisual("main").SetMainColor(new Color(0, 0, 0));
        ChangeIntoSilhouette(MyPowerupIs(Powerup.ULTRA_SHOT,PowerupPhase.ANY));

        if (playerData.parryActiveTimer <= 0) {
            TurnOffParry();
        }
    }

    //Hit box tool
    public void InitHitboxTool() {

    }

    void UpdateHitboxEditTool() {

    }

    /// <summary>
    /// Draws debug boxes only when world debug drawing is on, and only for the gameplay camera.
    /// Magenta shows the original boxes in edit mode, white the move box, blue the active
    /// hurtboxes, red the active or selected hitboxes, and yellow the parry boxes.
    /// </summary>
    void OnDrawGizmos() {
        if (!world.drawDebug) {
            return;
        }

        if (Camera.current != GameCamera.gameplayCam) {
            return;
        }

        if (originalBoxes != null && boxEditToolActive) {
            if (showOriginalBoxes) {
                foreach (Box boi in originalBoxes) {
                    Gizmos.color = Color.magenta;
                    Gizmos.DrawWireCube((Vector3)boi.bounds.center, (Vector3)boi.bounds.size);
                }
            }
        }

        if (moveBox != null && hurtboxes != null && hitboxes != null) {
            Gizmos.color = Color.white;
            Gizmos.DrawWireCube((Vector3)moveBox.bounds.center, (Vector3)moveBox.bounds.size);
            foreach (KeyValuePair<string, PlayerBox> pair in hurtboxes) {
                PlayerBox hurtbox = pair.Value;
                if (hurtbox != null) {
                    if (hurtbox.active) {
                        Gizmos.color = Color.blue;
                        Gizmos.DrawWireCube((Vector3)hurtbox.bounds.center, (Vector3)hurtbox.bounds.size);
                    }
                }
            }
            foreach (KeyValuePair<string, PlayerHitbox> pair in hitboxes) {
                PlayerBox hitbox = pair.Value;
                if (hitbox != null) {
                    // The hitbox named by activeBox is drawn even when it is inactive.
                    if (hitbox.active || activeBox == pair.Key) {
                        Gizmos.color = Color.red;
                        Gizmos.DrawWireCube((Vector3)hitbox.bounds.center, (Vector3)hitbox.bounds.size);
                    }
                }
            }
        }

        Gizmos.color = Color.yellow;
        if (parryBox != null) {
            Gizmos.DrawWireCube((Vector3)parryBox.bounds.center, (Vector3)parryBox.bounds.size);
        }

        Gizmos.color = Color.yellow;
        // The counter-parry box is drawn only while a counter parry is active.
        if (counterParryBox != null && playerData.counterParryActive) {
            Gizmos.DrawWireCube((Vector3)counterParryBox.bounds.center, (Vector3)counterParryBox.bounds.size);
        }
    }
}
