/*
 * Base behaviour for game objects whose position lives in fixed-point EntityData, not in the Unity
 * transform. Init caches World.instance's handlers and the transform and binds the data.
 * UpdateEntity then steps the position by velocity and copies it to the transform. EntityData
 * holds position, velocity, contact flags and active; Load copies another instance field by field,
 * and Pack writes to a SendableState, with extensive adding more fields. HitableEntity adds
 * hitstun timing, re-aiming of fly direction from the last hitter, stage-bounds collision, clamped
 * fly speed and HP, with its state in HitableData, whose Load and Pack chain to the base class.
 */
using UnityEngine;

public class Entity : MonoBehaviour
{
    /// <summary>
    /// These handler references are null until Init runs, so no method that uses them may be called
    /// before then.
    /// </summary>
    protected World world = null;
    protected PlayerHandler playerHandler = null;
    protected BallHandler ballHandler = null;
    protected EffectHandler effectHandler = null;
    protected PowerupHandler powerupHandler = null;

    public EntityData entityData;
    public Transform tf;

    [System.NonSerialized]
    public floatf gravityForce;

    [System.NonSerialized]
    public floatf maxGravity;

    public int entityID;
    public bool owner;
    public string entityName;
    public EntityType entityType;

    /// <summary>
    /// World.instance and its handlers must exist before any entity is initialised, since all of
    /// them are read here.
    /// </summary>
    public virtual void Init(object data)
    {
        world = World.instance;
        playerHandler = world.playerHandler;
        ballHandler = world.ballHandler;
        effectHandler = world.effectHandler;
        powerupHandler = world.powerupHandler;

        tf = transform;

        entityData = data as EntityData;
    }

    public virtual void UpdateEntity() // every frame
    {
        UpdateEntityPosition();
        UpdateUnityTransform();
    }

    //each tick, can be 0, 1 or more times between 2 frames
    public virtual void UpdateEntityPosition()
    {
        // Explicit Euler step: with a tick of 1/60, velocity (120, 0) moves the entity 2 units to
        // the right per tick.
        SetPosition(GetPosition() + entityData.velocity * World.FDELTA_TIME);
    }

    public virtual void UpdateUnityTransform() // every frame
    {
        // prePosition is recorded after the transform copy, so it holds the position as of the
        // last render.
        tf.position = (Vector3)GetPosition();

        entityData.prePosition = GetPosition();
    }

    public bool OnGround()
    {
        return entityData.onGround;
    }

    /// <summary>
    /// ALL is true when either wall flag is set. LEFT and RIGHT test only their own flag, and any
    /// other side (UP, DOWN, NONE) returns false.
    /// </summary>
    public virtual bool OnWall(Side side = Side.ALL)
    {
        if (side == Side.ALL)
        {
            if (entityData.onLeftWall || entityData.onRightWall)
            {
                return true;
            }
        }

        if (entityData.onLeftWall && side == Side.LEFT)
        {
            return true;
        }

        if (entityData.onRightWall && side == Side.RIGHT)
        {
            return true;
        }

        return false;
    }

    public virtual bool IsActivelyInMatch()
    {
        return false;
    }

    /// <summary>
    /// SetPositionX and SetPositionY route through this virtual method, so an override sees every
    /// position change.
    /// </summary>
    public virtual void SetPosition(Vector2f pos)
    {
        entityData.SetPositionData(pos);
    }

    public virtual void SetPositionX(floatf x)
    {
        SetPosition(new Vector2f(x, GetPosition().y));
    }

    public virtual void SetPositionY(floatf y)
    {
        SetPosition(new Vector2f(GetPosition().x, y));
    }

    public virtual Vector2f GetPosition()
    {
        return entityData.GetPositionData();
    }

    /// <summary>
    /// For example, 30 frames gives 0.5 minus twice floatf.Precision, so a timer compared with
    /// &gt;= reaches it on the intended tick despite rounding.
    /// </summary>
    public floatf framesDuration60fps(int frames)
    {
        floatf oneFrame = (floatf)1 / 60;

        return (floatf)frames * oneFrame - floatf.Precision * 2; // shave off the precision value for clean timing
    }

