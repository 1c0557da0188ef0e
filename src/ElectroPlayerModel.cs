/*
 * Sets up the electro player's visible model and animation table, and hides its hat while
 * visualChange is set. SetEntityVisuals loads the model values, derives pxHeight from the model
 * offset, attaches the "main" model, and caches the throwing-hand, head and hat bones.
 * AfterAnimationUpdate uses the hatTf cached there, so SetEntityVisuals must run first.
 * SetEntityAnimations registers clip settings, including teleport and crouch clips, and then turns
 * all effect visuals off.
 */
using UnityEngine;

public class ElectroPlayerModel : ElectroPlayer
{
	private Transform hatTf;

	public override void SetEntityVisuals()
	{
		ModelValues characterModelValues = Assets.GetCharacterModelValues(character, variant);
		standardScale = characterModelValues.scale;
		// pxHeight is twice the model offset, so an offset of 0.5 gives 1. Of the models shown,
		// only this one sets pxHeight.
		pxHeight = characterModelValues.offset * 2;
		SetVisualModel("main", characterModelValues, false, true);
		// The ball holder sits on the right hand, below a chain that runs through both arm3r and
		// arm4r after the elbow.
		throwingHand = GetVisual("main").gameObject.transform.Find("root/sp1/sp2/sp3/shldr/arm1r/arm2r/elbowr/arm3r/arm4r/handr/ballHolder");
		AddBaseVisuals();
		headTf = GetVisual("main").gameObject.transform.Find("root/sp1/sp2/sp3/neck/head");
		hatTf = GetVisual("main").gameObject.transform.Find("root/sp1/sp2/sp3/neck/head/hat");
	}

	public override void AfterAnimationUpdate()
	{
		// This only ever writes a zero scale, and only while visualChange is true. Nothing in this
		// class sets the scale back. base.AfterAnimationUpdate runs after the write in either
		// case.
		if (visualChange)
		{
			hatTf.localScale = Vector3.zero;
		}
		base.AfterAnimationUpdate();
	}

	public override void SetEntityAnimations()
	{
		AddClipsToAnimInfo();
		SetAnimInfo("idle", (floatf)0.1m, true, "", 0f, false);
		SetAnimInfo("jump", (floatf)0.1m, false, "jumpHold", 0f, false);
		SetAnimInfo("jumpForward", (floatf)0.1m, false, "jumpForwardHold", 0f, false);
		SetAnimInfo("jumpForwardHold", (floatf)0.1m, true, "", 0f, false);
		// doubleJump and jumpTeleportEnd both lead into fallHold, the same clip the jump-to-fall
		// transitions end in.
		SetAnimInfo("doubleJump", (floatf)0.1m, false, "fallHold", 0f, false);
		SetAnimInfo("jumpTeleportEnd", (floatf)0.1m, false, "fallHold", 0f, false);
		SetAnimInfo("jumpToFall", (floatf)0.1m, false, "fallHold", 0f, false);
		SetAnimInfo("jumpForwardToFall", (floatf)0.1m, false, "fallHold", 0f, false);
		SetAnimInfo("land", (floatf)0.1m, false, "idle", 0f, false);
		SetAnimInfo("abilityLand", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("getUp", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("startRun", (floatf)0.1m, false, "startRunToRun", 0f, false);
		SetAnimInfo("startRunToRun", (floatf)0.1m, false, "run", 0f, false);
		SetAnimInfo("turnRun", (floatf)0.1m, false, "run", 0f, false);
		SetAnimInfo("stop", (floatf)0.1m, false, "idle", 0f, false);
		// crouchIn and crouchOut pass false as the third argument, while crouch passes true.
		SetAnimInfo("crouchIn", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("crouchOut", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("crouch", (floatf)0.1m, true, "", 0f, false);
		SetAnimInfo("turn", (floatf)0.1m, false, "idle", 0f, false);
		SetAnimInfo("swingHit", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("downSwingHit", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("smashFrontHit", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("smashOverheadHit", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("lieDown", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("knockback", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("groundKnockback", (floatf)0.1m, false, "idle", 0f, false);
		SetAnimInfo("groundParryKnockback", (floatf)0.1m, false, "idle", 0f, false);
		TurnAllEffectVisualsOff();
	}
}
