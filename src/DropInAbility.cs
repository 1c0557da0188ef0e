using UnityEngine;

/// <summary>
/// Drop into the stage with an animated camera.
/// </summary>
public class DropInAbility : Ability
{
    private Transform camController;
    private Transform lightController;
    private Transform FOVSlider;

    /// <summary>
    /// Defines the States and public behaviour belonging to Dropping In.
    /// </summary>
    /// <param name="abilityEntity">The reference Entity holding this ability.</param>
    public DropInAbility(AbilityEntity abilityEntity)
    {
        // No input is bound, so this ability only starts when triggered from code.
        Init("dropIn", abilityEntity, InputAction.NONE, AbilityGroundType.BOTH, int.MaxValue, false);
        activatedByHand = true;

        AddState(new AbilityState("DROP_IN", "dropIn", 0.4f, string.Empty, AbilityGroundType.AIR));
        AddState(new AbilityState("DROP_IN_LAND", string.Empty, 2.85f, string.Empty, AbilityGroundType.AIR));
        AddState(new AbilityState("DROP_IN_BREAK_GLASS", string.Empty, 5f, string.Empty, AbilityGroundType.AIR));

        // Searches only the direct children of the main visual and stops once both controllers are
        // found; the FOV slider is taken to be the first child of the camera controller.
        foreach (Transform child in entity.GetVisual("main").gameObject.transform)
        {
            if (child.name == "cameraController")
            {
                camController = child;
                FOVSlider = camController.GetChild(0);
            }
            else if (child.name == "lightController")
            {
                lightController = child;
            }

            if (camController != null && lightController != null) break;
        }
    }

    /// <summary>
    /// Update the camera field of view while this ability is active.
    /// </summary>
    public override void AfterAnimationUpdate()
    {
        if (entity.GetCurrentAbility() == this)
        {
            // The slider's negated local z is the field of view in this visual; with no slider it
            // falls back to 100, which becomes 56.25 after scaling.
            float slider = FOVSlider != null ? FOVSlider.localPosition.z * -1f: 100f;
            // The factor 0.5625 equals 9/16, so the value is scaled by the screen aspect.
            GameCamera.instance.SetFOV(slider * .5625f);
        }
    }

    /// <summary>
    /// Events that happen at certain times within a State.
    /// </summary>
    /// <param name="state">The current state of this Ability.</param>
    public override void SetAbilityState(string state)
    {
        if (state == "DROP_IN")
        {
            // Places the entity at height 0 inside the stage before the camera is attached to it.
            entity.SetPositionY(0);
            entity.ClampWithinStage();

            GameCamera.isBeingAnimed = true;

            Transform tr = GameCamera.tfCamRoot;
            // The camera root is reparented under the animated controller and zeroed so that it
            // follows the animation exactly; Stop must undo this.
            tr.parent = camController;
            tr.localPosition = Vector3.zero;
            tr.localRotation = Quaternion.identity;

            GameCamera.instance.SetFarPlaneGameplay(100);
        }
        else if (state == "DROP_IN_LAND")
        {
            AudioHandler.PlaySfx(Sfx.SMASH_VOLLEYBALL);
        }
        else if (state == "DROP_IN_BREAK_GLASS")
        {
            BG.SetState(BGState.ECLIPSE);
            AudioHandler.PlaySfx(Sfx.HIT_STRONG);
            entity.PlayVoice(Voice.SPECIAL_ACTIVATION);
        }

        base.SetAbilityState(state);
    }

    public override void InterruptAbility()
    {
        base.InterruptAbility();

        // Both interruption and normal completion restore the camera, so it is never left parented
        // to the entity.
        Stop();
    }

    public void Stop()
    {
        GameCamera.ResetCamera();
    }

    public override void EndAbility()
    {
        base.EndAbility();

        Stop();
    }
}
