/*
 * Runs a breakable, throwable item that players can swing at and that can strike players back, and
 * defines ItemData, the item's changing state. Init stores the ItemData, and SetEntityValues sets
 * the tuning values and then resets that state from them. Each tick, UpdateState either advances
 * hitstun or applies friction, gravity and spin. CheckSweep then resolves player hits in both
 * directions before falling back to stage and item collision, which lead to HitWall or HitItem.
 * Damage lowers hp according to the canBeDamagedBy filter, and Break removes the item.
 * ItemData.Load copies its own fields before calling base, and Pack writes them before calling
 * base.
 */
using System;
using UnityEngine;

public class ItemEntity : HitableEntity
{
    /// <summary>
    /// All per-item changing state lives here, while the fields below are tuning values that are
    /// only read once set.
    /// </summary>
    public ItemData itemData;

    /// <summary>
    /// Both boxes are created in SetEntityBoxes, so they are null before that call; hurtbox is what
    /// players hit and hitbox is what hits players.
    /// </summary>
    [NonSerialized] public Box hurtbox;
    [NonSerialized] public Box hitbox;
    protected Material mainMaterial;
    protected Material getHitMat;

    /// <summary>
    /// ResetChangingDataValues and a player hit in CheckSweep write canHitPlayersInGeneral back
    /// into itemData.canHitPlayer; canHitWhileNeutral lets an item whose team is Team.NONE still
    /// hit players.
    /// </summary>
    protected bool canHitPlayersInGeneral = true,
        canHitWhileNeutral;

    public bool canCollideWithOtherItems = true;
    public ItemType itemType;
    public int fullHp, minSpeedForRotation;

    /// <summary>
    /// HitWall compares velocity magnitude against speedForBounceVertical and
    /// speedForBounceHorizontal, and HitItem compares it only against speedForBounceHorizontal.
    /// </summary>
    public floatf duration, deacc, airDeacc, gravity, buntUpSpeed, speedForBounceVertical, speedForBounceHorizontal, bouncyness, bouncynessAgainstItem, hitstunDuration, canHitPlayerSpeed;

    public bool blocksPlayers, blocksBalls, isCorpse, rotateByHit, noGravityIfHit;
    /// <summary>
    /// This is the filter Damage checks, so with the default BOUNCE value, player hits deal no
    /// damage.
    /// </summary>
    public ITEM_DAMAGE_TYPE canBeDamagedBy;
    public Layer layer = Layer.INFRONT_GAMEPLAY;

    /// <summary>
    /// EVERYTHING accepts every damage type and NOTHING rejects every type; PLAYER_HIT and BOUNCE
    /// each match only themselves.
    /// </summary>
    public enum ITEM_DAMAGE_TYPE
    {
        PLAYER_HIT,
        BOUNCE,
        EVERYTHING,
        NOTHING
    }

    #region Basics

    public override void Init(object data)
    {
        // If data is not an ItemData, the as-cast leaves itemData null.
        itemData = data as ItemData;
        base.Init(itemData);

        entityName = "Item";
    }

    #endregion

    #region Entity Values

    public override void SetEntityVisuals()
    {
        entityLayer = Layer.GAMEPLAY;

        SetVisualModel("main", ModelValues.GameModel("barrel", new string[] {"barrelMat"}), true, false);
        getHitMat = (Material) Resources.Load("Materials/Items/getHitMat");
        mainMaterial = GetVisual("main").GetMainMaterial();
        standardScale = 0.85f;
        SetScale(standardScale, "main");
        GetVisual("main").flipMode = FlipMode.NOT_AUTO;
    }

    /// <summary>
    /// ResetChangingDataValues must run last because it reads fullHp and minFlySpeed, which are set
    /// above; it also replaces the canHitPlayer value set just before it with
    /// canHitPlayersInGeneral.
    /// </summary>
    public override void SetEntityValues()
    {
        itemType = ItemType.COMMON;
        entityType = EntityType.ITEM;

        maxFlySpeed = (floatf) 45 * World.FPIXEL60_SIZE;
        minFlySpeed = (floatf) 28 * World.FPIXEL60_SIZE;

        deacc = 20;
        airDeacc = 3;
        maxGravity = 1200 * World.FPIXEL_SIZE;
        buntUpSpeed = 20;
        speedForBounceVertical = 13;
        speedForBounceHorizontal = 13;
        bouncynessAgainstItem = (floatf) 0.5m;
        bouncyness = (floatf) 0.75m;
        canHitPlayerSpeed = (floatf) 5;
        gravity = 30;
        canBeDamagedBy = ITEM_DAMAGE_TYPE.BOUNCE;
        duration = -1;
        hitstunDuration = (floatf) 0.1m;
        fullHp = 7;
        minSpeedForRotation = 9;
        rotateByHit = true;

        itemData.hasStageCollision = true;
        itemData.canBeHitByPlayer = true;
        itemData.canHitPlayer = true;

        ResetChangingDataValues();
    }

