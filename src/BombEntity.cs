/*
 * Runs a bomb item that waits after landing, transforms, walks between the stage edges and
 * explodes on a timer or when it walks into a player. UpdateState is the per-tick driver: it
 * advances the state machine in BombState, then checks the lifetime timer against three
 * thresholds: blinking, the explosion window and deactivation. Every state change goes through
 * SetBombState, which resets the state timer and picks the animation. A hit while not walking
 * mounts the bomb on the player, and LateUpdate then keeps the visual at that player's head until
 * the timer runs out.
 */
using l;
using UnityEngine;
public class BombEntity : ItemEntity {
    public enum BombState {
        WAIT,
        TRANSFORM,
        WALK,
        TURN,
        MOUNT,
        KNOCKBACK
    }
    private Box explosionBox;
    /// <summary>
    /// The decimal constructor takes (lo, mid, hi, negative, scale), so this is 0.2; it is both the
    /// length of the explosion window and part of duration.
    /// </summary>
    private floatf explosionDuration = new decimal(2,0,0,false,1);
    private floatf acc = 50;
    private floatf speed = 2;
    private floatf waitDuration = 3;
    private floatf blinkingPhase;
    public BombEntity() {
    }
    public override void Init(object data) {
        base.Init(data);
        entityName = "Bomb";
        canHitWhileNeutral = true;
    }
    public override void SetEntityValues() {
        itemType = ItemType.BOMB;
        maxFlySpeed = new decimal(450,0,0,false,1) * World.FPIXEL60_SIZE;
        minFlySpeed = new decimal(280,0,0,false,1) * World.FPIXEL60_SIZE;
        deacc = 3;
        airDeacc = new decimal(25,0,0,false,1);
        maxGravity = new decimal(12000,0,0,false,1) * World.FPIXEL_SIZE;

        buntUpSpeed = new decimal(20);

        speedForBounceVertical = 4;
        speedForBounceHorizontal = 4;
        bouncynessAgainstItem = new decimal(4,0,0,false,1);
        bouncyness = new decimal(4,0,0,false,1);

        canHitPlayerSpeed = 5;

        gravity = 30;

        canBeDamagedBy = ITEM_DAMAGE_TYPE.NOTHING;

        // With explosionDuration at 0.2 the lifetime is 11.2, and the explosion window starts at
        // 11.0.
        duration = 11 + explosionDuration;
        hitstunDuration = new decimal(1,0,0,false,1);

        fullHp = 7;
        minSpeedForRotation = 1;
        rotateByHit = false;
        itemData.hasStageCollision = true;
        itemData.canBeHitByPlayer = true;
        itemData.canHitPlayer = true;
        canCollideWithOtherItems = false;

        // 11.2 - (3 + 0.2) = 8, so the bomb blinks for the 3 time units before the explosion
        // window opens.
        blinkingPhase = duration - (3 + explosionDuration);
        ResetChangingDataValues();
    }
    public override void SetEntityVisuals() {
        entityLayer = Layer.GAMEPLAY;
        SetVisualModel("main", ModelValues.GameModel("Bomb", new string[]{"BombMat"}), true);
        getHitMat = (Material)Resources.Load("Materials/Items/getHitMat");
        mainMaterial = GetVisual("main").GetMainMaterial(0);
        standardScale = 0.7f;
        SetScale(standardScale, "main");
        GetVisual("main").flipMode = FlipMode.ROTATE;
    }
    public override void SetEntityAnimations() {
        AddClipsToAnimInfo();
    }
    public override void Spawn() {
        GetVisual("main").SetVisualOffset(mainVisualOffset);
        SetBombState(BombState.WAIT);
    }
    public void LateUpdate() {
        // The visual offset is relative to the bomb's own position, so subtracting GetPosition
        // leaves the model drawn 20 pixels against the head's right direction. Rotation is zeroed
        // every frame while mounted.
        if (itemData.attached) {
            PlayerEntity player = PlayerHandler.instance.GetPlayerEntity(itemData.lastVictimIndex);
            Transform headTf = player.headTf;
            Vector3 headOffsetPos = headTf.position + (headTf.right * World.PIXEL_SIZE * -20) - (Vector3)GetPosition();
            GetVisual("main").SetVisualOffset(headOffsetPos);
            SetParentRotation(0f, "main");
            return;
        }
    }
    public override void SetEntityBoxes() {
        hurtbox = AddBox(new Box(itemData.GetPositionData(),Vector2f.zero,new Vector2f(70,70) * World.FPIXEL_SIZE,BoxType.HURTBOX,itemData.canBeHitByPlayer));
        hitbox = AddBox(new Box(itemData.GetPositionData(),Vector2f.zero,new Vector2f(70,70) * World.FPIXEL_SIZE,BoxType.HITBOX,false));
        // Only 350 pixels wide, but twice stageMax.y tall, so the kill area is a vertical column
        // through the bomb.
        explosionBox = AddBox(new Box(itemData.GetPositionData(),Vector2f.zero,new Vector2f(350 * World.FPIXEL_SIZE,world.stageMax.y * 2),BoxType.HITBOX,true));
    }
    public override void UpdateState() {
        base.UpdateState();
        itemData.stateTimer += World.FDELTA_TIME;
        if (itemData.hitstunState != HitstunState.NONE) {
            UpdateHitstun();
        } else {
            switch ((BombState) itemData.state) {
                case BombState.WAIT:
                    // Landing re-enters WAIT, which resets stateTimer, so the wait of waitDuration
                    // is counted from the moment of touching ground, not from the spawn or the
                    // last knockback.
                    if (!itemData.preOnGround && OnGround()) {
                        SetBombState(BombState.WAIT);
                    }
                    if (OnGround() && itemData.stateTimer > waitDuration) {
                        SetBombState(BombState.TRANSFORM);
                    }
                    break;
                case BombState.TRANSFORM:
                    if (itemData.stateTimer > GetAnimInfo("transform").length) {
                        SetBombState(BombState.WALK);
                    }
                    break;
                case BombState.TURN:
                    if (itemData.stateTimer > GetAnimInfo("turn").length) {
                        SetBombState(BombState.WALK);
                    }
                    break;
                case BombState.WALK:
                    // Any non-zero heading moves left. Speed builds by acc per unit of time and is
                    // then clamped to ±speed.
                    Vector2f heading = (int)itemData.heading != 0 ? Vector2f.left : Vector2f.right;
                    itemData.velocity.x += heading.x * acc * World.FDELTA_TIME;
                    if (itemData.velocity.x > speed) {
                        itemData.velocity.x = speed;
                    }
                    if (itemData.velocity.x < -speed) {
                        itemData.velocity.x = -speed;
                    }
                    Vector2f pos = GetPosition();
                    // && binds tighter than ||, so this is two separate checks: walking right past
                    // the right edge, or walking left past the left edge. The one-unit margin
                    // keeps the turn inside the stage bounds.
                    if (pos.x > World.instance.stageMax.x - 1 && (int)itemData.heading == 0 || GetPosition().x < World.instance.stageMin.x + 1 && itemData.heading == Side.LEFT) {
                        SetBombState(BombState.TURN);
                    }
                    break;
                case BombState.MOUNT:
                    break;
                case BombState.KNOCKBACK:
                    if (OnGround()) {
                        SetBombState(BombState.WAIT);
                    }
                    break;
            }
        }
        // The checks run from the latest threshold to the earliest, so only one branch fires per
        // tick. The explosion branch repeats every tick from 11.0 to 11.2, and blinking shows
        // getHitMat on every fourth millisecond value of the timer.
        if (itemData.timer > duration) {
            ItemHandler.instance.Deactivate(this);
        } else if (itemData.timer >= duration - explosionDuration) {
            Explode();
        } else if (itemData.timer > blinkingPhase) {
            GetVisual("main").SetMainMaterials(new Material[] {
                (int)(long)(itemData.timer*1000) % 4 != 0 ? mainMaterial : getHitMat
            });
        }
    }
    public void Explode() {
        // Runs on every call, so players entering the column during the explosion window are still
        // killed. The one-time effects below are guarded by intangible.
        PlayerHandler.instance.KillEveryPlayerInBox(explosionBox);
        if (!itemData.intangible) {
            itemData.intangible = true;
            itemData.velocity = Vector2f.zero;
            PlayAnim("off","main");
            Vector2f position = GetPosition();
            position.y = world.GetStageCenter().y;
            EffectHandler.instance.CreateBombExplodeEffect(position);
            GameCamera.instance.StartShake(new decimal(9,0,0,false,1),new decimal(53,0,0,false,2));
            AudioHandler.PlaySfx(Sfx.POWERUP_BOMB_EXPLODE);
            // Moves the timer to the start of the explosion window, so an explosion triggered
            // early by a walking hit still keeps calling Explode until the timer passes duration.
            itemData.timer = duration - explosionDuration;
        }
    }
    public void SetBombState(BombState state) {
        itemData.stateTimer = 0;
        itemData.state = (int) state;
        // Animation clip names must match the lowercase enum names, e.g. "walk" or "knockback".
        PlayAnim(state.ToString().ToLower(),"main");
        itemData.rotation = 0;
        itemData.rotateSpeed = 0;
        SetParentRotation((float)itemData.rotation, "main");
        if (state == BombState.TRANSFORM || state == BombState.TURN) {
            itemData.velocity.x = 0;
        }
        if (state == BombState.TURN) {
            FlipSide(ref itemData.heading);
        }
        if (state == BombState.MOUNT) {
            itemData.velocity = Vector2f.zero;
            itemData.preHitstunVelocity = Vector2f.zero;
            // attached is what LateUpdate and the mount check in HitPlayer look for. Clearing
            // canHitPlayer stops the mounted bomb from hitting again.
            itemData.attached = true;
            itemData.canHitPlayer = false;
        }
    }
    public override void HitPlayer(PlayerEntity player) {
        // A walking bomb explodes on contact instead of taking the normal item hit.
        if (itemData.state == (int) BombState.WALK) {
            Explode();
            return;
        } else {
            base.HitPlayer(player);
            // If any active item is already attached to this player, the bomb is not mounted. At
            // most one attached item per player passes this check.
            for (int i = 0; i < ItemHandler.MAX_ITEMS; i++) {
                ItemEntity itemEntity = ItemHandler.instance.items[i];
                if (itemEntity.itemData.active && itemEntity.itemData.attached && itemEntity.itemData.lastVictimIndex == player.playerIndex) {
                    return;
                }
            }
        }
        SetPosition(player.GetPosition());
        SetBombState(BombState.MOUNT);
    }
    public override bool CanHitPlayer(PlayerEntity player) {
        if (itemData.team == Team.NONE) {
            return false;
        }
        return base.CanHitPlayer(player);
    }
    public override void Movement() {
            if (itemData.intangible) {
                return;
            }
            base.Movement();
    }
    public override void StartHitstun(floatf duration, HitstunState hitState = HitstunState.SWING_STUN) {
        // Restores the normal material so a hit during the blinking phase does not leave getHitMat
        // showing.
        GetVisual("main").SetMainMaterials(new Material[] {
           mainMaterial
        });
        base.StartHitstun(duration,hitState);
    }
    public override void EndHitstun() {
        itemData.canBeHitByPlayer = true;
        if (hitableData.hitstunState == HitstunState.HIT_PLAYER_STUN) {
            itemData.velocity = itemData.preHitstunVelocity;
        } else {
            //Bounce Item to Up if the player just hits it instantly
            if (itemData.flyDirection.y == 0) {
                itemData.flyDirection.y = new decimal(35,0,0,false,2);
                itemData.flyDirection = itemData.flyDirection.normalized;

            }
            itemData.velocity = itemData.flyDirection * itemData.flySpeed;
            SetBombState(BombState.KNOCKBACK);
        }
        if (InBuntTypeStun()) {
            // Bunt-type stuns replace the velocity set above, whichever branch ran.
            itemData.velocity = itemData.flyDirection * floatf.Min(buntUpSpeed,maxFlySpeed) * World.FPIXEL60_SIZE;
        }
        itemData.hitstunState = HitstunState.NONE;
    }
    public override void WallBounce(Side side) {
        AudioHandler.PlaySfx(Sfx.POWERUP_BOMB_BOUNCE);
        base.WallBounce(side);
    }
    private void OnDrawGizmos() {
        // Draws the explosion column only in the gameplay camera's scene view.
        if (Camera.current != GameCamera.gameplayCam) {
            return;
        }
        if (explosionBox != null) {
            Gizmos.color = Color.white;
            Gizmos.DrawWireCube((Vector2)explosionBox.bounds.center,(Vector2)explosionBox.bounds.size);
        }
    }
}
