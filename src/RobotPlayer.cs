/// <summary>
/// A playable robot character: it tunes its movement and attack timings, builds its hurtboxes and
/// hitboxes, registers its ability states, and adds an airborne kickflip special plus wall and
/// ceiling riding. SetEntityValues fills pxHeight and kickflipHitDuration, which SetEntityBoxes and
/// SetEntityAbilities then read. A kickflip starts from CheckActions or from a ceiling ride. Its
/// hits go through HandleHitboxHit into a ROBOT_*_HIT hitpause state and then an *_OUT state, while
/// UpdateHitPause can turn a smash or neutral-swing hit into a kickflip hit. Movement starts a wall
/// ride, and UpdateSpecial drives UpdateWallRide, which can hand over to a ceiling ride; all of
/// these steps coordinate through the string playerData.abilityState.
/// </summary>
public class RobotPlayer : PlayerEntity {
    /// <summary>
    /// Hitpause and hitstun length for every kickflip hit: 23 frames at 60 fps, about 0.383 s. It
    /// is not serialized, so it only holds a value once SetEntityValues has run, and the hit states
    /// built in SetEntityAbilities copy it.
    /// </summary>
    [System.NonSerialized] private floatf kickflipHitDuration;
    
    public RobotPlayer() {
    }

    public override void Init(object data) {
        // Assigned before base.Init runs, so the identifier is already set while the base class
        // initializes.
        characterIdentifier = "robot";
        base.Init(data);
    }

    public override void SetEntityValues() {
        base.SetEntityValues();
        // Character values:
        gravityForce = 36;
        // Rising uses the same gravity as falling (36), and the fall speed is capped at the
        // fast-fall value of 13.8.
        gravityForceUp = gravityForce;
        gravityForceApex = 10.8f;
        jumpPower = 12.6f;
        groundAcc = 54;
        groundDeacc = 54;
        airDeacc = 9;
        maxMove = 6.9f;
        maxAirMove = 6;
        apexIn = 2.4f;
        apexOut = -2.4f;
        gravityForceFastFall = 13.8f;
        maxGravity = gravityForceFastFall;
        extraJumpPower = 11.4f;
        // One 60 fps frame as a duration (1/60 s). kickflipHitDuration and chargeMaxDuration
        // multiply it directly.
        floatf frame = floatf.one / 60;
        // Action values:
        preWindUpDuration = framesDuration60fps(7);
        windUpDuration = framesDuration60fps(6);
        swing1Duration = framesDuration60fps(4);
        swing2Duration = framesDuration60fps(3);
        followThroughDuration = framesDuration60fps(8);
        swingReturnDuration = framesDuration60fps(3);
        smashWindUpDuration = framesDuration60fps(4);
        smashReadyDuration = framesDuration60fps(8);
        smashOverheadSwingDuration = framesDuration60fps(4);
        smashFrontSwingDuration = framesDuration60fps(3);
        smashOutDuration = framesDuration60fps(11);
        hitAngleDown = 17;
        hitAngleUp = 240;
        // The angles are offsets from hitAngleUp (240): 240 - 202 = 38 for neutral down-air and
        // smash, 240 - 169 = 71 for down-air forward, and 240 - 131 = 109 for down-air backward.
        hitAngleNeutralDownAir = hitAngleSmash = hitAngleUp - 202;
        hitAngleDownAirForward = hitAngleUp - 169;
        hitAngleDownAirBackward = hitAngleUp - 131;
        hitAngleUpForward = hitAngleUp;
        kickflipHitDuration = frame * 23;
        specialShineOffset = new Vector2f(0, 45) * World.FPIXEL_SIZE;
        // Run values:
        startRunDuration = framesDuration60fps(12);
        // Special and supers values:
        chargeMaxDuration = frame * 23;
        // Taunt values:
        expressTauntPhase1Duration = 0.8f;
        expressTauntPhase2Duration = 0.7f;
        // SetEntityBoxes uses this height for the move box, the standing hurtbox and the front
        // boxes, so it must be set before the boxes are built.
        pxHeight = 146;
    }

