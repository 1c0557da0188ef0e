/*
 * Runs a swing from a wall cling for CrocPlayer. It activates only while airborne, on a climbable
 * spot, and holding toward the wall being touched. The wind-up, two wooshes and follow-through run
 * in order, with a hit variant that returns to the second woosh, and every state uses its own
 * gravity. Durations come from the entity's swing timings, with half the pre-wind-up added to the
 * wind-up and half the return added to the follow-through. Ending the swing faces the player back
 * toward the wall, puts it back into the climb state and resets reUseWallTimer.
 */
using System.Collections.Generic;
using UnityEngine;

public class WallSwingAbility : Ability
{
	private CrocPlayer croc;

	public Vector2f swishOffset;

    public WallSwingAbility(AbilityEntity abilityEntity)
    {
		Init("wallSwing", abilityEntity, InputAction.SWING, AbilityGroundType.WALL, int.MaxValue, false, PlayerState.ACTION);

		// The cast throws InvalidCastException if the entity is not a CrocPlayer.
		croc = (CrocPlayer) entity;

		swishOffset = new Vector2f(16, 8)*World.FPIXEL_SIZE;

		AbilityState state;

		state = AddState(new AbilityState("CROC_CLIMB_SWING_WIND_UP", "climbSwing", entity.windUpDuration+entity.preWindUpDuration/2, "WALL_SWING", AbilityGroundType.NONE));
		state.canHitItems = false;
		state.canBufferSpecial = true;
		state.useUniqueGravity = true;

		state = AddState(new AbilityState("CROC_CLIMB_SWING_WOOSH1", "", entity.swing1Duration, "WALL_SWING", AbilityGroundType.NONE));
		state.canBufferSpecial = true;
		state.useUniqueGravity = true;

		state = AddState(new AbilityState("CROC_CLIMB_SWING_WOOSH2", "climbSwingOut", entity.swing2Duration, "WALL_SWING", AbilityGroundType.NONE));
		state.hitboxesOffAfterHitSomething = true;
		state.useUniqueGravity = true;

		AddState(new AbilityState("CROC_CLIMB_SWING_FOLLOW_THROUGH", "", entity.followThroughDuration+entity.swingReturnDuration/2, "", AbilityGroundType.NONE)).useUniqueGravity = true;

		AddSingleState(new AbilityState(PlayerState.ACTION, "CROC_CLIMB_SWING_HIT", "CROC_CLIMB_SWING_WOOSH2", "climbSwingHit", new List<string>{"WALL_SWING"}, AbilityGroundType.NONE)).useUniqueGravity = true;
	}

	public override bool CheckActivation(bool newPress = true)
    {
		return base.CheckActivation(newPress) &&
			   !entity.OnGround() &&
			   !croc.CantClimbHere() &&
			   (entity.OnWall(Side.LEFT) && entity.GetInput(InputAction.LEFT) ||
				entity.OnWall(Side.RIGHT) && entity.GetInput(InputAction.RIGHT));
	}

	public override void SetAbilityState(string state)
    {
		// The base state change runs first, so the settings below override whatever it set.
		base.SetAbilityState(state);

		switch(state)
        {
			case "CROC_CLIMB_SWING_WIND_UP":
				data.chargePower = 0;
				data.velocity = new Vector2f(0, 0);

				// The swing faces away from the wall the player is clinging to.
				if (data.onLeftWallApprox)
					data.heading = Side.RIGHT;
				else
					data.heading = Side.LEFT;
				break;
			case "CROC_CLIMB_SWING_WOOSH1":
				entity.PlaySfx(Sfx.SWING);
				break;
			case "CROC_CLIMB_SWING_WOOSH2":
				// Clearing the tracked IDs here drops the targets gathered during the first woosh.
				entity.ClearTrackedHitEntityID();
				break;
            case "CROC_CLIMB_SWING_FOLLOW_THROUGH":
				entity.RemoveRecovery();
				entity.ResetBigHitCount();
				break;
		}
	}

	public override void EndAbility()
	{
		base.EndAbility();

		// switch back to on wall animation.
		if (data.onLeftWallApprox)
		{
			data.heading = Side.LEFT;
			entity.SetAbilityState("CROC_CLIMB_L");
		}
		else
		{
			data.heading = Side.RIGHT;
			entity.SetAbilityState("CROC_CLIMB_R");
		}

		data.reUseWallTimer = 0;
	}
}
