/*
 * Defines a player character that adds wall sliding and wall jumping to PlayerEntity.
 * SetEntityValues tunes movement, jumps, wall jump and hit angles in pixel units. SetEntityBoxes
 * builds the move, hurt, hit and bunt boxes, and SetEntityAbilities registers the wall-slide state
 * and DoubleStrikeAbility. Each frame, Movement enters KID_WALLSLIDE when the character is
 * airborne, falling, pressing into a wall and reUseWallTimer is at or below zero. UpdateSpecial
 * then caps the fall speed and lets swing, bunt or jump end the slide. CheckJumpAndFastFall tries
 * a wall jump before the base jump. WallJump, SetSpecialState and UpdateSpecial all write
 * reUseWallTimer to gate re-entry.
 */
using UnityEngine;


public class KidPlayer : PlayerEntity
{
    //Physics
    [System.NonSerialized]
    private floatf wallJumpPower;
    [System.NonSerialized]
    private Vector2f wallJumpDirection;

    [System.NonSerialized]
    private floatf maxWallSlideSpeed;


    #region UNITY_STUFF

    public KidPlayer()
    {

    }

    public override void Init(object data)
    {
        // The identifier is assigned before base.Init runs.
        characterIdentifier = "kid";
        base.Init(data);
    }


    #endregion


    public override void SetEntityValues()
    {
        base.SetEntityValues();
        // Distances are multiples of this unit. The forces carrying an extra factor of 60 are 60
        // times their figure, so gravityForce is 90 units and groundAcc is 120.
        floatf unit = World.FPIXEL60_SIZE;
        gravityForce = 1.5f * unit * 60;
        gravityForceUp = 1f * unit * 60;
        gravityForceApex = .3f * unit * 60;
        jumpPower = 22f * unit;
        groundAcc = 2f * unit * 60;
        groundDeacc = groundAcc;
        airDeacc = .4f * unit * 60;
        maxMove = 6.6f;
        maxAirMove = 6.0f; 
        apexIn = 4f * unit;
        apexOut = -4f * unit;
        gravityForceFastFall = 24f * unit;
        // Maximum gravity equals the fast-fall force of 24 units.
        maxGravity = gravityForceFastFall;
        extraJumpPower = 10.2f;

        //wall jump
        wallJumpPower = 25f * unit;
        // The wall jump velocity is direction times power: (.4, .6) times 25 gives (10, 15) units,
        // with x negated when leaving a right wall.
        wallJumpDirection = new Vector2f(.4f, .6f);

        // UpdateSpecial never lets the slide fall faster than 1.8 units downward.
        maxWallSlideSpeed = -1.8f * unit;

        floatf perFrame = 1f / 60f;

        hitAngleDown = 30;
        hitAngleUp = 300;
        hitAngleNeutralDownAir = hitAngleSmash = 42;
        hitAngleDownAirForward = 83;
        hitAngleDownAirBackward = 97;
        hitAngleUpForward = hitAngleUp;

        specialShineOffset = new Vector2f(0f, 29) * World.FPIXEL_SIZE;

        // The charge lasts at most 17 frames at 60 per second, about 0.283 seconds.
        chargeMaxDuration = (floatf)(perFrame * 17f);

        expressTauntPhase1Duration = .8f;
        expressTauntPhase2Duration = .7f;


        pxHeight = 126;


        throwOffset = new Vector2f(.8f, .2f);
    }


