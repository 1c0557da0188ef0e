/*
 * Builds this character's on-screen model: it loads model values for the character and variant,
 * attaches the main model, and caches the bones for the throwing hand, eye blink and head. After
 * each animation update, holding Q overrides the eye-blink bone. SetEntityAnimations registers
 * per-clip settings and then turns all effect visuals off.
 */
using UnityEngine;


public class BoomPlayerModel : BoomPlayer
{
    //Visual
    private Transform eyesTF;

    public override void SetEntityVisuals()
    {
        ModelValues charModelValues = Assets.GetCharacterModelValues(character, variant);

        standardScale = charModelValues.scale;

        SetVisualModel("main", charModelValues);

        throwingHand = GetVisual("main").gameObject.transform.Find(
            "root/sp1/sp2/sp3/sp4/sp5/shldr/arm1r/arm2r/elbowr/arm3r/arm4r/handr/ballHolder");
        // The blink bone is cached because AfterAnimationUpdate rotates it every frame. If the
        // path is not found in the model, Find returns null.
        eyesTF = GetVisual("main").gameObject.transform.Find("root/sp1/sp2/sp3/sp4/sp5/neck/head/blink");

        AddBaseVisuals();

        // The head bone is looked up after AddBaseVisuals, from the same main model as the hand
        // and blink bones.
        headTf = GetVisual("main").gameObject.transform.Find("root/sp1/sp2/sp3/sp4/sp5/neck/head");
    }

    public override void AfterAnimationUpdate()
    {
        if(UnityEngine.Input.GetKey(KeyCode.Q))
        {
            // While Q is held, the blink bone's local rotation is set to 270 degrees about Z. This
            // happens before base.AfterAnimationUpdate runs.
            eyesTF.localRotation = Quaternion.Euler(0, 0, 270f);
        }
        base.AfterAnimationUpdate();
    }

    #region ANIMATIONS
    public override void SetEntityAnimations()
    {

        AddClipsToAnimInfo();


        SetAnimInfo("jump", 1f); 
        SetAnimInfo("jumpToFall", 1f, false, "fallHold");
        SetAnimInfo("jumpForward", 1f);
        SetAnimInfo("jumpForwardToFall", 1f, false, "fallHold");

        SetAnimInfo("land", 1f, false, "idle");
        SetAnimInfo("abilityLand", 1f);

        SetAnimInfo("doubleJump", 1f);


        SetAnimInfo("startRun", 1f, false, "startRunToRun");
        SetAnimInfo("startRunToRun", 1f, false, "run");
        SetAnimInfo("stop", 1f, false, "idle");
        // Only turn and turnRun pass the extra arguments: an empty follow-up, 0 and true.
        SetAnimInfo("turn", 1f, false, string.Empty, 0f, true);
        SetAnimInfo("turnRun", 1f, false, string.Empty, 0f, true);


        SetAnimInfo("smashOverheadHit", 1f);
        SetAnimInfo("smashFrontHit", 1f);
        SetAnimInfo("swingHit", 1f);
        SetAnimInfo("downSwingHit", 1f);


        SetAnimInfo("lieDown", 1f);

        SetAnimInfo("knockback", 1f);
        SetAnimInfo("groundKnockback", 1f, false, "idle");
        SetAnimInfo("groundParryKnockback", 1f, false, "idle");

        //other visuals
        TurnAllEffectVisualsOff();
    }
    #endregion
}
