/*
 * Runs a grounded emote made of two 68-frame states, both using the idle animation. Activation
 * reads four express inputs, checked in the order up, down, right, left, and stores the first one
 * pressed as a unit vector in data.specialVector. Entering either state spawns dust at the feet,
 * plays the express sound and shows an expression effect picked from that direction. The two
 * states map the same directions to different expressions. Ending the ability notifies Tutorial.
 */
using UnityEngine;

public class ExpressionAbility : Ability
{
	public ExpressionAbility(AbilityEntity abilityEntity)
	{
        // The activation input is NONE, so starting this depends entirely on the CheckActivation
        // override below.
        Init("Expression", abilityEntity, InputAction.NONE, AbilityGroundType.GROUND, int.MaxValue, false, PlayerState.ACTION);

		AddState(new AbilityState("EXPRESS1", "idle", framesDuration60fps(68), "", AbilityGroundType.AIR));
		AddSingleState(new AbilityState("EXPRESS2", "idle", framesDuration60fps(68), "", AbilityGroundType.AIR));
	}

	public override bool CheckActivation(bool newPress = true)
	{
		if(!entity.OnGround())
			return false;

		if(entity.GetInputNew(InputAction.EXPRESS_UP))
		{
			data.specialVector = Vector2f.up;
			return true;
		}

		if(entity.GetInputNew(InputAction.EXPRESS_DOWN))
		{
			data.specialVector = Vector2f.down;
			return true;
		}

		if(entity.GetInputNew(InputAction.EXPRESS_RIGHT))
		{
			data.specialVector = Vector2f.right;
			return true;
		}

		if(entity.GetInputNew(InputAction.EXPRESS_LEFT))
		{
			data.specialVector = Vector2f.left;
			return true;
		}

		return false;
	}

	public override void EndAbility()
	{
		Tutorial.PlayerExpressed();

		base.EndAbility();
	}

	public override void SetAbilityState(string state)
	{
		// While the box edit tool is active, the state changes without any dust, sound or
		// expression effect.
		if(entity.boxEditToolActive)
		{
			base.SetAbilityState(state);
			return;
		}

		string expressionType = "";

		if(state == "EXPRESS1")
		{
			// The dust sits at the player's x, 8 pixels above the bottom of moveBox.
			EffectHandler.instance.CreateLandDustEffect(new Vector2f(entity.GetPosition().x, entity.moveBox.bounds.min.y + 8*World.FPIXEL_SIZE));

			entity.PlaySfx(Sfx.EXPRESS);

			if(data.specialVector == Vector2f.up)
				expressionType = "EXPRESS_COMPLIMENT";
			else if(data.specialVector == Vector2f.down)
				expressionType = "EXPRESS_CHALLENGE";
			else if(data.specialVector == Vector2f.left)
				expressionType = "EXPRESS_MISTAKE";
			else if(data.specialVector == Vector2f.right)
				expressionType = "EXPRESS_SURPRISE";

			// The effect is offset 15 and 130 pixels and tied to this player's index.
			EffectHandler.instance.CreateExpressEffect(expressionType, new Vector2f(15, 130)*World.FPIXEL_SIZE, entity.playerIndex);
		}
		else if(state == "EXPRESS2")
		{
			EffectHandler.instance.CreateLandDustEffect(new Vector2f(entity.GetPosition().x, entity.moveBox.bounds.min.y + 8*World.FPIXEL_SIZE));

			entity.PlaySfx(Sfx.EXPRESS);

			if(data.specialVector == Vector2f.up)
				expressionType = "EXPRESS_GREETING";
			else if(data.specialVector == Vector2f.down)
				expressionType = "EXPRESS_QUESTION";
			else if(data.specialVector == Vector2f.left)
				expressionType = "EXPRESS_AGREE";
			else if(data.specialVector == Vector2f.right)
				expressionType = "EXPRESS_DISAGREE";

			EffectHandler.instance.CreateExpressEffect(expressionType, new Vector2f(15, 130)*World.FPIXEL_SIZE, entity.playerIndex);
		}

		base.SetAbilityState(state);
	}
}
