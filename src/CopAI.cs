/// <summary>
/// Adds a randomly timed special to the shared PlayerAI behaviour. ActivateSwing records whether a
/// special is allowed and resets the timing state. UpdateHitpause, when hitPauseState is 0 and
/// energy is full, fixes a threshold one time and then calls Swing while remaining hitstun is below
/// it.
/// </summary>
public class CopAI : PlayerAI
{
    public CopAI(PlayerEntity _body, int _aiLevel) : base(_body, _aiLevel)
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
        if (body.playerData.hitPauseState == 0 && activateSpecial && body.HasFullEnergy())
        {
            if (!inHitStun)
            {
                inHitStun = true;
                // For example, 0.6 left might yield 0.25, which delays Swing until less than 0.25
                // remains.
                activateSpecialAtTime = (floatf)UnityEngine.Random.Range(0f, (float)body.RemainingHitstunTime());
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
