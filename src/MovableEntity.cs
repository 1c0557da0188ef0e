/*
 * Turns directional and jump input into velocity, animations and effects for a controllable
 * character, keeping its mutable state in moveableData. Movement accelerates toward a capped
 * horizontal speed, or calls Deaccelerate when there is no usable input, and asks SetMoveDirection
 * to pick turn, run, stop and fall animations. CheckJumpAndFastFall, Jump and ExtraJump set
 * vertical velocity, which ApplyGravity changes each frame using apex, upward, knockback or
 * ability-specific gravity. CheckSides and HitWall keep the wall, ceiling and ground flags that
 * the movement code reads. Ability and permission hooks return null, false or true here so
 * subclasses can override them.
 */
using Rewired;
using UnityEngine;

public class MovableEntity : ControllableEntity
{
    public MovableData moveableData;
    
    [System.NonSerialized] public Box moveBox;
    
    [System.NonSerialized] public bool canJumpCancelCharge;
    
    [System.NonSerialized] public Character character;
    [System.NonSerialized] public CharacterVariant variant;
    
    [System.NonSerialized] public floatf jumpPower;
    [System.NonSerialized] public floatf extraJumpPower;
    [System.NonSerialized] public int extraJumpAmount;
    [System.NonSerialized] public floatf highJumpPower;
    
    [System.NonSerialized] public floatf gravityForceUp;
    [System.NonSerialized] public floatf gravityForceApex;
    [System.NonSerialized] public floatf gravityForceFastFall;
    /// <summary>
    /// IsInApex treats a vertical velocity strictly between apexOut and apexIn as the top of a
    /// jump.
    /// </summary>
    [System.NonSerialized] protected floatf apexIn;
    [System.NonSerialized] protected floatf apexOut;
    
    [System.NonSerialized] public floatf groundAcc;
    [System.NonSerialized] public floatf groundDeacc;
    [System.NonSerialized] public floatf slideDeacc;
    [System.NonSerialized] public floatf autoSlideDeacc;
    [System.NonSerialized] public floatf airDeacc;
    [System.NonSerialized] public floatf airAcc;
    [System.NonSerialized] public floatf maxMove;
    [System.NonSerialized] public floatf maxAirMove;

    [System.NonSerialized] public floatf knockbackGravity;
    [System.NonSerialized] public floatf stunGroundDeacc;
    [System.NonSerialized] public floatf stunAirDeacc;

    [System.NonSerialized] public floatf crouchInDuration;
    [System.NonSerialized] public floatf crouchOutDuration;
    [System.NonSerialized] public floatf crouchMinDuration;

    [System.NonSerialized] protected int turnRunFrames;
    [System.NonSerialized] protected floatf landDuration;
    [System.NonSerialized] protected floatf startRunDuration;

    public override void Init(object data)
    {
        // `as` yields null for an argument that is not a MovableData, and that null is what
        // reaches base.Init.
        moveableData = data as MovableData;
        
        base.Init(moveableData);

        // A 20-pixel margin, used by CheckSides to set the "Approx" wall and ceiling flags
        // slightly before the exact contact flags.
        edgeTouchMargin = 20M * World.FPIXEL_SIZE;
    }

