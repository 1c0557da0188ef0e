/// <summary>
/// Adds a randomly timed special to PlayerAI. ActivateSwing arms it from CanSpecial and resets the
/// timing fields. UpdateHitpause, when hitPauseState is 0 and energy is full, draws a threshold
/// from the remaining hitstun and calls Swing while less time than that remains.
/// </summary>
public class SkateAI : PlayerAI
{

    public SkateAI(PlayerEntity _body, int _aiLevel) : base(_body, _aiLevel)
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
        if (body.playerData.hitPauseState == 0 && body.HasFullEnergy() && activateSpecial)
        {
            if (!inHitStun)
            {
                inHitStun = true;
                activateSpecialAtTime = (floatf)UnityEngine.Random.value * body.RemainingHitstunTime();
            }
            if (body.RemainingHitstunTime() < activateSpecialAtTime)
            {
                Swing();
            }
        }
    }

    public override void GetUpAboveJumpRange()
    {
        Jump();
        // When airborne at the apex, a jump input is sent on top of Jump().
        if (!body.OnGround() && body.IsInApex(body.playerData.velocity.y))
        {
            SetInput(InputAction.JUMP, 100);
        }
    }

}
