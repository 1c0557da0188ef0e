/*
 * Resolves what happens when a player's hitbox touches a hitable entity. HandleHitboxHit and
 * HandleHitboxGrab are the entry points: they decide parries, volleyball touch limits and the heal
 * powerup, then hand the strike itself to Hit. Hit clears parry flags, adds energy, sets the
 * victim's fly speed and direction, and works out one hitstun duration that drives both the
 * victim's hitstun and the attacker's own hit pause; it then fires effects, sounds, rumble and HUD
 * events. The victim's ID is added to attackingData.trackedHitEntityID before Hit runs, so the
 * hitstun syncing and the IsHitting/GetTrackedBall queries can find it. UpdateHitPause advances
 * the pause each tick, and EndHitPause either lengthens it for an unsuccessful parry or moves the
 * ability on.
 */
using UnityEngine;

public class HittingEntity : AttackingEntity
{
    /// <summary>
    /// Hitstun applied to a ball that is parried in HandleHitboxHit. NonSerialized keeps it out of
    /// Unity serialization, so its value comes only from code at runtime.
    /// </summary>
    [System.NonSerialized]
    public floatf parryHitstunDuration;

    /// <summary>
    /// NonSerialized like the field above, so Unity never saves or loads its value.
    /// </summary>
    [System.NonSerialized]
    public floatf parryKnockbackSpeed;

    /// <summary>
    /// Serialized tuning value that defaults to 1.0 in fixed-point form.
    /// </summary>
    public floatf clashRPSHitpauseHitterDuration = (floatf)1.0m;

    /// <summary>
    /// Entry point for a non-grab hitbox overlap. boxName must be a key in hitboxes. The parry
    /// branch and the volleyball touch-limit branch each return early, so combos, tracking, fly
    /// speed and the AI callback only run for an ordinary hit.
    /// </summary>
    public virtual void HandleHitboxHit(string boxName, HitableEntity hitEntity)
    {
        PlayerHitbox hitbox = hitboxes[boxName];
        bool isBall = hitEntity.IsBall();

        EntityType entityType = hitEntity.entityType;
        // A direct cast rather than 'as', guarded by isBall, so ball is non-null exactly when the
        // victim is a ball.
        BallEntity ball = isBall ? (BallEntity)hitEntity : null;

        //parry
        if (isBall &&
            (MatchPowerupIs(Powerup.SHOCK, PowerupPhase.ANY) 
            || ball.ballData.ballState == BallState.BUBBLEBALL) && hitEntity.GetLastPlayerHitter() != this && character != Character.DUMMY)
        {
            // A bubble ball gets clash stun and anything else gets parry stun, but both use
            // parryHitstunDuration. The condition above excludes the ball's own last hitter and
            // the dummy character, so a player never parries a ball they just hit.
            ball.StartHitstun(parryHitstunDuration, ball.ballData.ballState == BallState.BUBBLEBALL ? HitstunState.CLASH_STUN : HitstunState.PARRY_STUN);
            ball.DeflectClashPlayer((PlayerEntity)this, boxName);

            return;
        }
        // With the phantom powerup the ball is left where it overlapped; otherwise it is pulled
        // toward the middle of the hitbox.
        if (!MatchPowerupIs(Powerup.PHANTOM, PowerupPhase.ANY))
        {
            if (isBall)
            {
                Vector2f entityPos = hitEntity.GetPosition();

                // The band runs from a quarter of the box size inside min to a quarter inside max.
                // For bounds min (0,0) and size (4,4), minPos is (1,1) and maxPos is (3,3), so a
                // ball at x 3.6 that is moving horizontally is snapped to x 3.
                Vector2f maxPos = hitbox.bounds.max - hitbox.bounds.size / (floatf)4;
                Vector2f minPos = hitbox.bounds.min + hitbox.bounds.size / (floatf)4;

                // Only axes along which the ball is moving get clamped, so a ball with zero x
                // velocity keeps its x even if it sits outside the band.
                if (hitEntity.entityData.velocity.x != floatf.zero)
                {
                    entityPos.x = floatf.Min(entityPos.x, maxPos.x);
                    entityPos.x = floatf.Max(entityPos.x, minPos.x);
                }
                if (hitEntity.entityData.velocity.y != floatf.zero)
                {
                    entityPos.y = floatf.Min(entityPos.y, maxPos.y);
                    entityPos.y = floatf.Max(entityPos.y, minPos.y);
                }

                hitEntity.SetPosition(entityPos);
                // The previous position is set to the hitter's position, not the ball's old one.
                hitEntity.entityData.prePosition = GetPosition();

                // Runs after the move so the hitbox clamp cannot push the ball outside the stage.
                hitEntity.ClampWithinStage(); 
            }
        }

        // Applies to balls and non-balls alike, and comes before the touch-limit check below.
        hitEntity.ClampWithinVolleyballSide(attackingData.team);

        if (isBall)
        {
            // SetCombos increments this player's volleyball counter before the check, so the check
            // sees the touch just made: the fourth consecutive touch by the same player gives a
            // count of 4 and ends the rally.
            SetCombos(ball, hitbox.bunts);

            if (GameSettings.current.gameMode == GameMode.VOLLEYBALL && ball.ballData.volleyballCombos[playerIndex] > 3)
            {
                // Calls BallHitGoal with the team opposite the hitter and passes this player's
                // index.
                Rules.current.BallHitGoal(attackingData.team == Team.BLUE ? Team.RED : Team.BLUE, playerIndex);

                PlaySfx(Sfx.KILL);
                GameCamera.StartWave(GetPosition());
                GameCamera.instance.StartShake((floatf)0.067m, (floatf)0.4m);

                effectHandler.CreateHitBallBehindEffect(ball.GetPosition());
                ball.CreateDeadBallEffect();

                // The dead ball state plus the return means no tracking, energy or fly speed is
                // applied for this touch.
                ball.SetBallState(BallState.DEAD, HitstunState.NONE);

                return;
            }
        }

        // Tracking must come before Hit, because Hit's hitstun syncing and IsHittingBall loop over
        // the tracked IDs.
        AddTrackedHitEntityID(hitEntity.entityID);
        // RallyEvent is called before HitByTeam, so it compares against the team value as it stood
        // before this hit is recorded.
        RallyEvent(hitEntity);
        hitEntity.HitByTeam(attackingData.team);

        // The previous hitter is read before lastHitterIndex is overwritten; the heal branch uses
        // it to clear that player's powerup.
        int prevHitterIndex = hitEntity.hitableData.lastHitterIndex;
        hitEntity.hitableData.lastHitterIndex = playerIndex;

        //heal powerup
        if (isBall &&  MatchPowerupIs(Powerup.HEAL, PowerupPhase.ANY))
        {
            // The heal branch never calls Hit: the ball is attached to this player instead of
            // launched, and the heal powerup moves from the previous hitter to this player.
            abilityData.hitSomething = true;

            GiveBall(BallState.STICK_TO_PLAYER_POWERUP, ball);
            playerHandler.GetPlayerEntity(prevHitterIndex).playerData.powerup = Powerup.NONE;
            abilityData.powerup = Powerup.HEAL;
        }
        else
        {
            // Saved only on the first contact of a swing (Hit sets hitSomething), so the knockback
            // methods later restore the velocity from before any hit of this swing.
            if (!attackingData.hitSomething)
                attackingData.preHitstunVelocity = attackingData.velocity;

            //charge is full?
            if (hitbox.canCharge && attackingData.chargePower >= chargeMaxDuration)
                SetAbilityState(hitbox.fullChargeHitAbilityState);
            else
            {
                // A missing hit state only logs a message; SetAbilityState is still called with
                // the missing key.
                if (!abilityStates.ContainsKey(hitbox.abilityHitState))
                {
                    print(boxName + " hitbox heeft geen hit state");
                }
                SetAbilityState(hitbox.abilityHitState);
            }

            // Bunts spend no energy and use a fixed 0.075 hitstun. Other hits pass zero so Hit
            // derives the duration from fly speed, and they skip energy only when the victim is a
            // player.
            if (hitbox.bunts)
                Hit(hitEntity, true, (floatf)0.075m, HitstunState.BUNT_STUN);
            else
                Hit(hitEntity, entityType == EntityType.PLAYER, floatf.zero, hitbox.stunState);
        }

        // Refreshes the animation and Unity transform at once, so visuals match the changed state
        // within the same tick.
        UpdateAnimatableEntity();
        UpdateUnityTransform();

        // AIs are looked up per player index; a null result is tolerated and just skips the
        // callback.
        if (isBall && player.isAI)
        {
            PlayerAI ai = AIHandler.instance.GetAI(playerIndex);

            if (ai != null)
                ai.OnHitBall(ball);
        }
    }

