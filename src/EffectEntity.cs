/*
 * Runs a sprite-animated visual effect from an EffectData record. Init binds the record.
 * ApplyEffectData copies in settings (skipped when restoring after a load), then sets up the
 * sprite, transform and a frame-index animation. Each frame, UpdateEntity runs UpdateState
 * (lifetime or smoke timer, deceleration, gravity, spin, scale, bounds check), moves by velocity,
 * advances the animation and syncs the Unity transform. Every way an effect ends goes through
 * effectHandler.Deactivate: duration, animation end, or leaving the handler's active rectangle.
 */
using System.Collections.Generic;
using UnityEngine;

public class EffectEntity : AnimatableEntity
{
    public EffectData effectData;

    /// <summary>
    /// When non-null, ApplyEffectData uses this list as the animation's frame indices instead of
    /// generating 0..n-1; Reset clears it and sets it back to null.
    /// </summary>
    public List<int> customAnimFramesList = null;

    public override void Init(object data)
    {
        effectData = data as EffectData;

        base.Init(effectData);

        entityName = "Effect";

        entityType = EntityType.EFFECT;
    }

    public void ApplyEffectData(EffectData setData, bool afterLoad = false)
    {
        // After a load, effectData already holds the restored state, so copying setData again is
        // skipped.
        if (!afterLoad)
        {
            effectData.Load(setData);
        }

        // Load clears active and returns early when the source is inactive, so an inactive effect
        // gets no sprite, transform or animation set up here.
        if (!effectData.active)
        {
            return;
        }

        entityLayer = effectData.layer;

        Texture2D sprite = null;

        // The returned texture is needed below to work out how many frames the sheet holds.
        sprite = SetVisualSprite("main", effectData.graphicName, false, false,
            effectData.frameSizePixels, effectData.offsetPixels, effectData.ZPosOffset, true,
            0, effectData.layer);

        SetLocalRotation(effectData.rotation, "main");
        SetScale(effectData.scale, "main");

        SetPosition(effectData.GetPositionData());
        UpdateUnityTransform();
        SetLookAt(GameCamera.camToLookAt.position, "main");

        Vector2i frames = new Vector2i(sprite.width, sprite.height);
        // Integer division counts whole frames only: a 256x64 texture with 64x64 frames gives 4*1
        // = 4 frames, indices 0..3, and a 300-wide sheet still gives 4 across.
        int numNeededFrames = (frames.x / effectData.frameSizePixels.x) * (frames.y / effectData.frameSizePixels.y);

        List<int> indList;

        if (customAnimFramesList != null)
        {
            indList = customAnimFramesList; // own control
        }
        else
        {
            // The capacity of 20 is only a starting size; the loop adds as many indices as the
            // sheet needs.
            indList = new List<int>(20);

            for (int i = 0; i < numNeededFrames; i++)
            {
                indList.Add(i);
            }
        }

        AddSpriteAnim("mainAnim", indList, effectData.animSpeed, true, effectData.loopAnim);
        PlayAnim("mainAnim", effectData.animData[0], afterLoad, "main");

        gameObject.name = effectData.graphicName;

        // A fresh apply shows frame 0 at once; after a load the restored animation frame is kept.
        if (!afterLoad)
        {
            SetAnimFrameSprite(GetAnimInfo("mainAnim").frames[0]);
        }

        FlipGraphics(effectData.heading);
    }

    public void LateUpdate()
    {
        // Re-aims at the camera every frame while active; skipped when no camera is set, so no
        // null dereference occurs.
        if (effectData.active && GameCamera.camToLookAt != null)
        {
            SetLookAt(GameCamera.camToLookAt.position);
        }
    }

    public override void UpdateEntity()
    {
        UpdateState();

        SetPosition(GetPosition() + entityData.velocity * World.FDELTA_TIME);

        UpdateAnimatableEntity();

        UpdateUnityTransform();
    }

    public override void UpdateState()
    {
        effectData.timer += World.DELTA_TIME;

        // With a positive duration and endAtAnimEnd off, timer is a lifetime: duration 0.5
        // deactivates on the first update where timer exceeds 0.5. Otherwise timer is reused as a
        // smoke interval, spawning smoke once it passes 0.03 and then restarting from 0.
        if (!effectData.endAtAnimEnd && effectData.duration > 0)
        {
            if (effectData.timer > effectData.duration)
            {
                effectHandler.Deactivate(this);
                return;
            }
        }
        else
        {
            if (effectData.createsSmoke && effectData.timer > 0.03f)
            {
                effectHandler.CreateSmokeEffect(GetPosition());
                effectData.timer = 0;
            }
        }

        // Deceleration pulls horizontal speed toward zero without overshooting: vx 1.0 with a
        // per-tick step of 0.3 goes 0.7, 0.4, 0.1, then clamps to 0 instead of reaching -0.2.
        if (effectData.deacc > floatf.zero)
        {
            if (effectData.velocity.x > floatf.zero)
            {
                effectData.velocity.x -= (effectData.deacc * World.FDELTA_TIME);
                if (effectData.velocity.x < floatf.zero)
                {
                    effectData.velocity.x = floatf.zero;
                }
            }
            else if (effectData.velocity.x < floatf.zero)
            {
                effectData.velocity.x += (effectData.deacc * World.FDELTA_TIME);
                if (effectData.velocity.x > floatf.zero)
                {
                    effectData.velocity.x = floatf.zero;
                }
            }
        }

    // Gravity is subtracted on every update with no limit on vertical speed.
    effectData.velocity.y -= (effectData.gravity * World.FDELTA_TIME);

        effectData.rotation += (effectData.rotateSpeed * World.DELTA_TIME);
        SetParentRotation(effectData.rotation);

        effectData.scale += (effectData.scaleSpeed * World.DELTA_TIME);
        // Clamping at 0 means a negative scaleSpeed shrinks the effect to nothing instead of
        // mirroring it.
        effectData.scale = Mathf.Max(effectData.scale, 0);
        SetScale(effectData.scale);

        // Leaving the handler's active rectangle on any side deactivates the effect; a position
        // exactly on an edge still counts as inside.
        if (GetPosition().x < effectHandler.activeRectangleMin.x || GetPosition().x > effectHandler.activeRectangleMax.x ||
            GetPosition().y < effectHandler.activeRectangleMin.y || GetPosition().y > effectHandler.activeRectangleMax.y)
        {
            effectHandler.Deactivate(this);
            return;
        }
    }

