/*
 * Sets up the kid player's visible model and animation table. SetEntityVisuals loads the model
 * values for the current character and variant and attaches the "main" model. It then finds the
 * throwing-hand and head bones along this model's longer spine chain. SetEntityAnimations
 * registers clip settings once AddClipsToAnimInfo has run, including the wall and dash clips, and
 * then turns all effect visuals off.
 */
using UnityEngine;

public class KidPlayerModel : KidPlayer
{
	public override void SetEntityVisuals()
	{
		ModelValues characterModelValues = Assets.GetCharacterModelValues(character, variant);
		standardScale = characterModelValues.scale;
		SetVisualModel("main", characterModelValues, false, true);
		// The spine here runs through sp4 and sp5 before the shoulder and neck. Both paths must
		// keep that depth, or Find returns null.
		throwingHand = GetVisual("main").gameObject.transform.Find("root/sp1/sp2/sp3/sp4/sp5/shldr/arm1r/elbowr/arm2r/arm3r/handr/ballHolder");
		AddBaseVisuals();
		headTf = GetVisual("main").gameObject.transform.Find("root/sp1/sp2/sp3/sp4/sp5/neck/head");
	}

	public override void SetEntityAnimations()
	{
		AddClipsToAnimInfo();
		// The jump clips, doubleJump, startRunToRun, getHit and wallJump pass 1 as the first
		// value. Most other clips pass 0.1.
		SetAnimInfo("jump", (floatf)1m, false, "", 0f, false);
		SetAnimInfo("jumpToFall", (floatf)1m, false, "fallHold", 0f, false);
		SetAnimInfo("jumpForward", (floatf)1m, false, "", 0f, false);
		SetAnimInfo("jumpForwardToFall", (floatf)1m, false, "fallHold", 0f, false);
		SetAnimInfo("land", (floatf)0.1m, false, "idle", 0f, false);
		SetAnimInfo("abilityLand", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("getUp", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("doubleJump", (floatf)1m, false, "", 0f, false);
		SetAnimInfo("startRun", (floatf)0.1m, false, "startRunToRun", 0f, false);
		SetAnimInfo("startRunToRun", (floatf)1, false, "run", 0f, false);
		SetAnimInfo("stop", (floatf)0.1m, false, "idle", 0f, false);
		SetAnimInfo("turn", (floatf)0.1m, false, "idle", 0f, false);
		SetAnimInfo("swingHit", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("downSwingHit", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("smashFrontHit", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("smashOverheadHit", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("getHit", (floatf)1, false, "", 0f, false);
		// groundKnockback is registered here with 1 and no follow-on clip, and again further down
		// with 0.1 and idle. The two calls run in that order.
		SetAnimInfo("groundKnockback", (floatf)1, false, "", 0f, false);
		SetAnimInfo("wallJump", (floatf)1, false, "fallHold", 0f, false);
		// wallSlideStart leads into wallSlide, just as wallJump above leads into fallHold.
		SetAnimInfo("wallSlideStart", (floatf)0.1m, false, "wallSlide", 0f, false);
		SetAnimInfo("lieDown", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("groundKnockback", (floatf)0.1m, false, "idle", 0f, false);
		SetAnimInfo("dash", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("dashIn", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("dashOut", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("groundParryKnockback", (floatf)0.1m, false, "idle", 0f, false);
		TurnAllEffectVisualsOff();
	}
}