    /// <summary>
    /// Entry point for a grab hitbox. It starts the pitch ability with the victim held at the
    /// grabber's position, and it never calls Hit, so no energy, fly speed or hit pause is applied
    /// here.
    /// </summary>
    public virtual void HandleHitboxGrab(string boxName, HitableEntity hitEntity)
    {
        bool isBall = hitEntity.IsBall();

        // Ball size is reset to the size for zero speed while it is held.
        if (isBall)
            ((BallEntity)hitEntity).SizeToSpeed((floatf)0);

        PlaySfx(Sfx.CATCH);
        AddTrackedHitEntityID(hitEntity.entityID);
        RallyEvent(hitEntity);
        hitEntity.HitByTeam(attackingData.team);

        // The grabber becomes the last hitter, which IsThrowing later requires.
        hitEntity.hitableData.lastHitterIndex = playerIndex;

        effectHandler.CreateCatchEffect(hitEntity.GetPosition() - GetPosition(), playerIndex, attackingData.heading);

        // A grabbed ball gets pitch stun through its ball state. Any other entity gets a plain
        // pitch stun of 60, not a value derived from speed.
        if (isBall)
        {
            // A grab counts like a bunt for combos: the shared combo is not increased, but the
            // per-player volleyball counter still is.
            SetCombos((BallEntity)hitEntity, true);
            ((BallEntity)hitEntity).SetBallState(BallState.HITSTUN, HitstunState.PITCH_STUN);
        }
        else
            hitEntity.StartHitstun((floatf)60, HitstunState.PITCH_STUN);

        hitEntity.SetPosition(GetPosition());

        // A grab cancels any pending counter-parry, as Hit does too.
        attackingData.counterParryActive = false;

        ControllerHandler.Rumble(player, RumbleEffect.PITCH, hitEntity.GetPixelFlySpeed());
        StartAbility("pitch");

        Tutorial.PlayerGrabBall();

        UpdateAnimatableEntity();
        UpdateUnityTransform();
    }

