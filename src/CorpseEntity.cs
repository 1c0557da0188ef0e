/*
 * Spawns a character's corpse as a hittable item that flies off, spins and is not hit by stage
 * collision. SetCharacter must be called to give it a model and animation clips, because
 * SetEntityVisuals and SetEntityAnimations do nothing here. Spawn then launches it with a fixed
 * velocity and spin taken from its heading. Further hits raise its fly speed through the two
 * SetFlySpeed overrides.
 */
using UnityEngine;
using l;
using TMPro;

public class CorpseEntity : ItemEntity {
    public Character character = Character.NONE;
    public CorpseEntity() {}
    public override void Init(object data) {
        // Set before base.Init so the base initialisation already sees the corpse type.
        entityType = EntityType.CORPSE;
        base.Init(data);
        entityName = "Corpse";
    }
    public override void SetEntityVisuals() {
    }
    public override void SetEntityAnimations() {
    }
    public override void SetEntityValues() {
        itemType = ItemType.CORPSE;
        maxFlySpeed = new decimal(1000,0,0,false,1) * World.FPIXEL60_SIZE;
        minFlySpeed = new decimal(180,0,0,false,1) * World.FPIXEL60_SIZE;

        maxGravity = new decimal(12000,0,0,false,1) * World.FPIXEL_SIZE;

        buntUpSpeed = new decimal(180,0,0,false,1);

        // A duration of -1, instead of a positive lifetime like the bomb's.
        duration = -1;
        gravity = 27f * World.FPIXEL60_SIZE;

        canBeDamagedBy = ITEM_DAMAGE_TYPE.NOTHING;

        deacc = airDeacc = 6f * World.FPIXEL60_SIZE;
        hitstunDuration = 0;
        fullHp = 10;
        rotateByHit = true;
        itemData.hasStageCollision = false;
        itemData.canBeHitByPlayer = true;
        canHitPlayersInGeneral = false;
        ResetChangingDataValues();
        isCorpse = true;
        noGravityIfHit = true;
    }
    public void SetCharacter(Character setCharacter, CharacterVariant variant) {
        character = setCharacter;

        // Both alternate models map to the alternate corpse model, and every other variant maps to
        // the standard corpse.
        if (variant == CharacterVariant.MODEL_ALT || variant == CharacterVariant.MODEL_ALT2) {
            variant = CharacterVariant.MODEL_ALT_CORPSE;
        } else {
            variant = CharacterVariant.CORPSE;
        }

        ModelValues newModel = Assets.GetCharacterModelValues(character,variant);
        standardScale = newModel.scale;
        SetVisualModel("main",newModel,false);
        AddClipsToAnimInfo();
        switch (setCharacter) {
            case Character.KID:
                break;
            case Character.CANDY:
                break;
            default:
                // For every character except KID and CANDY, the knockback animation info is
                // overridden with 1.0.
                SetAnimInfo("knockback",new decimal(10,0,0,false,1));
                break;
        }
        DisableEffectGameObjects();
    }
    public override void SetEclipseShadowColor(bool pEclipseActive) {
    }
    private void DisableEffectGameObjects() {
        Renderer[] renderers = GetVisual("main").gameObject.GetComponentsInChildren<Renderer>();
        for (int i = 0; i < renderers.Length; i++) {
            // Matching is by substring of the renderer's object name, so any child whose name
            // contains "Effect" or "Prop" is deactivated.
            if (renderers[i].name.Contains("Effect") || renderers[i].name.Contains("Prop")) {
                renderers[i].gameObject.SetActive(false);
            }
        }
    }
    public override void Spawn() {
        GetVisual("main").SetVisualOffset(mainVisualOffset);
        ResetChangingDataValues();
        itemData.flySpeed = minFlySpeed;
        itemData.velocity.y = 10f * World.FPIXEL60_SIZE;
        // The spin direction flips with the heading: +21 for a non-zero heading, -21 otherwise.
        itemData.rotateSpeed = (int)itemData.heading != 0 ? new decimal(2100,0,0,false,2) : new decimal(2100,0,0,true,2);
        // Replaces the vertical speed set just above. The horizontal push is -12 unless the
        // heading is LEFT.
        itemData.velocity = new Vector2f((itemData.heading != Side.LEFT ? -12f : 12f),12) * World.FPIXEL60_SIZE;
        PlayAnim("knockback","main");
    }
    public override floatf SetFlySpeedOnHit(int charge) {
        // Each hit adds (1 + charge) pixel-per-frame units, e.g. charge 2 adds 3.
        return SetFlySpeed(hitableData.flySpeed + (1 + charge) * World.FPIXEL60_SIZE,true);
    }
    public override floatf SetFlySpeedMultiplied(floatf multiplier) {
        return SetFlySpeed(hitableData.flySpeed * multiplier,true);
    }
}
