/// <summary>
/// Layers a randomly timed special swing over PlayerAI. ActivateSwing stores CanSpecial and clears
/// the hitstun flag and threshold, so UpdateHitpause draws a fresh threshold for each swing. With
/// hitPauseState 0 and full energy, UpdateHitpause calls Swing while remaining hitstun is below
/// that threshold.
/// </summary>
public class ElectroAI : PlayerAI
{

    public ElectroAI(PlayerEntity _body, int _aiLevel) : base(_body, _aiLevel)
    {
        // 40 / 10 evaluates to 4, the same jump range that CopAI sets as 4.0.
        jumpRange = (floatf)40 / (floatf)10;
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
        if (!body.OnGround() && body.IsInApex(body.playerData.velocity.y))
        {
            SetInput(InputAction.JUMP, 100);
        }
    }

}
