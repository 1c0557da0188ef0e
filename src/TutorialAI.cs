/*
 * Drives a tutorial opponent that re-plans once per think interval and otherwise keeps holding its
 * last input. Planning walks toward a point beside the ball, turns to face it, then swings. After
 * the tutorial reports a parry, it swings only at a ball no player has in hitstun, and bunts a
 * ball that it put in hitstun itself.
 */
using UnityEngine;

public class TutorialAI : PlayerAI
{
    private bool hasBeenParried = false;

    public TutorialAI(PlayerEntity _body, int _aiLevel) : base(_body, _aiLevel)
    {}

    public override void UpdateBrain()
    {
        intervalTimer += World.FDELTA_TIME;

		if (intervalTimer >= thinkInterval)
		{
			ClearInput();
            UpdateStateAI();

            // Subtracting keeps the leftover time, so the average rate of re-planning stays at one
            // per interval.
            intervalTimer -= thinkInterval;
		}else{
			SetNewInputToHold();
		}
    }

    public override void UpdateStateAI()
    {
        if (!body.IsActivelyInMatch())
        {
            return;
        }

		if (!ball.IsActivelyInMatch() || ball.GetIsServing())
		{
			return;
		}
	
		Vector2f bodyPos = body.GetPosition();
		Vector2f ballPos = ball.GetPosition();
		
		standOnGroundPos = world.stageMin.y + body.moveBox.bounds.extents.y;
		
		distanceTreshold = (floatf) 0.35m;
		distanceTresholdY = (floatf) 10m;
		
		targetPosition = ballPos;
		// The target sits on the ball's side nearer the body: with the body at x=3 and the ball at
		// x=2, the target is x=2.5.
		targetPosition.x += (floatf) ((bodyPos.x > ballPos.x)? 0.5m : -0.5m);

		// The AI acts only when the ball is lower than the body's top plus the ball's height, or
		// when the ball has no horizontal motion and no player has it in hitstun.
		if(targetPosition.y < (body.moveBox.bounds.max.y + ball.hitbox.bounds.size.y) ||
			(ball.ballData.flyDirection.x == 0 && !ball.InHitstunByAPlayer()))
		{
			
			if(!Tutorial.instance.PlayerHasBeenParried()){
				MoveToPosition(targetPosition);
				if(movementDone) 
				{
					if(IsTurnedToBall())
					{
						if(ball.InHitstunByAPlayer() && !body.DoingAbility())
						{	
							Swing();
						}
					}else{
						TurnToBall();
					}
				}
			}else{
				MoveToPosition(targetPosition);
				if(movementDone) 
				{
					if(IsTurnedToBall())
						{
							if(!body.DoingAbility())
							{
								if (!ball.InHitstunByAPlayer())
								{
									Swing();
								}
								
							}else{
								if(ball.InHitstunByPlayer(body.playerIndex))
								{
									SetInput(InputAction.BUNT,100,true);//set for 100 frames since it would say pressed for only one 
								}
							}
						}else{
							TurnToBall();
						}
				}
			}

		}
	}
}
