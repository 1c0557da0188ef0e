/*
 * Handles how a player reacts to being struck: ball hits, explosions, item hits, parries,
 * counter-parries and failed grabs, and the timed hitstun that follows each of them. The entry
 * points (GetHitByBall, GetHitByExplosion, GetHitByItem, GetParried and the parry checks) end in
 * StartHitstun, which sets the timer and passes a HitstunState to SetPlayerState. SetHitstunState
 * sets the hurt flags, animation and knockback velocity for each state. UpdateHitstun advances the
 * timer every tick and applies per-state motion, and EndHitstun chains into a follow-up state: a
 * ball hit becomes one of three knockbacks, an item hit becomes item knockback, and a death
 * becomes DEAD. A recovery timer, set after some knockbacks, drives a grey flicker until it runs
 * out.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Player layer that sits on HittingEntity and overrides its hitstun lifecycle with player-specific
/// knockback, death and parry handling.
/// </summary>
public class GetHitPlayerEntity : HittingEntity
{
    /// <summary>
    /// Knockback durations are in the same units as hitableData.hitstunTimer, which grows by
    /// World.FDELTA_TIME each tick, and are handed to StartHitstun by EndHitstun.
    /// </summary>
    public floatf smallKnockbackDuration;
    public floatf mediumKnockbackDuration;
    public floatf bigKnockbackDuration;
    /// <summary>
    /// Knockback speeds are scalars that multiply the fixed direction vectors in SetHitstunState.
    /// </summary>
    public floatf smallKnockbackSpeed;
    public floatf mediumKnockbackSpeed;
    public floatf bigKnockbackSpeed;
    /// <summary>
    /// Length of the HIT_BY_ITEM_KNOCKBACK_STUN that EndHitstun starts after the fixed 0.3
    /// HIT_BY_ITEM_STUN.
    /// </summary>
    public floatf itemKnockbackDuration;
    [NonSerialized] public floatf getHitKillDuration;
    /// <summary>
    /// Used as the rumble strength when the player is killed.
    /// </summary>
    [NonSerialized] public floatf deathRattle;
    /// <summary>
    /// Hitstun length for a non-lethal ball hit, applied to both the player and the ball so they
    /// freeze together.
    /// </summary>
    [NonSerialized] public floatf getHitDuration;
    public GetHitPlayerEntity()
    {
    }

    public override void Init(object data)
    {
        // These assignments overwrite any serialized values before base.Init runs, so inspector
        // edits to these fields have no effect.
        bigKnockbackDuration = mediumKnockbackDuration = 10m;
        // Small knockback is 9 frames at 60 fps, while big and medium share 10.
        smallKnockbackDuration = framesDuration60fps(9);
        // Traced through SetHitstunState with heading RIGHT: big gives 35 × (-0.3, -0.33) =
        // (-10.5, -11.55), medium gives 32 × (-0.32, -0.28) = (-10.24, -8.96), and small gives 4.5
        // × (-0.1, 0) = (-0.45, 0).
        bigKnockbackSpeed = 35;
        mediumKnockbackSpeed = 32;
        smallKnockbackSpeed = 4.5m;

        itemKnockbackDuration = 0.3m;
        base.Init(data);
    }

    /// <summary>
    /// Applies a ball hit: it subtracts the ball's damage for this team and then takes either the
    /// kill path or the hitstun path. The hitstun path leads, through EndHitstun, into a knockback
    /// tier picked from the ball's damage and speed.
    /// </summary>
    public virtual void GetHitByBall(Side side, int lastHitterIndex, GetHitBallEntity ball)
    {
        // Running abilities are stopped first, so the getHit animation and heading are not
        // overridden by them.
        InterruptAbilities();
        PlayAnim("getHit", PlayerVisual.MAIN);
        attackingData.heading = side;
        attackingData.lastHitterIndex = lastHitterIndex;
        attackingData.gravityOff = false;
        // Any entity this player was holding in hitstun is freed, so a ball it had struck does not
        // stay frozen while the player is hit.
        ReleaseHitEntities();
        floatf damage = 0;
        // With dontLoseHP set, damage stays 0, which also skips the damage rumble below.
        if (!DebugSettings.instance.dontLoseHP)
        {
            damage = ball.GetDamage(abilityData.team);
            attackingData.hp -= damage;
            if (DebugSettings.instance.instaKill)
            {
                attackingData.hp -= 9999999;
            }
        }

        // Hp at or below zero takes the lethal path; for example, hp 0.3 minus damage 0.3 gives 0
        // and kills.
        if (attackingData.hp <= 0)
        {
            GameCamera.instance.StartShake(0.5m, 0.4m, ball.ballData.flyDirection);
            effectHandler.CreateKillPlayerEffect(ball.GetPosition(), ball.ballData.flyDirection * -1,  ball.GetPixelFlySpeed());
            GetKilled(ball.HitKillDuration(), ball.ballData.flyDirection);
            // The ball freezes for the same kill duration as the player, so both hold still for
            // the kill.
            ball.StartHitstun(ball.HitKillDuration(), HitstunState.KILL_PLAYER_STUN);
            ball.TellAIAboutPlayerKill();
            // The KO camera is only readied when it is on standby and this kill leaves a single
            // team alive.
            if (world.worldData.koCamState == KOCamState.STANDBY && PlayerHandler.SingleTeamLeftAlive())
            {
                world.ReadyKOCam();
            }
        }
        else
        {
            // HIT_BY_BALL_STUN is a short freeze; when it ends, EndHitstun replaces it with a
            // small, medium or big knockback.
            StartHitstun(getHitDuration, HitstunState.HIT_BY_BALL_STUN);
            GameCamera.instance.StartShake(0.2m, 0.4m, ball.ballData.flyDirection);
            if (damage > 0)
            {
                ControllerHandler.Rumble(player, RumbleEffect.DAMAGED, damage);
            }
            // A camera wave is added only when the player is already flying faster than 100
            // pixel-speed units.
            if (GetPixelFlySpeed() > 100)
            {
                GameCamera.StartWave(GetPosition());
            }
            effectHandler.CreateGetHitEffect(ball.GetPosition(), ball.ballData.flyDirection * -1, ball.ballData.flySpeed);
            PlayGetHitSfx();
            ball.StartHitstun(getHitDuration, HitstunState.HIT_PLAYER_STUN);
        }
    }

    /// <summary>
    /// Always lethal: no hp is subtracted, because GetKilled sets hp to 0 directly. The heading
    /// comes from the sign of the blast direction, and an x of exactly 0 counts as LEFT.
    /// </summary>
    public void GetHitByExplosion(floatf killHitDuration, Vector2f inDirection)
    {
        InterruptAbilities();
        PlayAnim("getHit", PlayerVisual.MAIN);
        attackingData.heading = inDirection.x > 0 ? Side.RIGHT : Side.LEFT;
        // With no credited player, the DIE_STUN branch of SetHitstunState reports -1 to
        // Achievements.
        attackingData.lastHitterIndex = World.NO_PLAYER_INDEX;
        attackingData.gravityOff = false;
        ReleaseHitEntities();
        GetKilled(killHitDuration, inDirection);
    }

    /// <summary>
    /// Sets hp to 0 whatever its previous value, then enters DIE_STUN; when that stun ends,
    /// EndHitstun switches the player to DEAD.
    /// </summary>
    public virtual void GetKilled(floatf killHitDuration, Vector2f inDirection)
    {
        attackingData.hp = 0;
        StartHitstun(killHitDuration, HitstunState.DIE_STUN);
        GameCamera.instance.StartShake(0.5m, 0.4m, inDirection);
        ControllerHandler.Rumble(player, RumbleEffect.DIE, deathRattle);
        // Same 100 pixel-speed threshold as the ball-hit wave.
        if (GetPixelFlySpeed() > 100)
        {
            GameCamera.StartWave(GetPosition());
        }
        PlaySfx(Sfx.KILL);
        PlayVoice(Voice.GETHIT);
    }

    /// <summary>
    /// An item hit does no damage. It stuns for a fixed 0.3, which EndHitstun then turns into item
    /// knockback lasting itemKnockbackDuration, and it releases whatever this player was holding.
    /// </summary>
    public void GetHitByItem(floatf atSpeed, Side side, ItemEntity item)
    {
        InterruptAbilities();
        abilityData.gravityOff = false;
        PlayAnim("getHit", PlayerVisual.MAIN);
        attackingData.heading = side;
        StartHitstun(0.3m, HitstunState.HIT_BY_ITEM_STUN);
        // Slots set to NO_ENTITY_ID are skipped. A held ball is sent straight up in the BUNTED
        // state, and any other held entity just leaves hitstun.
        foreach (int ehId in attackingData.trackedHitEntityID)
        {
            if (ehId == World.NO_ENTITY_ID)
            {
                continue;
            }
            if (world.GetEntity(ehId).IsBall())
            {
                ((BallEntity)world.GetEntity(ehId)).ballData.flyDirection = Vector2f.up;
                ((BallEntity)world.GetEntity(ehId)).SetBallState(BallState.BUNTED);
            }
            else
            {
                ((HitableEntity)world.GetEntity(ehId)).EndHitstun();
            }
        }
    }

    /// <summary>
    /// Every hitstun goes through here: the timer is set, then SetPlayerState receives the hitstun
    /// kind together with NO_ABILITYSTATE and no hit pause.
    /// </summary>
    public override void StartHitstun(floatf duration, HitstunState hitState = HitstunState.SWING_STUN)
    {
        SetHitstunTimer(duration);
        // The buffered ability is cleared so an input queued before the hit does not fire when the
        // stun ends.
        abilityData.bufferAbility = string.Empty;
        // Velocity is saved before the state change; KNOCKED_OUT_ON_THE_GROUND_STUN restores it
        // later, and GetParried overwrites it right after this call.
        attackingData.preHitstunVelocity = attackingData.velocity;
        SetPlayerState(PlayerState.HITSTUN, AbilityState.NO_ABILITYSTATE, HitPauseState.NONE, hitState);
    }

    /// <summary>
    /// Sets per-state hurt flags (ball, item, player), the animation, and for knockback states the
    /// velocity. States not listed only record the state and clear the hit pause.
    /// </summary>
    public override void SetHitstunState(HitstunState hitstunState)
    {
        attackingData.hitstunState = hitstunState;
        attackingData.hitPauseState = HitPauseState.NONE;
        switch (hitstunState)
        {
            case HitstunState.PARRY_KNOCKBACK_STUN:
            case HitstunState.CLASH_KNOCKBACK_STUN:
                // The parry knockback length was set earlier by FailGrab or DoParrySuccess as the
                // standard duration plus the distance delay.
                SetHitstunTimer(attackingData.parryKnockbackDuration);
                if (OnGround())
                {
                    PlayAnim("groundParryKnockback", PlayerVisual.MAIN);
                }
                else
                {
                    PlayAnim("getHit", PlayerVisual.MAIN);
                }

                attackingData.canBeHitByItem = false;
                attackingData.canBeHitByPlayer = false;
                attackingData.canBeHitByBall = true;
                break;
            case HitstunState.WALL_STUN:
            case HitstunState.BUNT_WALL_STUN:
            case HitstunState.SERVE_STUN:
            case HitstunState.PARRY_STUN:
            case HitstunState.SERVE_PARRY_STUN:
            case HitstunState.CLASH_STUN:
            case HitstunState.DEFLECT_CLASH:
                attackingData.canBeHitByBall = true;
                attackingData.canBeHitByItem = false;
                attackingData.canBeHitByPlayer = false;
                break;
            // Knockback always pushes away from the heading: heading RIGHT gives a negative x.
            // While it lasts the player cannot be hit by anything.
            case HitstunState.HIT_BY_BALL_SMALL_KNOCKBACK_STUN:
            case HitstunState.HIT_BY_BALL_MEDIUM_KNOCKBACK_STUN:
            case HitstunState.HIT_BY_BALL_BIG_KNOCKBACK_STUN:
                attackingData.canBeHitByItem = false;
                attackingData.canBeHitByBall = false;
                attackingData.canBeHitByPlayer = false;
                Vector2f knockbackDir;
                if (hitstunState == HitstunState.HIT_BY_BALL_SMALL_KNOCKBACK_STUN)
                {
                    if (OnGround())
                    {
                        PlayAnim("groundKnockback", PlayerVisual.MAIN);
                    }
                    else
                    {
                        PlayAnim("getHit", PlayerVisual.MAIN);
                    }
                    // Small knockback is purely horizontal and slow, with 4.5 × 0.1 = 0.45 along
                    // x.
                    knockbackDir = new Vector2f(attackingData.heading == Side.RIGHT ? -0.1m : 0.1m, 0);
                    attackingData.velocity = smallKnockbackSpeed * knockbackDir;
                }
                else if (hitstunState == HitstunState.HIT_BY_BALL_MEDIUM_KNOCKBACK_STUN)
                {
                    PlayAnim("knockback", PlayerVisual.MAIN);
                    knockbackDir = new Vector2f(attackingData.heading == Side.RIGHT ? -0.32m : 0.32m, -0.28m);
                    attackingData.velocity = mediumKnockbackSpeed * knockbackDir;
                }
                else
                {
                    PlayAnim("knockback", PlayerVisual.MAIN);
                    knockbackDir = new Vector2f(attackingData.heading == Side.RIGHT ? -0.3m : 0.3m, -0.33m);
                    attackingData.velocity = bigKnockbackSpeed * knockbackDir;
                }

                // Only the direction is stored; for example, the small vector (±0.1, 0) normalizes
                // to (±1, 0).
                attackingData.flyDirection = knockbackDir.normalized;
                break;
            case HitstunState.HIT_BY_SOUNDBLAST_STUN:
                attackingData.canBeHitByItem = false;
                attackingData.canBeHitByBall = true;
                attackingData.canBeHitByPlayer = false;
                if (OnGround())
                {
                    PlayAnim("groundKnockback", PlayerVisual.MAIN);
                }
                else
                {
                    PlayAnim("getHit", PlayerVisual.MAIN);
                }
                break;
            // Restores the velocity saved by StartHitstun, so the player keeps the motion it had
            // before the stun began.
            case HitstunState.KNOCKED_OUT_ON_THE_GROUND_STUN:
                attackingData.velocity = attackingData.preHitstunVelocity;
                PlayAnim("lieDown", PlayerVisual.MAIN);
                attackingData.canBeHitByItem = false;
                attackingData.canBeHitByBall = false;
                attackingData.canBeHitByPlayer = false;
                break;
            case HitstunState.PLAYER_HIT_BY_PLAYER_FULLCHARGE_STUN:
                attackingData.canBeHitByBall = false;
                attackingData.canBeHitByItem = false;
                attackingData.canBeHitByPlayer = false;
                // A fixed horizontal speed of 17 is set in the sign of flyDirection.x; an x of 0
                // or less goes left.
                if (attackingData.flyDirection.x > 0)
                {
                    attackingData.velocity = Vector2f.right * 17;
                }
                else
                {
                    attackingData.velocity = Vector2f.left * 17;
                }

                StartAbility("crouch");
                break;
            case HitstunState.HIT_BY_ITEM_STUN:
                attackingData.canBeHitByBall = false;
                attackingData.canBeHitByItem = false;
                attackingData.canBeHitByPlayer = false;
                break;
            case HitstunState.DIE_STUN:
            case HitstunState.HIT_BY_BALL_STUN:
                PlayAnim("getHit", PlayerVisual.MAIN);
                attackingData.canBeHitByBall = false;
                attackingData.canBeHitByItem = false;
                attackingData.canBeHitByPlayer = false;
                // The death is credited to the last hitter when there is one and to -1 otherwise,
                // and stage collision is turned off for the dying player.
                if (hitstunState == HitstunState.DIE_STUN)
                {
                    // A last hitter index of NO_PLAYER_INDEX means no player is credited for the kill.
                    if (attackingData.lastHitterIndex != World.NO_PLAYER_INDEX)
                    {
                        PlayerEntity hitByP = GetLastPlayerHitter();
                        Achievements.BallHitPlayer(player.nr, hitByP.player.nr);
                    }
                    else
                    {
                        Achievements.BallHitPlayer(player.nr, -1);
                    }

                    attackingData.hasStageCollision = false;
                }

                break;
            case HitstunState.HIT_BY_PLAYER_KNOCKBACK_STUN:
                PlayAnim("getHit", PlayerVisual.MAIN);
                attackingData.canBeHitByBall = false;
                attackingData.canBeHitByItem = false;
                attackingData.canBeHitByPlayer = true;
                // The velocity comes from flyDirection and flySpeed as they were already set
                // before entering this state.
                attackingData.velocity = attackingData.flyDirection * attackingData.flySpeed;
                break;
            case HitstunState.HIT_BY_ITEM_KNOCKBACK_STUN:
                PlayAnim("getHit", PlayerVisual.MAIN);
                attackingData.canBeHitByItem = false;
                attackingData.canBeHitByPlayer = true;
                attackingData.canBeHitByBall = true;
                attackingData.velocity = attackingData.flyDirection * attackingData.flySpeed;
                break;
        }
    }

    /// <summary>
    /// Runs once per tick during hitstun: it advances the timer, possibly ends the stun, and then
    /// applies motion for whatever state is current.
    /// </summary>
    public override void UpdateHitstun()
    {
        hitableData.hitstunTimer += World.FDELTA_TIME;
        if (hitableData.hitstunTimer >= hitableData.hitstunDuration)
        {
            // EndHitstun can switch to a new hitstun before the switch below reads hitstunState,
            // so on the tick a stun ends the new state's motion is applied.
            EndHitstun();
        }

        HitstunState hState = attackingData.hitstunState;
        switch (hState)
        {
            case HitstunState.PARRY_KNOCKBACK_STUN:
            case HitstunState.CLASH_KNOCKBACK_STUN:
                Gravity();
                if (hState == HitstunState.PARRY_KNOCKBACK_STUN)
                {
                    Vector2f ppos = attackingData.parryPos;
                    Vector2f myPos = GetPosition();
                    // Each flag is true when the player is still moving toward the parry point,
                    // for example when the point lies to the right and x velocity is positive.
                    bool isposStillToTheRight = ppos.x > myPos.x && abilityData.velocity.x > 0;
                    bool isPosStillToTheLeft = ppos.x < myPos.x && abilityData.velocity.x < 0;
                    // Parry knockback keeps full speed until the player is more than 90 pixels
                    // from the parry point and not moving back toward it. At 100 pixels away and
                    // moving away, it starts to slow.
                    if (floatf.Abs(ppos.x - myPos.x) / World.FPIXEL_SIZE > 90 && !isposStillToTheRight && !isPosStillToTheLeft)
                    {
                        Deaccelerate();
                    }
                }
                else
                {
                    Deaccelerate();
                }

                break;
            case HitstunState.HIT_BY_BALL_BIG_KNOCKBACK_STUN:
            case HitstunState.HIT_BY_BALL_MEDIUM_KNOCKBACK_STUN:
            case HitstunState.HIT_BY_BALL_SMALL_KNOCKBACK_STUN:
            case HitstunState.HIT_BY_SOUNDBLAST_STUN:
                Gravity();
                Deaccelerate();
                // Big knockback turns into the knockedOut ability once the player is grounded, not
                // rising (velocity.y ≤ 0), and no longer in the getHit animation.
                if (hState == HitstunState.HIT_BY_BALL_BIG_KNOCKBACK_STUN)
                {
                    if (OnGround() && abilityData.velocity.y <= 0)
                    {
                        if (GetAnimDataOfVisual("main").currentAnim != "getHit")
                        {
                            GetAbility("knockedOut").Start();
                        }
                    }
                }
                else if(hState == HitstunState.HIT_BY_BALL_MEDIUM_KNOCKBACK_STUN)
                {
                    // Medium knockback lands straight into getUp with a 40-frame recovery window.
                    if (OnGround() && abilityData.velocity.y <= 0)
                    {
                        if (GetAnimDataOfVisual("main").currentAnim != "getHit")
                        {
                            abilityData.recoveryTimer = framesDuration60fps(40);
                            GetAbility("getUp").Start();
                        }
                    }
                }

                break;
            case HitstunState.DIE_STUN:
                // Once 80% of the death stun has passed (0.8 of a duration of 1.0), the KO camera
                // message is sent if the camera is on standby and a single team is left.
                if (hitableData.hitstunTimer > hitableData.hitstunDuration * 0.8m && world.worldData.koCamState == KOCamState.STANDBY && PlayerHandler.SingleTeamLeftAlive())
                {
                    GameStates.Send(Msg.GAME_ACTIVATE_KO_CAMERA, playerIndex);
                }

                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Picks what follows each hitstun, either a new stun or a player state, and calls
    /// base.EndHitstun only after that choice.
    /// </summary>
    public override void EndHitstun()
    {
        // Any charge built up before the hit is lost.
        attackingData.chargePower = 0;
        HitstunState hState = abilityData.hitstunState;
        switch (hState)
        {
            case HitstunState.DIE_STUN:
                SetPlayerState(PlayerState.DEAD, string.Empty);
                break;
            case HitstunState.PARRY_STUN:
                HitstunParryKnockback();
                break;
            case HitstunState.DEFLECT_CLASH:
                HitstunDeflectClashKnockback();
                break;
            case HitstunState.CLASH_STUN:
                HitstunClashKnockback();
                break;
            case HitstunState.PARRY_KNOCKBACK_STUN:
            case HitstunState.CLASH_KNOCKBACK_STUN:
                SetPlayerState(PlayerState.NORMAL, string.Empty);
                break;
            case HitstunState.HIT_BY_ITEM_STUN:
                StartHitstun(itemKnockbackDuration, HitstunState.HIT_BY_ITEM_KNOCKBACK_STUN);
                break;
            case HitstunState.HIT_BY_BALL_STUN:
                BallEntity ball = BallHandler.instance.GetBall();
                floatf spdPixelFlySpeed = ball.GetPixelFlySpeed(false);
                // Knockback tier: big if the ball's damage for this team is over 0.25, its speed
                // is over 40, or the debug flag is set; medium if its speed is at least 18; small
                // otherwise. A ball at speed 30 with damage 0.1 gives medium.
                if (ball.GetDamage(abilityData.team) > 0.25m || spdPixelFlySpeed > 40 || DebugSettings.instance.alwaysFullKnockback)
                {
                    StartHitstun(bigKnockbackDuration, HitstunState.HIT_BY_BALL_BIG_KNOCKBACK_STUN);
                }
                else
                {
                    if (spdPixelFlySpeed >= 18)
                    {
                        StartHitstun(mediumKnockbackDuration, HitstunState.HIT_BY_BALL_MEDIUM_KNOCKBACK_STUN);
                    }
                    else
                    {
                        StartHitstun(smallKnockbackDuration, HitstunState.HIT_BY_BALL_SMALL_KNOCKBACK_STUN);
                    }
                }

                // Each player hit slows the ball by 3 pixel-speed units, converted back with
                // FPIXEL60_SIZE, but only when NoMatchPowerup is true.
                if (NoMatchPowerup())
                {
                    floatf slowedSpeed = ball.GetPixelFlySpeed(false) - 3;
                    ball.SetFlySpeed(slowedSpeed * World.FPIXEL60_SIZE, true);
                }

                break;
            case HitstunState.KNOCKED_OUT_ON_THE_GROUND_STUN:
                GetAbility("getUp").Start();
                break;
            case HitstunState.HIT_BY_BALL_SMALL_KNOCKBACK_STUN:
                // Small knockback leaves a 40-frame recovery, shown as the flicker in
                // UpdateRecovery.
                abilityData.recoveryTimer = framesDuration60fps(40);
                SetPlayerState(PlayerState.NORMAL, string.Empty);
                break;
            case HitstunState.HIT_BY_PLAYER_KNOCKBACK_STUN:
            case HitstunState.HIT_BY_ITEM_KNOCKBACK_STUN:
                SetPlayerState(PlayerState.NORMAL, string.Empty);
                break;
            // Wall stun ends in death, like DIE_STUN.
            case HitstunState.WALL_STUN:
                SetPlayerState(PlayerState.DEAD, string.Empty);
                break;
            default:
                SetPlayerState(PlayerState.NORMAL, string.Empty);
                break;
        }

        base.EndHitstun();
    }

    /// <summary>
    /// Checks each other player in the match against the ball and the parry boxes. Each case ends
    /// that player's callback early, so a return moves on to the next player and does not stop the
    /// loop.
    /// </summary>
    public override void CheckParry()
    {
        BallEntity ball = BallHandler.instance.GetBall();
        Player.ForAllInMatch(delegate(PlayerEntity otherP)
        {
            if (otherP.playerIndex != playerIndex)
            {
                // A serving parry means the ball is in serve hitstun, belongs to the other
                // player's team, and that player is not on this player's team.
                bool isServingParry = ball.hitableData.hitstunState == HitstunState.SERVE_STUN && ball.GetTeam() == otherP.GetTeam() && !(otherP.GetTeam() == GetTeam());
                bool activeParry = otherP.abilityData.parryActiveTimer > 0 && !isServingParry;
                // Counter-parry needs this player's counter-parry window to be open and its
                // counter box to overlap the other player's parry box.
                bool canIntersectWithCounterParryBox = abilityData.counterParryActive && counterParryBox.Intersects(otherP.parryBox, false);
                bool canCounterParry = !otherP.abilityData.parrySuccess && activeParry && canIntersectWithCounterParryBox;
                if (isServingParry || activeParry)
                {
                    // For a normal active parry, the ball must touch either the other player's
                    // parry box or this player's counter box.
                    if (!isServingParry && (ball.hitbox.Intersects(otherP.parryBox, false, true) || ball.hitbox.Intersects(counterParryBox, false, true)))
                    {
                        if (canCounterParry)
                        {
                            CounterParry(ball, otherP);
                        }
                        else
                        {
                            // If the counter does not apply, the parry succeeds only when one of
                            // this player's hitboxes overlaps the parry box and that hitbox is not
                            // marked cantBeParried.
                            string intersectionCheck = CheckHitboxes(otherP.parryBox);
                            if (intersectionCheck != PlayerBox.NONE && !hitboxes[intersectionCheck].cantBeParried)
                            {
                                DoParrySuccess(otherP, ball, isServingParry, intersectionCheck);
                                return;
                            }
                        }

                        return;
                    }

                    if (isServingParry)
                    {
                        // On a serve, overlapping the counter box is checked first, so FailGrab
                        // wins over a parry success.
                        if (canIntersectWithCounterParryBox)
                        {
                            FailGrab(otherP, ball);
                            return;
                        }

                        string parryHitbox = CheckHitboxes(otherP.parryBox);
                        if (parryHitbox != PlayerBox.NONE && !hitboxes[parryHitbox].cantBeParried)
                        {
                            DoParrySuccess(otherP, ball, isServingParry, parryHitbox);
                        }
                    }

                    return;
                }

                // With no parry active, overlapping a player whose grab guard is up still fails
                // the grab.
                if (otherP.abilityData.grabGuardTimer > 0 && canIntersectWithCounterParryBox)
                {
                    FailGrab(otherP, ball);
                }
            }
        });
    }

    /// <summary>
    /// This player's grab runs into a player who is striking the ball. The ball and that player are
    /// frozen, and this player is knocked back as if parried. The freeze grows when the ball is
    /// slower and when this player is farther from the parry point.
    /// </summary>
    public void FailGrab(PlayerEntity ballHittingPlayer, BallEntity ball)
    {
        // The effect time is the ball's remaining hitstun plus 2 frames, kept between 2 and 33
        // frames.
        floatf oppGotHitT = floatf.Max(ball.RemainingHitstunTime() + framesDuration60fps(2), framesDuration60fps(2));
        oppGotHitT = floatf.Min(oppGotHitT, framesDuration60fps(33));
        EffectHandler.instance.CreateGrabFailEffect(ballHittingPlayer.parryBox.GetPosition(), oppGotHitT);
        abilityData.bufferAbility = string.Empty;
        abilityData.counterParryActive = false;
        abilityData.hitSomething = true;
        abilityData.counteredParry = true;
        ActivateBoxes();
        // Rumble, effect, freezes and knockback apply only against a player on another team.
        if (GetTeam() != ballHittingPlayer.GetTeam())
        {
            ControllerHandler.Rumble(player, RumbleEffect.DAMAGED, 0.4m);
            EffectHandler.instance.CreateHitBallEffect(ballHittingPlayer.parryBox.GetPosition());
            Vector2f parryPosTo = ballHittingPlayer.playerData.parryPos;
            floatf hitPow = ball.GetPixelFlySpeed();
            // hitPow maps ball speed 40–80 onto 0–1. Speed 60 gives 20 / 40 = 0.5 and an
            // extraDelay of 8 − 4 = 4 ticks; at 40 or below the delay is 8 ticks, and at 80 or
            // above it is 0 ticks with 1.8× hitstun.
            hitPow = floatf.Max(0, hitPow - 40);
            hitPow = floatf.Min(hitPow, 40);
            if (hitPow > 0)
            {
                hitPow /= 40;
            }
            floatf hitPowExtraTime = 8;
            floatf extraDelay = World.FDELTA_TIME * (hitPowExtraTime - hitPowExtraTime * hitPow);
            floatf posDelay = CalcExtraPosDelay(parryPosTo, ballHittingPlayer);
            attackingData.parryKnockbackDuration = parryKnockbackDurationStandard + posDelay;
            floatf hitStunDuration = hitPow < 1 ? parryHitstunDuration : parryHitstunDuration * 1.8m;
            floatf hitstunTotalDur = hitStunDuration + extraDelay + posDelay;
            if (ballHittingPlayer.IsHittingBall())
            {
                ball.StartHitstun(hitstunTotalDur, ball.hitableData.hitstunState);
                ScreenGameHud.StartHitStun(ball);
            }

            string abilityState = abilityData.abilityState;
            // When hitPauseState is non-zero and not SPECIAL_PAUSE, the swing's pause is restarted
            // for the whole freeze, with the hit substate picked from the current swing state.
            if (abilityData.hitPauseState != 0 && abilityData.hitPauseState != HitPauseState.SPECIAL_PAUSE)
            {
                if (abilityState == "SMASH_FOLLOW_THROUGH")
                {
                    StartHitPause(hitstunTotalDur, HitPauseState.SWING_PAUSE, "SMASH_FRONT_HIT");
                }

                if (abilityState == "SMASH_SWING")
                {
                    StartHitPause(hitstunTotalDur, HitPauseState.SWING_PAUSE, "SMASH_OVERHEAD_HIT");
                }
                else if (abilityState == "SWING_WOOSH2")
                {
                    StartHitPause(hitstunTotalDur, HitPauseState.SWING_PAUSE, "SWING_HIT");
                }
                else if (abilityState == "CROC_CLIMB_SWING_WOOSH2")
                {
                    StartHitPause(hitstunTotalDur, HitPauseState.SWING_PAUSE, "CROC_CLIMB_SWING_HIT");
                }
            }
            ballHittingPlayer.SetHitstunTimer(hitstunTotalDur);
            // A player that has already updated this frame gets its hit pause updated once more
            // here.
            if (ballHittingPlayer.hasUpdatedThisFrame)
            {
                ballHittingPlayer.UpdateHitPause();
            }
            attackingData.parryPos = ballHittingPlayer.playerData.parryPos;
            // Knockback direction follows the ball-hitting player's heading.
            GetParried(attackingData.parryPos, ballHittingPlayer.playerData.heading, hitStunDuration, HitstunState.PARRY_STUN);
        }
    }

    /// <summary>
    /// This player steals the ball from a player whose parry it countered. The ball is taken over
    /// as a held pitch, and this player is placed beside the victim, facing it.
    /// </summary>
    public void CounterParry(BallEntity ball, PlayerEntity victim) {
        Tutorial.PlayerGetsCountered();
        ball.HitByTeam(attackingData.team);
        ball.hitableData.lastHitterIndex = playerIndex;
        ball.SetScale(ball.standardScale);
        AddTrackedHitEntityID(ball.entityID);
        // The ball is tracked by this player and held in PITCH_STUN, so ReleaseHitEntities can
        // free it later.
        ball.SetBallState(BallState.HITSTUN, HitstunState.PITCH_STUN);
        victim.TurnOffParry();
        Vector2f ballPos = GetPosition();
        Boundsf bFrame = victim.moveBox.bounds;
        // The ball's y is kept inside the victim's move box, between min.y + 0.1 and max.y − 0.3.
        ballPos.y = floatf.Min(ballPos.y, bFrame.max.y - 0.3m);
        ballPos.y = floatf.Max(ballPos.y, bFrame.min.y + 0.1m);
        // x is pushed at least 1.2 beyond the victim's near edge. With victim bounds x in [4, 5]
        // and this player at 3.5, min(3.5, 2.8) gives 2.8.
        if (ballPos.x < victim.GetPosition().x)
        {
            abilityData.heading = Side.RIGHT;
            ballPos.x = floatf.Min(ballPos.x, bFrame.min.x - 1.2m);
        }
        else
        {
            abilityData.heading = Side.LEFT;
            ballPos.x = floatf.Max(ballPos.x, bFrame.max.x + 1.2m);
        }

        SetAbilityState("PITCH_HOLD_COUNTER");
        abilityData.bufferAbility = string.Empty;
        abilityData.counterParryActive = false;
        PlaySfx(Sfx.CATCH);
        SetPosition(ballPos);
        victim.SetHitstunTimer(1);
        abilityData.counteredAmount += 1;
        // After more than three counters, the extra sound plays only on frames divisible by 4.
        if (abilityData.counteredAmount > 3 && GameStatesGame.curFrame % 4 == 0)
        {
            PlaySfx(Sfx.PARRY_COUNTER);
        }
    }

    /// <summary>
    /// Applies a successful parry by another player against this player's swing. The ball and the
    /// parrying player freeze for the same total time, and this player is knocked back with
    /// PARRY_STUN.
    /// </summary>
    private void DoParrySuccess(PlayerEntity succesfulPlayer, BallEntity ball, bool servingParry, string hitboxName)
    {
        Tutorial.PlayerGetsParried();
        succesfulPlayer.TurnOffParry();
        succesfulPlayer.playerData.bufferedParry = false;
        ControllerHandler.Rumble(player, RumbleEffect.DAMAGED, 0.4m);
        Vector2f parryPosTo = succesfulPlayer.playerData.parryPos;
        floatf hitPow = ball.GetPixelFlySpeed();
        hitPow = floatf.Max(0, hitPow - 40);
        hitPow = floatf.Min(hitPow, 40);
        if (hitPow > 0)
        {
            hitPow /= 40;
        }
        floatf hitPowExtraTime = 8;
        floatf extraDelay = World.FDELTA_TIME * (hitPowExtraTime - hitPowExtraTime * hitPow);
        if (servingParry)
        {
            // Serve parries drop the speed-based delay, so only the base hitstun and the distance
            // delay remain.
            extraDelay = 0;
        }
        floatf posDelay = CalcExtraPosDelay(parryPosTo, succesfulPlayer);
        attackingData.parryKnockbackDuration = parryKnockbackDurationStandard + posDelay;
        floatf hitStunDuration = hitPow < 1 ? parryHitstunDuration : parryHitstunDuration * 1.8m;
        floatf hitstunTotalDur = hitStunDuration + extraDelay + posDelay;
        if (succesfulPlayer.IsHittingBall())
        {
            ball.StartHitstun(hitstunTotalDur, ball.hitableData.hitstunState);
            ScreenGameHud.StartHitStun(ball);
        }
        succesfulPlayer.SuccesfulParry(hitstunTotalDur, GetTeam());
        // The parry window is held open for the whole freeze.
        succesfulPlayer.playerData.parryActiveTimer = hitstunTotalDur;
        if (succesfulPlayer.hasUpdatedThisFrame)
        {
            succesfulPlayer.UpdateHitPause();
        }
        attackingData.parryPos = succesfulPlayer.playerData.parryPos;
        // SERVE_PARRY_STUN is passed in here, but GetParried turns it into PARRY_STUN before
        // starting the hitstun.
        GetParried(attackingData.parryPos, succesfulPlayer.playerData.heading, hitStunDuration, servingParry ? HitstunState.SERVE_PARRY_STUN : HitstunState.PARRY_STUN);
        effectHandler.CreateParrySuccessEffect(ball.GetPosition(), GetPosition() - ball.GetPosition());
        // This player plays the hit animation of the hitbox that was parried.
        ParryAnimFromHitbox(hitboxName);
    }

    /// <summary>
    /// Runs on the parrying player: it marks the parry as successful, restarts any swing pause for
    /// the stun length, and sets its own hitstun timer.
    /// </summary>
    private void SuccesfulParry(floatf stun, Team againstTeam)
    {
        abilityData.parrySuccess = true;
        string abilityState = abilityData.abilityState;
        if (abilityData.hitPauseState != 0 && abilityData.hitPauseState != HitPauseState.SPECIAL_PAUSE)
        {
            if (abilityState == "SMASH_FOLLOW_THROUGH")
            {
                StartHitPause(stun, HitPauseState.SWING_PAUSE, "SMASH_FRONT_HIT");
            }

            if (abilityState == "SMASH_SWING")
            {
                StartHitPause(stun, HitPauseState.SWING_PAUSE, "SMASH_OVERHEAD_HIT");
            }
            else if (abilityState == "SWING_WOOSH2")
            {
                StartHitPause(stun, HitPauseState.SWING_PAUSE, "SWING_HIT");
            }
            else if (abilityState == "CROC_CLIMB_SWING_WOOSH2")
            {
                StartHitPause(stun, HitPauseState.SWING_PAUSE, "CROC_CLIMB_SWING_HIT");
            }
        }

        SetHitstunTimer(stun);
        // Energy is filled only when the parry was against an opposing team.
        if (GetTeam() != againstTeam)
        {
            FillEnergy();
        }
    }

    /// <summary>
    /// Returns the extra time a parry knockback needs, at parryKnockbackSpeed / 60 per tick, to
    /// carry this player 90 pixels past the parry point in the parrier's heading, or 0 if it is
    /// already past that point.
    /// </summary>
    private floatf CalcExtraPosDelay(Vector2f gotParriedPos, PlayerEntity succesFulPlayer)
    {
        floatf outTime = 0;
        floatf distance = gotParriedPos.x - GetPosition().x;
        if (succesFulPlayer.abilityData.heading == Side.RIGHT)
        {
            distance += 90 * World.FPIXEL_SIZE;
            if (distance > 0)
            {
                // For example, 0.5 units left to cover at a speed of 30 (0.5 per tick) adds one
                // FDELTA_TIME.
                outTime = World.FDELTA_TIME * (floatf.Abs(distance) / (parryKnockbackSpeed / 60));
            }
        }
        else
        {
            distance -= 90 * World.FPIXEL_SIZE;
            if (distance < 0)
            {
                outTime = World.FDELTA_TIME * (floatf.Abs(distance) / (parryKnockbackSpeed / 60));
            }
        }

        return outTime;
    }

    public void CheckClash(string clashAbilityState1, string clashAbilityState2)
    {
    }

    /// <summary>
    /// The stun starts first, and then preHitstunVelocity is overwritten with a purely horizontal
    /// knockback. This player turns to face fromPos, but the push follows the parrier's heading.
    /// </summary>
    public void GetParried(Vector2f fromPos, Side heading, floatf duration, HitstunState parryType)
    {
        if (parryType == HitstunState.SERVE_PARRY_STUN)
        {
            parryType = HitstunState.PARRY_STUN;
        }
        StartHitstun(duration, parryType);
        attackingData.gravityOff = false;
        PlaySfx(Sfx.PARRY);
        floatf knockbackSpeed = parryKnockbackSpeed;
        if (parryType == HitstunState.DEFLECT_CLASH)
        {
            // Deflect clashes push at 45% of the parry speed.
            knockbackSpeed = parryKnockbackSpeed * 0.45m;
        }

        if (fromPos.x > GetPosition().x)
        {
            attackingData.heading = Side.RIGHT;
        }
        else
        {
            attackingData.heading = Side.LEFT;
        }

        if (heading == Side.LEFT)
        {
            attackingData.preHitstunVelocity = new Vector2f(-knockbackSpeed, 0);
        }
        else
        {
            attackingData.preHitstunVelocity = new Vector2f(knockbackSpeed, 0);
        }
    }

    /// <summary>
    /// While recovering, the main color alternates each 0.1 of the timer. At 0.35, floor(3.5) = 3
    /// is odd and gives the lighter grey; at 0.25 it gives 2 and the darker grey. The materials are
    /// reset when the timer reaches 0.
    /// </summary>
    public void UpdateRecovery()
    {
        if (IsRecovering())
        {
            if (floatf.FloorToInt(abilityData.recoveryTimer * 10) % 2 != 0)
            {
                GetVisual(PlayerVisual.MAIN).SetMainColor(new UnityEngine.Color(0.3f, 0.3f, 0.3f));
            }
            else
            {
                GetVisual(PlayerVisual.MAIN).SetMainColor(new UnityEngine.Color(0.15f, 0.15f, 0.15f));
            }
            floatf deltaTime = World.FDELTA_TIME;
            abilityData.recoveryTimer -= deltaTime;
            if (abilityData.recoveryTimer <= 0)
            {
                GetVisual(PlayerVisual.MAIN).ResetMaterials();
            }
        }
    }

    public bool IsRecovering()
    {
        return abilityData.recoveryTimer > 0;
    }

    /// <summary>
    /// Materials are reset only if a flicker was showing, and the timer is then zeroed so
    /// IsRecovering becomes false.
    /// </summary>
    public override void RemoveRecovery()
    {
        if (IsRecovering())
        {
            GetVisual(PlayerVisual.MAIN).ResetMaterials();
        }
        abilityData.recoveryTimer = 0;
    }

    /// <summary>
    /// Hitbox names are tested in a fixed order, and the bunts check comes before DOWN_AIR_HITBOX
    /// and KICKFLIP, so a bunting hitbox under those names plays buntHit. Any other name falls back
    /// to swingHit.
    /// </summary>
    public void ParryAnimFromHitbox(string boxName)
    {
        if (boxName == "NEUTRAL_HITBOX")
        {
            PlayAnim("swingHit");
        }
        else if (boxName == "SMASH_TOP_HITBOX")
        {
            PlayAnim("smashOverheadHit");
        }
        else if (boxName == "SMASH_HITBOX")
        {
            PlayAnim("smashFrontHit");
        }
        else if(hitboxes[boxName].bunts)
        {
            PlayAnim("buntHit");
        }
        else if (boxName == "DOWN_AIR_HITBOX")
        {
            PlayAnim("downSwingHit");
        }
        else if (boxName == "KICKFLIP")
        {
            PlayAnim("kickflip");
        }
        else
        {
            PlayAnim("swingHit");
        }
        // The animation and transform are applied right away rather than waiting for the next
        // regular update.
        UpdateAnimatableEntity();
        UpdateUnityTransform();
    }

    /// <summary>
    /// Always reports that no wall was hit.
    /// </summary>
    public override bool KnockbackWallCheck()
    {
        return false;
    }

    /// <summary>
    /// Ends hitstun on every tracked entity, skipping empty slots. The IDs themselves are left in
    /// the list.
    /// </summary>
    public void ReleaseHitEntities()
    {
        for (int i = 0; i < abilityData.trackedHitEntityID.Count; i++)
        {
            if (abilityData.trackedHitEntityID[i] == World.NO_ENTITY_ID)
            {
                continue;
            }

            HitableEntity hitableEntity = (HitableEntity) world.GetEntity(abilityData.trackedHitEntityID[i]);
            hitableEntity.EndHitstun();
        }
    }
    
    /// <summary>
    /// Returns the first active hurtbox in the dictionary's enumeration order, or null when none is
    /// active.
    /// </summary>
    public PlayerBox GetCurrentlyActiveHurtbox()
    {
        foreach (KeyValuePair<string, PlayerBox> item in hurtboxes)
        {
            if (item.Value.active)
            {
                return item.Value;
            }
        }

        return null;
    }
}
