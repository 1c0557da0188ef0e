/*
 * Sets up this character's model plus two flame visuals parented to the lower leg bones, and keeps
 * those flames in step with the main animation. PlayAnim on the main visual first switches both
 * flames to boost or off, then plays the requested clip. AfterAnimationUpdate writes the flame
 * rotation back each frame after the base update. GravityOffAnimation picks airborne clips (float,
 * flyUp, run and their transitions) from vertical velocity, ceiling contact, held direction and
 * heading. SetEntityAnimations registers the chains those choices rely on.
 */
using UnityEngine;


public class BossPlayerModel : BossPlayer
{

    public override void SetEntityVisuals()
    {
        ModelValues charModelValues = Assets.GetCharacterModelValues(character, variant);

        standardScale = charModelValues.scale;

        // pxHeight is twice the model offset; for example, an offset of 63 gives 126.
        pxHeight = charModelValues.offset * 2;

        SetVisualModel("main", charModelValues);

        throwingHand = GetVisual("main").gameObject.transform.Find("root/sp1/sp2/sp3/arm1r/arm2r/arm3r/handr/ballHolder");

        //extra visuals
        SetVisualModel("boostFlameL",
            ModelValues.GameCharacterModel(Character.BOSS, "boostFlame", charModelValues.GetMaterials(), .6f));
        // Reparenting moves the flame under the left lower leg bone. The position and rotation set
        // right after are therefore relative to that bone.
        GetVisual("boostFlameL").gameObject.transform.parent =
            GetVisual("main").gameObject.transform.Find("root/leg1l/leg2l").gameObject.transform;
        GetVisual("boostFlameL").gameObject.transform.localPosition = Vector3.left * .5f;
        GetVisual("boostFlameL").gameObject.transform.localRotation = Quaternion.Euler(0, 0, 270f);

        SetVisualModel("boostFlameR",
            ModelValues.GameCharacterModel(Character.BOSS, "boostFlame", charModelValues.GetMaterials(), .6f));
        GetVisual("boostFlameR").gameObject.transform.parent =
            GetVisual("main").gameObject.transform.Find("root/leg1r/leg2r").gameObject.transform;
        GetVisual("boostFlameR").gameObject.transform.localPosition = Vector3.left * .5f;
        GetVisual("boostFlameR").gameObject.transform.localRotation = Quaternion.Euler(0, 0, 270f);


        AddBaseVisuals();

        headTf = GetVisual("main").gameObject.transform.Find("root/sp1/sp2/sp3/head");
    }

    public override void AfterAnimationUpdate()
    {
        base.AfterAnimationUpdate();
        // Both flames are put back to 270 degrees about Z after base.AfterAnimationUpdate,
        // replacing whatever rotation that step left on them.
        GetVisual("boostFlameL").gameObject.transform.localRotation = Quaternion.Euler(0, 0, 270f);
        GetVisual("boostFlameR").gameObject.transform.localRotation = Quaternion.Euler(0, 0, 270f);
    }


    public override void PlayAnim(string animName, string onVisual = "main")
    {
        // Only calls aimed at the main visual switch the flames. The calls below pass a flame
        // visual name, so they skip this block and go straight to base.PlayAnim without looping.
        if(onVisual == "main")
        {
            // The flames boost while gravityOff is set, or for any clip containing "Run"
            // (startRun, startRunToRun, turnRun), or for run, jump or jumpForward. run is listed
            // separately because Contains is case-sensitive.
            if(abilityData.gravityOff || animName.Contains("Run") || animName == "run" || animName == "jump" || animName == "jumpForward")
            {
                PlayAnim("boost", "boostFlameL");
                PlayAnim("boost", "boostFlameR");
            }
            else
            {
                PlayAnim("off", "boostFlameL");
                PlayAnim("off", "boostFlameR");
            }
        }
        base.PlayAnim(animName, onVisual);
    }