    /// <summary>
    /// Puts the item back into its freshly spawned state; team becomes Team.NONE, so CanHitPlayer
    /// refuses hits until HitByTeam runs, unless canHitWhileNeutral is set.
    /// </summary>
    public void ResetChangingDataValues()
    {
        itemData.hp = fullHp;
        itemData.onGround = false;
        itemData.flySpeed = minFlySpeed;
        itemData.velocity = Vector2f.zero;
        itemData.timer = 0;
        itemData.stateTimer = 0;
        itemData.damageBlinkTimer = 0;
        itemData.hitstunTimer = 0;
        itemData.hitstunDuration = 0;
        itemData.hitstunState = HitstunState.NONE;
        itemData.flyDirection = Vector2f.up;
        itemData.intangible = false;
        itemData.rotation = 0;
        itemData.rotateSpeed = 0;
        itemData.wasHit = false;
        itemData.attached = false;
        itemData.team = Team.NONE;
        itemData.canHitPlayer = canHitPlayersInGeneral;
        itemData.canBeHitByPlayer = true;
        itemData.state = 0;
    }

    public virtual void Spawn()
    {
        GetVisual("main").SetVisualOffset(mainVisualOffset);
    }

    #endregion

    #region Entity Boxes

    public override void SetEntityBoxes()
    {
        // The two boxes have the same size; the hitbox starts inactive, and UpdateState switches
        // it on only while speed is above canHitPlayerSpeed.
        hurtbox = AddBox(new Box(itemData.GetPositionData(), Vector2f.zero, new Vector2f(60, 95) * World.FPIXEL_SIZE,
            BoxType.HURTBOX, itemData.canBeHitByPlayer));
        hitbox = AddBox(new Box(itemData.GetPositionData(), Vector2f.zero, new Vector2f(60, 95) * World.FPIXEL_SIZE,
            BoxType.HITBOX, false));
    }

    #endregion

    #region World Magic

    /// <summary>
    /// While in hitstun, this only counts the blink timer down and advances hitstun, so the timer,
    /// movement and the out-of-bounds check all pause.
    /// </summary>
    public override void UpdateState()
    {
        if (itemData.damageBlinkTimer > 0)
        {
            itemData.damageBlinkTimer -= World.FDELTA_TIME;
        }

        if (itemData.hitstunState != HitstunState.NONE)
        {
            UpdateHitstun();
            return;
        }

        itemData.timer += World.FDELTA_TIME;

        if (!itemData.attached)
        {
            Movement();

            // Spin starts only after a hit and above minSpeedForRotation; for example, magnitude
            // 10 gives rotateSpeed 800, and it keeps that value until a slow landing in HitWall or
            // HitItem clears it.
            if (itemData.velocity.magnitude > minSpeedForRotation)
            {
                if (rotateByHit && itemData.wasHit)
                {
                    itemData.rotateSpeed = itemData.velocity.magnitude * 80;
                }
            }

            if (hitbox != null)
            {
                hitbox.active = itemData.velocity.magnitude > canHitPlayerSpeed;
            }

            itemData.rotation -= itemData.rotateSpeed * World.FDELTA_TIME;
            SetParentRotation((float) itemData.rotation);
        }
        else
        {
            // An attached item follows the player stored in lastVictimIndex instead of moving
            // itself.
            SetPosition(PlayerHandler.instance.GetPlayerEntity(itemData.lastVictimIndex).GetPosition());
        }

        // The item is removed once its distance from the origin is more than twice the stage
        // width; for example, with stageSize.x 20, that happens beyond 40.
        if (GetPosition().magnitude > World.instance.stageSize.x * 2)
        {
            ItemHandler.instance.Deactivate(this);
        }
    }

    /// <summary>
    /// When noGravityIfHit is set, gravity stops after the first hit; the clamp to -maxGravity
    /// applies on the tick that velocity crosses the limit from above.
    /// </summary>
    public virtual void Gravity()
    {
        if (!(noGravityIfHit && itemData.wasHit))
        {
            floatf vel = itemData.velocity.y;
            itemData.velocity.y -= gravity * World.FDELTA_TIME;
            if (vel > -maxGravity && itemData.velocity.y < -maxGravity)
            {
                itemData.velocity.y = -maxGravity;
            }
        }
    }