    public virtual void Movement()
    {
        // While this timer is positive, this method leaves horizontal velocity untouched:
        // deceleration, acceleration and direction changes all require it to be at or below zero.
        // It may go below zero, which counts as expired.
        if (moveableData.airControlTimer > 0)
        {
            moveableData.airControlTimer -= World.FDELTA_TIME;
        }
        
        // Snapshot taken before any change, used to detect starting from rest and passed on to
        // SetMoveDirection.
        Vector2f preVelocity = moveableData.velocity;
        
        floatf acc = (!OnGround()) ? airAcc : groundAcc;
        floatf maxMove = (!OnGround()) ? maxAirMove : this.maxMove;
        // Headroom above the configured cap, e.g. maxMove 5 gives a cap of 5.3. An ability's
        // unique maxMove below replaces the cap without this headroom.
        maxMove += 0.3M;

        // During the first 0.25 of the "startRun" animation the current heading counts as held
        // input, so a brief tap still completes the running start.
        bool continueMove = GetAnimDataOfVisual("main").currentAnim == "startRun" &&
                            GetAnimDataOfVisual("main").animTime < 0.25M;
        bool rightInput = GetInput(InputAction.RIGHT) || continueMove && moveableData.heading == Side.RIGHT;
        bool leftInput = GetInput(InputAction.LEFT) || continueMove && moveableData.heading == Side.LEFT;
        
        if (GetCurrentAbilityState().useUniqueAcc)
        {
            acc = !OnGround() ? GetCurrentAbilityState().airAcc : GetCurrentAbilityState().groundAcc;
        }

        if (GetCurrentAbilityState().useUniqueMaxMove)
        {
            maxMove = GetCurrentAbilityState().maxMove;
        }

        PlayerState state = moveableData.playerState;
        
        // Slow down when neither side is allowed, or when no direction or both directions are
        // pressed. This only happens after the air-control timer has expired and outside hitstun,
        // except parry knockback stun. In other hitstun states with no input, none of the branches
        // runs.
        if (((!CanMove(Side.RIGHT) && !CanMove(Side.LEFT)) || ((!rightInput && !leftInput) || (rightInput && leftInput))) &&
            moveableData.airControlTimer <= 0 && (moveableData.hitstunState == HitstunState.NONE || moveableData.hitstunState == HitstunState.PARRY_KNOCKBACK_STUN))
        {
            Deaccelerate();
                    
            if (state == PlayerState.NORMAL && moveableData.hitstunState == HitstunState.NONE)
            {
                SetMoveDirection(Side.NONE, preVelocity);
            }
        }
        else if (CanMove(Side.RIGHT) && rightInput)
        {
            if (moveableData.airControlTimer <= 0)
            {
                // Snap to the cap when crossing it. If velocity already exceeds the cap, for
                // example after knockback, it is left as is rather than reduced. With cap 5.3 and
                // acc*dt 0.3: v 5.2 gives next 5.5, so v becomes 5.3; v 6 gives 6.3, so v stays 6.
                floatf nextX = moveableData.velocity.x + acc * World.FDELTA_TIME;
                
                if (moveableData.velocity.x <= maxMove && nextX >= maxMove) moveableData.velocity.x = maxMove;
                else if (nextX < maxMove) moveableData.velocity.x = nextX;
            }
                    
            if (state == PlayerState.NORMAL && moveableData.airControlTimer <= 0 && moveableData.hitstunState == HitstunState.NONE)
            {
                SetMoveDirection(Side.RIGHT, preVelocity);
            }
        }
        else if (CanMove(Side.LEFT) && leftInput)
        {
            if (moveableData.airControlTimer <= 0)
            {
                // Mirror of the rightward case, with the cap at -maxMove.
                floatf nextX = moveableData.velocity.x - acc * World.FDELTA_TIME;
                
                if (moveableData.velocity.x >= -maxMove && nextX <= -maxMove) moveableData.velocity.x = -maxMove;
                else if (nextX > -maxMove) moveableData.velocity.x = nextX;
            }
            
            if (state == PlayerState.NORMAL && moveableData.airControlTimer <= 0 && moveableData.hitstunState == HitstunState.NONE)
            {
                SetMoveDirection(Side.LEFT, preVelocity);
            }
        }

        // Start dust fires only on the grounded frame where horizontal velocity leaves exactly
        // zero while not touching a wall.
        if (!entityData.onLeftWall && !entityData.onRightWall && OnGround() && moveableData.velocity.x != 0 && preVelocity.x == 0)
        {
            effectHandler.CreateStartMoveDustEffect(new Vector2f(GetPosition().x, moveBox.bounds.min.y), moveableData.heading);
        }
    }