    public override void SetEntityBoxes() {
        floatf px = World.FPIXEL_SIZE;
        // Move box:
        moveBox = AddBox(new Box(GetPosition(), Vector2f.zero, new Vector2f(60, pxHeight) * px));
        moveBox.active = true;
        // Normal hurtbox:
        CreateHurtbox("NORMAL_HURTBOX", new Vector2f(60, pxHeight) * px, Vector2f.zero);
        // Each offset keeps the bottom edge level with the 146 px standing box: 146/2 = 73, 21 +
        // 104/2 = 73, and 38 + 70/2 = 73.
        CreateHurtbox("HALF_CROUCH_HURTBOX", new Vector2f(60, 104) * px, Vector2f.down * 21 * px);
        CreateHurtbox("CROUCH_HURTBOX", new Vector2f(80, 70) * px, Vector2f.down * 38 * px);
        // Kickflip:
        CreateHitbox("KICKFLIP", new Vector2f(150, 130) * px, new Vector2f(0, -47) * px, "ROBOT_KICKFLIP_HIT", doubleSpeed: false);
        CreateHitbox("KICKFLIP_CEILING", new Vector2f(150, 130) * px, new Vector2f(0, 100) * px, "ROBOT_KICKFLIP_CEILING_HIT", doubleSpeed: false);
        // Front smash and parry hitboxes:
        Vector2f size = new Vector2f(124, pxHeight);
        Vector2f front = new Vector2f(57, 0);
        SetFrontHitboxesAndParryBoxes(size, front);
        // Smash down hitbox:
        Vector2f dSize = new Vector2f(110, 62);
        Vector2f dPos = new Vector2f(0, 104);
        CreateHitbox("SMASH_TOP_HITBOX", dSize * px, dPos * px, "SMASH_OVERHEAD_HIT");
        // Down air hitbox:
        CreateHitbox("DOWN_AIR_HITBOX", new Vector2f(dSize.x * px * 1.1f, 170 * px), new Vector2f(0, -95) * px, "DOWN_AIR_HIT", doubleSpeed: false);
        // Bunt hitboxes:
        PlayerHitbox b1 = CreateHitbox("BUNT_HITBOX", new Vector2f(size.x * px, size.y * px * 0.75f), new Vector2f(57 * px, front.y - size.y * 0.125f * px), "BUNT_HIT", false, 0.08f);
        b1.canStealPitchBall = true;
        b1.bunts = true;
        // Second bunt box, 89 × 76 px, placed 74.5 px forward and 74.5 px up. Unlike the first
        // box, it applies BUNT_STUN.
        PlayerHitbox b2 = CreateHitbox("BUNT_HITBOX2", new Vector2f(89, 76) * px, new Vector2f(74.5f, 74.5f) * px, "BUNT_HIT", false, 0.08f);
        b2.stunState = HitstunState.BUNT_STUN;
        b2.canStealPitchBall = true;
        b2.bunts = true;
        // Lie on ground hurtbox:
        CreateHurtbox("LIE_HURTBOX", new Vector2f(size.y, 45) * px, Vector2f.down * 40 * px);
    }

