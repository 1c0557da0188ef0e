/*
 * Builds this character's model with a separate run-legs visual, and caches the head, taunt hat,
 * hat and four jaw bones. After each animation update, it may force the jaw closed depending on
 * the variant and the Q key, scales the taunt hat by the head-size setting, and hides both hats
 * while visualChange is set. PlayAnim on the main visual mirrors run clips onto the legs visual
 * and turns the legs off otherwise. Silhouette mode swaps materials on both visuals.
 */
using UnityEngine;


public class CandyPlayerModel : CandyPlayer
{
    private Transform tauntHatTf;

    private Transform hatTf;
    private Transform jaw1Tf;
    private Transform jaw2Tf;
    private Transform jaw3Tf;
    private Transform jaw4Tf;
    
    private float jawAnim;





    #region UNITY_STUFF

    public override void SetEntityVisuals()
    {
        ModelValues charModelValues = Assets.GetCharacterModelValues(character, variant);

        standardScale = charModelValues.scale;

        SetVisualModel("main", charModelValues);

        #region LEGS
        // The legs visual shares the main model's materials and standardScale, which must already
        // be set above. 74 is passed as an extra argument.
        SetVisualModel("runLegsVisual", ModelValues.GameCharacterModel(Character.CANDY, "runLegs", charModelValues.GetMaterials(), standardScale, 74));

        #endregion

        throwingHand = GetVisual("main").gameObject.transform.Find("root/sp1/sp2/sp3/sp4/sp5/shldl/arm1l/elbowl/arm2l/arm3l/handl/ballHolder");

        Transform mainTf = GetVisual("main").gameObject.transform;

        AddBaseVisuals();

        headTf = mainTf.Find("root/sp1/sp2/sp3/sp4/sp5/neck/head");

        tauntHatTf = mainTf.Find("tauntPropbone1");


        // The hat and jaws sit under centerhead below the head, so headTf must be found first.
        Transform top = headTf.Find("centerhead");

        hatTf = top.Find("hat");

        jaw1Tf = top.Find("jaw1");
        jaw2Tf = top.Find("jaw2");
        jaw3Tf = top.Find("jaw3");
        jaw4Tf = top.Find("jaw4");
    }

    public override void AfterAnimationUpdate()
    {
        base.AfterAnimationUpdate();

        // Q flips the default. The MODEL_ALT variants close the jaw unless Q is held; the others
        // close it only while Q is held.
        if(variant == CharacterVariant.MODEL_ALT || variant == CharacterVariant.MODEL_ALT2)
        {
            if (!UnityEngine.Input.GetKey(KeyCode.Q))
            {
                CloseJaw();
            }
        }
        else if (UnityEngine.Input.GetKey(KeyCode.Q))
        {
            CloseJaw();
        }

        // The taunt hat scales with the head-size setting: a setting of 0 gives 1, and 1 gives
        // 1.5.
        tauntHatTf.localScale = Vector3.one * (1 + GameSettings.current.Get(GameSetting.HEAD_SIZE) * .5f);


        if(visualChange)
        {
            // Zeroing comes after the scaling above, so while visualChange is set both hats stay
            // hidden every frame.
            tauntHatTf.localScale = hatTf.localScale = Vector3.zero;
        }
    }

    public void CloseJaw()
    {
        // The four jaw bones get fixed rotations that differ only in their X angle.
        jaw1Tf.localRotation = Quaternion.Euler(357.455f, 270, 90);
        jaw2Tf.localRotation = Quaternion.Euler(20.617f, 270, 90);
        jaw3Tf.localRotation = Quaternion.Euler(43.779f, 270, 90);
        jaw4Tf.localRotation = Quaternion.Euler(66.942f, 270, 90);
    }

    public override void ChangeIntoSilhouette(bool set)
    {
        if(set)
        {
            GetVisual("main").SetAllMaterials(new Material[] { silhouetteMat }, silhouetteMat);
            // On the legs visual only the main materials are swapped. ResetMaterials restores both
            // visuals when leaving silhouette mode.
            GetVisual("runLegsVisual").SetMainMaterials(new Material[] { silhouetteMat });
        }
        else
        {
            GetVisual("main").ResetMaterials();
            GetVisual("runLegsVisual").ResetMaterials();
        }
    }


    public override void PlayAnim(string animName, string onVisual = "main")
    {
        if(onVisual == "main")
        {
            // LegsAnim calls base.PlayAnim directly, so driving the legs never re-enters this
            // override.
            LegsAnim(animName);
        }

        base.PlayAnim(animName, onVisual);
    }

    public void LegsAnim(string animName)
    {
        // Any clip whose name contains run or Run (run, startRun, startRunToRun, turnRun) shows
        // the legs. startRun gets runLegsStartRun and all the others get runLegsRun; every other
        // clip switches the legs off.
        if(animName.Contains("run") || animName.Contains("Run"))
        {
            if(animName == "startRun")
            {
                base.PlayAnim("runLegsStartRun", "runLegsVisual");
            }
            else
            {
                base.PlayAnim("runLegsRun", "runLegsVisual");
            }

            return;
        }

        base.PlayAnim("off", "runLegsVisual");
    }

    #endregion

    #region ANIMATIONS
    public override void SetEntityAnimations()
    {
        AddClipsToAnimInfo();

        SetAnimInfo("jump", (1f));
        SetAnimInfo("jumpToFall", (1f), false, "fallHold");
        SetAnimInfo("land", (1f), false, "idle");
        SetAnimInfo("getUp", (1f));

        SetAnimInfo("jumpForward", (1f));
        SetAnimInfo("jumpForwardHold", (1f), false, "jumpForwardToFall");
        SetAnimInfo("jumpForwardToFall", (1f), false, "fallHold");

        SetAnimInfo("doubleJump", (1f), false, "fallHold");



        SetAnimInfo("stop", (1f), false, "idle");
        SetAnimInfo("turn", (1f), false, string.Empty, 0f, true);
        SetAnimInfo("turnRun", (1f), false, string.Empty, 0f, true);

        // This setting is registered for the legs visual's run clip, which is played on
        // runLegsVisual rather than main.
        SetAnimInfo("runLegsRun", (1f), true);

        SetAnimInfo("downSwingHit", (1f));
        SetAnimInfo("smashFrontHit", (1f));
        SetAnimInfo("smashOverheadHit", (1f));
        SetAnimInfo("swingHit", (1f));

        SetAnimInfo("lieDown", (1f));

        SetAnimInfo("groundKnockback", (1f), false, "idle");
        SetAnimInfo("groundParryKnockback", (1f), false, "idle");

        //other visuals
        TurnAllEffectVisualsOff();
    }
    #endregion
}
