/*
 * Runs a downward air swing started by swing with down held in the air. Its phase lengths in 60fps
 * frames depend on the character, with CANDY swinging longer and returning faster. The wind-up,
 * woosh, follow-through and out states run in order, with a hit variant and a landing state added
 * on the side. Touching the ground during the swing forces the landing state. Entering the woosh
 * plays the swing sound, and entering the follow-through removes recovery and, after a hit, resets
 * the big-hit count.
 */
using System.Collections.Generic;
using UnityEngine;

public class DownAirSwingAbility : Ability
{
	public Vector2f swishOffset;

	public DownAirSwingAbility(AbilityEntity abilityEntity)
	{
        Init("downAirSwing", abilityEntity, InputAction.SWING, AbilityGroundType.AIR, InputAction.DOWN, false, PlayerState.ACTION);

        isSwingingTypeAbility = true;

		// for animation testing
		if (DebugSettings.instance.testAirAttacksOnGround)
		{
			activateOnGroundType = AbilityGroundType.BOTH;
			directionalInput = InputAction.NONE;
		}

		swishOffset = new Vector2f(0, -90)*World.FPIXEL_SIZE;
		
		int windUpTime = 0;
		int swingTime = 0;
		int followTime = 0;
		int returnTime = 0;

		// The totals are 4+14+3+8=29 frames for CANDY and 4+11+3+9=27 frames for every other
		// character.
		switch(entity.character)
		{

			case Character.CANDY:
				windUpTime = 4;
				swingTime = 14;
				followTime = 3;
				returnTime = 8;
				break;

			default:
				windUpTime = 4;
				swingTime = 11;
				followTime = 3;
				returnTime = 9;
				break;
		}

		AbilityState state;

		state = new AbilityState("DOWN_AIR_WIND_UP", "downSwing", framesDuration60fps(windUpTime), "DOWN_AIR_HITBOX", AbilityGroundType.AIR);
		state.canBufferSpecial = true;
		// The wind-up carries the hitbox but cannot hit items.
		state.canHitItems = false;
		AddState(state);

		state = new AbilityState("DOWN_AIR_WOOSH", "", framesDuration60fps(swingTime), "DOWN_AIR_HITBOX", AbilityGroundType.AIR);
		state.canBufferSpecial = true;
		AddState(state);

		state = new AbilityState("DOWN_AIR_FOLLOW_THROUGH", "downSwingOut", framesDuration60fps(followTime), "DOWN_AIR_HITBOX", AbilityGroundType.AIR);
		state.canBufferSpecial = true;
        // The follow-through's hitbox switches off once something has been hit.
        state.hitboxesOffAfterHitSomething = true;
		AddState(state);

		AddState(new AbilityState("DOWN_AIR_OUT", "", framesDuration60fps(returnTime), "", AbilityGroundType.AIR));

		// The hit state uses the downSwingHit animation and then continues into
		// DOWN_AIR_FOLLOW_THROUGH.
		AddSingleState(new AbilityState(PlayerState.ACTION, "DOWN_AIR_HIT", "DOWN_AIR_FOLLOW_THROUGH", "downSwingHit", new List<string>{"DOWN_AIR_HITBOX"}, AbilityGroundType.AIR));

		// The landing lasts 12 frames, and moveableOn NONE stops the player moving during it.
		AddSingleState(new AbilityState(PlayerState.ACTION, "DOWN_AIR_LAND", AbilityState.NO_ABILITYSTATE, "abilityLand", entity.framesDuration60fps(12), null, AbilityGroundType.AIR)).moveableOn = AbilityGroundType.NONE;
	}

	public override bool CheckActivation(bool newPress = true)
	{
		return base.CheckActivation(newPress);
	}

	public override void Update()
	{
		// The state check makes the landing start only once. Without it, each grounded frame would
		// restart DOWN_AIR_LAND.
		if (entity.abilityData.abilityState != "DOWN_AIR_LAND" && entity.OnGround() && !DebugSettings.instance.testAirAttacksOnGround)
			SetAbilityState("DOWN_AIR_LAND");

		base.Update();
	}

	public override void SetAbilityState(string state)
	{
		switch(state)
		{
			case "DOWN_AIR_WOOSH":
				entity.PlaySfx(Sfx.SWING);
				break;
			case "DOWN_AIR_FOLLOW_THROUGH":
				entity.RemoveRecovery();
				// The big-hit count is reset only when this swing actually hit something.
				if(data.hitSomething)
					entity.ResetBigHitCount();

				break;
		}

		base.SetAbilityState(state);
	}
}