    /// <summary>
    /// Convenience overload that passes zero hitstun, which makes Hit derive the duration from the
    /// victim's fly speed.
    /// </summary>
    public void Hit(HitableEntity hitEntity, bool noEnergy=false)
    {
        Hit(hitEntity, noEnergy, floatf.zero);
    }
    /// <summary>
    /// Applies one strike. A zero hitstunDuration means it is derived from speed, and the same
    /// final value is used for the victim's hitstun, the attacker's hit pause, camera shake and
    /// HUD. overwriteCurrentHitstun pushes that value onto every tracked entity.
    /// actAsIfHitSomething is stored as hitSomething, which controls whether the next
    /// HandleHitboxHit refreshes preHitstunVelocity.
    /// </summary>
    public override void Hit(HitableEntity hitEntity, bool noEnergy, floatf hitstunDuration, HitstunState hitstunGiven = HitstunState.SWING_STUN, bool overwriteCurrentHitstun = false, bool actAsIfHitSomething = true)
    {
        attackingData.counterParryActive = false;
        attackingData.parrySuccess = false;
        attackingData.counteredParry = false;
        attackingData.hitSomething = actAsIfHitSomething;

        //miscellous
        bool smash = false;
        // Bunt-type stuns later choose the deflect speed loss, bunt rumble, bunt pause and deflect
        // effects.
        bool buntStun = InBuntTypeStun(hitstunGiven);

        //is victim a ball?
        BallEntity victimBall = null;
        bool victimIsBall = hitEntity.IsBall();
        if (victimIsBall)
            victimBall = hitEntity as BallEntity;

        // Items carry their own hitstun duration, which replaces the one passed in further below.
        bool victimIsItem = hitEntity.entityType == EntityType.ITEM;

        //is it an out of bunt
        bool hitOutOfBunt = victimIsBall && ((victimBall.ballData.ballState == BallState.BUNTED) && (hitstunGiven == HitstunState.SWING_STUN || hitstunGiven == HitstunState.HIT_BY_SOUNDBLAST_STUN));

        //kickflip
        if (hitstunGiven == HitstunState.KICKFLIP_STUN)
            attackingData.chargePower = (floatf)0;

        //full charge?
        bool fullCharge = (hitstunDuration == floatf.zero) && (attackingData.chargePower >= chargeMaxDuration || hitOutOfBunt || MyPowerupIs(Powerup.ULTRA_SHOT, PowerupPhase.ANY) || MyPowerupIs(Powerup.PHANTOM, PowerupPhase.ANY));

        // The speed before this hit is kept so HitEvent can report the change from old to new
        // speed.
        floatf startFlySpeed = hitEntity.GetFlySpeed();
        floatf flySpeed = startFlySpeed;

        if (victimIsBall)
        {
            //save hit at position for parry box stuff
            attackingData.parryPos = victimBall.GetPosition();
            UpdateParryBox();
            victimBall.ballData.lastVictimIndex = World.NO_PLAYER_INDEX;
            // A ball hit out of a bunt keeps its current isDirect value; every other ball hit here
            // is marked direct.
            if (victimBall.ballData.ballState != BallState.BUNTED)
                victimBall.ballData.isDirect = true;
            victimBall.ballData.fromSpecial = false;
            victimBall.ballData.fromDownBunt = false;
            victimBall.ballData.timeSinceHit = floatf.zero;
        }

        //energy
        if ((hitstunGiven == HitstunState.SWING_STUN && 
            (attackingData.abilityState == "SMASH_OVERHEAD_HIT" ||
            attackingData.abilityState == "SMASH_FRONT_HIT")) ||
            attackingData.abilityState == "KID_DOUBLESTRIKE_SMASH_HIT")
            smash = true;

        if (!noEnergy)
        {
            // An active cuffed ball gives no energy even when noEnergy is false.
            if (!victimIsBall || !victimBall.IsActiveCuffedBall())
                AddOneHitOfEnergy();
        }

        //add a energy bar when it is a out of bunt while not in a downair
        if (victimIsBall)
        {
            BallState victimState = victimBall.ballData.ballState;
            if (hitOutOfBunt)
            {
                // A hit out of a bunt adds a second energy hit on top of the one above, except
                // during a down-air swing.
                if (GetCurrentAbility() != downAirSwingAbility)
                    AddOneHitOfEnergy();
            }
            else if(victimState == BallState.SERVE || victimState == BallState.SERVE_TO_STICK)
            {
                effectHandler.CreateServeEndEffect(hitEntity.GetPosition(), hitEntity.hitableData.team);
            }
        }

        //time to get the world and mauw
        if ((MatchPowerupIs(Powerup.NONE, PowerupPhase.ANY) || MatchPowerupIs(Powerup.MULTIBALL, PowerupPhase.ANY)))
        {
            if (buntStun)
            {
                // Bunts slow the victim by deflectSpeedDamage and keep the value returned by
                // SetFlySpeed.
                flySpeed = hitEntity.SetFlySpeed(flySpeed - deflectSpeedDamage);
            }
            else if (smash || attackingData.chargePower >= chargeMaxDuration || (GameStatesGame.isBossFight &&  character == Character.BOSS && player.isAI))
            {
                // Smashes, full charge and a boss AI in a boss fight multiply the speed instead of
                // using the charge table.
                flySpeed = SetFlySpeedMultipliedToEntity(hitEntity);
            }
            else
            {
                // The step is floor(charge / max × 10). Half charge gives 5 and no charge gives 0;
                // this branch only runs below full charge, so non-negative charge yields 0 to 9.
                flySpeed = hitEntity.SetFlySpeedOnHit(floatf.FloorToInt(attackingData.chargePower / chargeMaxDuration * (floatf)10.0m));
            }
        }

        if (victimIsItem)
            hitstunDuration = ((ItemEntity)hitEntity).hitstunDuration;

        //default hitstun and hitstop bullshit
        if (hitstunDuration == floatf.zero)
        {
            // Derived hitstun scales with the victim's speed and is capped at
            // world.maxHitstunDuration.
            hitstunDuration = hitEntity.GetPixelFlySpeed() * world.hitstunDurationFactor;

            if (hitstunDuration > world.maxHitstunDuration)
                hitstunDuration = world.maxHitstunDuration;

            if (fullCharge)
            {
                hitstunDuration /= (floatf)4.0m;
                hitEntity.hitableData.fromShortendHitstun = true;
            }
            else
                hitEntity.hitableData.fromShortendHitstun = false;

            // Converts to time and subtracts 1.25 frames. For example, a capped value of 20 with
            // full charge becomes 5, then 5 × FDELTA_TIME − 1.25 × FDELTA_TIME = 3.75 ×
            // FDELTA_TIME.
            hitstunDuration *= World.FDELTA_TIME;
            hitstunDuration -= World.FDELTA_TIME * (floatf)1.25m;
        }

        //multiply hitstun by factor
        hitstunDuration *= hitEntity.hitstunFactor;

        //overwriting hitstun of hitentity?
        if (overwriteCurrentHitstun)
        {
            // Every tracked entity, including the victim added before Hit, is set to the same
            // timer.
            SetAllHitEntityToHitstun(hitstunDuration);
        }
        else if (!victimIsBall && IsHittingBall())
        {
            // A non-ball hit while this player still holds a ball in hitstun reuses the ball's
            // remaining time, so both pauses end together.
            hitstunDuration = GetHittingBallHitstun();
        }
        else if (victimIsBall && IsHittingBall() && hitEntity != GetTrackedBall())
        {
            // A second, different ball hit during an existing ball hit gets the first ball's
            // remaining hitstun added on. For example, 0.1 remaining plus a derived 0.2 gives 0.3
            // for all tracked entities.
            hitstunDuration += GetHittingBallHitstun();

            SetAllHitEntityToHitstun(hitstunDuration);
        }
        else if (victimIsBall)
        {
            SetAllHitEntityToHitstun(hitstunDuration);
        }

        //rumble
        if (smash || attackingData.chargePower >= chargeMaxDuration)
            ControllerHandler.Rumble(player, RumbleEffect.SMASH, hitEntity.GetPixelFlySpeed());
        else if (buntStun)
            ControllerHandler.Rumble(player, RumbleEffect.BUNT, hitEntity.GetPixelFlySpeed());
        else
            ControllerHandler.Rumble(player, RumbleEffect.HIT, hitEntity.GetPixelFlySpeed());

        //change flydirection
        Vector2f direction = GetHitDirection(hitstunGiven);
        // The doublestrike smash keeps the direction from GetHitDirection; other smashes use the
        // fixed smash angle.
        if (smash && attackingData.abilityState != "KID_DOUBLESTRIKE_SMASH_HIT")
            direction = Math.AngleToDirection((floatf)hitAngleSmash);
        // A horizontal flip is applied after the smash override, so it also mirrors smash hits.
        if (GetFlipHitAngle(hitstunGiven))
            direction.x = -direction.x;

        // Bubble pop leaves the victim's fly direction unchanged, though the parent rotation is
        // still reset.
        if (hitstunGiven != HitstunState.BUBBLE_POP_STUN)
            hitEntity.hitableData.flyDirection = direction;
        hitEntity.SetParentRotation(0f);

        //let the victim be hit
        if (victimIsBall && hitstunGiven != HitstunState.BUNT_STUN && victimBall.GetIsServing() && GameSettings.current.gameMode != GameMode.TUTORIAL)
            hitEntity.StartHitstun(hitstunDuration, HitstunState.SERVE_STUN);
        else if (hitEntity.entityType == EntityType.PLAYER)
            hitEntity.StartHitstun(hitstunDuration, HitstunState.PLAYER_HIT_BY_PLAYER_FULLCHARGE_STUN);
        else
            hitEntity.StartHitstun(hitstunDuration, hitstunGiven);
        
        //display hitables how hyped they are
        if(victimIsBall)
            hitEntity.SetHitScale(smash);

        //attacker hitstop
        if (hitstunGiven == HitstunState.SWING_STUN || hitstunGiven == HitstunState.DOUBLESTRIKE_STUN)
            StartHitPause(hitstunDuration, HitPauseState.SWING_PAUSE, attackingData.abilityState);
        else if (buntStun)
            StartHitPause(hitstunDuration, HitPauseState.BUNT_PAUSE, attackingData.abilityState);
        else if (hitstunGiven == HitstunState.CANDY_STUN ||
            hitstunGiven == HitstunState.KICKFLIP_STUN ||
            hitstunGiven == HitstunState.SHADOWBALL_STUN ||
            hitstunGiven == HitstunState.SNIPE_STUN ||
            hitstunGiven == HitstunState.HIT_BY_SOUNDBLAST_STUN)
            StartHitPause(hitstunDuration, HitPauseState.SPECIAL_PAUSE, attackingData.abilityState);

        //hit effects
        if (attackingData.powerup == Powerup.PHANTOM)
        {
            effectHandler.CreatePhantomHitEffect(hitEntity.GetPosition());
            ScalingHitEffects(hitEntity, smash);
        }
        else if (MatchPowerupIs(Powerup.INVISIBLE, PowerupPhase.ANY))
        {
            effectHandler.CreateHitBallEffect(hitEntity.GetPosition());
            EffectHandler.instance.CreateInvisiblePoofEffect(hitEntity.GetPosition());
            ScalingHitEffects(hitEntity, smash);
        }
        else if (buntStun)
        {
            if (victimIsBall)
                PlayVoice(Voice.SWING_NORMAL);
            PlaySfx(Sfx.DEFLECT);

            effectHandler.CreateHitBallEffect(hitEntity.GetPosition());
            effectHandler.CreateDeflectHitEffect(hitEntity.GetPosition(), attackingData.team);
        }
        else
        {
            if (smash || attackingData.chargePower >= chargeMaxDuration)
            {
                // Smash visuals split at a pixel fly speed of 100, the same threshold at which
                // ScalingHitEffects starts camera waves.
                if (hitEntity.GetPixelFlySpeed() >= (floatf)100.0m)
                    effectHandler.CreateSmashEffect(hitEntity.GetPosition(), attackingData.team);
                else
                    effectHandler.CreateSmallSmashEffect(hitEntity.GetPosition(), attackingData.team);
            }
            else
            {
                // Bubble pop and soundwave stuns get no hit spark here; ScalingHitEffects plays a
                // fixed medium hit sound for them.
                if (hitstunGiven != HitstunState.BUBBLE_POP_STUN &&
                    hitstunGiven != HitstunState.SOUNDWAVE_STUN &&
                    hitstunGiven != HitstunState.SOUNDWAVE_FLOOR_STUN && 
                    hitstunGiven != HitstunState.SOUNDWAVE_CEILING_STUN 
                    )
                {
                    effectHandler.CreateHitBallEffect(hitEntity.GetPosition());
                    effectHandler.CreateHitBallColorEffect(hitEntity.GetPosition(), attackingData.team);
                }
            }
            ScalingHitEffects(hitEntity, smash);
        }

        // Shake length equals the final hitstun, so longer freezes shake longer.
        GameCamera.instance.StartShake(hitstunDuration, (floatf)0.11m);

        // Passes the adjusted duration and the fly speeds from before and after the hit so the HUD
        // can show the change.
        HitEvent(hitEntity, hitstunGiven, hitstunDuration, startFlySpeed, flySpeed, victimIsBall, smash, fullCharge, hitOutOfBunt);

        //Powerup things
        if(victimIsBall)
        {
            victimBall.HandlePowerupHit(hitstunGiven);
        }
    }

