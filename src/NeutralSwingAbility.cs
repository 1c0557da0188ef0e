/*
 * Runs the neutral swing in six steps: pre-wind-up, wind-up, two woosh phases, follow-through and
 * return. A charge state and two hit states are registered as singles. Update takes over the
 * wind-up and the charge, and every other state advances through UpdateAbilityState. Holding swing
 * when the wind-up ends enters the charge, which flashes the sprite and ends on release or at the
 * maximum. It then stores its length in chargePower and loops back to the wind-up, where the
 * stored value sends the swing on to the woosh. SetAbilityState adds jump, sound and recovery
 * effects when states are entered.
 */
using UnityEngine;

public class NeutralSwingAbility : Ability {

	public Vector2f swishOffset = new Vector2f(16, 8) * World.FPIXEL_SIZE;

	public NeutralSwingAbility(AbilityEntity abilityEntity) {
		Init("neutralSwing", abilityEntity, InputAction.SWING, AbilityGroundType.BOTH, int.MaxValue);
		airAnimVariationFeetAngle = -18;
        canSlideInto = true;
        isSwingingTypeAbility = true;
        // Both wind-up states can buffer a special but cannot hit items.
        AbilityState abilityState = AddState(new AbilityState("SWING_PRE_WIND_UP", "swing", entity.preWindUpDuration, "NEUTRAL_HITBOX", AbilityGroundType.AIR));
		abilityState.canBufferSpecial = true;
        abilityState.canTurnOnStart = true;
		abilityState.canHitItems = false;
        
        abilityState = AddState(new AbilityState("SWING_WIND_UP", string.Empty, entity.windUpDuration, "NEUTRAL_HITBOX", AbilityGroundType.AIR));
		abilityState.canHitItems = false;
        abilityState.canBufferSpecial = true;
        
        abilityState = AddState(new AbilityState("SWING_WOOSH1", "swingWoosh", entity.swing1Duration, "NEUTRAL_HITBOX", AbilityGroundType.AIR));
		abilityState.canBufferSpecial = true;
		abilityState = AddState(new AbilityState("SWING_WOOSH2", "swingOut", entity.swing2Duration, "NEUTRAL_HITBOX", AbilityGroundType.AIR));
		// Only the second woosh switches its hitboxes off after a hit.
		abilityState.hitboxesOffAfterHitSomething = true;

		AddState(new AbilityState("SWING_FOLLOW_THROUGH", string.Empty, entity.followThroughDuration, string.Empty, AbilityGroundType.AIR));
        AddState(new AbilityState("SWING_RETURN", string.Empty, entity.swingReturnDuration, string.Empty, AbilityGroundType.AIR));
        // The charge continues into SWING_WOOSH1. Both hit states continue into SWING_WOOSH2, and
        // the full-charge hit blinks its outline.
        AddSingleState(new AbilityState(PlayerState.ACTION, "SWING_CHARGE", "SWING_WOOSH1", "swingCharge", null, AbilityGroundType.AIR));
		AddSingleState(new AbilityState(PlayerState.ACTION, "SWING_HIT", "SWING_WOOSH2", "swingHit", new System.Collections.Generic.List<string>(1) { "NEUTRAL_HITBOX" }, AbilityGroundType.AIR));
		AddSingleState(new AbilityState(PlayerState.ACTION, "SWING_FULLCHARGE_HIT", "SWING_WOOSH2", "swingHit", new System.Collections.Generic.List<string>(1) { "NEUTRAL_HITBOX" }, AbilityGroundType.AIR)).blinkColorOutline = true;
	}

	public override void Update() {
		if (data.abilityState == "SWING_WIND_UP") {
			// Buffered specials and parries are checked only while the current state allows
			// buffering.
			if (entity.GetAbilityState(data.abilityState).canBufferSpecial) {
				entity.CheckSpecialBuffer();
				entity.CheckParryBuffer();
			}

			// wind up ready
			if (data.abilityStateTimer >= entity.windUpDuration) {
				// The charge is entered only with swing held and no charge stored. Once
				// chargePower is above 0, the wind-up goes straight to the woosh.
				if (entity.GetInput(InputAction.SWING) && data.chargePower <= 0) {
                    SetAbilityState("SWING_CHARGE");
                } else {
                    SetAbilityState("SWING_WOOSH1");
				}
			}
		} else if (data.abilityState == "SWING_CHARGE") {
			if (entity.GetAbilityState(data.abilityState).canBufferSpecial) {
				entity.CheckSpecialBuffer();
				entity.CheckParryBuffer();
			}

			// A jump cancel needs the option enabled, ground contact, jump held, and at least half
			// of the maximum charge time.
			if (entity.canJumpCancelCharge && entity.OnGround() && entity.GetInput(InputAction.JUMP) && data.abilityStateTimer >= entity.chargeMaxDuration * (floatf)0.5m) {
				entity.Jump();
			}

			// The flash starts after 3 frames; floor(timer*20) changes parity every 0.05. For
			// example, 0.06 gives 1 (grey) and 0.11 gives 2 (black).
			if (data.abilityStateTimer > framesDuration60fps(3) && floatf.FloorToInt(data.abilityStateTimer * 20) % 2 != 0) {
				entity.GetVisual("main").SetMainColor(new Color(0.8f, 0.8f, 0.8f));
			} else {
			    entity.GetVisual("main").SetMainColor(new Color(0f, 0f, 0f));
			}

			if (entity.OnGround()) {
                entity.TurnHeadingToInput();
            }
            
            // The charge ends at its maximum or on release. Its length is stored and the color
            // reset before looping back to the wind-up.
            if (data.abilityStateTimer >= entity.chargeMaxDuration || !entity.GetInput(InputAction.SWING)) {
                data.chargePower = data.abilityStateTimer;
                entity.GetVisual("main").SetMainColor(new Color(0f, 0f, 0f));
                this.SetAbilityState("SWING_WIND_UP");
            }
		} else {
			entity.UpdateAbilityState();
		}
	}

	public override void SetAbilityState(string state) {
		if (state == "SWING_PRE_WIND_UP") {
			// A jump pressed as the swing starts still triggers a ground jump or, in the air, an
			// extra jump if one is left.
			if (entity.GetInputNew(InputAction.JUMP)) {
				if (entity.OnGround()) {
					entity.Jump();
				} else {
					if (entity.HasExtraJumpLeft()) {
						entity.ExtraJump();
					}
				}
			}
		} else if (state == "SWING_WOOSH1") {
			entity.PlaySfx(Sfx.SWING);
		} else if (state == "SWING_FOLLOW_THROUGH") {
			// Recovery is removed once the swing reaches its follow-through.
			entity.RemoveRecovery();
		}
		base.SetAbilityState(state);
	}

	public override void InterruptAbility() {
		// Restores the normal color in case an interrupt lands while the charge flash is grey.
		entity.GetVisual("main").SetMainColor(new Color(0f, 0f, 0f));

		base.InterruptAbility();
    }
}
