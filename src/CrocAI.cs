/// <summary>
/// Uses the same randomly timed special as the other character AIs, but firing it also switches the
/// AI state. ActivateSwing arms the attempt. UpdateHitpause waits for hitPauseState 0 with full
/// energy, picks its threshold once, and acts once remaining hitstun falls under it.
/// </summary>
public class CrocAI : PlayerAI
{
    public CrocAI(PlayerEntity _body, int _aiLevel) : base(_body, _aiLevel)
    {
        jumpRange = (floatf)4.0m;
    }

    public override void ActivateSwing(int inputAction, int framesTillImpact = 100)
    {
        base.ActivateSwing(inputAction, framesTillImpact);
        activateSpecial = CanSpecial();
        inHitStun = false;
        activateSpecialAtTime = (floatf)0;
    }

    public override void UpdateHitpause()
    {
        base.UpdateHitpause();

        if (body.playerData.hitPauseState == 0 && body.HasFullEnergy())
        {
            if (activateSpecial)
            {
                if (!inHitStun)
                {
                    inHitStun = true;
                    // Random.value in [0,1] scales the remaining time, so 0.5 with 0.8 left gives
                    // 0.4.
                    activateSpecialAtTime = (floatf)UnityEngine.Random.value * body.RemainingHitstunTime();
                }
                if (body.RemainingHitstunTime() < activateSpecialAtTime)
                {
                    Swing();
                    // Switches to CONTROL_EATENBALL, anchored at the body's current position,
                    // right after the special swing.
                    SetAIState(AIState.CONTROL_EATENBALL, body.GetPosition());
                }
            }
        }

    }

    public override void GetUpAboveJumpRange()
    {
        Jump();
        if (!body.OnGround() && body.IsInApex(body.playerData.velocity.y))
        {
            SetInput(InputAction.JUMP, 100);
        }
    }

}
