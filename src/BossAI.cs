/*
 * A PlayerAI variant with hitbox offset 1 and jump range 2.5 that, when getting above jump range,
 * jumps and steers vertically by where the ball sits relative to the opponent.
 */
using UnityEngine;

using BoxCollection = System.Collections.Generic.List<Box>;
using BoxTags = System.Collections.Generic.List<string>;

public class BossAI : PlayerAI
{
    public BossAI(PlayerEntity _body, int _aiLevel) : base(_body, _aiLevel)
    {
        hitboxOffset = 1;
        jumpRange = 2.5f;
    }

    public override void GetUpAboveJumpRange()
    {
        Jump();
        if(ball.IsActivelyInMatch() && opponent != null)
        {
            Vector2f diff = ball.GetPosition() - opponent.GetPosition();
            // Vertical input is given only when the ball is more than 1 unit above or below the
            // opponent.
            if (floatf.Abs(diff.y) > 1f)
            {
                if (diff.y < 0)
                {
                    Move(Side.DOWN);
                }
                else
                {
                    Move(Side.UP);
                }
            }
        }
    }
}