    /// <summary>
    /// Notifies the tutorial when the hit entity's team differs from this player's team, i.e. the
    /// entity is being played back.
    /// </summary>
    void RallyEvent(HitableEntity hitEntity)
    {
        if (hitEntity.hitableData.team != abilityData.team)
        {
            Tutorial.PlayerRalliesBall();
            Tutorial.LastBallRallyByPlayerIndex(playerIndex);
        }
    }

    /// <summary>
    /// For balls only: reports the speed change to the HUD, shows the hitstun indicator for the
    /// listed stuns, and sends tutorial and achievement notifications. The shortend argument is the
    /// full-charge flag from Hit.
    /// </summary>
    void HitEvent(HitableEntity hitEntity, HitstunState hitstunGiven, floatf duration, floatf oldSpeed, floatf newSpeed, bool isBall, bool smash, bool shortend, bool hitOutOfBunt )
    {
        if (isBall)
        {
            ScreenGameHud.BallHitSpeedChange(oldSpeed, newSpeed, duration);
            if (hitstunGiven == HitstunState.EATEN_STUN ||
                hitstunGiven == HitstunState.KICKFLIP_STUN ||
                hitstunGiven == HitstunState.TELEPORT_STUN ||
                hitstunGiven == HitstunState.SNIPE_STUN ||
                hitstunGiven == HitstunState.CUFFED_STUN ||
                hitstunGiven == HitstunState.BUBBLE_STUN ||
                hitstunGiven == HitstunState.SOUNDWAVE_STUN ||
                hitstunGiven == HitstunState.DOUBLESTRIKE_STUN ||
                hitstunGiven == HitstunState.SERVE_STUN ||
                hitstunGiven == HitstunState.PARRY_STUN ||
                hitstunGiven == HitstunState.SERVE_PARRY_STUN ||
                hitstunGiven == HitstunState.CLASH_STUN ||
                hitstunGiven == HitstunState.SWING_STUN ||
                hitstunGiven == HitstunState.CANDY_STUN ||
                hitstunGiven == HitstunState.HIT_BY_SOUNDBLAST_STUN
                )
                ScreenGameHud.StartHitStun(hitEntity, shortend);

            if (hitstunGiven == HitstunState.SWING_STUN)
            {
                Tutorial.PlayerHitBall();
                Achievements.PlayerHitBall(playerIndex);
            }
            else if (InBuntTypeStun(hitstunGiven))
            {
                Tutorial.PlayerBuntedBall();
                Achievements.PlayerBuntedBall(playerIndex);
            }
            if (smash)
                Tutorial.PlayerSmashedBall();

            if (hitOutOfBunt)
                Tutorial.PlayerHitBuntedBall();
        }
    }