    /// <summary>
    /// LEFT and RIGHT swap. For anything else, UP becomes DOWN and every other value, including
    /// DOWN, becomes UP.
    /// </summary>
    public static void FlipSide(ref Side side)
    {
        if (side == Side.RIGHT || side == Side.LEFT)
        {
            side = side == Side.RIGHT ? Side.LEFT : Side.RIGHT;
        }
        else
        {
            side = side == Side.UP ? Side.DOWN : Side.UP;
        }
    }

    public bool IsBall()
    {
        return entityType == EntityType.BALL;
    }

    public virtual void LoadedState()
    {
    }
}

/// <summary>
/// position is private and reached only through SetPositionData and GetPositionData. position,
/// prePosition and velocity are NonSerialized, so they travel only through Load and Pack.
/// </summary>
[System.Serializable]
public class EntityData
{
    [System.NonSerialized]
    private Vector2f position;

    [System.NonSerialized]
    public Vector2f prePosition;

    public Side heading;

    [System.NonSerialized]
    public Vector2f velocity;

    public bool preOnGround;
    public bool onGround;

    public bool onRightWallApprox;
    public bool onLeftWallApprox;

    public bool onRightWall;
    public bool onLeftWall;
    public bool onCeilingApprox;

    public bool active;

    /// <summary>
    /// A new entity faces right, stands at the origin with no contacts, and is active.
    /// </summary>
    public EntityData()
    {
        heading = Side.RIGHT;

        position = prePosition = velocity = Vector2f.zero;

        preOnGround = onGround = onRightWallApprox = onLeftWallApprox = onRightWall = onLeftWall = onCeilingApprox = false;

        active = true;
    }

    public void SetPositionData(Vector2f pos)
    {
        position = pos;
    }

    public Vector2f GetPositionData()
    {
        return position;
    }

    /// <summary>
    /// Copies every field from l, including the private position, which is reachable because l is
    /// the same class.
    /// </summary>
    public virtual void Load(EntityData l)
    {
        position = l.position;
        prePosition = l.prePosition;
        heading = l.heading;
        velocity = l.velocity;

        preOnGround = l.preOnGround;
        onGround = l.onGround;

        onRightWallApprox = l.onRightWallApprox;
        onLeftWallApprox = l.onLeftWallApprox;
        onRightWall = l.onRightWall;
        onLeftWall = l.onLeftWall;
        onCeilingApprox = l.onCeilingApprox;

        active = l.active;
    }

    /// <summary>
    /// The order of the Add calls defines the packed layout. position, onGround and active are
    /// always written; extensive adds velocity, prePosition, heading and the remaining contact
    /// flags. Subclasses write their own fields before calling this, so base fields come last.
    /// </summary>
    public virtual void Pack(SendableState p, bool extensive)
    {
        p.AddVector2f(position, "Entity.position");

        p.AddBool(onGround, "Entity.onGround");

        if (extensive)
        {
            p.AddVector2f(velocity, "Entity.velocity");
            p.AddVector2f(prePosition, "Entity.prePosition");
            p.AddInt((int)heading, "Entity.heading");

            p.AddBool(preOnGround, "Entity.preOnGround");

            p.AddBool(onRightWallApprox, "Entity.onRightWallApprox");
            p.AddBool(onLeftWallApprox, "Entity.onLeftWallApprox");
            p.AddBool(onRightWall, "Entity.onRightWall");
            p.AddBool(onLeftWall, "Entity.onLeftWall");
            p.AddBool(onCeilingApprox, "Entity.onCeilingApprox");
        }

        p.AddBool(active, "Entity.active");
    }
}

public class HitableEntity : CollidableEntity
{
    public HitableData hitableData;

    /// <summary>
    /// Defaults to the _SELECTION_MAX value, so IsBeachBall is false until a real type is assigned.
    /// </summary>
    public BallType ballType = BallType._SELECTION_MAX;

