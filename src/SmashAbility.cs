/// <summary>
/// Runs an aerial smash on swing plus the right directional. The steps are wind-up, ready, overhead
/// swing, front swing and follow-through, plus two hit states. The overhead hit continues into the
/// front swing, so one smash can connect on top and again in front; the front hit continues into
/// the follow-through. CheckActivation filters vertical input differently for AI and human players,
/// and SetAbilityState adds sound and recovery effects.
/// </summary>
public class SmashAbility : Ability {

    public SmashAbility(AbilityEntity abilityEntity) {
        Init("smash", abilityEntity, InputAction.SWING, AbilityGroundType.AIR, InputAction.RIGHT);
        isSwingingTypeAbility = true;
        // The debug flag lets the attack start on the ground with no directional input.
        if (DebugSettings.instance.testAirAttacksOnGround) {
            activateOnGroundType = AbilityGroundType.BOTH;
            directionalInput = InputAction.NONE;
        }
        
        // Wind-up, ready and overhead swing carry both the front and top hitboxes. The front swing
        // keeps only the front one and switches it off after a hit.
        AbilityState abilityState = AddState(new AbilityState("SMASH_WIND_UP", "smash", entity.smashWindUpDuration, new System.Collections.Generic.List<string>(2) { "SMASH_HITBOX", "SMASH_TOP_HITBOX" }, AbilityGroundType.AIR));
        abilityState.canTurnOnStart = true;
        abilityState.canHitItems = false;
        abilityState.canBufferSpecial = true;

        abilityState = AddState(new AbilityState("SMASH_READY", string.Empty, entity.smashReadyDuration, new System.Collections.Generic.List<string>(2) { "SMASH_HITBOX", "SMASH_TOP_HITBOX" }, AbilityGroundType.AIR));
        // The ready state keeps the running effect on and, like the wind-up, cannot hit items.
        abilityState.dontTurnOffEffect = true;
        abilityState.canHitItems = false;
        abilityState.canBufferSpecial = true;

        abilityState = AddState(new AbilityState("SMASH_OVERHEAD_SWING", string.Empty, entity.smashOverheadSwingDuration, new System.Collections.Generic.List<string>(2) { "SMASH_HITBOX", "SMASH_TOP_HITBOX" }, AbilityGroundType.AIR));
        abilityState.canBufferSpecial = true;

        abilityState = AddState(new AbilityState("SMASH_FRONT_SWING", "smashFromOverheadToFront", entity.smashFrontSwingDuration, "SMASH_HITBOX", AbilityGroundType.AIR));
		abilityState.canBufferSpecial = true;
		// From the front swing onward, including both hit states, aiming is disabled.
		abilityState.noAim = true;
		abilityState.hitboxesOffAfterHitSomething = true;

		AddState(new AbilityState("SMASH_FOLLOW_THROUGH", "smashOutFromFront", entity.smashOutDuration, string.Empty, AbilityGroundType.AIR)).noAim = true;
		abilityState = AddSingleState(new AbilityState(PlayerState.ACTION, "SMASH_FRONT_HIT", "SMASH_FOLLOW_THROUGH", "smashFrontHit", new System.Collections.Generic.List<string>(1) { "SMASH_HITBOX" }, AbilityGroundType.AIR));
		abilityState.blinkColorOutline = true;
		abilityState.noAim = true;

		abilityState = AddSingleState(new AbilityState(PlayerState.ACTION, "SMASH_OVERHEAD_HIT", "SMASH_FRONT_SWING", "smashOverheadHit", new System.Collections.Generic.List<string>(1) { "SMASH_TOP_HITBOX" }, AbilityGroundType.AIR));
		abilityState.blinkColorOutline = true;
		abilityState.noAim = true;
    }

    public override bool CheckActivation(bool newPress = true) {
        // The AI needs up held past minAxis with neither side held, then the check without the
        // directional.
        if (entity.player.isAI) {
            return entity.GetInput(InputAction.UP, minAxis) && !entity.GetInput(InputAction.RIGHT, minAxis) && !entity.GetInput(InputAction.LEFT, minAxis) && CheckActivationWithoutDirectional();
        }

        // A human holding up or down past minAxis cannot start the smash; otherwise the base check
        // applies.
        if (entity.GetInput(InputAction.UP, minAxis) || entity.GetInput(InputAction.DOWN, minAxis)) {
            return false;
        }
        return base.CheckActivation(newPress);
    }

	public override void SetAbilityState(string state) {
		if (state == "SMASH_OVERHEAD_SWING") {
			// The swing sound plays as the overhead swing starts.
			entity.PlaySfx(Sfx.SWING);
		} else if (state == "SMASH_FOLLOW_THROUGH") {
            // Recovery is removed once the smash reaches its follow-through.
            entity.RemoveRecovery();
        }
        base.SetAbilityState(state);
	}
}
