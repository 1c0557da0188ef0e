/*
 * A PlayerAI variant with jump range 4 and one and a half times the special chance, which decides
 * at each swing whether to follow up with its special and fires it once hit pause is over.
 */
using UnityEngine;

using BoxCollection = System.Collections.Generic.List<Box>;
using BoxTags = System.Collections.Generic.List<string>;

public class BoomAI : PlayerAI
{
    public BoomAI(PlayerEntity _body, int _aiLevel) : base(_body, _aiLevel)
    {
        jumpRange = 4f;
        specialChance *= 1.5f;
    }

    public override void ActivateSwing(int inputAction, int framesTillImpact = 100)
    {
        base.ActivateSwing(inputAction, framesTillImpact);
        Vector2f pos = body.GetPosition();
        // True when heading right within the rightmost fifth of the stage or left within the
        // leftmost fifth; with stage start 0 and width 10, heading right past x 8.
        bool deactivate = body.playerData.heading == Side.RIGHT && pos.x > world.stageMin.x + (world.stageSize.x * 4 / 5f) ||
            body.playerData.heading == Side.LEFT && pos.x < world.stageMin.x + (world.stageSize.x * 1 / 5f);
        // The special also needs an opponent more than 1.8 units away.
        activateSpecial = CanSpecial() && opponent != null && (opponent.GetPosition() - pos).magnitude > 1.8f && !deactivate;
        inHitStun = false;
        activateSpecialAtTime = 0;
    }

    public override void UpdateHitpause()
    {
        base.UpdateHitpause();
        if (body.playerData.hitPauseState == HitPauseState.NONE && body.HasFullEnergy() && activateSpecial)
        {
            Swing();
            SetAIState(AIState.CONTROL_SOUNDBALL, body.GetPosition());
        }
    }

    public override void GetUpAboveJumpRange()
    {
        Jump();
        // Once airborne and at the apex, a new jump press is also queued.
        if (body.OnGround() == false && body.IsInApex(body.playerData.velocity.y))
        {
            SetInput(InputAction.JUMP, 100, true);
        }
    }
}
