/*
 * Sets up the skate player's visible model and animation table, and picks float animations while
 * gravity is off. SetEntityVisuals attaches the "main" model and caches the hand, head and jaw
 * bones. AfterAnimationUpdate rotates the jaw while visualChange is set. GravityOffAnimation picks
 * among jumpToFloat, float, startFloatForward, floatForward and stopFloat, based on the current
 * clip, the held horizontal input, and whether the heading matches the given side. The follow-on
 * clips set in SetEntityAnimations finish those transitions: jumpToFloat and stopFloat lead to
 * float, and startFloatForward leads to floatForward.
 */
using UnityEngine;

public class SkatePlayerModel : SkatePlayer
{
	private Transform mouthCapTf;

	public override void SetEntityVisuals()
	{
		ModelValues characterModelValues = Assets.GetCharacterModelValues(character, variant);
		standardScale = characterModelValues.scale;
		SetVisualModel("main", characterModelValues, false, true);
		// This rig names its spine bones s1 to s3 rather than sp1 to sp3.
		throwingHand = GetVisual("main").gameObject.transform.Find("root/s1/s2/s3/shldl/arm1l/arm2l/elbowl/arm3l/handl/ballHolder");
		AddBaseVisuals();
		headTf = GetVisual("main").gameObject.transform.Find("root/s1/s2/s3/neck/head");
		mouthCapTf = GetVisual("main").gameObject.transform.Find("root/s1/s2/s3/neck/head/jaw1");
	}

	public override void AfterAnimationUpdate()
	{
		if (visualChange)
		{
			// This sets an absolute local rotation of 90 degrees about X on jaw1, replacing its
			// current rotation.
			mouthCapTf.localRotation = Quaternion.Euler(90f, 0f, 0f);
		}
		base.AfterAnimationUpdate();
	}

	public override void GravityOffAnimation(Side direction)
	{
		// The clip now playing on the main visual decides which transition, if any, is started.
		string currentAnim = GetAnimDataOfVisual("main").currentAnim;
		// Either horizontal input counts here. Which key is held is never compared with direction;
		// only the heading is.
		if (direction != Side.NONE && (GetInput(InputAction.LEFT) || GetInput(InputAction.RIGHT)))
		{
			// When facing the given side, a plain jump becomes jumpToFloat and a forward jump
			// becomes floatForward. Anything else except floatForward starts startFloatForward.
			// For example, with heading RIGHT, direction RIGHT and RIGHT held while in float,
			// startFloatForward plays.
			if (moveableData.heading == direction)
			{
				if (currentAnim == "jump")
				{
					PlayAnim("jumpToFloat", "main");
				}
				else if (currentAnim == "jumpForward")
				{
					PlayAnim("floatForward", "main");
				}
				else if (currentAnim != "floatForward")
				{
					PlayAnim("startFloatForward", "main");
				}
			}
			else if (currentAnim == "floatForward" || currentAnim == "startFloatForward")
			{
				PlayAnim("stopFloat", "main");
			}
			else if (currentAnim == "jump")
			{
				PlayAnim("jumpToFloat", "main");
			}
			else if (currentAnim == "jumpForward")
			{
				PlayAnim("floatForward", "main");
			}
			else if (currentAnim != "jumpToFloat" && currentAnim != "stopFloat")
			{
				PlayAnim("float", "main");
			}
		}
		else if (currentAnim == "floatForward" || currentAnim == "startFloatForward")
		{
			PlayAnim("stopFloat", "main");
		}
		else if (currentAnim == "jump" || currentAnim == "jumpForward")
		{
			PlayAnim("jumpToFloat", "main");
		}
		else if (currentAnim != "jumpToFloat" && currentAnim != "stopFloat")
		{
			PlayAnim("float", "main");
		}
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
		// These three follow-on links complete the transitions that GravityOffAnimation starts.
		SetAnimInfo("jumpToFloat", (floatf)0.1m, false, "float", 0f, false);
		SetAnimInfo("stopFloat", (floatf)0.1m, false, "float", 0f, false);
		SetAnimInfo("startFloatForward", (floatf)0.1m, false, "floatForward", 0f, false);
		SetAnimInfo("doubleJump", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("startRun", (floatf)0.1m, false, "startRunToRun", 0f, false);
		SetAnimInfo("startRunToRun", (floatf)0.1m, false, "run", 0f, false);
		SetAnimInfo("stop", (floatf)0.1m, false, "idle", 0f, false);
		SetAnimInfo("lieDown", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("turn", (floatf)0.1m, false, "idle", 0f, false);
		SetAnimInfo("turnRun", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("downSwingHit", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("smashFrontHit", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("smashOverheadHit", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("swingHit", (floatf)0.1m, false, "", 0f, false);
		SetAnimInfo("groundParryKnockback", (floatf)0.1m, false, "idle", 0f, false);
		SetAnimInfo("groundKnockback", (floatf)0.1m, false, "idle", 0f, false);
		SetAnimInfo("knockback", (floatf)0.1m, false, "", 0f, false);
		TurnAllEffectVisualsOff();
	}
}