    public override void SetEntityAbilities() {
        // Recovery states that follow the kickflip hit states (12, 7 and 12 frames long), each
        // with an empty follow-up state name.
        AddSingleAbilityState(new AbilityState("ROBOT_KICKFLIP_FRONT_OUT", "kickflipNeutral", framesDuration60fps(12), string.Empty, AbilityGroundType.AIR));
        AddSingleAbilityState(new AbilityState("ROBOT_KICKFLIP_UPSIDEDOWN_OUT", "kickflipUpsideDown", framesDuration60fps(7), string.Empty, AbilityGroundType.AIR));
        AddSingleAbilityState(new AbilityState("ROBOT_KICKFLIP_OUT", "kickflip", framesDuration60fps(12), string.Empty, AbilityGroundType.AIR));
        // Actionstates:
        AddSingleAbilityState(new AbilityState(PlayerState.ACTION, "ROBOT_WALLRIDE", AbilityState.NO_ABILITYSTATE, "wallRide", (System.Collections.Generic.List<string>)null, AbilityGroundType.AIR));
        AddSingleAbilityState(new AbilityState(PlayerState.ACTION, "ROBOT_CEILINGRIDE", AbilityState.NO_ABILITYSTATE, "ceilingRide", (System.Collections.Generic.List<string>)null, AbilityGroundType.AIR));
        // Supers and specials:
        AbilityState k = AddSingleAbilityState(new AbilityState(PlayerState.ACTION, "ROBOT_KICKFLIP", AbilityState.NO_ABILITYSTATE, "kickflip", (System.Collections.Generic.List<string>)null, AbilityGroundType.AIR));
        // Only this hitbox is active during the kickflip, so its contacts reach HandleHitboxHit
        // below.
        k.hitboxes = new System.Collections.Generic.List<string> { "KICKFLIP" };
        // Hits:
        AbilityState h1 = AddSingleAbilityState(new AbilityState("ROBOT_KICKFLIP_HIT", "kickflip", kickflipHitDuration, new System.Collections.Generic.List<string> { "KICKFLIP" }, AbilityGroundType.AIR));
        h1.playerState = PlayerState.HITPAUSE;
        h1.nextAbilityState = "ROBOT_KICKFLIP_OUT";
        // Upside down:
        AbilityState k2 = AddSingleAbilityState(new AbilityState(PlayerState.ACTION, "ROBOT_CEILING_KICKFLIP", AbilityState.NO_ABILITYSTATE, "kickflipUpsideDown", (System.Collections.Generic.List<string>)null, AbilityGroundType.AIR));
        k2.hitboxes = new System.Collections.Generic.List<string> { "KICKFLIP_CEILING" };
        // Hits:
        AbilityState h2 = AddSingleAbilityState(new AbilityState("ROBOT_KICKFLIP_CEILING_HIT", "kickflipUpsideDown", kickflipHitDuration, new System.Collections.Generic.List<string> { "KICKFLIP_CEILING" }, AbilityGroundType.AIR));
        h2.playerState = PlayerState.HITPAUSE;
        h2.nextAbilityState = "ROBOT_KICKFLIP_UPSIDEDOWN_OUT";
        // Reached only from UpdateHitPause after an overhead smash hit. It reuses the ceiling box
        // and the upside-down animation.
        AbilityState h3 = AddSingleAbilityState(new AbilityState("ROBOT_KICKFLIP_SMASH_HIT", "kickflipUpsideDown", kickflipHitDuration, new System.Collections.Generic.List<string> { "KICKFLIP_CEILING" }, AbilityGroundType.AIR));
        h3.playerState = PlayerState.HITPAUSE;
        h3.nextAbilityState = "ROBOT_KICKFLIP_UPSIDEDOWN_OUT";
        // The front-smash and neutral variants keep NEUTRAL_HITBOX active and recover through
        // ROBOT_KICKFLIP_FRONT_OUT.
        AbilityState h4 = AddSingleAbilityState(new AbilityState("ROBOT_KICKFLIP_SMASH_FRONT_HIT", "kickflipFrontSmash", kickflipHitDuration, new System.Collections.Generic.List<string> { "NEUTRAL_HITBOX" }, AbilityGroundType.AIR));
        h4.playerState = PlayerState.HITPAUSE;
        h4.nextAbilityState = "ROBOT_KICKFLIP_FRONT_OUT";
        AbilityState h5 = AddSingleAbilityState(new AbilityState("ROBOT_KICKFLIP_NEUTRAL_HIT", "kickflipNeutral", kickflipHitDuration, new System.Collections.Generic.List<string> { "NEUTRAL_HITBOX" }, AbilityGroundType.AIR));
        h5.playerState = PlayerState.HITPAUSE;
        h5.nextAbilityState = "ROBOT_KICKFLIP_FRONT_OUT";
        // Runs after the robot's own states are registered.
        base.SetEntityAbilities();
    }