    /// <summary>
    /// Friction pulls horizontal velocity toward zero without changing its sign; for example, x =
    /// 0.1 with a step of 0.3 gives -0.2, which is clamped to 0. A corpse that has been hit skips
    /// friction and only falls.
    /// </summary>
    public virtual void Movement()
    {
        if (!(isCorpse && itemData.wasHit))
        {
            floatf deaccVal = !itemData.onGround ? airDeacc : deacc;

            if (itemData.velocity.x > 0)
            {
                itemData.velocity.x -= deaccVal * World.FDELTA_TIME;
                if (itemData.velocity.x < 0)
                {
                    itemData.velocity.x = 0;
                }
            }
            else if (itemData.velocity.x < 0)
            {
                itemData.velocity.x += deaccVal * World.FDELTA_TIME;
                if (itemData.velocity.x > 0)
                {
                    itemData.velocity.x = 0;
                }
            }
        }

        Gravity();
    }

    /// <summary>
    /// A player interaction returns true before stage collision runs. Inside the delegate, handled
    /// only blocks later players, so one player can both be hit by the item and hit it on the same
    /// tick.
    /// </summary>
    public override bool CheckSweep()
    {
        if (!itemData.active || itemData.intangible)
        {
            return false;
        }

        // Moving upward clears onGround so that ground friction and landing dust use the right
        // state; a downward HitWall sets it again.
        if (itemData.velocity.y > 0)
        {
            itemData.onGround = false;
        }

        bool handled = false;
        Player.ForAllInMatch(delegate(PlayerEntity player)
        {
            if (!handled)
            {
                if (CanHitPlayer(player))
                {
                    string box = player.CheckHurtboxes(hitbox);
                    if (box != PlayerBox.NONE)
                    {
                        HitPlayer(player);
                        handled = true;
                    }
                }

                // Players for whom EntityTracked(entityID) is true are skipped; the PHANTOM
                // powerup uses the check that works even without an intersection.
                if (CanGetHitByPlayer(player) && !player.EntityTracked(entityID))
                {
                    string box = PlayerBox.NONE;

                    if (player.MyPowerupIs(Powerup.PHANTOM))
                    {
                        box = player.CheckHitboxesEvenWithoutIntersection(hurtbox, false, false);
                    }
                    else
                    {
                        box = player.CheckHitboxes(hurtbox);
                    }

                    if (box != PlayerBox.NONE)
                    {
                        if (player.hitboxes[box].grabs)
                        {
                            player.HandleHitboxGrab(box, this);
                        }
                        else
                        {
                            player.HandleHitboxHit(box, this);
                        }

                        itemData.wasHit = true;

                        // Knocking an item off its carrier gives that player a 0.5 recoveryTimer
                        // and frees the item.
                        if (itemData.attached)
                        {
                            PlayerEntity carrier = PlayerHandler.instance.GetPlayerEntity(itemData.lastVictimIndex);
                            carrier.playerData.recoveryTimer = (floatf) 0.5m;
                            Detach();
                        }

                        itemData.canHitPlayer = canHitPlayersInGeneral;
                        handled = true;
                    }
                }
            }
        });

        if (handled)
        {
            return true;
        }

        if (StageCollision())
        {
            return true;
        }

        return false;
    }

    public void Detach()
    {
        itemData.attached = false;
        itemData.canHitPlayer = true;
        GetVisual("main").SetVisualOffset(mainVisualOffset);
    }

    /// <summary>
    /// Corpses can be hit even when the player's current ability state cannot hit items.
    /// </summary>
    public virtual bool CanGetHitByPlayer(PlayerEntity player)
    {
        return (player.GetCurrentAbilityState().canHitItems || isCorpse) && itemData.canBeHitByPlayer;
    }

    /// <summary>
    /// A player on the item's own team is never hit; a neutral item hits only when
    /// canHitWhileNeutral is set.
    /// </summary>
    public virtual bool CanHitPlayer(PlayerEntity player)
    {
        return itemData.canHitPlayer && player.playerData.canBeHitByItem && !player.IsRecovering() &&
               itemData.team != player.playerData.team && (itemData.team != Team.NONE || canHitWhileNeutral);
    }

    public override void HitByTeam(Team team)
    {
        itemData.team = team;
    }