    public virtual void SetMoveDirection(Side direction, Vector2f preVelocity)
    {
        string currentAnim = GetAnimDataOfVisual("main").currentAnim;

        floatf velocityConstant = 0;

        // Uses the field maxMove, not Movement's adjusted local. Reversing on the ground picks
        // TURN_RUN when the previous speed is at least half of maxMove, or when a run-type
        // animation is playing. For example, maxMove 4 and |v| 2 gives TURN_RUN. The early return
        // skips every animation choice below.
        if (OnGround() && direction != Side.NONE)
        {
            if (direction != moveableData.heading)
            {
                if (floatf.Abs(preVelocity.x) >= (maxMove * 0.5M) || currentAnim == "stop" || currentAnim == "run" || currentAnim == "startRunToRun")
                {
                    SetAbilityState("TURN_RUN");
                }
                else
                {
                    SetAbilityState("TURN");
                }
                
                moveableData.heading = direction;
                
                return;
            }

            // Here direction already equals heading, because reversal returned above. From near
            // standstill (at most 20% of maxMove), velocity is kicked to half of maxMove in that
            // direction. Idle plays against a wall, and START_RUN is skipped while "land" plays.
            if (floatf.Abs(preVelocity.x) <= (maxMove * 0.2M))
            {
                moveableData.velocity.x = (moveableData.heading != Side.RIGHT) ? -maxMove * 0.5M : maxMove * 0.5M;
                    
                moveableData.heading = direction;

                if ((direction == Side.RIGHT && moveableData.onRightWall) || (direction == Side.LEFT && moveableData.onLeftWall))
                {
                    PlayAnim("idle", "main");
                }
                else if (currentAnim != "land")
                {
                    SetAbilityState("START_RUN");
                }
                
                return;
            }
            
            moveableData.heading = direction;
        }
        
        // With a direction and a held left or right in NORMAL state: pick a ground run animation,
        // or a fall transition once vertical velocity drops below 2 FPIXEL60_SIZE units and no
        // double jump or teleport end is playing.
        if (direction != Side.NONE && (GetInput(InputAction.LEFT) || GetInput(InputAction.RIGHT)))
        {
            if (moveableData.playerState == PlayerState.NORMAL)
            {
                if (OnGround())
                {
                    if ((moveableData.heading == Side.RIGHT && moveableData.onRightWall) ||
                        (moveableData.heading == Side.LEFT && moveableData.onLeftWall))
                    {
                        PlayAnim("idle", "main");
                    }
                    else if (currentAnim == "startRun")
                    {
                        PlayAnim("startRunToRun", "main");
                    }
                    else if (currentAnim != "startRunToRun")
                    {
                        PlayAnim("run", "main");
                    }
                }
                else if (moveableData.airControlTimer <= 0 && !moveableData.gravityOff && moveableData.velocity.y < velocityConstant + 2M * World.FPIXEL60_SIZE &&
                         currentAnim != "doubleJump" && currentAnim != "jumpTeleportEnd")
                {
                    // "jumpForward" also contains "jump", so when there is no "jumpForwardToFall"
                    // animation a forward jump falls through to "jumpToFall". "fallHold" plays
                    // only once no transition or wall jump is running.
                    if (hasAnimation("jumpForwardToFall") && currentAnim.Contains("jumpForward") && currentAnim != "jumpForwardToFall")
                    {
                        PlayAnim("jumpForwardToFall", "main");
                    }
                    else if (currentAnim.Contains("jump") && currentAnim != "jumpToFall" && currentAnim != "jumpForwardToFall")
                    {
                        PlayAnim("jumpToFall", "main");
                    }
                    else if (currentAnim != "jumpToFall" && currentAnim != "jumpForwardToFall" && currentAnim != "wallJump")
                    {
                        PlayAnim("fallHold", "main");
                    }
                }
            }
        }
        else if (!OnGround())
        {
            // Same fall selection as above, used when airborne without a held direction.
            if (moveableData.airControlTimer <= 0 && !moveableData.gravityOff && moveableData.velocity.y < velocityConstant + 2M * World.FPIXEL60_SIZE &&
                     currentAnim != "doubleJump" && currentAnim != "jumpTeleportEnd")
            {
                if (hasAnimation("jumpForwardToFall") && currentAnim.Contains("jumpForward") && currentAnim != "jumpForwardToFall")
                {
                    PlayAnim("jumpForwardToFall", "main");
                }
                else if (currentAnim.Contains("jump") && currentAnim != "jumpToFall" && currentAnim != "jumpForwardToFall")
                {
                    PlayAnim("jumpToFall", "main");
                }
                else if (currentAnim != "jumpToFall" && currentAnim != "jumpForwardToFall" && currentAnim != "wallJump")
                {
                    PlayAnim("fallHold", "main");
                }
            }
        }
        else
        {
            // velocityConstant is 0 here. Leaving a run at zero or low speed (below 20% of
            // maxMove) plays STOP unless slideIntoAction is set. Otherwise idle plays only at
            // exactly zero speed.
            bool wasMoving = currentAnim == "startRun" || currentAnim == "run" || currentAnim == "startRunToRun";
            bool zero = moveableData.velocity.x == velocityConstant;
            bool slow = floatf.Abs(moveableData.velocity.x) < (velocityConstant + (maxMove * 0.2M)) && floatf.Abs(moveableData.velocity.x) > velocityConstant;
            
            if ((slow || zero) && wasMoving && !moveableData.slideIntoAction)
            {
                SetAbilityState("STOP");
            }
            else if (moveableData.velocity.x == velocityConstant)
            {
                PlayAnim("idle", "main");
            }
        }

        // Reached only when neither early return above was taken.
        if (moveableData.gravityOff)
        {
            GravityOffAnimation(direction);
        }
    }
    
