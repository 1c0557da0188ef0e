using UnityEngine;

/// <summary>
/// Pull off a sick taunt.
/// </summary>
public class TauntAbility : Ability
{
    /// <summary>
    /// Defines the States and public behaviour belonging to Taunting.
    /// </summary>
    /// <param name="abilityEntity">The reference Entity holding this ability.</param>
    public TauntAbility(AbilityEntity abilityEntity)
    {
        Init("taunt", abilityEntity, InputAction.TAUNT, AbilityGroundType.GROUND);
        AddState(new AbilityState("TAUNT1", "taunt", entity.expressTauntPhase1Duration));
        AddState(new AbilityState("TAUNT2", string.Empty, entity.expressTauntPhase2Duration));
    }

    /// <summary>
    /// Events that happen at certain times within a State.
    /// </summary>
    /// <param name="state">The current state of this Ability.</param>
    public override void SetAbilityState(string state)
    {
        // Effects run on entering the second phase, before the base class switches the state.
        if (state == "TAUNT2")
        {
            if (DebugSettings.instance.doEclipseOnTaunt) BG.FlipBGState();

            // Holding up and bunt together toggles the visual change, so a second such taunt
            // undoes it.
            if(entity.GetInput(InputAction.UP) && entity.GetInput(InputAction.BUNT)){
                entity.visualChange = !entity.visualChange;
            }

            entity.DoTauntEffects();

            // Tops up energy only when it is above zero and one short of the setting or more; for
            // example, a setting of 5 with energy 4 gives 5.
            if (entity.abilityData.energy > 0 && entity.abilityData.energy + 1 >= GameSettings.current.energy) entity.AddEnergy(1, false);
        }
        base.SetAbilityState(state);
    }
}