    public override void SetEntityBoxes()
    {
        floatf unit = World.FPIXEL_SIZE;


        #region MOVE
        // The move box is 60 by 126 pixels (pxHeight), with zero offset from the position.
        moveBox = AddBox(new Box(GetPosition(), Vector2f.zero, new Vector2f(60, pxHeight) * unit, BoxType.MOVEBOX, false));
        moveBox.active = true;
        #endregion

        #region HURT
        CreateHurtbox("NORMAL_HURTBOX", new Vector2f(60, pxHeight) * unit, Vector2f.zero);
        // Taking offsets as box centers, the bottoms of the normal, half-crouch and crouch
        // hurtboxes all sit at -63 pixels: -63, -15-48 and -31-32.
        CreateHurtbox("HALF_CROUCH_HURTBOX", new Vector2f(60, 96f) * unit, Vector2f.down * 15f * unit);
        CreateHurtbox("CROUCH_HURTBOX", new Vector2f(80, 64) * unit, Vector2f.down * 31f * unit);
        #endregion

        //HIT/PARRY
        Vector2f defaultParrySize = new Vector2f(124, pxHeight);
        Vector2f defaultParryHitboxOffset = new Vector2f(57, 0);

        Vector2f hitboxSize = new Vector2f(110, 72);
        Vector2f overheadHitboxOffset = new Vector2f(0, 99);

        SetFrontHitboxesAndParryBoxes(defaultParrySize, defaultParryHitboxOffset);

        #region SMASH_TOP

        CreateHitbox("SMASH_TOP_HITBOX", hitboxSize * unit, overheadHitboxOffset * unit, "SMASH_OVERHEAD_HIT", true);

        #endregion
        CreateHitbox("DOWN_AIR_HITBOX", new Vector2f(121, 170) * unit, new Vector2f(0, -95) * unit, "DOWN_AIR_HIT");

        // Both bunt hitboxes use BUNT_HIT with a 0.08 stun, and both can steal the pitched ball.
        // The second sits higher and further forward, at (74.5, 67).
        PlayerHitbox buntHitbox = CreateHitbox("BUNT_HITBOX", new Vector2f(124, 94) * unit, new Vector2f(57f, -16) * unit, "BUNT_HIT", stunDuration: .08f);
        buntHitbox.canStealPitchBall = true;
        buntHitbox.bunts = true;

        buntHitbox = CreateHitbox("BUNT_HITBOX2", new Vector2f(89, 72f) * unit, new Vector2f(74.5f, 67) * unit, "BUNT_HIT", stunDuration: .08f);
        buntHitbox.canStealPitchBall = true;
        buntHitbox.bunts = true;
        #region LIE
        // The lying hurtbox is pxHeight (126) wide by 45 tall, centered 40 pixels down.
        CreateHurtbox("LIE_HURTBOX", new Vector2f(defaultParrySize.y, 45) * unit, Vector2f.down * 40 * unit);
        #endregion
    }

    public override void SetEntityAbilities()
    {
        // The wall-slide state is an air state whose starting clip is wallSlideStart. Movement
        // enters it through SetPlayerState.
        AddSingleAbilityState(new AbilityState(PlayerState.ACTION, "KID_WALLSLIDE", AbilityState.NO_ABILITYSTATE, "wallSlideStart", null, AbilityGroundType.AIR));

        AddAbility(new DoubleStrikeAbility(this));

        base.SetEntityAbilities();
    }



    private void WallJump()
    {
        // The whole velocity is replaced, so any fall speed from the slide is discarded.
        playerData.velocity = wallJumpDirection * wallJumpPower;
        if (entityData.onRightWallApprox)
        {
            playerData.velocity.x = -playerData.velocity.x;
            playerData.heading = Side.LEFT;
            // The dust is placed on the wall side of the move box, 35 pixels below its top.
            effectHandler.CreateWalljumpDustEffect(new Vector2f(moveBox.bounds.max.x, moveBox.bounds.max.y - 35 * World.FPIXEL_SIZE), playerData.heading);
        }
        else
        {
            playerData.heading = Side.RIGHT;
            effectHandler.CreateWalljumpDustEffect(new Vector2f(moveBox.bounds.min.x, moveBox.bounds.max.y - 35 * World.FPIXEL_SIZE), playerData.heading);
        }
        ResetExtraJumps();
        // Movement only re-enters the slide once this timer is at or below zero.
        playerData.reUseWallTimer = .15f; 
        playerData.checkedActionsThisFrame = true;
        moveableData.hasExtraAirMove = true;
        PlayAnim("wallJump");
        // While airControlTimer is above zero, CheckJumpAndFastFall skips the wall-jump check.
        playerData.airControlTimer = .175f;
        // Both wall flags are cleared so checks later in the same frame see no wall.
        entityData.onRightWallApprox = entityData.onLeftWallApprox = false;

        entityData.onGround = false;

        // Called from UpdateSpecial, this leaves KID_WALLSLIDE.
        SetPlayerState(PlayerState.NORMAL);

        PlaySfx(Sfx.JUMP);
        PlayVoice(Voice.JUMP);
    }


    public override void Movement()
    {
        base.Movement();
        if (!entityData.onGround)
        {
            if(playerData.playerState != PlayerState.ACTION)
            {
                if (CheckWallSlide())
                {
                    // A slide starts only while moving downward, so an upward wall contact does
                    // not slide.
                    if (playerData.velocity.y < 0)
                    {
                        if (playerData.reUseWallTimer <= 0)
                        {
                            SetPlayerState(PlayerState.SPECIAL, "KID_WALLSLIDE");
                        }
                    }
                }
            }
        }

    }

    public override bool CheckJumpAndFastFall()
    {
        // Only a newly pressed jump, while airborne and after airControlTimer has run out, can
        // wall jump. Anything else goes to the base jump logic.
        if (GetInputNew(InputAction.JUMP) && !OnGround() && playerData.airControlTimer <= 0)
        {
            if (WallJumpWallCheck())
            {
                WallJump();
                return true;
            }
        }
        return base.CheckJumpAndFastFall();
    }