    [System.NonSerialized]
    public floatf maxFlySpeed;
    [System.NonSerialized]
    public floatf minFlySpeed;
    [System.NonSerialized]
    public floatf hitstunFactor;
    [System.NonSerialized]
    public float standardScale;

    /// <summary>
    /// Hook order matters: values, then boxes, then the player hitbox tool, then animations, then
    /// abilities, so each subclass hook can rely on the earlier ones. hitstunFactor starts at one.
    /// </summary>
    public override void Init(object data)
    {
        hitableData = data as HitableData;

        base.Init(hitableData);

        hitstunFactor = floatf.one;

        SetEntityValues();
        SetEntityBoxes();

        // The cast assumes any entity typed PLAYER here is a PlayerEntity.
        if (entityType == EntityType.PLAYER)
        {
            (this as PlayerEntity).InitHitboxTool();
        }

        SetEntityAnimations();
        SetEntityAbilities();
    }

    public virtual void SetEntityBoxes()
    {
    }

    public virtual void SetEntityAbilities()
    {
    }

    /// <summary>
    /// Restarts the timer at zero; RemainingHitstunTime is duration minus timer, so it starts at
    /// the full duration.
    /// </summary>
    public virtual void SetHitstunTimer(floatf duration)
    {
        hitableData.hitstunTimer = floatf.zero;
        hitableData.hitstunDuration = duration;
    }

    public virtual floatf RemainingHitstunTime()
    {
        return hitableData.hitstunDuration - hitableData.hitstunTimer;
    }

    public virtual void StartHitstun(floatf duration, HitstunState hitState=HitstunState.SWING_STUN)
    {
        SetHitstunTimer(duration);
        SetHitstunState(hitState);
    }

    public virtual void SetHitstunState(HitstunState hitstunState)
    {
        hitableData.hitstunState = hitstunState;
    }

    /// <summary>
    /// Runs each tick during hitstun: first it may re-aim flyDirection from the last hitter's
    /// current aim, then it advances the timer and ends the stun once timer &gt;= duration. A 0.2
    /// duration at 1/60 per tick ends after about 12 ticks.
    /// </summary>
    public virtual void UpdateHitstun()
    {
        PlayerEntity player = GetLastPlayerHitter();

        if (player != null)
        {
            HitstunState hitStunState = hitableData.hitstunState;

            // Re-aiming while the hitter is still hitting is blocked in wall, bunt-wall and
            // hit/kill-player stuns.
            if (player.IsHitting(this) && !InStunWithNoAimsAllowed())
            {
                // Bunt stun follows the hitter's aim only while aiming; grab-bunt and snipe stuns
                // always take the hit direction, without mirroring.
                if ((hitStunState == HitstunState.BUNT_STUN && player.IsAiming()) || hitStunState == HitstunState.GRAB_BUNT_STUN || hitStunState == HitstunState.SNIPE_STUN)
                {
                    hitableData.flyDirection = player.GetHitDirection(hitStunState);
                }
                else if (hitStunState == HitstunState.PITCH_STUN || hitStunState == HitstunState.HIT_BY_SOUNDBLAST_STUN)
                {
                    hitableData.flyDirection = player.GetHitDirection(hitStunState);
                    if (player.GetFlipHitAngle(hitStunState))
                    {
                        hitableData.flyDirection.x = -hitableData.flyDirection.x;
                    }
                }
                else if (player.IsAiming())
                {
                    if (hitStunState == HitstunState.PONG_STUN)
                    {
                        player.SetBallToPongAngle(this);
                    }
                    else if (hitStunState == HitstunState.SOUNDWAVE_START_STUN)
                    {
                        hitableData.flyDirection = player.GetHitDirection(hitStunState);
                        if (player.GetFlipHitAngle(hitStunState))
                        {
                            hitableData.flyDirection.x = -hitableData.flyDirection.x;
                        }
                    }
                    else if (!player.GetCurrentAbilityState().noAim && hitStunState != HitstunState.BUBBLE_POP_STUN)
                    {
                        hitableData.flyDirection = player.GetHitDirection(hitStunState);
                        if (player.GetFlipHitAngle(hitStunState))
                        {
                            hitableData.flyDirection.x = -hitableData.flyDirection.x;
                        }
                    }
                }
            }
            else
            {
                // When the hitter is no longer hitting, soundwave stuns still follow an active
                // aim, and an ELECTRO hitter steers a tracked entity during a special ability.
                if (player.IsAiming() && IsNowInSoundwaveStun())
                {
                    hitableData.flyDirection = player.GetHitDirection(hitStunState);
                }
                else if (player.character == Character.ELECTRO)
                {
                    if (player.IsTracked(this) && player.DoingAbility() && player.GetCurrentAbility().specialAbility)
                    {
                        hitableData.flyDirection = player.GetHitDirection(hitStunState);
                        if (player.GetFlipHitAngle(hitStunState))
                        {
                            hitableData.flyDirection.x = -hitableData.flyDirection.x;
                        }
                    }
                }
            }
        }
        
        // The timer advances even when there is no last hitter, so hitstun always ends.
        hitableData.hitstunTimer += World.FDELTA_TIME;

        if (hitableData.hitstunTimer >= hitableData.hitstunDuration)
        {
            // The HUD is told the stun ended before EndHitstun runs.
            ScreenGameHud.EndHitStun(this);
            EndHitstun();
        }
    }

