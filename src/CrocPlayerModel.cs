/*
 * Sets up the crocodile player's visible model and animation table. SetEntityVisuals loads the
 * model values for the current character and variant, applies their scale, and attaches them as
 * the "main" visual. After AddBaseVisuals it caches the throwing-hand and head bones by fixed
 * hierarchy paths. SetEntityAnimations registers per-clip settings once AddClipsToAnimInfo has
 * run, including the eat and spit clips, and finishes by turning all effect visuals off.
 */
using UnityEngine;

public class CrocPlayerModel : CrocPlayer
{
	public override void SetEntityVisuals()
	{
		ModelValues characterModelValues = Assets.GetCharacterModelValues(character, variant);
		standardScale = characterModelValues.scale;
		SetVisualModel("main", characterModelValues, false, true);
		// Unlike the cop's path, this one has no elbow bone between arm1l and arm2l. The path must
		// follow this model's own hierarchy, or Find returns null.
		throwingHand = GetVisual("main").gameObject.transform.Find("root/sp1/sp2/sp3/shldl/arm1l/arm2l/arm3l/handl/ballHolder");
		AddBaseVisuals();
		headTf = GetVisual("main").gameObject.transform.Find("root/sp1/sp2/sp3/neck/head");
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
		// startRun names no follow-on clip here, so it does not chain into startRunToRun as it
		// does for most other characters. startRunToRun still leads to run, and it passes 1 rather
		// than 0.1.
		SetAnimInfo("startRun", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("startRunToRun", (floatf)1, false, "run", 0f, false);
		SetAnimInfo("stop", (floatf)0.1m, false, "idle", 0f, false);
		SetAnimInfo("turn", (floatf)0.1m, false, "idle", 0f, false);
		// Among these models, only this character registers the eat clip and the three spit
		// directions.
		SetAnimInfo("eat", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("spitWindUp", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("spitDown", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("spitForward", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("spitUp", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("getHit", (floatf)1, false, "", 0f, false);
		SetAnimInfo("lieDown", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("knockback", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("swing", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("swingOut", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("bunt", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("buntOut", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("smashFrontHit", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("smashOverheadHit", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("downSwingHit", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("taunt", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("groundKnockback", (floatf)0.1m, false, "idle", 0f, false);
		SetAnimInfo("groundParryKnockback", (floatf)0.1m, false, "idle", 0f, false);
		TurnAllEffectVisualsOff();
	}

	/// <summary>
	/// Unity's per-frame Update message with an empty body, so no per-frame work happens here.
	/// </summary>
	private void Update()
	{
	}
}