    /// <summary>
    /// Puts this player into hitpause. Non-bunt pauses protect against grabs for the pause length
    /// plus two 60 fps frames; bunt pauses get no grab guard. firstThinghit is accepted but not
    /// read here.
    /// </summary>
    public virtual void StartHitPause(floatf duration, HitPauseState hitPauseState, string abilityState = "", bool firstThinghit = true)
    {
        SetPlayerState(PlayerState.HITPAUSE, abilityState);
        SetHitPauseState(hitPauseState);
        if (hitPauseState != HitPauseState.BUNT_PAUSE)
            abilityData.grabGuardTimer = duration + framesDuration60fps(2);
        else
            abilityData.grabGuardTimer = (floatf)0;
        SetHitstunTimer(duration);
    }

    /// <summary>
    /// Setting a pause state clears the hitstun state, so a player is never in both at once.
    /// </summary>
    public virtual void SetHitPauseState(HitPauseState hitPauseState)
    {
        attackingData.hitPauseState = hitPauseState;
        attackingData.hitstunState = HitstunState.NONE;
    }

    /// <summary>
    /// Retimes a running pause with the same grab-guard formula as StartHitPause, but without the
    /// bunt exception.
    /// </summary>
    public void ChangeHitpauseTime(floatf duration)
    {
        abilityData.grabGuardTimer = duration + framesDuration60fps(2);
        SetHitstunTimer(duration);
    }

    /// <summary>
    /// Called once per tick during hitpause. It keeps the parry box at the recorded hit position
    /// and ends the pause once hitstunTimer reaches hitstunDuration.
    /// </summary>
    public virtual void UpdateHitPause()
    {
        UpdateParryBox();

        hitableData.hitstunTimer += World.FDELTA_TIME;

        if (hitableData.hitstunTimer >= hitableData.hitstunDuration)
            EndHitPause();
    }

    public virtual void UpdateParryBox()
    {
        parryBox.SetPosition(attackingData.parryPos);
    }

    /// <summary>
    /// An unsuccessful parry still running extends the pause by its remaining time plus one frame
    /// instead of ending it, and sets inParryExtendedHitpause. Otherwise the ability moves to its
    /// next state if the current state is known, or just logs.
    /// </summary>
    public virtual void EndHitPause()
    {

        if (abilityData.parryActiveTimer > (floatf)0 && !abilityData.parrySuccess)
        {
            PlayAnim("off", "parryVisual");


            // The parry end effect is placed at the tracked ball's position.
            effectHandler.CreateParryEndEffect(GetTrackedBall().GetPosition());
            abilityData.inParryExtendedHitpause = true;
            SetHitstunTimer(abilityData.parryActiveTimer + World.FDELTA_TIME);
        }
        else if (abilityStates.ContainsKey(abilityData.abilityState))
        {
            GoToNextAbilityState(GetCurrentAbilityState());
        }
        else
            Debug.Log("no next abilityState?");

    }