    public override void HandleHitboxHit(string boxName, HitableEntity hitEntity) {
        // Only the two kickflip boxes are handled here; every other box uses the base behaviour.
        if (boxName == "KICKFLIP" || boxName == "KICKFLIP_CEILING") {
            bool ball = hitEntity.IsBall();
            BallEntity b = null;
            if (ball) {
                b = (BallEntity)hitEntity;
                // Any ball contact empties energy, including when the deflect branch below returns
                // early.
                playerData.energy = 0;
                if (MatchPowerupIs(Powerup.SHOCK) || b.ballData.ballState == BallState.BUBBLEBALL) {
                    // With the shock powerup active or a bubble ball, a ball last hit by another
                    // player is stunned and deflected, and no kickflip hit is applied. A ball last
                    // hit by this robot falls through to the normal kickflip hit.
                    if (hitEntity.GetLastPlayerHitter() != this) {
                        b.StartHitstun(parryHitstunDuration, b.ballData.ballState == BallState.BUBBLEBALL ? HitstunState.BUBBLE_STUN : HitstunState.PARRY_STUN);
                        b.DeflectClashPlayer(this, boxName);
                        return;
                    }
                }
                SetCombos(b, false);
                // Heal Powerup:
                int lastHitterIndex = hitEntity.hitableData.lastHitterIndex;
                if (MatchPowerupIs(Powerup.HEAL)) {
                    abilityData.hitSomething = true;
                    GiveBall(BallState.STICK_TO_PLAYER_POWERUP, b);
                    playerHandler.GetPlayerEntity(lastHitterIndex).playerData.powerup = Powerup.NONE;
                    abilityData.powerup = Powerup.HEAL;
                }
                // Check if we should kill the ball:
                if (GameSettings.current.gameMode == GameMode.VOLLEYBALL && b.ballData.volleyballCombos[playerIndex] > 3) {
                    Rules.current.BallHitGoal((Team)(attackingData.team == Team.BLUE ? 0 : 1), playerIndex);
                    PlaySfx(Sfx.KILL);
                    GameCamera.StartWave(GetPosition());
                    GameCamera.instance.StartShake(0.67f, 0.4f);
                    effectHandler.CreateHitBallBehindEffect(b.GetPosition());
                    b.CreateDeadBallEffect();
                    b.SetBallState(BallState.DEAD, HitstunState.NONE);
                    return;
                }
            }
            // KICKFLIP becomes ROBOT_KICKFLIP_HIT and KICKFLIP_CEILING becomes
            // ROBOT_KICKFLIP_CEILING_HIT, both registered in SetEntityAbilities.
            SetPlayerState(PlayerState.SPECIAL, "ROBOT_" + boxName + "_HIT");
            // KICKFLIP_STUN makes GetHitAngle use the robot's kickflip angles for this victim.
            Hit(hitEntity, true, kickflipHitDuration, HitstunState.KICKFLIP_STUN, actAsIfHitSomething: true);
            // Update ball state for ball specific hit behaviour:
            if (ball) {
                b.ballData.fromSpecial = true;
            }
            SpecialActivated(null, ball);
            // UpdateHitPause walks the tracked IDs to re-hit entities during a special follow-up.
            AddTrackedHitEntityID(hitEntity.entityID);
            hitEntity.HitByTeam(attackingData.team);
            hitEntity.hitableData.lastHitterIndex = playerIndex;
            // Refreshes animation and transform so the new hit state shows in the same frame.
            UpdateAnimatableEntity();
            UpdateUnityTransform();
        } else {
            base.HandleHitboxHit(boxName, hitEntity);
        }
    }

    public override void SetSpecialState(string abilityState) {
        // This is a separate if, so ROBOT_KICKFLIP then runs through the else-if chain below
        // without matching anything.
        if (abilityState == "ROBOT_KICKFLIP") {
            PlayAnim("kickflip");
        }
        if (abilityState == "ROBOT_CEILING_KICKFLIP") {
            PlayAnim("kickflipUpsideDown");
            // Vertical speed is cleared and the robot drops 30 px, starting the upside-down
            // kickflip from just under the ceiling.
            abilityData.velocity.y = floatf.zero;
            SetPositionY(GetPosition().y - 30 * World.FPIXEL_SIZE);
        } else if (abilityState == "ROBOT_WALLRIDE") {
            // While this timer is above zero, UpdateWallRide keeps climbing even when
            // CheckWallRide fails.
            playerData.reUseWallTimer = 0.1f;
            PlayAnim("wallRide");
            // If the mid-height point on the right edge is inside the stage, the wall is on the
            // right, so the heading faces it.
            if (world.PointInStageCollision(new Vector2f(moveBox.bounds.max.x, moveBox.bounds.center.y))) {
                playerData.heading = Side.RIGHT;
            } else {
                playerData.heading = Side.LEFT;
            }
            // Speed becomes ±maxMove (6.9) by the sign of the current vertical speed, with zero
            // counted as upward.
            if (playerData.velocity.y >= floatf.zero) {
                playerData.velocity.y = maxMove;
            } else {
                playerData.velocity.y = -maxMove;
            }
        } else if (abilityState == "ROBOT_CEILINGRIDE") {
            PlayAnim("startCeilingRide");
            // A wall on the left side starts the ride to the right at +6.9. Otherwise the ride
            // goes left at -6.9.
            if (world.PointInStageCollision(new Vector2f(moveBox.bounds.min.x, moveBox.bounds.center.y))) {
                playerData.heading = Side.RIGHT;
                playerData.velocity.x = maxMove;
            } else {
                playerData.heading = Side.LEFT;
                playerData.velocity.x = -maxMove;
            }
        }
    }

