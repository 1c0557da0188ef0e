/*
 * Builds the cop player's visible model and animation table, and hides the cuff hook while its
 * chain is active. SetEntityVisuals loads the model values for the current character and variant
 * and attaches the "main" model. It then caches bone transforms found by fixed hierarchy paths and
 * adds a Chain component to the hook bone. AfterAnimationUpdate reads that component on each
 * update to scale the hook, so SetEntityVisuals must have run first. SetEntityAnimations registers
 * per-clip settings once AddClipsToAnimInfo has run, and ends by switching effect visuals off.
 */
using UnityEngine;

public class CopPlayerModel : CopPlayer
{
	/// <summary>
	/// Hook bone on the cuff gun. Its GameObject also carries the Chain, so both exist only after
	/// SetEntityVisuals has run.
	/// </summary>
	private Transform _Hook;

	public override void SetEntityVisuals()
	{
		ModelValues characterModelValues = Assets.GetCharacterModelValues(character, variant);
		standardScale = characterModelValues.scale;
		SetVisualModel("main", characterModelValues, false, true);
		// Bone paths must match the model's hierarchy exactly. Transform.Find returns null when
		// any segment is missing, and the error only shows up later, where the transform is used.
		throwingHand = GetVisual("main").gameObject.transform.Find("root/sp1/sp2/sp3/shldl/arm1l/elbowl/arm2l/arm3l/handl/ballHolder");
		AddBaseVisuals();
		headTf = GetVisual("main").gameObject.transform.Find("root/sp1/sp2/sp3/neck/head");
		_Hook = GetVisual("main").gameObject.transform.Find("root/sp1/sp2/sp3/shldr/arm1r/elbowr/arm2r/arm3r/cuffGun/cuff1");
		// If the cuff1 path is not found, _Hook is null, this line throws, and the Chain is never
		// created.
		chain = _Hook.gameObject.AddComponent<Chain>();
	}

	public override void AfterAnimationUpdate()
	{
		// Scale zero hides the hook and its children while the chain is enabled, and scale one
		// brings them back. Both branches write on every update, so the hook does not stay hidden
		// once the chain is disabled.
		if (chain.enabled)
		{
			_Hook.localScale = Vector3.zero;
		}
		else
		{
			_Hook.localScale = Vector3.one;
		}
		base.AfterAnimationUpdate();
	}

	public override void SetEntityAnimations()
	{
		AddClipsToAnimInfo();
		// The fourth argument names a follow-on clip, which forms chains such as startRun, then
		// startRunToRun, then run. In this file the third argument is true only for idle, run,
		// fallHold and the crouch clips.
		SetAnimInfo("idle", (floatf)0.1m, true, "", 0f, false);
		SetAnimInfo("run", (floatf)0.1m, true, "", 0f, false);
		SetAnimInfo("startRun", (floatf)0.1m, false, "startRunToRun", 0f, false);
		SetAnimInfo("startRunToRun", (floatf)0.1m, false, "run", 0f, false);
		SetAnimInfo("stop", (floatf)0.1m, false, "idle", 0f, false);
		SetAnimInfo("jump", (floatf)0.1m, false, "jumpHold", 0f, false);
		SetAnimInfo("jumpForward", (floatf)0.1m, false, "jumpForwardHold", 0f, false);
		SetAnimInfo("doubleJump", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("jumpToFall", (floatf)0.1m, false, "fallHold", 0f, false);
		SetAnimInfo("jumpForwardToFall", (floatf)0.1m, false, "fallHold", 0f, false);
		SetAnimInfo("fallHold", (floatf)0.1m, true, "", 0f, false);
		SetAnimInfo("abilityLand", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("getUp", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("land", (floatf)0.1m, false, "idle", 0f, false);
		// stop is registered a second time here, with the same arguments as the earlier call.
		SetAnimInfo("stop", (floatf)0.1m, false, "idle", 0f, false);
		SetAnimInfo("crouchIn", (floatf)0.1m, true, "", 0f, false);
		SetAnimInfo("crouchOut", (floatf)0.1m, true, "", 0f, false);
		SetAnimInfo("crouch", (floatf)0.1m, true, "", 0f, false);
		SetAnimInfo("turn", (floatf)0.1m, false, "idle", 0f, false);
		SetAnimInfo("turnRun", (floatf)0.1m, false, "run", 0f, false);
		// The four hit clips pass 1 as the first value, where the other clips pass 0.1.
		SetAnimInfo("smashOverheadHit", (floatf)1, false, "", 0f, false);
		SetAnimInfo("smashFrontHit", (floatf)1, false, "", 0f, false);
		SetAnimInfo("swingHit", (floatf)1, false, "", 0f, false);
		SetAnimInfo("downSwingHit", (floatf)1, false, "", 0f, false);
		SetAnimInfo("lieDown", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("knockback", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("groundKnockback", (floatf)0.1m, false, "idle", 0f, false);
		SetAnimInfo("groundParryKnockback", (floatf)0.1m, false, "idle", 0f, false);
		SetAnimInfo("cuffPull", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("cuffHookshot", (floatf)0.1m, false, "", 0f, false);
		TurnAllEffectVisualsOff();
	}
}
