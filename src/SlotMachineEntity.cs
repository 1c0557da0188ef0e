/*
 * Animatable entity for the slot machine model: it registers the clips PowerupHandler plays,
 * builds a main visual from two materials on the gameplay layer, and each update advances its
 * animation, then copies its transform to Unity.
 */
using UnityEngine;

public class SlotMachineEntity : AnimatableEntity {

    public override void Init(object data) {

        base.Init(data);
        entityName = "SlotMachine";
    }

    public override void SetEntityAnimations() {

        AddClipsToAnimInfo();
        SetAnimInfo("in", 1f, false, string.Empty);
        SetAnimInfo("getBall", 1f, false, "roll");
        SetAnimInfo("out", 1f, false, "off");
        SetAnimInfo("result", 1f, false, string.Empty);
    }
    
    public override void SetEntityVisuals() {
        
        entityLayer = Layer.GAMEPLAY;
        SetVisualModel("main", ModelValues.GameModel("PowerupSlotMachine", new string[] {"PowerupSlotMat", "PowerupSlotRollingMat"}, 1f, 0, "noShadow"), true, false);
    }

    public override void UpdateEntity() {
        
        UpdateAnimatableEntity();
        UpdateUnityTransform();
    }
}