    /// <summary>
    /// The victim is sent toward the side opposite the flight, and flyDirection.x of 0 counts as
    /// LEFT. HIT_PLAYER_STUN ends in EndHitstun by restoring the earlier velocity and setting
    /// intangible, which this class clears only in ResetChangingDataValues and Load.
    /// </summary>
    public virtual void HitPlayer(PlayerEntity player)
    {
        GameCamera.instance.StartShake(framesDuration60fps(10), (floatf) 0.4m, itemData.flyDirection);

        Side side = Side.LEFT;
        if (itemData.flyDirection.x < 0)
        {
            side = Side.RIGHT;
        }

        hitableData.lastVictimIndex = player.playerIndex;
        player.GetHitByItem(GetFlySpeed(), side, this);

        StartHitstun(player.getHitDuration, HitstunState.HIT_PLAYER_STUN);
    }

    #endregion

    #region Collision

    /// <summary>
    /// Only items that are active, not attached and have stage collision enabled are checked, and
    /// only when this item's own canCollideWithOtherItems is set.
    /// </summary>
    public override bool StageCollision()
    {
        if (itemData.attached)
        {
            return false;
        }

        bool collided = base.StageCollision();

        //Item Collision
        for (int i = 0; i < ItemHandler.MAX_ITEMS; i++)
        {
            ItemEntity otherItem = ItemHandler.instance.items[i];
            if (otherItem.itemData.active &&
                !otherItem.itemData.attached &&
                otherItem.itemData.hasStageCollision &&
                canCollideWithOtherItems &&
                ItemCollision(otherItem))
            {
                collided = true;
            }
        }

        return collided;
    }

    /// <summary>
    /// Both velocities are captured before either changes; for example, own (10,0), other (-4,0)
    /// and a factor of 0.5 give own (8,0) and other (1,0).
    /// </summary>
    public virtual void DoItemBounce(ItemEntity otherItem)
    {
        Vector2f ownVel = itemData.velocity;
        Vector2f otherVel = otherItem.itemData.velocity;

        itemData.velocity += otherVel * bouncynessAgainstItem;
        otherItem.itemData.velocity += ownVel * bouncynessAgainstItem;
    }

    /// <summary>
    /// A fast enough impact bounces, scaling velocity by bouncyness and dealing 1 BOUNCE damage;
    /// for example, speed 20 against the threshold 13 becomes 15. A slower impact zeroes the axis
    /// of contact.
    /// </summary>
    public override void HitWall(Side side)
    {
        hitableData.fromShortendHitstun = false;

        floatf velocity = itemData.velocity.magnitude;

        if ((side == Side.RIGHT || side == Side.LEFT) && velocity > speedForBounceHorizontal)
        {
            //bounce on wall
            itemData.velocity *= bouncyness;
            Damage(1, ITEM_DAMAGE_TYPE.BOUNCE);
            WallBounce(side);
            return;
        }

        if ((side == Side.UP || side == Side.DOWN) && velocity > speedForBounceVertical)
        {
            //bounce on wall
            itemData.velocity *= bouncyness;
            Damage(1, ITEM_DAMAGE_TYPE.BOUNCE);
            WallBounce(side);
            return;
        }

        switch (side)
        {
            case Side.RIGHT:
            case Side.LEFT:
                itemData.velocity.x = 0;
                break;
            case Side.UP:
                itemData.velocity.y = 0;
                break;
            case Side.DOWN:
                itemData.velocity.y = 0;
                // Dust appears only on the tick the item lands, when it was not on the ground the
                // tick before.
                if (!itemData.preOnGround)
                {
                    EffectHandler.instance.CreateLandDustEffect(new Vector2f(hurtbox.bounds.center.x,
                        hurtbox.bounds.min.y + World.FPIXEL_SIZE * 8));
                }

                itemData.onGround = true;

                // Spin is cleared once the item lands slowly, ending the rotation that started in
                // UpdateState.
                if (floatf.Abs(itemData.velocity.x) <= speedForBounceHorizontal)
                {
                    itemData.rotation = 0;
                    itemData.rotateSpeed = 0;
                }

                break;
        }
    }