    public void Deaccelerate()
    {
        floatf vcon = 0;

        // Does nothing at exactly zero horizontal velocity.
        if (moveableData.velocity.x != vcon)
        {
            // At or above maxMove on the ground, the toggle alternates, so slow dust spawns every
            // other frame. During TURN_RUN the dust faces opposite to the current heading.
            if (floatf.Abs(moveableData.velocity.x) >= maxMove && OnGround())
            {
                if (!moveableData.slowDustToggle)
                {
                    moveableData.slowDustToggle = true;

                    Side side = moveableData.heading;
                        
                    if (GetCurrentAbilityState().name.Contains("TURN_RUN"))
                    {
                        FlipSide(ref side);
                    }

                    effectHandler.CreateSlowDustEffect(new Vector2f(GetPosition().x, moveBox.bounds.min.y), side);
                }
                else
                {
                    moveableData.slowDustToggle = false;
                }
            }
            else
            {
                moveableData.slowDustToggle = false;
            }
            
            // Deceleration priority: the ability's own values, then hitstun values, then slide,
            // auto-slide or normal ground values on the ground, else airDeacc.
            floatf acc = airDeacc;

            if (GetCurrentAbilityState().useUniqueDeacc)
            {
                acc = !OnGround() ? GetCurrentAbilityState().airDeacc : GetCurrentAbilityState().groundDeacc;
            }
            else if (moveableData.playerState == PlayerState.HITSTUN)
            {
                acc = !OnGround() ? stunAirDeacc : stunGroundDeacc;
            }
            else if (OnGround())
            {
                if (moveableData.slideIntoAction && CanSlideInto())
                {
                    acc = slideDeacc;
                }
                else if (AutoSlide())
                {
                    acc = autoSlideDeacc;
                }
                else
                {
                    acc = groundDeacc;
                }
            }
            
            // Steps toward zero and clamps so velocity never crosses it: v 0.5 with acc*dt 0.8
            // gives -0.3, clamped to 0.
            if (moveableData.velocity.x > vcon)
            {
                moveableData.velocity.x -= acc * World.FDELTA_TIME;

                if (moveableData.velocity.x < vcon)
                {
                    moveableData.velocity.x = vcon;
                }
            }
            else
            {
                moveableData.velocity.x += acc * World.FDELTA_TIME;

                if (moveableData.velocity.x > vcon)
                {
                    moveableData.velocity.x = vcon;
                }
            }
        }
    }
    public virtual bool CheckActions()
    {
        // Powerups that don't allow movement
        if (MyPowerupIs(Powerup.SHOCK, PowerupPhase.ACTIVE)) return false;
        // While either condition holds, no jump or fast fall is checked and the per-frame flag
        // below stays unset.
        if (powerupHandler.GetFocusIsOnPowerupSlot()) return false;
        
        ((AbilityData) moveableData).checkedActionsThisFrame = true;
        return CheckJumpAndFastFall();
    }

    public virtual bool CheckJumpAndFastFall()
    {
        // On the ground a held jump is enough, so keeping jump pressed on landing jumps again. In
        // the air a fresh press is required.
        if (OnGround())
        {
            if (GetInput(InputAction.JUMP))
            {
                SetPlayerState(PlayerState.NORMAL);
                
                Jump();
                
                return true;
            }
        }
        else
        {
            // For BOOM, extra jumps also wait for reUseWallTimer to run out. The cast requires
            // moveableData to be a PlayerData.
            if (HasExtraJumpLeft() && (GetInputNew(InputAction.JUMP)) && (this.character != Character.BOOM || ((PlayerData) moveableData).reUseWallTimer <= 0))
            {
                ExtraJump();
                
                return true;
            }
            else if (GetInputNew(InputAction.DOWN) && !GetInput(InputAction.JUMP) &&
                    moveableData.playerState == PlayerState.NORMAL && moveableData.velocity.y < 0)
            {
                // Fast fall sets downward speed directly to gravityForceFastFall, while still
                // returning false so other actions may run.
                moveableData.velocity = new Vector2f(moveableData.velocity.x, -gravityForceFastFall);
            }
        }

        return false;
    }
    