    public override void UpdateSpecial() {
        // Kickflip states run their own movement, gravity and timer. Touching ground ends them
        // only after 0.3 s, so landing earlier keeps the special going.
        if (playerData.abilityState == "ROBOT_KICKFLIP" || playerData.abilityState == "ROBOT_CEILING_KICKFLIP") {
            Movement();
            Gravity();
            playerData.abilityStateTimer += World.FDELTA_TIME;
            if (OnGround() && playerData.abilityStateTimer > 0.3f) {
                SetPlayerState(PlayerState.NORMAL);
            }
        }
        // Riding states skip CheckJumpAndFastFall; UpdateWallRide controls their motion instead.
        if (playerData.abilityState == "ROBOT_WALLRIDE" || playerData.abilityState == "ROBOT_CEILINGRIDE") {
            UpdateWallRide();
        } else {
            CheckJumpAndFastFall();
        }
        // Actions:
        if (GetInputNew(InputAction.SWING)) {
            // Air actions:
            if (!GetInput(InputAction.UP) && !OnGround()) {
                // Airborne swing without UP: holding DOWN gives a down-air, holding toward the
                // heading gives a smash, and anything else gives a neutral swing. On the ground,
                // or while holding UP, it is always a neutral swing.
                if (GetInput(InputAction.DOWN)) {
                    StartAbility("downAirSwing");
                } else if ((playerData.heading == Side.RIGHT && GetInput(InputAction.RIGHT)) || (playerData.heading == Side.LEFT && GetInput(InputAction.LEFT))) {
                    StartAbility("smash");
                } else {
                    StartAbility("neutralSwing");
                }
            } else {
                StartAbility("neutralSwing");
            }
        } else if (GetInputNew(InputAction.BUNT)) {
            // Bunt is checked only when swing was not newly pressed that frame.
            StartAbility("bunt");
        }
    }

    public override floatf GetHitAngle(HitstunState victimHitstunState) {
        // Only kickflip victims get these angles. With hitAngleDown at 17, holding away from the
        // heading in one of the three listed hit states mirrors it to 180 - 17 = 163. The
        // front-smash and neutral kickflip hits always give 17.
        if (victimHitstunState == HitstunState.KICKFLIP_STUN) {
            float angle = hitAngleDown;
            if (playerData.abilityState == "ROBOT_KICKFLIP_HIT" || playerData.abilityState == "ROBOT_KICKFLIP_SMASH_HIT" || playerData.abilityState == "ROBOT_KICKFLIP_CEILING_HIT") {
                if ((playerData.heading == Side.RIGHT && GetInput(InputAction.LEFT)) || (playerData.heading == Side.LEFT && GetInput(InputAction.RIGHT))) {
                    angle = 180 - hitAngleDown;
                }
            }
            return angle;
        }
        return base.GetHitAngle(victimHitstunState);
    }

