/*
 * Base for special abilities: Init adds GRAB as a secondary input, every added state is set to
 * unique gravity, and CheckActivation admits the special only outside hit pause when the entity's
 * checks allow it.
 */
using UnityEngine;

public class SpecialAbility : Ability
{
    public SpecialAbility()
    {
    }

    public override void Init(string _name, AbilityEntity _abilityEntity, int _input, AbilityGroundType _abilityGroundType = AbilityGroundType.BOTH, int _directionalInput = int.MaxValue, bool _activatedByHand = false, PlayerState _playerState = PlayerState.ACTION)
    {
        base.Init(_name, _abilityEntity, _input, _abilityGroundType, _directionalInput, _activatedByHand, _playerState);

        secondaryInput = InputAction.GRAB;
    }

    public override AbilityState AddState(AbilityState state)
    {
        state.useUniqueGravity = true;
        return base.AddState(state);
    }
        
    public override AbilityState AddSingleState(AbilityState state)
    {
        state.useUniqueGravity = true;
        return base.AddSingleState(state);
    }

    public override bool CheckActivation(bool newPress = true)
    {
        // Needs a new press of the main input, the secondary input merely held, or a buffered
        // special; CanActivateSpecialOnThing must then also pass.
        if (data.hitPauseState == HitPauseState.NONE && entity.CanActivateSpecialFromHitstun() && ((entity.GetInputNew(input) || entity.GetInput(secondaryInput)) || data.bufferedSpecial))
        {
            if(entity.CanActivateSpecialOnThing())
            {
                return true;
            }
        }

        return false;
    }
}