    /// <summary>
    /// The item and the other item each take half of the other's velocity on the axis of contact.
    /// The bounce test then uses the earlier magnitude against speedForBounceHorizontal on every
    /// side, with a fixed factor of 0.75; for example, own (20,0) hitting a still item sideways
    /// becomes (15,0), and the other item gains (10,0).
    /// </summary>
    public virtual void HitItem(Side side, ItemEntity otherItem)
    {
        hitableData.fromShortendHitstun = false;

        floatf velocity = itemData.velocity.magnitude;
        Vector2f ownVel = itemData.velocity;
        Vector2f otherVel = otherItem.itemData.velocity;

        if (side == Side.RIGHT || side == Side.LEFT)
        {
            itemData.velocity.x += otherVel.x * (floatf) 0.5m;
            otherItem.itemData.velocity.x += ownVel.x * (floatf) 0.5m;
        }
        else if (side == Side.UP || side == Side.DOWN)
        {
            itemData.velocity.y += otherVel.y * (floatf) 0.5m;
            otherItem.itemData.velocity.y += ownVel.y * (floatf) 0.5m;
        }

        if (velocity > speedForBounceHorizontal)
        {
            //bounce on wall
            itemData.velocity *= (floatf) 0.75m;
            Damage(1, ITEM_DAMAGE_TYPE.BOUNCE);
            WallBounce(side);
            return;
        }

        switch (side)
        {
            case Side.RIGHT:
            case Side.LEFT:
                itemData.velocity.x = 0;
                break;
            case Side.UP:
                itemData.velocity.y = 0;
                break;
            case Side.DOWN:
                itemData.velocity.y = 0;
                if (!itemData.preOnGround)
                {
                    EffectHandler.instance.CreateLandDustEffect(new Vector2f(hurtbox.bounds.center.x,
                        hurtbox.bounds.min.y + World.FPIXEL_SIZE * 8));
                }

                itemData.onGround = true;

                if (floatf.Abs(itemData.velocity.x) <= speedForBounceHorizontal)
                {
                    itemData.rotation = 0;
                    itemData.rotateSpeed = 0;
                }

                break;
        }
    }

    #endregion

    #region Item Interactions

    /// <summary>
    /// Plays the wall-hit effect at the item's position, then deactivates it.
    /// </summary>
    public virtual void Break()
    {
        EffectHandler.instance.CreateWallHitEffect(GetPosition(), false);
        ItemHandler.instance.Deactivate(this);
    }

    /// <summary>
    /// With the defaults (BOUNCE filter, fullHp 7), the seventh fast bounce breaks the item, and
    /// each accepted hit starts a 0.1 blink.
    /// </summary>
    public void Damage(floatf amount, ITEM_DAMAGE_TYPE type = ITEM_DAMAGE_TYPE.PLAYER_HIT)
    {
        //check if its super tough
        if (canBeDamagedBy == ITEM_DAMAGE_TYPE.NOTHING)
        {
            return;
        }

        //check if its listening to this damage
        if (type != canBeDamagedBy && canBeDamagedBy != ITEM_DAMAGE_TYPE.EVERYTHING)
        {
            return;
        }

        itemData.damageBlinkTimer = (floatf) 0.1m;

        itemData.hp -= amount;
        if (itemData.hp <= 0)
        {
            Break();
        }
    }

    #endregion

    #region Hitable Entity...

    /// <summary>
    /// The item freezes for the duration and keeps its earlier velocity so HIT_PLAYER_STUN can
    /// restore it; players cannot hit it again until EndHitstun.
    /// </summary>
    public override void StartHitstun(floatf duration, HitstunState hitState = HitstunState.SWING_STUN)
    {
        itemData.hitstunTimer = 0;
        itemData.hitstunDuration = duration;
        itemData.preHitstunVelocity = itemData.velocity;
        itemData.velocity = Vector2f.zero;
        itemData.hitstunState = hitState;
        itemData.canBeHitByPlayer = false;
        SetParentRotation(0);

        if (InBuntTypeStun())
        {
            itemData.flyDirection = Vector2f.up;
        }
    }

    /// <summary>
    /// For a non-corpse with flat flyDirection, a slight upward lift is added; for example, (1,0)
    /// becomes (1,0.35), which normalizes to about (0.944,0.330). A bunt-type stun then replaces
    /// the velocity with an upward launch.
    /// </summary>
    public override void EndHitstun()
    {
        itemData.canBeHitByPlayer = true;
        if (hitableData.hitstunState == HitstunState.HIT_PLAYER_STUN)
        {
            itemData.velocity = itemData.preHitstunVelocity;
            itemData.intangible = true;
        }
        else
        {
            if (!isCorpse && itemData.flyDirection.y == 0)
            {
                itemData.flyDirection.y = (floatf) 0.35m;
                itemData.flyDirection = itemData.flyDirection.normalized;
            }

            itemData.velocity = itemData.flyDirection * itemData.flySpeed;
        }

        if (InBuntTypeStun())
        {
            itemData.velocity = itemData.flyDirection * buntUpSpeed * World.FPIXEL60_SIZE;
        }

        itemData.hitstunState = HitstunState.NONE;
    }