    public override void UpdateHitPause() {
        base.UpdateHitPause();
        // Middle hit upside down ball
        if (CanActivateSpecialFromHitstun()) {
            // A special press, new or buffered, during hitstun from a smash or neutral swing turns
            // that hit into a kickflip hit.
            if (NewSpecialInput() || playerData.bufferedSpecial) {
                if (CanActivateSpecialOnThing()) {
                    Ability a = GetCurrentAbility();
                    if (a == smashAbility || a == neutralSwingAbility) {
                        BallEntity b = null;
                        // Every tracked entity except NO_ENTITY_ID is hit again with KICKFLIP_STUN
                        // for the remaining hitstun time. b ends up as the last ball found, so
                        // SpecialActivated learns whether any ball was hit.
                        for (int i = 0; i < playerData.trackedHitEntityID.Count; i++) {
                            if (playerData.trackedHitEntityID[i] != World.NO_ENTITY_ID) {
                                HitableEntity ha = (HitableEntity)world.GetEntity(playerData.trackedHitEntityID[i]);
                                Hit(ha, true, RemainingHitstunTime(), HitstunState.KICKFLIP_STUN);
                                if (ha.IsBall()) {
                                    b = (BallEntity)ha;
                                    b.ballData.fromSpecial = true;
                                }
                            }
                        }
                        // The state is picked from the hit being converted: overhead smash, front
                        // smash, or anything else as neutral.
                        if (playerData.abilityState == "SMASH_OVERHEAD_HIT") {
                            SetAbilityState("ROBOT_KICKFLIP_SMASH_HIT");
                        } else if (playerData.abilityState == "SMASH_FRONT_HIT") {
                            SetAbilityState("ROBOT_KICKFLIP_SMASH_FRONT_HIT");
                        } else {
                            SetAbilityState("ROBOT_KICKFLIP_NEUTRAL_HIT");
                        }
                        playerData.hitPauseState = HitPauseState.SPECIAL_PAUSE;
                        SpecialActivated(null, b != null);
                    }
                }
            }
        }
    }

    public override bool CheckActions() {
        // An active shock powerup or focus on the powerup slot blocks every action, including the
        // base ones.
        if (MyPowerupIs(Powerup.SHOCK, PowerupPhase.ACTIVE) || powerupHandler.GetFocusIsOnPowerupSlot()) {
            return false;
        }
        // The kickflip needs full energy, the robot in the air, and a new taunt press. A taunt on
        // the ground falls through to the base actions.
        if (HasFullEnergy() && !OnGround() && GetInputNew(InputAction.TAUNT)) {
            SetPlayerState(PlayerState.SPECIAL, "ROBOT_KICKFLIP");
            return true;
        }
        return base.CheckActions();
    }

    private void UpdateWallRide() {
        if (playerData.abilityState == "ROBOT_WALLRIDE") {
            // Climbing continues at +maxMove while the grip holds or the reuse timer runs.
            // Otherwise the robot falls, and the 0.25 s timer stops Movement from starting a new
            // ride at once.
            if (CheckWallRide() || playerData.reUseWallTimer > floatf.zero) {
                playerData.velocity.y = maxMove;
            } else {
                PlayAnim("fallHold");
                playerData.reUseWallTimer = 0.25f;
                SetPlayerState(PlayerState.NORMAL);
            }
            // Jump up to ceiling:
            if (playerData.velocity.y > floatf.zero) {
                // Rising with the top-centre point inside the stage means a ceiling was reached,
                // so the ride switches to a ceiling ride and stops here. These checks still run
                // after the fall branch above has set NORMAL.
                if (world.PointInStageCollision(new Vector2f(moveBox.bounds.center.x, moveBox.bounds.max.y))) {
                    SetPlayerState(PlayerState.SPECIAL, "ROBOT_CEILINGRIDE");
                    return;
                }
            }
            // Jump to ground:
            if (OnGround()) {
                // On landing, the robot is pushed away from the wall at maxMove and faces away
                // from it, and the reuse timer is set to 0.25 s.
                if (world.PointInStageCollision(new Vector2f(moveBox.bounds.max.x, moveBox.bounds.center.y))) {
                    playerData.velocity.x = -maxMove;
                    playerData.heading = Side.LEFT;
                } else {
                    playerData.velocity.x = maxMove;
                    playerData.heading = Side.RIGHT;
                }
                playerData.reUseWallTimer = 0.25f;
                PlayAnim("stop");
                SetPlayerState(PlayerState.NORMAL);
            }
        } else if (playerData.abilityState == "ROBOT_CEILINGRIDE") {
            // Go left or right:
            if (GetInput(InputAction.UP) || (playerData.velocity.x < floatf.zero && GetInput(InputAction.RIGHT)) || (playerData.velocity.x > floatf.zero && GetInput(InputAction.LEFT))) {
                // The ride continues while UP is held, or while the direction held is opposite to
                // the current horizontal motion. Its speed then follows the heading at ±maxMove.
                if (playerData.heading == Side.RIGHT) {
                    playerData.velocity.x = maxMove;
                } else {
                    playerData.velocity.x = -maxMove;
                }
            } else {
                PlayAnim("fallHold");
                SetPlayerState(PlayerState.NORMAL);
            }
            // The ride ends when a wall is ahead at mid-height in the direction of travel, or when
            // no ceiling remains above the top centre. Otherwise a taunt press with full energy
            // starts the ceiling kickflip.
            if (
                (playerData.velocity.x < floatf.zero && world.PointInStageCollision(new Vector2f(moveBox.bounds.min.x, moveBox.bounds.center.y))) ||
                (playerData.velocity.x > floatf.zero && world.PointInStageCollision(new Vector2f(moveBox.bounds.max.x, moveBox.bounds.center.y))) ||
                (!world.PointInStageCollision(new Vector2f(moveBox.bounds.center.x, moveBox.bounds.max.y)))) {
                PlayAnim("fallHold");
                SetPlayerState(PlayerState.NORMAL);
            } else {
                if (HasFullEnergy() && GetInputNew(InputAction.TAUNT)) {
                    SetPlayerState(PlayerState.SPECIAL, "ROBOT_CEILING_KICKFLIP");
                }
            }
        }
    }