    /// <summary>
    /// Attaches a ball to this player in the given sticking state and moves it to this player's
    /// team. instantlySetPos moves the ball to the sticking offset at once rather than leaving it
    /// where it is.
    /// </summary>
    public void GiveBall(BallState stickingState, BallEntity ball, bool instantlySetPos = false)
    {
        // A cuffed ball keeps its fly direction; every other sticking state resets it to up.
        if (stickingState != BallState.STICK_TO_PLAYER_CUFFED)
            ball.ballData.flyDirection = Vector2f.up;

        ball.SetBallState(stickingState);

        ball.ballData.lastHitterIndex = playerIndex;
        ball.SetToTeam(abilityData.team);

        if (instantlySetPos)
            ball.SetPosition(GetStickingBallPos());

        // Any player still in hitpause on this ball is released, because the ball is no longer
        // theirs to hit.
        Player.ForAllInMatch(delegate (PlayerEntity playerEntity) {
            if (playerEntity.EntityTracked(ball.entityID) && playerEntity.abilityData.playerState == PlayerState.HITPAUSE)
                playerEntity.EndHitPause();
        });
    }

    //depending on entity effects
    void ScalingHitEffects(HitableEntity hitEntity, bool smash)
    {
        if (hitEntity.entityType == EntityType.PLAYER)
        {
            PlayGetHitSfx();
            return;
        }

        floatf speed = hitEntity.GetPixelFlySpeed();

        // From 1,000,000 up the background passes through eclipse to heaven. Once it is in heaven,
        // the lower tiers below no longer change it.
        if (speed >= (floatf)1000000.0m)
        {
            if(BG.GetState() != BGState.ECLIPSE)
                BG.SetState(BGState.ECLIPSE);

            BG.SetState(BGState.HEAVEN);
            GameCamera.StartGlitchWave(hitEntity.GetPosition());
            GameCamera.StartWave(hitEntity.GetPosition(), true, hitEntity.RemainingHitstunTime());
        }
        else if (BG.GetState() != BGState.HEAVEN)
        {
            // At 1000 and above, the camera wave also lasts for the victim's remaining hitstun;
            // the 250 tier uses a plain wave.
            if (speed >= (floatf)10000.0m)
            {
                BG.SetState(BGState.ECLIPSE);
                GameCamera.StartGlitchWave(hitEntity.GetPosition());
                GameCamera.StartWave(hitEntity.GetPosition(), true, hitEntity.RemainingHitstunTime());
            }
            else if (speed >= (floatf)1000.0m)
            {
                BG.SetState(BGState.ECLIPSE);
                GameCamera.StartGlitchWave(hitEntity.GetPosition());
                GameCamera.StartWave(hitEntity.GetPosition(), true, hitEntity.RemainingHitstunTime());
            }
            else if (speed >= (floatf)250.0m)
            {
                BG.SetState(BGState.ECLIPSE);
                GameCamera.StartGlitchWave(hitEntity.GetPosition());
                GameCamera.StartWave(hitEntity.GetPosition());
            }
            else if (speed >= (floatf)150.0m)
            {
                GameCamera.StartGlitchWave(hitEntity.GetPosition());
                GameCamera.StartWave(hitEntity.GetPosition());
            }
            else if (speed >= (floatf)100.0m)
            {
                GameCamera.StartWave(hitEntity.GetPosition());
            }
        }

        // bubble pop sounds
        if (hitEntity.hitableData.hitstunState == HitstunState.BUBBLE_POP_STUN || hitEntity.hitableData.hitstunState == HitstunState.SOUNDWAVE_STUN || hitEntity.hitableData.hitstunState == HitstunState.SOUNDWAVE_FLOOR_STUN || hitEntity.hitableData.hitstunState == HitstunState.SOUNDWAVE_CEILING_STUN)
        {
            PlaySfx(Sfx.HIT_MEDIUM);
            return;
        }

        bool playVoice = true;
        // Hitting a corpse when every hostile player is dead plays the score voice instead of a
        // swing voice.
        if (hitEntity.entityType == EntityType.CORPSE && PlayerHandler.AllHostilePlayersAreDead(attackingData.team))
        {
            PlayVoice(Voice.SCORE);
            playVoice = false;
        }

        // new sound stuff
        if (hitEntity.IsBeachBall())
        {
            if (playVoice)
                PlayVoice(Voice.SWING_NORMAL);

            if (smash)
                PlaySfx(Sfx.SMASH_VOLLEYBALL);
            else
                PlaySfx(Sfx.HIT_VOLLEYBALL);
        }
        else if (MatchPowerupIs(Powerup.NONE, PowerupPhase.ANY) || MatchPowerupIsBomb() || MatchPowerupIsRandomAngle() || MatchPowerupIsWarp() || MatchPowerupIs(Powerup.MULTIBALL, PowerupPhase.ANY))
        {
            if (speed < (floatf)20.0m)
            {
                if (playVoice)
                    PlayVoice(Voice.SWING_NORMAL);

                if (smash)
                    PlaySfx(Sfx.SMASH_WEAK);
                else
                    PlaySfx(Sfx.HIT_WEAK);
            }
            else if (speed < (floatf)100.0m)
            {
                if (playVoice)
                    PlayVoice(Voice.SWING_NORMAL);

                if (smash)
                    PlaySfx(Sfx.SMASH_MEDIUM);
                else
                    PlaySfx(Sfx.HIT_MEDIUM);
            }
            else
            {
                effectHandler.CreateFlashEffect(false);

                if (playVoice)
                    PlayVoice(Voice.SWING_INTENSE);

                if (smash)
                    PlaySfx(Sfx.SMASH_STRONG);
                else
                    PlaySfx(Sfx.HIT_STRONG);
            }
        }
        else if (MatchPowerupIs(Powerup.INVISIBLE, PowerupPhase.ANY))
        {
            if (playVoice)
                PlayVoice(Voice.SWING_NORMAL);

            PlaySfx(Sfx.POWERUP_INVISIBLE);
        }
        else if (MatchPowerupIs(Powerup.MULTIBALL, PowerupPhase.ANY))
        {
            if (playVoice)
                PlayVoice(Voice.SWING_NORMAL);

            PlaySfx(Sfx.POWERUP_MULTI_BALL_HIT);
        }
        else if (MatchPowerupIs(Powerup.ULTRA_SHOT, PowerupPhase.ANY))
        {
            if (playVoice)
                PlayVoice(Voice.SWING_INTENSE);

            PlaySfx(Sfx.POWERUP_ULTRA);
        }
        else if (MatchPowerupIs(Powerup.SHOCK, PowerupPhase.ANY))
        {
            if (playVoice)
                PlayVoice(Voice.SWING_NORMAL);

            PlaySfx(Sfx.POWERUP_SPARK);
        }
        else if (MatchPowerupIs(Powerup.PHANTOM, PowerupPhase.ANY))
        {
            if (playVoice)
                PlayVoice(Voice.SWING_NORMAL);

            PlaySfx(Sfx.POWERUP_PHANTOM_HIT);
        }
    }

