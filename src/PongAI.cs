/// <summary>
/// Shares the randomly timed special of the other character AIs and switches to CONTROL_PONGBALL
/// when it fires, but replaces the climb routine. GetUpAboveJumpRange crouches on the ground before
/// jumping. In the air it keeps calling Jump while rising and adds a jump input at the apex.
/// </summary>
public class PongAI : PlayerAI
{

    public PongAI(PlayerEntity _body, int _aiLevel) : base(_body, _aiLevel)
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
                SetAIState(AIState.CONTROL_PONGBALL, body.GetPosition());
            }
        }
    }

    public override void GetUpAboveJumpRange()
    {
        if (body.OnGround())
        {
            // Jumps only after the crouch state has lasted more than 0.04, and sends DOWN with
            // false before JUMP.
            if ((body.playerData.abilityState == "IN_CROUCH" || body.playerData.abilityState == "POST_CROUCH")
                && body.playerData.abilityStateTimer > (floatf)0.04m)
            {
                SetInput(InputAction.DOWN, 100, false);
                SetInput(InputAction.JUMP, 100);
                Jump();
            }
            else
            {
                // If not crouched long enough, it sends DOWN and then DOWN with false in the same
                // call.
                SetInput(InputAction.DOWN, 100);
                SetInput(InputAction.DOWN, 100, false);
            }
        }
        else
        {
            // While falling and not at the apex, nothing is sent.
            if (body.IsInApex(body.playerData.velocity.y))
            {
                Jump();
                SetInput(InputAction.JUMP, 100);
            }
            else if (body.playerData.velocity.y > (floatf)0)
            {
                Jump();
            }
        }
    }
}