    public override void AnimationIsAtEnd()
    {
        if (effectData.endAtAnimEnd)
        {
            effectHandler.Deactivate(this);
        }
    }

    public override void UpdateUnityTransform()
    {
        base.UpdateUnityTransform();

        // need to update spell effects that stay with caster

        if (effectData.parentPlayerIndex != World.NO_PLAYER_INDEX)
        {
            // The effect's own position acts as an offset from the parent player, so the sprite
            // follows that player as they move.
            tf.position += (Vector3)playerHandler.GetPlayerEntity(effectData.parentPlayerIndex).GetPosition();
        }
    }

    /// <summary>
    /// Clears animation state and drops any custom frame list, so the next ApplyEffectData
    /// generates its frames from the sheet unless a new list is set.
    /// </summary>
    public void Reset()
    {
        ResetAnimation();

        if (customAnimFramesList != null)
        {
            customAnimFramesList.Clear();
            customAnimFramesList = null;
        }
    }
}

/// <summary>
/// Settings and runtime state of one effect. The floatf fields are marked NonSerialized, so they
/// are carried over only by Load.
/// </summary>
[System.Serializable]
public class EffectData : HitableData // all effects can be potentially hit
{
    public Vector2i frameSizePixels;
    public Vector2i offsetPixels;
    public int parentPlayerIndex;
    public string graphicName;
    public float timer;
    public float duration;
    
    [System.NonSerialized]
    public floatf outOfActiveFieldTimer;

    [System.NonSerialized]
    public floatf deacc;
    [System.NonSerialized]
    public floatf gravity;

    public float ZPosOffset;
    
    [System.NonSerialized]
    public floatf animSpeed;
    public bool loopAnim;
    public bool endAtAnimEnd;

    public float rotation; // degree
    public float rotateSpeed; // degree
    public float scale;
    public float scaleSpeed;

    public bool createsSmoke;
    public bool isSpecialAbilityEffect;

    public Layer layer;

    public int renderDepthOffset;

    public EffectData(int maxVisuals = 1)
        : base(maxVisuals)
    {
        parentPlayerIndex = World.NO_PLAYER_INDEX;
        graphicName = string.Empty;

        frameSizePixels = Vector2i.zero;
        offsetPixels = Vector2i.zero;

        scale = 1;

        animSpeed = deacc = gravity = floatf.zero;
        timer = duration = rotation = rotateSpeed = scaleSpeed = 0;
        loopAnim = endAtAnimEnd = createsSmoke = isSpecialAbilityEffect = false;
        layer = Layer.INFRONT_GAMEPLAY;

        outOfActiveFieldTimer = (floatf)0;

        renderDepthOffset = 0;
    }

    /// <summary>
    /// load must be an EffectData, or the cast throws. When the source is inactive, only active is
    /// cleared; every other field, including base-class ones, keeps its old value.
    /// </summary>
    public override void Load(EntityData load)
    {
        EffectData l = (EffectData)load;

        if (!load.active)
        {
            active = false;
            return;
        }
        else
        {
            offsetPixels = l.offsetPixels;
            frameSizePixels = l.frameSizePixels;
            parentPlayerIndex = l.parentPlayerIndex;
            graphicName = l.graphicName;

            timer = l.timer;
            duration = l.duration;

            outOfActiveFieldTimer = l.outOfActiveFieldTimer;

            deacc = l.deacc;
            gravity = l.gravity;

            ZPosOffset = l.ZPosOffset;

            animSpeed = l.animSpeed;
            loopAnim = l.loopAnim;
            endAtAnimEnd = l.endAtAnimEnd;

            rotation = l.rotation;
            rotateSpeed = l.rotateSpeed;
            scale = l.scale;
            scaleSpeed = l.scaleSpeed;

            createsSmoke = l.createsSmoke;
            isSpecialAbilityEffect = l.isSpecialAbilityEffect;

            layer = l.layer;

            renderDepthOffset = l.renderDepthOffset;

            // base.Load runs after the effect fields and copies the hitable, animatable and entity
            // fields, including active.
            base.Load(l);
        }
    }

    /// <summary>
    /// Returns the graphic name plus the position formatted to two decimals, for frame-by-frame
    /// logging.
    /// </summary>
    public string GetFrameLog()
    {
        string ret = "";

        ret += graphicName + " pos " + GetPositionData().ToString("0.00");

        return ret;
    }
}
