/*
 * Plays a 19-frame get-up on up input using the half-crouch hurtbox. When it ends, a bunt already
 * held in data.bufferAbility starts immediately.
 */
using System.Collections.Generic;
using UnityEngine;


public class GetUpAbility : Ability
{
	public GetUpAbility(AbilityEntity abilityEntity)
	{
		Init("getUp", abilityEntity, InputAction.UP, AbilityGroundType.GROUND, int.MaxValue, false, PlayerState.ACTION);

		activatedByHand = true;

		minAxis = 50;

		AbilityState state;
		state = AddState(new AbilityState("GET_UP", "getUp", framesDuration60fps(19), "", AbilityGroundType.AIR)); 
		state.hurtboxes = new List<string>{"HALF_CROUCH_HURTBOX"};
	}

	public override void EndAbility()
	{
		base.EndAbility();

		if(data.bufferAbility == "bunt")
			entity.GetAbility("bunt").Start();
	}

	public override void SetAbilityState(string state)
	{
		entity.ClearTrackedHitEntityID();

		base.SetAbilityState(state);
	}
}
