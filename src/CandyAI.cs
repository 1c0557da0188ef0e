/*
 * A PlayerAI variant with jump range 4 that arms its special at each swing when CanSpecial allows
 * and fires it at a random moment in its remaining hitstun once hit pause ends.
 */
using UnityEngine;

using BoxCollection = System.Collections.Generic.List<Box>;
using BoxTags = System.Collections.Generic.List<string>;

public class CandyAI : PlayerAI
{
    public CandyAI(PlayerEntity _body, int _aiLevel) : base(_body, _aiLevel)
    {
        jumpRange = 4f;
    }

    public override void ActivateSwing(int inputAction, int framesTillImpact = 100)
    {
        base.ActivateSwing(inputAction, framesTillImpact);
        activateSpecial = CanSpecial();
        inHitStun = false;
        activateSpecialAtTime = 0;
    }

    public override void UpdateHitpause()
    {
        base.UpdateHitpause();
        if (body.playerData.hitPauseState == HitPauseState.NONE && body.HasFullEnergy() && activateSpecial)
        {
            if(inHitStun == false)
            {
                inHitStun = true;
                // The trigger time is drawn once, uniformly up to the remaining hitstun; with 0.5
                // remaining and a draw of 0.4 it is 0.2, and Swing fires once less than 0.2
                // remains.
                activateSpecialAtTime = Random.value * body.RemainingHitstunTime();
            }
            if(body.RemainingHitstunTime() < activateSpecialAtTime)
            {
                Swing();
            }
        }
    }

    public override void GetUpAboveJumpRange()
    {
        Jump();
        if (body.OnGround() == false && body.IsInApex(body.playerData.velocity.y))
        {
            SetInput(InputAction.JUMP, 100, true);
        }
    }
}