    public virtual bool StageCollision()
    {
        // Entities without stage collision never touch blocks or bounds.
        if (!hitableData.hasStageCollision)
        {
            return false;
        }

        // Bounds are read once, before any block pushes, and are not refreshed.
        Boundsf b = GetStageCollisionBox().bounds;

        bool hitWall = false;

        if (GameSettings.current.gameMode != GameMode.VOLLEYBALL)
        {
            foreach (Boundsf block in world.stageBlockList)
            {
                 // Every block is checked with no early exit; any contact marks a wall hit.
                 if (StageBlocksCollision(block) != Side.NONE)
                {
                    hitWall = true;
                }
            }
        }

        // Each axis resolves at most one side per call. For example, with stageMax.x 10, extents.x
        // 0.5 and box max 10.3, position x becomes 9.5 and HitWall(RIGHT) fires.
        if (b.max.x > world.stageMax.x)
        {
            SetPositionX(world.stageMax.x - b.extents.x);
            HitWall(Side.RIGHT);

            hitWall = true;
        }
        else if (b.min.x < world.stageMin.x)
        {
            SetPositionX(world.stageMin.x + b.extents.x);
            HitWall(Side.LEFT);

            hitWall = true;
        }

        if (b.min.y < world.stageMin.y)
        {
            SetPositionY(world.stageMin.y + b.extents.y);
            HitWall(Side.DOWN);

            hitWall = true;
        }
        else if (b.max.y > world.stageMax.y)
        {
            SetPositionY(world.stageMax.y - b.extents.y);
            HitWall(Side.UP);

            hitWall = true;
        }

        return hitWall;
    }

    /// <summary>
    /// A side wall flips heading and horizontal velocity; any other side only negates vertical
    /// velocity. The effect's flag is true when flySpeed is below 100.
    /// </summary>
    public virtual void WallBounce(Side side)
    {
        if (side == Side.RIGHT || side == Side.LEFT)
        {
            FlipSide(ref hitableData.heading);
            hitableData.velocity.x *= -1;
        }
        else
        {
            hitableData.velocity.y *= -1;
        }

        EffectHandler.instance.CreateWallHitEffect(GetPosition(), hitableData.flySpeed < 100);
    }