    private bool CheckWallRide() {
        // Never grips a wall during a ceiling ride.
        if (playerData.abilityState == "ROBOT_CEILINGRIDE") {
            return false;
        }
        Side side = Side.NONE;
        // While wall riding, only the wall on the heading side counts, and the direction toward it
        // must stay held.
        if (playerData.abilityState == "ROBOT_WALLRIDE") {
            side = playerData.heading;
        }
        if (side == Side.RIGHT) {
            // On Right wall:
            if (!GetInput(InputAction.RIGHT) || !world.PointInStageCollision(new Vector2f(moveBox.bounds.max.x, moveBox.bounds.center.y))) {
                return false;
            }
        } else if (side == Side.LEFT) {
            // On Left wall:
            if (!GetInput(InputAction.LEFT) || !world.PointInStageCollision(new Vector2f(moveBox.bounds.min.x, moveBox.bounds.center.y))) {
                return false;
            }
        } else {
            // On Ground:
            if (world.PointInStageCollision(new Vector2f(moveBox.bounds.min.x, moveBox.bounds.center.y))) {
                // On Left Wall:
                if (!GetInput(InputAction.LEFT)) {
                    return false;
                }
                if (GameSettings.current.gameMode == GameMode.VOLLEYBALL && GetTeam() == Team.BLUE) {
                    return false;
                }
            } else if (world.PointInStageCollision(new Vector2f(moveBox.bounds.max.x, moveBox.bounds.center.y))) {
                // On Right Wall:
                if (!GetInput(InputAction.RIGHT)) {
                    return false;
                }
                if (GameSettings.current.gameMode == GameMode.VOLLEYBALL && GetTeam() == Team.RED) {
                    return false;
                }
            } else {
                return false;
            }
        }
        return true;
    }

    public override void Movement() {
        base.Movement();
        // After base movement, an airborne robot outside ACTION that is rising with a valid grip
        // starts a wall ride, but only once reUseWallTimer has reached zero or below.
        if (!OnGround() && playerData.playerState != PlayerState.ACTION) {
            if (CheckWallRide() && playerData.velocity.y > floatf.zero) {
                if (playerData.reUseWallTimer <= floatf.zero) {
                    SetPlayerState(PlayerState.SPECIAL, "ROBOT_WALLRIDE");
                }
            }
        }
    }

    public override void DoTauntEffects() {
        // The voice line plays before the base taunt effects.
        PlayVoice(Voice.SWING_NORMAL);
        base.DoTauntEffects();
    }
}
