/*
 * Runs a grab on the grab input in three steps: a 4-frame lead-in, a 14-frame window with the grab
 * hitbox, and a 15-frame exit. A hit-pause state resumes at the exit, and a separate lose-ball
 * knockback state is also registered. The counter-parry flag is on only while the grab window is
 * the current state; every other state change and any interrupt turns it off. SetAbilityState also
 * handles a jump on entry and restores velocity on the way out.
 */
using UnityEngine;

public class GrabAbility : Ability {
    public GrabAbility(AbilityEntity abilityEntity) {
        Init("grab", abilityEntity, InputAction.GRAB, AbilityGroundType.BOTH, int.MaxValue);
        airAnimVariationFeetAngle = -18;
        canSlideInto = true;
        activatedByHand = true;
        isSwingingTypeAbility = true;
        entity.SetAnimInfo("bunt", 1, true);
        entity.SetAnimInfo("buntHit", 1, true);

        // All three main states switch their hitboxes off once something is hit.
        AbilityState abilityState = new AbilityState("PRE_GRAB_NEW", "grab", framesDuration60fps(4), string.Empty, AbilityGroundType.AIR);
        abilityState.canTurnOnStart = true;
        abilityState.hitboxesOffAfterHitSomething = true;
        AddState(abilityState);
        abilityState = new AbilityState("IN_GRAB_NEW", string.Empty, framesDuration60fps(14), "GRAB_HITBOX", AbilityGroundType.AIR);
        abilityState.hitboxesOffAfterHitSomething = true;
        AddState(abilityState);
        abilityState = new AbilityState("OUT_GRAB_NEW", string.Empty, framesDuration60fps(15), string.Empty, AbilityGroundType.AIR);
        abilityState.hitboxesOffAfterHitSomething = true;
        AddState(abilityState);
        // Hit pause after a successful grab, continuing into OUT_GRAB_NEW.
        AddSingleState(new AbilityState(PlayerState.HITPAUSE, "GRAB_HIT", "OUT_GRAB_NEW", string.Empty, null, AbilityGroundType.AIR));
        // The lose-ball knockback lasts 25 frames and is followed by no ability state.
        AddSingleState(new AbilityState(PlayerState.ACTION, "GRAB_LOSE_BALL", AbilityState.NO_ABILITYSTATE, "groundKnockback", 
            framesDuration60fps(25), null, AbilityGroundType.NONE));
    }

    public override void Start() {
        // A buffered ability and a gravity-off flag left over from earlier are both cleared before
        // the base start.
        data.bufferAbility = string.Empty;
        data.gravityOff = false;
        base.Start();
    }

    public override void SetAbilityState(string state) {
        // Counter-parry is on only during the grab window; it is cleared in the branch below for
        // every other state.
        if (state == "IN_GRAB_NEW") {
            data.counterParryActive = true;
        } else {
            data.counterParryActive = false;
            // Leaving the grab removes recovery. If anything is tracked, the velocity stored
            // before hitstun is restored.
            if (state == "GRAB_OUT" || state == "OUT_GRAB_NEW") {
                this.entity.RemoveRecovery();
                if (entity.AnythingTracked()) {
                    data.velocity = data.preHitstunVelocity;
                }
            } else if (state == "PRE_GRAB_NEW" && this.entity.GetInputNew(InputAction.JUMP)) {
                if (this.entity.OnGround()) {
                    this.entity.Jump();
                } else {
                    if (this.entity.HasExtraJumpLeft()) {
                        this.entity.ExtraJump();
                    }
                }
            }
        }
        base.SetAbilityState(state);
    }

    public override void InterruptAbility() {
        // Interrupting mid-window must not leave the counter-parry flag on.
        entity.abilityData.counterParryActive = false;
        base.InterruptAbility();
    }
}