    #endregion

    #region Hit Scale

    /// <summary>
    /// The charge is ignored; each hit deals 1 PLAYER_HIT damage and gives the minimum fly speed.
    /// </summary>
    public override floatf SetFlySpeedOnHit(int charge)
    {
        Damage(1, ITEM_DAMAGE_TYPE.PLAYER_HIT);
        return SetFlySpeed(minFlySpeed);
    }

    /// <summary>
    /// The multiplier is ignored; this deals 2 PLAYER_HIT damage and gives the maximum fly speed.
    /// </summary>
    public override floatf SetFlySpeedMultiplied(floatf multiplier)
    {
        Damage(2, ITEM_DAMAGE_TYPE.PLAYER_HIT);
        return SetFlySpeed(maxFlySpeed);
    }

    /// <summary>
    /// updateHud is ignored; for example, a request for 100 with bounds 28 and 45 (before scaling)
    /// stores 45.
    /// </summary>
    public override floatf SetFlySpeed(floatf speed, bool updateHud = true)
    {
        floatf minSpeed = minFlySpeed;
        speed = floatf.Clamp(speed, minSpeed, maxFlySpeed);
        hitableData.flySpeed = speed;
        return speed;
    }

    /// <summary>
    /// The hurtbox also acts as the stage collision box.
    /// </summary>
    public override Box GetStageCollisionBox()
    {
        return hurtbox;
    }

    /// <summary>
    /// This is intentionally empty, so items do not change size when hit.
    /// </summary>
    public override void SetHitScale(bool smash)
    {
    }

    #endregion

    #region Hitbox Drawing

    /// <summary>
    /// This draws only for the gameplay camera and only while the item is active and can be hit.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (Camera.current != GameCamera.gameplayCam) return;
        if (itemData.active && itemData.canBeHitByPlayer)
        {
            Gizmos.color = Color.blue;
            Gizmos.DrawWireCube((Vector2) hurtbox.bounds.center, (Vector2) hurtbox.bounds.size);
        }
    }

    #endregion
}

/// <summary>
/// This holds the state that changes per item and adds it to the base state for copying and
/// sending.
/// </summary>
[Serializable]
public class ItemData : HitableData
{
    public floatf timer, stateTimer, damageBlinkTimer, rotation, rotateSpeed;
    public bool wasHit, intangible, attached;
    public int state;

    public ItemData(int maxVisuals = 1) : base(maxVisuals)
    {
        timer = stateTimer = damageBlinkTimer = rotation = rotateSpeed = 0;
        wasHit = intangible = attached = false;
        state = 0;
    }

    public override void Load(EntityData load)
    {
        // The cast throws if load is not an ItemData; the base fields are copied after the fields
        // here.
        ItemData itemLoad = (ItemData) load;

        timer = itemLoad.timer;
        stateTimer = itemLoad.stateTimer;
        damageBlinkTimer = itemLoad.damageBlinkTimer;
        rotation = itemLoad.rotation;
        rotateSpeed = itemLoad.rotateSpeed;
        wasHit = itemLoad.wasHit;
        state = itemLoad.state;
        attached = itemLoad.attached;
        intangible = itemLoad.intangible;

        base.Load(load);
    }

    /// <summary>
    /// The timer, rotation and state are always written; the other six fields are added only when
    /// extensive is true, and then the base fields follow.
    /// </summary>
    public override void Pack(global::SendableState p, bool extensive)
    {
        p.AddFloatf(timer, "ItemEntity.timer");
        p.AddFloatf(rotation, "ItemEntity.rotation");
        p.AddInt(state, "ItemEntity.state");

        if (extensive)
        {
            p.AddFloatf(stateTimer, "ItemEntity.stateTimer");
            p.AddFloatf(damageBlinkTimer, "ItemEntity.damageBlinkTimer");
            p.AddFloatf(rotateSpeed, "ItemEntity.rotateSpeed");
            p.AddBool(wasHit, "ItemEntity.wasHit");
            p.AddBool(intangible, "ItemEntity.intangible");
            p.AddBool(attached, "ItemEntity.attached");
        }

        base.Pack(p, extensive);
    }
}