    /// <summary>
    /// True during hitpause when a tracked entity is a ball that is in hitstun and was last hit by
    /// this player. Empty slots hold NO_ENTITY_ID and are skipped.
    /// </summary>
    public bool IsHittingBall()
    {
        if (attackingData.playerState == PlayerState.HITPAUSE)
        {
            foreach (int entityID in attackingData.trackedHitEntityID)
            {
                if (entityID == World.NO_ENTITY_ID) continue;
                if (world.GetEntity(entityID).IsBall())
                {
                    BallEntity ball = world.GetEntity(entityID) as BallEntity;

                    if (ball.ballData.ballState == BallState.HITSTUN && ball.ballData.lastHitterIndex == playerIndex)
                        return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Like IsHittingBall but for one given entity, and any non-NONE hitstun state counts.
    /// </summary>
    public bool IsHitting(HitableEntity hitable)
    {
        if (attackingData.playerState == PlayerState.HITPAUSE)
        {
            foreach (int entityID in attackingData.trackedHitEntityID)
            {
                if (entityID == World.NO_ENTITY_ID) continue;

                if (world.GetEntity(entityID) == hitable)
                {
                    if (hitable.hitableData.hitstunState != HitstunState.NONE && hitable.hitableData.lastHitterIndex == playerIndex)
                        return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Same test as IsHitting, but it requires the pitch ability to be running instead of hitpause.
    /// </summary>
    public bool IsThrowing(HitableEntity hitable)
    {
        if (DoingAbility() && GetCurrentAbility() == pitchAbility)
        {
            foreach (int entityID in attackingData.trackedHitEntityID)
            {
                if (entityID == World.NO_ENTITY_ID) continue;

                if (world.GetEntity(entityID) == hitable)
                {
                    if (hitable.hitableData.hitstunState != HitstunState.NONE && hitable.hitableData.lastHitterIndex == playerIndex)
                        return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// True if any tracking slot holds a real ID; an empty list or all-empty slots give false.
    /// </summary>
    public bool AnythingTracked()
    {
        foreach (int entityID in attackingData.trackedHitEntityID)
        {
            if (entityID != World.NO_ENTITY_ID)
                return true;
        }
        return false;
    }

    public bool IsTracked(HitableEntity hitable)
    {
        foreach (int entityID in attackingData.trackedHitEntityID)
        {
            if (entityID == World.NO_ENTITY_ID) continue;

            if (world.GetEntity(entityID) == hitable)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the first tracked ball in slot order, or null when none is tracked.
    /// </summary>
    public BallEntity GetTrackedBall()
    {
        foreach (int entityID in attackingData.trackedHitEntityID)
        {
            if (entityID == World.NO_ENTITY_ID) continue;

            Entity hitable = world.GetEntity(entityID);
            if (hitable.IsBall())
            {
                return hitable as BallEntity;
            }
        }
        return null;
    }

    /// <summary>
    /// Zero when no ball is tracked, so Hit's syncing adds or reuses nothing in that case.
    /// </summary>
    public floatf GetHittingBallHitstun()
    {
        BallEntity hittingBall = GetTrackedBall();

        if (hittingBall == null)
            return floatf.zero;

        return hittingBall.RemainingHitstunTime();
    }

    /// <summary>
    /// Casts each tracked entity to HitableEntity, so every tracked ID must belong to a hitable
    /// entity.
    /// </summary>
    public void SetAllHitEntityToHitstun(floatf hitstunDuration)
    {

        foreach (int entityID in attackingData.trackedHitEntityID)
        {
            if (entityID == World.NO_ENTITY_ID) continue;

            Entity hit = world.GetEntity(entityID);

            HitableEntity hitEntity = (HitableEntity)hit;
            hitEntity.SetHitstunTimer(hitstunDuration);
        }
    }

    /// <summary>
    /// Returns a launch angle in degrees. The ability state is checked first, then the victim's
    /// stun, then held directions. Directional choices depend on whether heading is Side.NONE, so
    /// the same input maps to forward or backward by facing.
    /// </summary>
    public override floatf GetHitAngle(HitstunState victimHitstunState)
    {
        int angle = 0;

        if (attackingData.abilityState == "DOWN_AIR_HIT" || attackingData.abilityState == "CANDY_DOWN_HIT")
        {
            angle = 90;

            if (GetInput(InputAction.RIGHT))
                angle = attackingData.heading == Side.NONE ? hitAngleDownAirForward : hitAngleDownAirBackward;
            else if (GetInput(InputAction.LEFT))
                angle = attackingData.heading == Side.NONE ? hitAngleDownAirBackward : hitAngleDownAirForward;
        }
        else if (attackingData.abilityState == "SMASH_FRONT_HIT" || attackingData.abilityState == "SMASH_OVERHEAD_HIT")
        {
            angle = hitAngleSmash;
        }
        else if (attackingData.abilityState == "SMASH_FRONT_HIT_GROUND")
        {
            angle = hitAngleSmash;
        }
        else if (victimHitstunState == HitstunState.PITCH_STUN)
        {
            angle = 0;
        }
        else if (victimHitstunState == HitstunState.BUNT_STUN || victimHitstunState == HitstunState.PONG_BUNT_STUN)
        {
            angle = 270;

            // Bunt angles: 270 neutral, 295 with right, 245 with left, 90 with down; pong bunts
            // ignore down.
            if (GetInput(InputAction.RIGHT))
                angle = 295;
            else if (GetInput(InputAction.LEFT))
                angle = 245;
            else if (victimHitstunState != HitstunState.PONG_BUNT_STUN && GetInput(InputAction.DOWN))
                angle = 90;
        }
        else if (victimHitstunState == HitstunState.GRAB_BUNT_STUN)
        {
            // Grab bunts always angle left or right: input decides first, then heading, giving 307
            // or 233.
            if (GetInput(InputAction.RIGHT))
                angle = 307;
            else if (GetInput(InputAction.LEFT))
                angle = 233;
            else
                angle = attackingData.heading == Side.NONE ? 307 : 233;
        }
        else if (GetInput(InputAction.DOWN))
            angle = entityData.onGround ? hitAngleDown : hitAngleNeutralDownAir;
        else if (GetInput(InputAction.UP))
        {
            angle = hitAngleUp;

            // Up-forward is used when the held horizontal input matches the heading; otherwise the
            // plain up angle stays.
            if (GetInput(InputAction.RIGHT) && attackingData.heading == Side.NONE)
                angle = hitAngleUpForward;
            else if (GetInput(InputAction.LEFT) && attackingData.heading == Side.LEFT)
                angle = hitAngleUpForward;
        }

        return (floatf)angle;
    }


    /// <summary>
    /// A ball arriving from the other team resets the shared combo, all per-player volleyball
    /// counters and the big-hit count. A same-team non-bunt touch increases combo. This player's
    /// volleyball counter always increases, so the volleyball check sees 1 on the first touch after
    /// a reset.
    /// </summary>
    public void SetCombos(BallEntity pBall, bool pBunt)
    {
        if (pBall.hitableData.team != abilityData.team)
        {
            pBall.ballData.combo = 0;
            // After a reset the array holds four counters, so playerIndex must stay below 4 or the
            // increment below throws.
            pBall.ballData.volleyballCombos = new int[4];
            ResetBigHitCount();
        }
        else
        {
            if (!pBunt)
                pBall.ballData.combo++;
        }
        pBall.ballData.volleyballCombos[playerIndex]++;
    }

    /// <summary>
    /// Restores the velocity saved before the first hit of the swing and faces away from it:
    /// positive x faces LEFT, zero or negative faces RIGHT. Then it enters parry knockback stun.
    /// </summary>
    public void HitstunParryKnockback()
    {
        abilityData.velocity = attackingData.preHitstunVelocity;

        if (abilityData.velocity.x > (floatf)0)
            attackingData.heading = Side.LEFT;
        else
            attackingData.heading = Side.RIGHT;

        SetPlayerState(PlayerState.HITSTUN, "", HitPauseState.NONE, HitstunState.PARRY_KNOCKBACK_STUN);
    }

    /// <summary>
    /// Same restore and facing rule as HitstunParryKnockback, with clash knockback stun.
    /// </summary>
    public void HitstunClashKnockback()
    {
        abilityData.velocity = attackingData.preHitstunVelocity;

        if (abilityData.velocity.x > (floatf)0)
            attackingData.heading = Side.LEFT;
        else
            attackingData.heading = Side.RIGHT;

        SetPlayerState(PlayerState.HITSTUN, "", HitPauseState.NONE, HitstunState.CLASH_KNOCKBACK_STUN);
    }

    /// <summary>
    /// Same restore and facing rule again, and it also uses clash knockback stun.
    /// </summary>
    public void HitstunDeflectClashKnockback()
    {
        abilityData.velocity = attackingData.preHitstunVelocity;

        if (abilityData.velocity.x > (floatf)0)
            attackingData.heading = Side.LEFT;
        else
            attackingData.heading = Side.RIGHT;

        SetPlayerState(PlayerState.HITSTUN, "", HitPauseState.NONE, HitstunState.CLASH_KNOCKBACK_STUN);
    }

    /// <summary>
    /// Balls get a multiplier of 1 plus bigHitsCountAdditional, at least 1.1, and the bonus then
    /// decays by a quarter. For example, a bonus of 0.4 gives 1.4 and leaves 0.3, while a bonus of
    /// 0 gives 1.1. Non-ball entities always get ×2.
    /// </summary>
    public floatf SetFlySpeedMultipliedToEntity(HitableEntity hitEntity)
    {
        if (hitEntity.entityType == EntityType.BALL)
        {
            abilityData.bigHitsCount++;
            floatf msPow = (floatf)1;
            msPow += abilityData.bigHitsCountAdditional;
            msPow = floatf.Max(msPow, (floatf)1.1m);
            hitEntity.SetFlySpeedMultiplied(msPow);
            abilityData.bigHitsCountAdditional *= (floatf)0.75m;
        }
        else hitEntity.SetFlySpeedMultiplied((floatf)2);

        // The returned speed is read back from the entity after the multiply.
        return hitEntity.hitableData.flySpeed;
    }

    public Vector2f GetStickingBallPos()
    {
        return GetPosition() + GetStickingBallOffset();
    }

    /// <summary>
    /// The ball sits 0.8 units to the side the player faces (anything but LEFT counts as right).
    /// The heal powerup moves it 1 unit up, or a down-air swing moves it 1.5 units down; heal is
    /// checked first.
    /// </summary>
    public Vector2f GetStickingBallOffset()
    {
        Vector2f offset = (abilityData.heading != Side.LEFT) ? Vector2f.right * (floatf)0.8m : Vector2f.left * (floatf)0.8m;
        if (MatchPowerupIs(Powerup.HEAL, PowerupPhase.ANY))
            offset = Vector2f.up * (floatf)1;
        else if (GetCurrentAbility() == downAirSwingAbility)
            offset = Vector2f.down * (floatf)1.5m;

        return offset;
    }
}
