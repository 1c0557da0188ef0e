/*
 * Runs a crouch for a grounded entity on down input, built from a crouch-in, hold and crouch-out
 * state plus a turn state, each swapping in its own hurtboxes. Update reads input every frame.
 * Swing, bunt and jump store a follow-up in data.bufferAbility and move to POST_CROUCH, and when
 * that state's timer expires the follow-up starts. With full energy, ROBOT and BOSS can leave
 * through their own special moves instead. Every state change clears the tracked hit IDs.
 */
using System.Collections.Generic;
using UnityEngine;



public class CrouchAbility : Ability {

	public CrouchAbility(AbilityEntity abilityEntity)
    {
		Init("crouch", abilityEntity, InputAction.DOWN, AbilityGroundType.GROUND, int.MaxValue, false, PlayerState.ACTION);

		minAxis = 50;

		AbilityState state;
		state = AddState(new AbilityState("PRE_CROUCH", "crouchIn", entity.crouchInDuration, "", AbilityGroundType.AIR));
		state.hurtboxes = new List<string>{"HALF_CROUCH_HURTBOX"};
		state = AddState(new AbilityState("IN_CROUCH", "crouch", entity.crouchMinDuration, "", AbilityGroundType.AIR));
		state.hurtboxes = new List<string>{"CROUCH_HURTBOX"};
		state = AddState(new AbilityState("POST_CROUCH", "crouchOut", entity.crouchOutDuration, "", AbilityGroundType.AIR));
		state.hurtboxes = new List<string>{"HALF_CROUCH_HURTBOX"};
		string animName = "crouchIn";
		
		// BOSS gets a dedicated turn animation; every other character reuses crouchIn for the
		// turn.
		if (entity.character == Character.BOSS)
        {
			animName = "crouchTurn";
		}
		// TURN_CROUCH hands back to IN_CROUCH when it finishes, so turning keeps the player
		// crouched rather than standing up.
		state = AddSingleState(new AbilityState("TURN_CROUCH", animName, entity.crouchInDuration, "", AbilityGroundType.AIR));
		state.nextAbilityState = "IN_CROUCH";
		state.hurtboxes = new List<string>{"HALF_CROUCH_HURTBOX"};
	}
    /// <summary>
    /// Each state added through this override slows down on the ground with its own deceleration of
    /// 13.
    /// </summary>
    public override AbilityState AddState(AbilityState state)
    {
        state.useUniqueDeacc = true;
		state.groundDeacc = 13;

        return base.AddState(state);
    }
    public override void Start()
	{
		// A jump pressed on the activation frame skips straight to crouch-out with the jump
		// buffered, so the crouch-in and hold states never play.
		if (entity.GetInputNew(InputAction.JUMP))
		{
			data.bufferAbility = "jump";
			SetAbilityState("POST_CROUCH");
		}
		else
		{
			// The buffer is cleared so a leftover value cannot fire when the crouch ends.
			data.bufferAbility = "";

			base.Start();
		}
	}

	public override void Update()
	{
		// Leaving the ground ends the crouch at once, before any input is read.
		if(!entity.OnGround())
        {
			EndAbility();
			return;
        }

		if (entity.HasFullEnergy() && entity.character == Character.ROBOT && entity.GetInputNew(InputAction.TAUNT))
		{
			entity.SetPlayerState(PlayerState.SPECIAL, "ROBOT_KICKFLIP");
			return;
		}

		if (entity.HasFullEnergy() && entity.character == Character.BOSS && entity.GetInputNew(InputAction.JUMP))
		{
			entity.StartAbility("soundBlast");

			return;
		}

		// This returns straight away, so a bunt pressed on the same frame as swing or jump wins.
		if (entity.GetInputNew(InputAction.BUNT))
        {
			data.bufferAbility = "bunt";
			SetAbilityState("POST_CROUCH");
			return;
		}

		if (entity.GetInputNew(InputAction.SWING))
        {
			data.bufferAbility = "neutralSwing";
			SetAbilityState("POST_CROUCH");
		}
		else if (entity.GetInputNew(InputAction.JUMP))
        {
			// PONG super-jumps straight out of the crouch instead of buffering. Setting
			// checkedActionsThisFrame marks this frame's input as handled.
			if(entity.character == Character.PONG)
            {
				((PongPlayer) entity).DoSuperJump(true);

				entity.playerData.checkedActionsThisFrame = true;
            }
            else
            {
				data.bufferAbility = "jump";
				SetAbilityState("POST_CROUCH");
			}
		}
		else if (data.abilityState == "POST_CROUCH")
		{
			// POST_CROUCH and IN_CROUCH never call UpdateAbilityState, so their exits are timed
			// here. Once crouchOutDuration passes, a buffered jump jumps, another buffered ability
			// starts sliding, and an empty buffer returns to normal.
			if(data.abilityStateTimer > entity.crouchOutDuration)
			{
				if (data.bufferAbility == "jump")
					entity.DoJump(true);
				else if (data.bufferAbility != "")
				{
					data.slideIntoAction = true;

					entity.StartAbility(data.bufferAbility);
				}
				else
					entity.EndAbilityStateToNormal();
			}
		}
		else if (data.abilityState == "IN_CROUCH")
		{
			// The crouch holds until crouchMinDuration has passed and down is released. Pressing
			// the opposite direction flips heading and plays the turn.
			if (data.abilityStateTimer > entity.crouchMinDuration && !entity.GetInput(InputAction.DOWN))
				SetAbilityState("POST_CROUCH");
			else if (entity.GetInputNew(InputAction.RIGHT) && data.heading == Side.LEFT)
			{
				data.heading = Side.RIGHT;
				SetAbilityState("TURN_CROUCH");
			}
			else if (entity.GetInputNew(InputAction.LEFT) && data.heading == Side.RIGHT)
			{
				data.heading = Side.LEFT;
				SetAbilityState("TURN_CROUCH");
			}
		}
		else
			entity.UpdateAbilityState();
	}

	public override void SetAbilityState(string state)
    {
		entity.ClearTrackedHitEntityID();

		base.SetAbilityState(state);

		// IN_CROUCH makes the player hittable by other players again.
		if (state == "IN_CROUCH")
        {
            data.canBeHitByPlayer = true;
		}
    }
}
