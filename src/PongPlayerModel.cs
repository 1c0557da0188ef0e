/*
 * Sets up the pong player's visible model and animation table, and hides its hat while
 * visualChange is set. SetEntityVisuals loads the model values, attaches the "main" model with its
 * scale, and caches the left throwing hand, head and hat bones. AfterAnimationUpdate relies on the
 * cached hat bone. SetEntityAnimations registers clip settings once AddClipsToAnimInfo has run,
 * and then turns all effect visuals off.
 */
using UnityEngine;

public class PongPlayerModel : PongPlayer
{
	private Transform hatTf;

	public override void SetEntityVisuals()
	{
		ModelValues characterModelValues = Assets.GetCharacterModelValues(character, variant);
		standardScale = characterModelValues.scale;
		SetVisualModel("main", characterModelValues, false, true);
		// This character throws from the left hand, through both arm3l and arm4l below the elbow.
		throwingHand = GetVisual("main").gameObject.transform.Find("root/sp1/sp2/sp3/shldl/arm1l/arm2l/elbowl/arm3l/arm4l/handl/ballHolder");
		AddBaseVisuals();
		headTf = GetVisual("main").gameObject.transform.Find("root/sp1/sp2/sp3/neck/head");
		hatTf = GetVisual("main").gameObject.transform.Find("root/sp1/sp2/sp3/neck/head/hat");
	}

	public override void AfterAnimationUpdate()
	{
		// This only writes a zero scale, and only while visualChange is true. No branch restores
		// the hat. base.AfterAnimationUpdate runs afterwards in both cases.
		if (visualChange)
		{
			hatTf.localScale = Vector3.zero;
		}
		base.AfterAnimationUpdate();
	}

	public override void SetEntityAnimations()
	{
		AddClipsToAnimInfo();
		SetAnimInfo("jump", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("jumpToFall", (floatf)0.1m, false, "fallHold", 0f, false);
		SetAnimInfo("jumpForward", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("jumpForwardToFall", (floatf)0.1m, false, "fallHold", 0f, false);
		SetAnimInfo("land", (floatf)0.1m, false, "idle", 0f, false);
		SetAnimInfo("abilityLand", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("getUp", (floatf)0.1m, false, "", 0f, false);
		// doubleJump, turn and turnRun are the only clips in these models that pass true as the
		// last argument.
		SetAnimInfo("doubleJump", (floatf)0.1m, false, "", 0f, true);
		SetAnimInfo("startRun", (floatf)0.1m, false, "startRunToRun", 0f, false);
		SetAnimInfo("startRunToRun", (floatf)0.1m, false, "run", 0f, false);
		SetAnimInfo("stop", (floatf)0.1m, false, "idle", 0f, false);
		SetAnimInfo("turn", (floatf)0.1m, false, "", 0f, true);
		SetAnimInfo("turnRun", (floatf)0.1m, false, "", 0f, true);
		// getHit and the four hit clips pass 1 as the first value, where the other clips pass 0.1.
		SetAnimInfo("getHit", (floatf)1, false, "", 0f, false);
		SetAnimInfo("smashOverheadHit", (floatf)1, false, "", 0f, false);
		SetAnimInfo("smashFrontHit", (floatf)1, false, "", 0f, false);
		SetAnimInfo("swingHit", (floatf)1, false, "", 0f, false);
		SetAnimInfo("downSwingHit", (floatf)1, false, "", 0f, false);
		SetAnimInfo("lieDown", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("knockback", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("groundKnockback", (floatf)0.1m, false, "idle", 0f, false);
		SetAnimInfo("groundParryKnockback", (floatf)0.1m, false, "idle", 0f, false);
		TurnAllEffectVisualsOff();
	}
}