    #region ANIMATIONS
    public override void GravityOffAnimation(Side direction)
    {
        floatf yVel = 0;

        // applyFloat is true unless the body is rising at 2 pixel units per step or faster. A
        // vertical velocity of 1 unit floats; 3 units goes to the else branch below.
        bool applyFloat = moveableData.velocity.y < yVel + 2f * World.FPIXEL60_SIZE;

        string currentAnim = GetAnimDataOfVisual("main").currentAnim;

        // With a direction given and left or right held, this block picks the clip and returns.
        // Otherwise control falls to the block below, which uses the same float condition.
        if (applyFloat || moveableData.onCeilingApprox)
        {
            if (direction != Side.NONE)
            {
                if (GetInput(InputAction.LEFT) || GetInput(InputAction.RIGHT))
                {
                    // Moving the way the model already faces starts or keeps a run. Moving the
                    // other way leaves a run through stopAir, a jump through jumpToFloat, or flyUp
                    // through flyUpToFloat.
                    if (moveableData.heading == direction)
                    {
                        if (currentAnim != "run" && currentAnim != "startRunToRun")
                        {
                            PlayAnim("startRun");
                        }
                    }
                    else
                    {
                        if (currentAnim == "run" || currentAnim == "startRun" || currentAnim == "startRunToRun")
                        {
                            PlayAnim("stopAir");
                        }
                        else if (currentAnim == "jump" ||
                            currentAnim == "jumpForward")
                        {
                            PlayAnim("jumpToFloat");
                        }
                        else if(currentAnim == "flyUp")
                        {
                            PlayAnim("flyUpToFloat");
                        }
                        else if (currentAnim != "jumpToFloat" && currentAnim != "flyUpToFloat" && currentAnim != "stopAir")
                        {
                            PlayAnim("float");
                        }
                    }
                    return;
                
                }          
            }
        }

        if (applyFloat || moveableData.onCeilingApprox)
        {
            if (currentAnim == "run" || currentAnim == "startRun" || currentAnim == "startRunToRun")
            {
                PlayAnim("stopAir");
            }
            else if (currentAnim == "jump" ||
                currentAnim == "jumpForward")
            {
                PlayAnim("jumpToFloat");
            }
            else if(currentAnim == "flyUp")
            {
                PlayAnim("flyUpToFloat");
            }
            else if(currentAnim != "jumpToFloat" && currentAnim != "flyUpToFloat" && currentAnim != "stopAir")
            {
                PlayAnim("float");
            }
        }
        else
        {
            // Set when velocity.x is beyond half of maxMove in the heading's direction, or that
            // direction is held. Heading is matched as integer value 0 on one side and Side.LEFT
            // on the other.
            bool decelerating = ((moveableData.velocity.x > maxMove * .5f || GetInput(InputAction.RIGHT)) && (int)moveableData.heading == 0) ||
                ((moveableData.velocity.x < -maxMove * .5f || GetInput(InputAction.LEFT)) && moveableData.heading == Side.LEFT);

            if (decelerating)
            {
                // startRun is not started over a run already in progress or a jump.
                if(currentAnim != "run" && currentAnim != "startRunToRun" && currentAnim != "jump" && currentAnim != "jumpForward")
                {
                    PlayAnim("startRun");
                }
            }
            else
            {
                // When not floating and not moving along the heading, the model rises through
                // floatToFlyUp, unless a jump or flyUp is already playing.
                if(currentAnim != "jump" && currentAnim != "jumpForward" && currentAnim != "flyUp")
                {
                    PlayAnim("floatToFlyUp");
                }
            }
        }
    }


    public override void SetEntityAnimations()
    {

        AddClipsToAnimInfo();

        SetAnimInfo("jumpToFall", 1, false, "fallHold");
        SetAnimInfo("jumpForwardToFall", 1, false, "fallHold");

        // These three chains, plus stopAir, are the transitions GravityOffAnimation relies on to
        // reach flyUp or float.
        SetAnimInfo("floatToFlyUp", 1, false, "flyUp");
        SetAnimInfo("jumpToFloat", 1, false, "float");
        SetAnimInfo("flyUpToFloat", 1, false, "float");

        SetAnimInfo("land", 1f, false, "idle");
        SetAnimInfo("abilityLand", 1f);

        SetAnimInfo("getUp", 1f);


        SetAnimInfo("stop", 1f, false, "idle");
        // stopAir ends in float, matching its use when a run is cut off in the air.
        SetAnimInfo("stopAir", 1f, false, "float");
        SetAnimInfo("crouch", 1f, true);



        SetAnimInfo("swingHit", 1f);
        SetAnimInfo("smash", 1f);
        SetAnimInfo("downSwingHit", 1f);
        SetAnimInfo("smashFrontHit", 1f);
        SetAnimInfo("smashOverheadHit", 1f);


        SetAnimInfo("startRun", 1f, false, "startRunToRun");
        SetAnimInfo("startRunToRun", 1f, false, "run");
        SetAnimInfo("turnRun", 1f, false, "run");



        SetAnimInfo("getHit", 1f);



        SetAnimInfo("taunt", 1f);


        SetAnimInfo("lieDown", 1f);

        SetAnimInfo("knockback", 1f, true);
        SetAnimInfo("groundKnockback", 1f, false, "idle");
        SetAnimInfo("groundParryKnockback", 1f, false, "idle");

        SetAnimInfo("dropIn", 1f);


        //other visuals
        TurnAllEffectVisualsOff();
    }
    #endregion
}