    /// <summary>
    /// If grounded and no extra jump is left, only the state change below happens.
    /// </summary>
    public void DoJump(bool setNormalState = true)
    {
        if (OnGround())
        {
            Jump();
        }
        else if (HasExtraJumpLeft())
        {
            ExtraJump();
        }

        if (setNormalState)
        {
            SetPlayerState(PlayerState.NORMAL);
        }
    }

    public void Jump()
    {
        moveableData.velocity.y = jumpPower;
        // The ground flag is cleared here as well as velocity set. The dust sits 8 pixels above
        // the bottom of moveBox.
        entityData.onGround = false;

        PlayJumpAnim();
        
        effectHandler.CreateJumpDustEffect(new Vector2f(moveBox.bounds.center.x, moveBox.bounds.min.y + 8M * World.FPIXEL_SIZE), moveableData.heading);
        
        PlaySfx(Sfx.JUMP);
        PlayVoice(Voice.JUMP);
    }

    private void PlayJumpAnim()
    {
        // Forward jump when moving faster than half of maxMove, or holding the direction the
        // character faces.
        if (((moveableData.velocity.x > (this.maxMove * 0.5M)) || GetInput(InputAction.RIGHT)) && moveableData.heading == Side.RIGHT ||
            ((moveableData.velocity.x < (-this.maxMove * 0.5M)) || GetInput(InputAction.LEFT)) && moveableData.heading == Side.LEFT)
        {
            PlayAnim("jumpForward", "main");
        }
        else
        {
            PlayAnim("jump", "main");
        }
    }

    public void ExtraJump()
    {
        SetPlayerState(PlayerState.NORMAL);
        // Assumes HasExtraJumpLeft was checked. Called directly with zero jumps left, the count
        // would go negative.
        moveableData.extraJumps--;
        moveableData.velocity.y = extraJumpPower;
        moveableData.onGround = false;

        effectHandler.CreateDoubleJumpDustEffect(new Vector2f(moveBox.bounds.center.x, moveBox.bounds.min.y));
        
        // Pressing against the heading reverses at once to full air speed, with no gradual
        // acceleration.
        if (GetInput(InputAction.LEFT) && moveableData.heading == Side.RIGHT)
        {
            moveableData.velocity.x = -maxAirMove;
            moveableData.heading = Side.LEFT;
        }
        else if (GetInput(InputAction.RIGHT) && moveableData.heading == Side.LEFT)
        {
            moveableData.velocity.x = maxAirMove;
            moveableData.heading = Side.RIGHT;
        }

        // Checked after the decrement, so BOOM plays "jump" when one extra jump remains. SKATE
        // always plays "jump".
        if (character == Character.BOOM && moveableData.extraJumps == 1)
        {
            PlayAnim("jump", "main");
        }
        else if (character == Character.SKATE)
        {
            PlayAnim("jump", "main");
        }
        else
        {
            PlayAnim("doubleJump", "main");
        }
        
        PlaySfx(Sfx.JUMP);
        PlayVoice(Voice.JUMP);
    }

    public void Gravity()
    {
        moveableData.velocity.y = ApplyGravity(moveableData.velocity.y, GetInput(InputAction.JUMP));

        // Cleared every call. CheckSides and HitWall are what set the ceiling flag again.
        entityData.onCeilingApprox = false;
    }
    
