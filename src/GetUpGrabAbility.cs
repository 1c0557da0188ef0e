/*
 * Runs a grab move started by swing: a 4-frame taunt-animation lead-in, a 29-frame blaze phase, a
 * 29-frame out phase, and a 10-frame exit-with-ball state. Velocity is zeroed during the lead-in.
 * Only the blaze phase sets inGetUpBlaze and turns off ball hits. Interrupt and End both restore
 * those flags and remove recovery, so the window cannot outlive the move.
 */
using System.Collections.Generic;
using UnityEngine;

public class GetUpGrabAbility : Ability
{
	public GetUpGrabAbility(AbilityEntity abilityEntity)
	{
        Init("getUpGrab", abilityEntity, InputAction.SWING, AbilityGroundType.BOTH, int.MaxValue, false, PlayerState.ACTION);

		activatedByHand = true;

		// frameTime is one 60fps frame in seconds, so 29 frames is about 0.483 seconds.
		floatf frameTime = 0.0166667m;

		floatf windUpTime = frameTime*4;
		floatf swingTime = frameTime*29;
		floatf followTime = frameTime*29;
		floatf exitTime = frameTime*10;

		AbilityState state;
		state = new AbilityState("GET_UP_GRAB_PRE", "taunt", windUpTime, PlayerBox.NONE, AbilityGroundType.NONE); 
		// The first two states get an empty hurtbox list; the out state keeps its defaults.
		state.hurtboxes = new List<string>{};
		AddState(state);

		state = new AbilityState("GET_UP_GRAB_DURING", "", swingTime, PlayerBox.NONE, AbilityGroundType.NONE); 
		state.hurtboxes = new List<string>{};
		AddState(state);

		state = new AbilityState("GET_UP_GRAB_OUT", "", followTime, PlayerBox.NONE, AbilityGroundType.NONE); 
		AddState(state);

		AddSingleState(new AbilityState(PlayerState.ACTION, "GET_UP_GRAB_OUT_WITH_BALL", AbilityState.NO_ABILITYSTATE, "", exitTime, null, AbilityGroundType.AIR));
	}

	public override void Update()
	{
		if(data.abilityState == "GET_UP_GRAB_PRE")
			data.velocity = Vector2f.zero;

		entity.UpdateAbilityState();
	}

	public override void SetAbilityState(string state)
	{
		if(state == "GET_UP_GRAB_PRE")
        {
			data.canBeHitByBall = false;
			EffectHandler.instance.CreateGetUpBlazeEffect(entity.GetPosition(), entity.GetTeam());
			entity.PlaySfx(Sfx.GETUPGRAB);
        }

		if(state == "GET_UP_GRAB_DURING")
		{
			data.inGetUpBlaze = true;
			data.canBeHitByBall = false;
		}
		else
		{
			data.inGetUpBlaze = false;
			data.canBeHitByBall = true;
		}

		base.SetAbilityState(state);
	}

	public override void InterruptAbility()
	{
		data.inGetUpBlaze = false;
		data.canBeHitByBall = true;

		entity.RemoveRecovery();

		base.InterruptAbility();
	}

	public override void EndAbility()
	{
		data.inGetUpBlaze = false;
		data.canBeHitByBall = true;

		entity.RemoveRecovery();

		base.EndAbility();
	}
}
