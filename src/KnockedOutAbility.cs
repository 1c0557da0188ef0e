/*
 * Keeps a knocked-out player lying down for 16 frames and then 100 frames before moving to GET_UP.
 * Both states use a lying hurtbox and stun ground deceleration. During the first state, a held
 * get-up-grab input is buffered. In the second state, input starts another ability to leave early.
 * Start sets the recovery timer, and each early exit overwrites it.
 */
using UnityEngine;
using System.Collections.Generic;

public class KnockedOutAbility : Ability {
    public KnockedOutAbility(AbilityEntity abilityEntity) {
        Init("knockedOut", abilityEntity, InputAction.UP, AbilityGroundType.NONE, int.MaxValue);
        activatedByHand = true;
        minAxis = 50;

        // Both lying states swap in LIE_HURTBOX and use the stun deceleration on the ground.
        AbilityState abilityState = AddState(new AbilityState("KNOCKED_OUT1", "lieDown", framesDuration60fps(16), string.Empty, AbilityGroundType.AIR));
        abilityState.hurtboxes = new List<string>() { "LIE_HURTBOX" };
        abilityState.useUniqueDeacc = true;
        abilityState.groundDeacc = entity.stunGroundDeacc;

        abilityState = AddState(new AbilityState("KNOCKED_OUT2", string.Empty, framesDuration60fps(100), string.Empty, AbilityGroundType.AIR));
        abilityState.hurtboxes = new List<string>() { "LIE_HURTBOX" };
        abilityState.useUniqueDeacc = true;
        abilityState.groundDeacc = entity.stunGroundDeacc;
        abilityState.nextAbilityState = "GET_UP";
    }

    public override void Start() {
		// 60 frames of recovery unless an early exit shortens it.
		data.recoveryTimer = framesDuration60fps(60);
        base.Start();
    }

    public override void Update() {
        if (data.abilityState == "KNOCKED_OUT1") {
            if (entity.GetInput(entity.GetAbility("getUpGrab").input)) {
                data.bufferAbility = "getUpGrab";
            }
        } else if (data.abilityState == "KNOCKED_OUT2") {
            // Exit priority: the grab comes first, buffered or held. Next, any of up, left, right
            // or jump starts a get-up with 12 frames of recovery. Last, bunt starts a get-up with
            // 40 frames of recovery and buffers a bunt to follow.
            if (data.bufferAbility == "getUpGrab" || entity.GetInput(entity.GetAbility("getUpGrab").input)) {
                entity.GetAbility("getUpGrab").Start();
            } else if (entity.GetInput(InputAction.UP) || entity.GetInput(InputAction.LEFT) || entity.GetInput(InputAction.RIGHT) || entity.GetInput(InputAction.JUMP)) {
                data.recoveryTimer = framesDuration60fps(12);
                entity.GetAbility("getUp").Start();
            } else if (entity.GetInput(InputAction.BUNT)) {
                data.recoveryTimer = framesDuration60fps(40);
                entity.GetAbility("getUp").Start();
                data.bufferAbility = "bunt";

            }
        }
        // Timed transitions, including the move to GET_UP after 100 frames, come from this call.
        entity.UpdateAbilityState();
    }

    public override void SetAbilityState(string state) {
        // Tracked hit entities are cleared on every state change.
        this.entity.ClearTrackedHitEntityID();
        base.SetAbilityState(state);
    }
}
