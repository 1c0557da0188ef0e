/// <summary>
/// Adds a randomly timed special of variable length to PlayerAI. After ActivateSwing arms it,
/// UpdateHitpause calls Swing at a random point in hitstun and picks how long the wind-up input
/// lasts. The wind-up check runs on every call, whatever the hit pause state.
/// </summary>
public class KidAI : PlayerAI
{
    /// <summary>
    /// This is the remaining-hitstun cutoff for the wind-up input, and ActivateSwing zeroes it for
    /// each swing.
    /// </summary>
    floatf specialHoldLength;

    public KidAI(PlayerEntity _body, int _aiLevel) : base(_body, _aiLevel)
    {
        jumpRange = (floatf)4.0m;
    }

    public override void ActivateSwing(int inputAction, int framesTillImpact = 100)
    {
        base.ActivateSwing(inputAction, framesTillImpact);
        activateSpecial = CanSpecial();
        inHitStun = false;
        activateSpecialAtTime = (floatf)0;
        specialHoldLength = (floatf)0;
    }

    public override void UpdateHitpause()
    {
        base.UpdateHitpause();

        if (body.playerData.hitPauseState == 0)
        {
            if (activateSpecial && body.HasFullEnergy())
            {
                if (!inHitStun)
                {
                    inHitStun = true;
                    activateSpecialAtTime = (floatf)UnityEngine.Random.Range(0f, (float)body.RemainingHitstunTime());
                }
                if (body.RemainingHitstunTime() < activateSpecialAtTime)
                {
                    // About 70% of draws exceed 0.3 and pick the short hold of 0.23–0.33; the rest
                    // pick 0.4–0.5.
                    if (UnityEngine.Random.value > 0.3f)
                    {
                        specialHoldLength = (floatf)UnityEngine.Random.Range(0.23f, 0.33f);
                    }
                    else
                    {
                        specialHoldLength = (floatf)UnityEngine.Random.Range(0.4f, 0.5f);
                    }
                    Swing();
                }
            }
        }
        if (body.playerData.abilityState == "KID_DOUBLESTRIKE_WIND_UP")
        {
            // While more than specialHoldLength of hitstun remains, SWING is sent with the false
            // flag. For example, a hold of 0.45 stops this once 0.45 or less is left.
            if (body.RemainingHitstunTime() > specialHoldLength)
            {
                SetInput(InputAction.SWING, 100, false);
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
