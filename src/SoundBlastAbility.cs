/*
 * Sets up a jump-triggered blast that starts only on the ground, with two crouching ACTION states
 * of 10 and 3 frames at 60 fps and a separate airborne HITSTUN state. Entering SOUNDBLAST1 shakes
 * the camera, starts the wave and throw effects ahead of the player, sets the player's velocity
 * backward, passes the blast hitbox bounds, direction and strength 15 to SoundBlastPlayersInBox,
 * plays the sound and resets energy.
 */
using System.Collections.Generic;
using UnityEngine;

public class SoundBlastAbility : Ability
{
    floatf stateDuration1;
    floatf stateDuration2;
    floatf blast;

    Vector2f size;

    /// <summary>
    /// Defines the States and public behaviour belonging to Sound Blast.
    /// </summary>
    /// <param name="abilityEntity">The reference Entity holding this ability.</param>
    public SoundBlastAbility(AbilityEntity abilityEntity)
    {
        Init("soundBlast", abilityEntity, InputAction.JUMP, AbilityGroundType.BOTH, int.MaxValue, false);

        // Init allows both ground types, but this narrows activation to the ground.
        activateOnGroundType = AbilityGroundType.GROUND;
        playerState = PlayerState.ACTION;
        activatedByHand = true;

        stateDuration1 = framesDuration60fps(10);
        stateDuration2 = framesDuration60fps(3);
        blast = 15;

        size = new Vector2f(200, 100);

        AddState(new AbilityState(PlayerState.ACTION, "SOUNDBLAST1", "IN_CROUCH", "crouch", stateDuration1, new List<string>() { "SOUNDBLAST_HITBOX" }))
            .hurtboxes = new List<string>() { "CROUCH_HURTBOX" };
        AddState(new AbilityState(PlayerState.ACTION, "SOUNDBLAST2", "IN_CROUCH", "crouch", stateDuration2, null))
            .hurtboxes = new List<string>() { "CROUCH_HURTBOX" };
        AddSingleState(new AbilityState(PlayerState.HITSTUN, "SOUNDBLAST_HIT", "SOUNDBLAST2", "crouch", new List<string>() { "SOUNDBLAST_HITBOX" }, AbilityGroundType.AIR));
    }

    public override void SetAbilityState(string state)
    {
        base.SetAbilityState(state);

        if(state == "SOUNDBLAST1")
        {
            GameCamera.instance.StartShake(0.3f, 0.08f);
            Vector2f effectDir = data.heading == Side.RIGHT ? Vector2f.right : Vector2f.left;
            // The effect origin sits 30 pixels above the centre of the active hurtbox, and the
            // throw effect a further 50 pixels ahead.
            Vector2f effectPos = entity.GetCurrentlyActiveHurtbox().bounds.center + Vector2f.up * 30 * World.FPIXEL_SIZE;

            GameCamera.StartWave(effectPos);
            EffectHandler.instance.CreateThrowEffect(effectPos + effectDir * 50 * World.FPIXEL_SIZE, effectDir);

            // Velocity is set opposite the blast direction at 8 units.
            data.velocity = effectDir * -8;
            
            PlayerHandler.instance.SoundBlastPlayersInBox(entity.hitboxes["SOUNDBLAST_HITBOX"].bounds, effectDir, blast, entity);

            entity.PlaySfx(Sfx.SMASH_VOLLEYBALL);
            entity.ResetEnergy();
        }
    }
}