    public floatf ApplyGravity(floatf velocityY, bool jumpInput)
    {
        if (moveableData.gravityOff)
        {
            return velocityY;
        }

        // Apply gravity
        floatf grav = gravityForce;

        // Holding jump inside the apex window gives the apex gravity. Otherwise rising uses
        // gravityForceUp, and falling keeps gravityForce.
        if (jumpInput && IsInApex(velocityY))
        {
            grav = gravityForceApex;
        }
        
        else if (velocityY > 0)
        {
            grav = gravityForceUp;
        }

        // An ability's own gravity replaces every rule below: no terminal cap and no jump cut.
        if (GetAbilityState(moveableData.abilityState).useUniqueGravity)
        {
            velocityY -= GetAbilityState(moveableData.abilityState).gravity * World.FDELTA_TIME;
        }
        else
        {
            // Knockback hitstun uses knockbackGravity with no terminal speed and no jump cut.
            if (moveableData.hitstunState == HitstunState.HIT_BY_PLAYER_KNOCKBACK_STUN ||
                moveableData.hitstunState == HitstunState.HIT_BY_ITEM_KNOCKBACK_STUN ||
                moveableData.hitstunState == HitstunState.HIT_BY_BALL_SMALL_KNOCKBACK_STUN ||
                moveableData.hitstunState == HitstunState.HIT_BY_SOUNDBLAST_STUN ||
                moveableData.hitstunState == HitstunState.HIT_BY_BALL_MEDIUM_KNOCKBACK_STUN ||
                moveableData.hitstunState == HitstunState.HIT_BY_BALL_BIG_KNOCKBACK_STUN 
               )
            {
                velocityY -= knockbackGravity * World.FDELTA_TIME;
            }
            else
            {
                velocityY -= grav * World.FDELTA_TIME;
                
                floatf maxGrav = maxGravity;
            
                if (velocityY < -maxGrav && moveableData.hitstunState != HitstunState.HIT_BY_PLAYER_KNOCKBACK_STUN)
                {
                    velocityY = -maxGrav;
                }
            
                // Jump cut: rising faster than jumpPower/1.5 without holding jump divides the
                // speed by 1.5 each frame. With jumpPower 9 the threshold is 6, so 8.4 becomes
                // 5.6.
                if (velocityY > (jumpPower / 1.5M) && !jumpInput)
                {
                    velocityY /= 1.5M;
                }
            }
        }

        // On the ground, a zero or downward result is pinned to -1.
        if (OnGround() && velocityY <= 0)
        {
            velocityY = -1;
        }
        
        return velocityY;
    }
    
    /// <summary>
    /// Simplified static version of ApplyGravity: no apex, ability, hitstun or jump-input rules.
    /// Being grounded returns -1 before any gravity. The jump cut always applies as if jump were
    /// released.
    /// </summary>
    public static floatf ApplyGravityPrediction(floatf velocityY, bool gravityOff, floatf grav, floatf gravUp, floatf gravMax, floatf jumpPower, bool onGround)
    {
        if (gravityOff)
        {
            return velocityY;
        }

        // Apply gravity
        if (onGround)
        {
            return -1;
        }
        
        if (velocityY > 0)
        {
            velocityY -= gravUp * World.FDELTA_TIME;
        }
        else
        {
            velocityY -= grav * World.FDELTA_TIME;
        }

        if (velocityY < -gravMax)
        {
            velocityY = -gravMax;
        }

        if (velocityY > (jumpPower / 1.5M))
        {
            velocityY /= 1.5M;
        }

        return velocityY;
    }
    
    public bool IsInApex(floatf velocityY)
    {
        // Bounds are exclusive, and the window is empty unless apexOut is below apexIn.
        return velocityY < apexIn && velocityY > apexOut;
    }
    
    public override bool CheckSweep()
    {
        bool somethingHappened = false;
        
        // Wall and ground flags are refreshed first. Both checks below always run, and the result
        // is true if either reports something.
        CheckSides();
        
        if (OtherPlayerHitCheck())
        {
            somethingHappened = true;
        }
        
        if (StageCollision())
        {
            somethingHappened = true;
        }

        return somethingHappened;
    }

