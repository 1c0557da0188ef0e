/*
 * Sets up the robot player's visible model and animation table, and flips its cap while
 * visualChange is set. SetEntityVisuals attaches the "main" model from the current character and
 * variant values. It also caches the left throwing-hand, head and cap bones. AfterAnimationUpdate
 * rotates the cap cached there, so SetEntityVisuals must have run first. SetEntityAnimations
 * registers clip settings, including the ceiling-ride start and taunt, and then turns all effect
 * visuals off.
 */
using UnityEngine;

public class RobotPlayerModel : RobotPlayer
{
	private Transform capTf;

	public override void SetEntityVisuals()
	{
		ModelValues characterModelValues = Assets.GetCharacterModelValues(character, variant);
		standardScale = characterModelValues.scale;
		SetVisualModel("main", characterModelValues, false, true);
		// This rig has no neck or elbow bones. The hand sits under shoulderL/armL1/armL2, and the
		// head sits directly under sp3.
		throwingHand = GetVisual("main").gameObject.transform.Find("root/sp1/sp2/sp3/shoulderL/armL1/armL2/handL/ballHolder");
		AddBaseVisuals();
		headTf = GetVisual("main").gameObject.transform.Find("root/sp1/sp2/sp3/head");
		capTf = GetVisual("main").gameObject.transform.Find("root/sp1/sp2/sp3/head/cap");
	}

	public override void AfterAnimationUpdate()
	{
		if (visualChange)
		{
			// This sets an absolute local rotation of 180 degrees about X, replacing the cap's
			// current rotation rather than adding to it.
			capTf.localRotation = Quaternion.Euler(180f, 0f, 0f);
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
		SetAnimInfo("doubleJump", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("startRun", (floatf)0.1m, false, "startRunToRun", 0f, false);
		SetAnimInfo("startRunToRun", (floatf)0.1m, false, "run", 0f, false);
		SetAnimInfo("stop", (floatf)0.1m, false, "idle", 0f, false);
		SetAnimInfo("lieDown", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("groundKnockback", (floatf)0.1m, false, "idle", 0f, false);
		SetAnimInfo("turn", (floatf)0.1m, false, "idle", 0f, false);
		SetAnimInfo("turnRun", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("downSwingHit", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("smashFrontHit", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("smashOverheadHit", (floatf)0.1m, false, "", 0f, false);
		// startCeilingRide leads into ceilingRide. Above, turn leads back to idle, while turnRun
		// names no follow-on clip.
		SetAnimInfo("startCeilingRide", (floatf)0.1m, false, "ceilingRide", 0f, false);
		SetAnimInfo("taunt", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("groundParryKnockback", (floatf)0.1m, false, "idle", 0f, false);
		TurnAllEffectVisualsOff();
	}
}