    /// <summary>
    /// Checks the same three soundwave states as IsSoundwaveStun, but for the current state.
    /// </summary>
    public bool IsNowInSoundwaveStun()
    {
        return hitableData.hitstunState == HitstunState.SOUNDWAVE_STUN || hitableData.hitstunState == HitstunState.SOUNDWAVE_CEILING_STUN || hitableData.hitstunState == HitstunState.SOUNDWAVE_FLOOR_STUN;
    }

    public bool IsSoundwaveStun(HitstunState state)
    {
        return (state == HitstunState.SOUNDWAVE_STUN || state == HitstunState.SOUNDWAVE_CEILING_STUN || state == HitstunState.SOUNDWAVE_FLOOR_STUN);
    }


    public virtual void EndHitstun()
    {
        
    }

    public virtual void ActivateBoxes()
    {
    }

    public virtual void SetEntityValues()
    {
    }

    public virtual void HitByTeam(Team team)
    {

    }

    /// <summary>
    /// The result is clamped to [minFlySpeed, maxFlySpeed] and stored. For example, with min 5 and
    /// max 50, a request of 80 stores and returns 50.
    /// </summary>
    public virtual floatf SetFlySpeed(floatf speed, bool updateHud = true)
    {
        floatf minLimit = minFlySpeed;

        speed = floatf.Clamp(speed, minLimit, maxFlySpeed);

    hitableData.flySpeed = speed;

        if (updateHud)
            ScreenGameHud.UpdateSpeed(speed);

        return speed;
    }

    public virtual floatf GetFlySpeed(bool ignoreSpecialSpeed = false)
    {
    return hitableData.flySpeed;
    }

    /// <summary>
    /// Dividing by FPIXEL60_SIZE gives the pixel units that the SetFlySpeed helpers multiply by.
    /// </summary>
    public floatf GetPixelFlySpeed(bool ignoreSpecialSpeed = true)
    {
    return GetFlySpeed(ignoreSpecialSpeed) / World.FPIXEL60_SIZE;
    }

    /// <summary>
    /// Each hit adds (1 + charge) pixel units: charge 2 adds 3 * FPIXEL60_SIZE, still subject to
    /// the max clamp.
    /// </summary>
    public virtual floatf SetFlySpeedOnHit(int charge)
    {
        return SetFlySpeed(hitableData.flySpeed + (1 + charge) * World.FPIXEL60_SIZE);
    }

    public virtual floatf SetFlySpeedMultiplied(floatf multiplier)
    {
        return SetFlySpeed(hitableData.flySpeed * multiplier);
    }

    /// <summary>
    /// The Ultra, Turbo and Super helpers raise speed to at least 1000, 250 or 100 pixel units and
    /// never lower a faster speed; maxFlySpeed still caps the result.
    /// </summary>
    public virtual floatf SetFlySpeedUltraShot()
    {
        return SetFlySpeed(floatf.Max(hitableData.flySpeed, 1000 * World.FPIXEL60_SIZE));
    }

    public virtual floatf SetFlySpeedTurboShot()
    {
        return SetFlySpeed(floatf.Max(hitableData.flySpeed, 250 * World.FPIXEL60_SIZE));
    }

    public virtual floatf SetFlySpeedSuperShot()
    {
        return SetFlySpeed(floatf.Max(hitableData.flySpeed, 100 * World.FPIXEL60_SIZE));
    }

    /// <summary>
    /// A smash stretches the sprite to double width; any other hit stretches it to double height.
    /// </summary>
    public virtual void SetHitScale(bool smash)
    {
        if (smash)
        {
            SetScale(new Vector2(2f, 1f));
        }
        else
        {
            SetScale(new Vector2(1f, 2f));
        }
    }

    public override Color GetTrailColor()
    {
        return Assets.GetTeamTextColor(hitableData.team);
    }

    /// <summary>
    /// UpdateHitstun treats a null result as having no hitter.
    /// </summary>
    public PlayerEntity GetLastPlayerHitter()
    {
        return playerHandler.GetPlayerEntity(hitableData.lastHitterIndex);
    }

    public PlayerEntity GetLastPlayerVictim()
    {
        return playerHandler.GetPlayerEntity(hitableData.lastVictimIndex);
    }