    public void CheckSides()
    {
        // Without stage collision, all flags keep their previous values.
        if (!hitableData.hasStageCollision)
        {
            return;
        }
        
        Boundsf bounds = new Boundsf(moveBox.bounds.center, moveBox.bounds.size);

        if (GameSettings.current.gameMode == GameMode.VOLLEYBALL)
        {
            // In volleyball, each team is walled to its half. BLUE spans from the stage center
            // +0.25 to stageMax, and RED from stageMin to center -0.25, leaving a 0.5-wide net
            // gap.
            floatf z = (moveableData.team == Team.BLUE) ? world.stageMax.x : world.GetStageCenter().x - 0.25M;
        
            floatf z2 = (moveableData.team == Team.RED) ? world.stageMin.x : world.GetStageCenter().x + 0.25M;

            moveableData.onRightWallApprox = bounds.max.x + edgeTouchMargin > z;
            moveableData.onLeftWallApprox = bounds.min.x - edgeTouchMargin < z2;

            bool isAboveNet = bounds.min.y >= world.volleybalNetBox.max.y;

            // The net animation plays only on the first frame of contact, because the previous
            // wall flag is still false, and only below the top of the net.
            if (moveableData.team == Team.BLUE && (bounds.min.x <= z2) && !moveableData.onLeftWall && !isAboveNet)
            {
                world.volleyballNetAnim.PlayCustom("hitLeft", WrapMode.Once);
            }
            
            if (moveableData.team == Team.RED && (bounds.max.x >= z) && !moveableData.onRightWall && !isAboveNet)
            {
                world.volleyballNetAnim.PlayCustom("hitRight", WrapMode.Once);
            }

            moveableData.onRightWall = bounds.max.x >= z;
            moveableData.onLeftWall = bounds.min.x <= z2;
        }
        else
        {
            // Approx flags become true up to edgeTouchMargin before contact. Exact flags need the
            // box to reach or pass the stage bound.
            moveableData.onRightWallApprox = (bounds.max.x + edgeTouchMargin) > world.stageMax.x;
            moveableData.onLeftWallApprox = (bounds.min.x - edgeTouchMargin) < world.stageMin.x;

            moveableData.onRightWall = bounds.max.x >= world.stageMax.x;
            moveableData.onLeftWall = bounds.min.x <= world.stageMin.x;
        }

        moveableData.onCeilingApprox = (bounds.max.y + edgeTouchMargin) >= world.stageMax.y;
        moveableData.onGround = bounds.min.y <= world.stageMin.y;
    }

    public virtual bool OtherPlayerHitCheck()
    {
        return false;
    }

    public override void HitWall(Side side)
    {
        switch (side)
        {
            case Side.LEFT:
                moveableData.onLeftWallApprox = true;
                moveableData.onLeftWall = true;

                // A crouching CANDY outside volleyball wraps to the opposite stage edge. It is
                // offset by half its collision width so the box ends inside the stage.
                if (character == Character.CANDY && GetCurrentAbilityState().name.Contains("IN_CROUCH") && GameSettings.current.gameMode != GameMode.VOLLEYBALL)
                {
                    PlayVoice(Voice.JUMP);
                    effectHandler.CreateCandySplash(GetPosition(), Side.LEFT);

                    floatf x = world.GetPosAtStageEdgeNoCollision(GetPosition(), Side.RIGHT).x;
                    SetPositionX(x - GetStageCollisionBox().bounds.extents.x);
                    
                    effectHandler.CreateCandySplash(GetPosition(), Side.RIGHT);
                }
                else if (!KnockbackWallCheck())
                {
                    // The base KnockbackWallCheck returns false, so here velocity is always
                    // stopped unless a subclass overrides it.
                    moveableData.velocity.x = 0;
                }
                
                break;
            case Side.RIGHT:
                moveableData.onRightWallApprox = true;
                moveableData.onRightWall = true;
                
                if (character == Character.CANDY && GetCurrentAbilityState().name.Contains("IN_CROUCH") && GameSettings.current.gameMode != GameMode.VOLLEYBALL)
                {
                    PlayVoice(Voice.JUMP);
                    effectHandler.CreateCandySplash(GetPosition(), Side.RIGHT);

                    floatf x = world.GetPosAtStageEdgeNoCollision(GetPosition(), Side.LEFT).x;
                    SetPositionX(x + GetStageCollisionBox().bounds.extents.x);
                    
                    effectHandler.CreateCandySplash(GetPosition(), Side.LEFT);
                }
                else if (!KnockbackWallCheck())
                {
                    moveableData.velocity.x = 0;
                }
                
                break;
            case Side.UP:
                // Hitting the ceiling pushes velocity down by 20*dt, and stops it fully once it
                // turns downward or during an ACTION.
                moveableData.velocity.y -= 20 * World.FDELTA_TIME;
            
                if (moveableData.velocity.y < 0 || moveableData.playerState == PlayerState.ACTION)
                {
                    moveableData.velocity.y = 0;
                }
                
                break;
            case Side.DOWN:
                moveableData.velocity.y = 0;

                // Landing effects fire only on the first grounded frame and not while gravity is
                // off. The casts require moveableData to be a PlayerData.
                if (!moveableData.preOnGround && !moveableData.gravityOff)
                {
                    if (((PlayerData) moveableData).playerState != PlayerState.HITSTUN)
                    {
                        if (((PlayerData) moveableData).playerState == PlayerState.NORMAL)
                        {
                            SetAbilityState("LAND");
                        }

                        effectHandler.CreateLandDustEffect(new Vector2f(moveBox.bounds.center.x, moveBox.bounds.min.y + 8M * World.FPIXEL_SIZE));
                    }
                    else
                    {
                        effectHandler.CreateKnockbackLandEffect(new Vector2f(moveBox.bounds.center.x, moveBox.bounds.min.y + 8M * World.FPIXEL_SIZE));
                    }
                }

                // Every floor contact restores the extra jumps and the extra air move.
                ResetExtraJumps();
                moveableData.hasExtraAirMove = true;
                
                entityData.onGround = true;
                break;
        }
    }