    public bool WallJumpWallCheck()
    {
        // In volleyball, a red-team player cannot wall jump off a right wall, and a blue-team
        // player cannot off a left wall.
        if(GameSettings.current.gameMode == GameMode.VOLLEYBALL)
        {
            if(entityData.onRightWallApprox && GetTeam() == Team.RED)
            {
                return false;
            }
            if (entityData.onLeftWallApprox && GetTeam() == Team.BLUE)
            {
                return false;
            }
        }


        // The player must hold the direction toward the wall being touched.
        if ((playerData.onRightWallApprox && GetInput(InputAction.RIGHT)) || (playerData.onLeftWallApprox && GetInput(InputAction.LEFT)))
        {
            return true;
        }
        return false;
    }



    public override void SetSpecialState(string abilityState)
    {
        if (abilityState == "KID_WALLSLIDE")
        {
            // Starting at .1, this timer lets UpdateSpecial keep the slide even if CheckWallSlide
            // fails while it is still above zero.
            playerData.reUseWallTimer = .1f;



            PlayAnim("wallSlideStart");

            // The heading faces away from the wall.
            if (entityData.onRightWallApprox)
            {
                playerData.heading = Side.LEFT;
            }
            else
            {
                playerData.heading = Side.RIGHT;
            }
            // Any upward speed is cut to zero so the slide starts without rising.
            if (playerData.velocity.y > 0)
            {
                playerData.velocity.y = 0;
            }
        }
    }

    public override void UpdateHitPause()
    {
        base.UpdateHitPause();

        // Double strike can start during hit pause whenever its activation check passes.
        if (GetAbility("doubleStrike").CheckActivation(true))
        {
            StartAbility("doubleStrike");
        }
    }

    public override void UpdateSpecial()
    {
        playerData.abilityStateTimer += World.FDELTA_TIME;


        #region SPECIAL_HITS
        // After swing1Duration, both double-strike hit states move on to SWING_WOOSH2.
        if(playerData.abilityState == "KID_DOUBLESTRIKE_HIT" || playerData.abilityState == "KID_DOUBLESTRIKE_SMASH_HIT")
        {
            if (playerData.abilityStateTimer >= swing1Duration )
            {
                SetPlayerState(PlayerState.ACTION, "SWING_WOOSH2");
            }
        }
        #endregion

        if (playerData.abilityState == "KID_WALLSLIDE")
        {
            if (!entityData.onGround)
            {
                // The slide holds while pressing into a wall or while reUseWallTimer is above
                // zero.
                if (CheckWallSlide() || playerData.reUseWallTimer > 0)
                {
                    Gravity();
                    // Max against a negative cap limits the fall: -3 units becomes -1.8, while -1
                    // is left unchanged.
                    playerData.velocity.y = floatf.Max(playerData.velocity.y, maxWallSlideSpeed);

                    if (GetInputNew(InputAction.SWING))
                    {
                        StartAbility("neutralSwing");

                        // A swing from the slide faces away from the held direction. The heading
                        // is set after StartAbility.
                        if (GetInput(InputAction.LEFT))
                        {
                            playerData.heading = Side.RIGHT;
                        }
                        else if (GetInput(InputAction.RIGHT))
                        {
                            playerData.heading = Side.LEFT;
                        }
                    }
                    else if (GetInputNew(InputAction.BUNT))
                    {
                        StartAbility("bunt");
                    }
                    else if (GetInputNew(InputAction.JUMP))
                    {
                        WallJump();
                    }
                    // Returning here keeps the slide state for the next frame.
                    return;
                }
            }
            // Leaving the slide plays fallHold, blocks re-entry with .15 on the timer, and returns
            // to NORMAL.
            PlayAnim("fallHold");
            playerData.reUseWallTimer = .15f; 
            SetPlayerState(PlayerState.NORMAL);
        }
    }


    private bool CheckWallSlide()
    {
        // A slide needs exact contact with a wall and the direction toward it held.
        if(GetExactlyOnWall(Side.LEFT) && GetInput(InputAction.LEFT))
        {
            return true;
        }
        if (GetExactlyOnWall(Side.RIGHT) && GetInput(InputAction.RIGHT))
        {
            return true;
        }


        return false;
    }

    public override void DoTauntEffects()
    {
        // The ready effect appears 100 pixels above the player.
        effectHandler.CreateSpecialReadyEffect(new Vector2f(0, 100f) * World.FPIXEL_SIZE, playerIndex);

        PlayVoice(Voice.SPECIAL_ACTIVATION);
        base.DoTauntEffects();
    }

}