    /// <summary>
    /// hp is normalized so 1 is full. AddHP caps it at 1 but sets no lower bound.
    /// </summary>
    public bool HasFullHP()
    {
        return hitableData.hp >= floatf.one;
    }

    public void FillHP()
    {
        hitableData.hp = floatf.one;
    }

    public void AddHP(floatf add)
    {
        hitableData.hp += add;

        if (hitableData.hp > floatf.one)
        {
            hitableData.hp = floatf.one;
        }
    }

    public bool InBuntTypeStun()
    {
        return InBuntTypeStun(hitableData.hitstunState);
    }

    public bool InBuntTypeStun(HitstunState thisState)
    {
        return (thisState == HitstunState.BUNT_STUN || thisState == HitstunState.GRAB_BUNT_STUN);
    }

    public bool InWallTypeStun()
    {
        return InWallTypeStun(hitableData.hitstunState);
    }

    /// <summary>
    /// IsHittingWall also counts both bubble wall states, which are absent here.
    /// </summary>
    public bool InWallTypeStun(HitstunState thisState) // basic type stun for wall bounce
    {
        return (thisState == HitstunState.WALL_STUN ||
            thisState == HitstunState.BUNT_WALL_STUN ||
            thisState == HitstunState.SHADOWBALL_WALL_STUN ||
            thisState == HitstunState.PONGWALL_STUN);
    }

    public bool IsHittingWall()
    {
        return (hitableData.hitstunState == HitstunState.BUNT_WALL_STUN 
            || hitableData.hitstunState == HitstunState.WALL_STUN 
            || hitableData.hitstunState == HitstunState.PONGWALL_STUN
            || hitableData.hitstunState == HitstunState.BUBBLE_OUT_WALL_STUN
            || hitableData.hitstunState == HitstunState.BUBBLE_WALL_STUN);
    }

    /// <summary>
    /// These states stop UpdateHitstun from re-aiming while the hitter is still hitting.
    /// </summary>
    public bool InStunWithNoAimsAllowed()
    {
        return (hitableData.hitstunState == HitstunState.BUNT_WALL_STUN
            || hitableData.hitstunState == HitstunState.WALL_STUN
            || InHitOrKillPlayerStun());
    }

    public Team GetTeam()
    {
        return hitableData.team;
    }

    /// <summary>
    /// These powerup helpers delegate directly to powerupHandler.
    /// </summary>
    protected bool NoMatchPowerup ()
    {
        return powerupHandler.PowerupIs(Powerup.NONE);
    }

    protected bool PowerupInMatch ()
    {
        return !powerupHandler.PowerupIs(Powerup.NONE);
    }

    protected bool MatchPowerupIsWarp ()
    {
        return powerupHandler.PowerupIsWarp();
    }

    protected bool MatchPowerupIsRandomAngle ()
    {
        return powerupHandler.PowerupIsRandomAngle();
    }

    protected bool MatchPowerupIsBomb ()
    {
        return powerupHandler.PowerupIsBomb();
    }

    protected bool MatchPowerupIs (Powerup p, PowerupPhase phase = PowerupPhase.ANY)
    {
        return powerupHandler.PowerupIs(p, phase);
    }

    public bool IsBeachBall()
    {
        return ballType == BallType.BEACH;
    }

    public bool InHitOrKillPlayerStun()
    {
        return (hitableData.hitstunState == HitstunState.HIT_PLAYER_STUN || hitableData.hitstunState == HitstunState.KILL_PLAYER_STUN);
    }
}

[System.Serializable]
public class HitableData : AnimatableData // things that can be hit
{
    public bool canBeHitByPlayer;
    public bool canBeHitByBall;
    public bool canBeHitByItem;

    public bool canHitPlayer;

    public bool hasStageCollision;

    [System.NonSerialized]
    public floatf hp; // health points, normalized

    [System.NonSerialized]
    public floatf hitstunDuration;

    public int lastHitterIndex;
    public int lastVictimIndex;