    public virtual bool KnockbackWallCheck()
    {
        return false;
    }

    public override Box GetStageCollisionBox()
    {
        return moveBox;
    }

    public bool GetExactlyOnWall(Side side)
    {
        // Tests stage collision at the midpoint of the matching vertical side of moveBox.
        if (side == Side.LEFT)
        {
            return world.PointInStageCollision(new Vector2f(moveBox.bounds.min.x, moveBox.bounds.center.y));
        }
        
        return world.PointInStageCollision(new Vector2f(moveBox.bounds.max.x, moveBox.bounds.center.y));
    }

    public void PlaySfx(Sfx sfx)
    {
        // `as` gives null when this entity is not a PlayerEntity.
        AudioHandler.PlaySfx(this as PlayerEntity, sfx);
    }

    public void PlayGetHitSfx()
    {
        AudioHandler.PlayGetHitSfx(this as PlayerEntity);
    }
    
    public virtual void PlayVoice(Voice voice)
    {
        AudioHandler.PlayVoice(this as PlayerEntity, voice);
    }
    
    /// <summary>
    /// Default hooks do nothing or return null. Movement, Deaccelerate, SetMoveDirection and
    /// ApplyGravity dereference the returned AbilityState, so subclasses must override these.
    /// </summary>
    public virtual void SetPlayerState(PlayerState playerState, string abilityState = "", HitPauseState attackHitstunState = HitPauseState.NONE, HitstunState hitstunState = HitstunState.NONE) {}
    public virtual void StartAbility(string name) {}
    public virtual void SetAbilityState(string name) {}
    public virtual AbilityState GetCurrentAbilityState()
    {
        return null;
    }
    
    public virtual Ability GetAbility(string name)
    {
        return null;
    }
    
    public virtual AbilityState GetAbilityState(string name)
    {
        return null;
    }
    
    public void TurnHeadingToInput()
    {
        // Right wins when both directions are held. With neither held, heading is unchanged.
        if (GetInput(InputAction.RIGHT))
        {
            moveableData.heading = Side.RIGHT;
        }
        else if (GetInput(InputAction.LEFT))
        {
            moveableData.heading = Side.LEFT;
        }
    }

    public virtual bool CanMove(Side side = Side.NONE)
    {
        return true;
    }
    
    /// <summary>
    /// With these defaults, Deaccelerate always uses groundDeacc on the ground.
    /// </summary>
    public virtual bool CanSlideInto()
    {
        return false;
    }
    
    public virtual bool AutoSlide()
    {
        return false;
    }

    public bool MyPowerupIs(Powerup p, PowerupPhase phase = PowerupPhase.ANY)
    {
        // PowerupPhase.ANY matches the powerup regardless of its current phase.
        return p == moveableData.powerup && (phase == PowerupPhase.ANY || powerupHandler.powerupData.powerupPhase == phase);
    }

    public bool HasExtraJumpLeft()
    {
        return moveableData.extraJumps > 0;
    }

    public void ResetExtraJumps()
    {
        // Restores the count to extraJumpAmount. ExtraJump decrements it.
        moveableData.extraJumps = extraJumpAmount;
    }
}