    public HitstunState hitstunState;

    [System.NonSerialized]
    public floatf hitstunTimer;

    [System.NonSerialized]
    public Vector2f preHitstunVelocity;

    [System.NonSerialized]
    public Vector2f flyDirection;
    [System.NonSerialized]
    public floatf flySpeed;

    public bool fromShortendHitstun; //for ball hit frames
    public bool isDirect;

    public Team team;

    /// <summary>
    /// Starts with no hitter or victim, no stun, zero hp and speed, no team, and every hit and
    /// collision permission off.
    /// </summary>
    public HitableData(int maxVisuals) : base(maxVisuals)
    {
        lastHitterIndex = lastVictimIndex = World.NO_PLAYER_INDEX;
        hitstunState = HitstunState.NONE;

        hitstunTimer = flySpeed = hitstunDuration = hp = floatf.zero;

        preHitstunVelocity = Vector2f.zero;

        flyDirection = new Vector2f(0, 0);

        team = Team.NONE;

        isDirect = fromShortendHitstun = false;
        canBeHitByPlayer = canBeHitByBall = canBeHitByItem = canHitPlayer = hasStageCollision = false;
    }

    /// <summary>
    /// load must be a HitableData, or the cast throws. Hitable fields are copied first, then
    /// base.Load copies animatable and entity fields.
    /// </summary>
    public override void Load(EntityData load)
    {
        HitableData l = (HitableData)load;

        canBeHitByPlayer = l.canBeHitByPlayer;
        canBeHitByBall = l.canBeHitByBall;
        canBeHitByItem = l.canBeHitByItem;
        canHitPlayer = l.canHitPlayer;
        hasStageCollision = l.hasStageCollision;

        hp = l.hp;
        hitstunDuration = l.hitstunDuration;
        lastHitterIndex = l.lastHitterIndex;
        lastVictimIndex = l.lastVictimIndex;

        hitstunState = l.hitstunState;
        hitstunTimer = l.hitstunTimer;
        preHitstunVelocity = l.preHitstunVelocity;

        flyDirection = l.flyDirection;
        flySpeed = l.flySpeed;

        fromShortendHitstun = l.fromShortendHitstun;
        isDirect = l.isDirect;

        team = l.team;

        base.Load(l);
    }

    /// <summary>
    /// hp, hitstun duration, hitter and victim indices and stun state are always written; extensive
    /// adds the timer, permissions and flight data. team follows, and base fields come after all of
    /// these.
    /// </summary>
    public override void Pack(SendableState p, bool extensive)
    {
        p.AddFloatf(hp, "Hitable.hp");
        p.AddFloatf(hitstunDuration, "Hitable.hitstunDuration");

        p.AddInt(lastHitterIndex, "Hitable.lastHitterIndex");
        p.AddInt(lastVictimIndex, "Hitable.lastVictimIndex");
        p.AddInt((int)hitstunState, "Hitable.hitstunState");

        if (extensive)
        {
            p.AddFloatf(hitstunTimer, "Hitable.hitstunTimer");

            p.AddBool(canBeHitByPlayer, "Hitable.canBeHitByPlayer");
            p.AddBool(canBeHitByBall, "Hitable.canBeHitByBall");
            p.AddBool(canBeHitByItem, "Hitable.canBeHitByItem");
            p.AddBool(canHitPlayer, "Hitable.canHitPlayer");
            p.AddBool(hasStageCollision, "Entity.hasStageCollision");

            p.AddVector2f(preHitstunVelocity, "Attacking.preHitstunVelocity");

            p.AddVector2f(flyDirection, "Hitable.flyDirection");
            p.AddFloatf(flySpeed, "Hitable.flySpeed");

            p.AddBool(fromShortendHitstun, "Hitable.fromShortendHitstun");
            p.AddBool(isDirect, "Hitable.isDirect");
        }

        p.AddInt((int)team, "Hitable.team");

        base.Pack(p, extensive);
    }
}
