/// <summary>
/// Steers an AI-controlled body by turning target points into directional and jump inputs through
/// SetInput. Spacing, MoveAwayFromPosition and the MoveToHit…/MoveToHostile… methods first set
/// targetPosition and usually distanceTreshold, then call MoveToPosition. MoveToPosition presses
/// left/right, jump or climb inputs and sets movementDone. The Turn… methods press a direction only
/// when the heading is wrong. The threshold fields are shared and overwritten by callers, so a
/// value set by one method stays in force for later MoveToPosition calls.
/// </summary>
public class MovementAI : AI
{
	public Vector2f targetPosition;

	public floatf distanceTreshold;

	public floatf distanceTresholdY;

	public bool movementDone;

	public floatf jumpRange;

	public floatf hitboxOffset;

	public void Spacing(Vector2f spacingFrom, Vector2f posNow)
	{
		targetPosition.y = world.stageMin.y + body.moveBox.bounds.extents.y;
		// The target height defaults to the floor plus half the move box. It is raised to 2 above
		// stage center when spacingFrom is below the normal hurtbox top plus 0.2.
		if (spacingFrom.y < body.hurtboxes["NORMAL_HURTBOX"].bounds.max.y + (floatf)0.2m)
		{
			targetPosition.y = world.GetStageCenter().y + (floatf)2.0m;
		}
		floatf x = world.stageMin.x;
		floatf x2 = world.stageMax.x;
		// The body heads for the stage edge on its own side, away from spacingFrom. If spacingFrom
		// lies within 400 pixels of that edge, the body heads for the far edge instead. E.g.
		// spacingFrom to the right and 100 pixels from stageMin gives stageMax.
		if (spacingFrom.x > posNow.x)
		{
			if (spacingFrom.x < x + (floatf)400 * World.FPIXEL_SIZE)
			{
				targetPosition.x = x2;
			}
			else
			{
				targetPosition.x = x;
			}
		}
		else if (spacingFrom.x <= posNow.x)
		{
			if (spacingFrom.x > x2 - (floatf)400 * World.FPIXEL_SIZE)
			{
				targetPosition.x = x;
			}
			else
			{
				targetPosition.x = x2;
			}
		}
		MoveToPosition(targetPosition);
	}

	public void MoveToPosition(Vector2f pos)
	{
		Vector2f directionVector = pos - body.GetPosition();
		Vector2f x = directionVector.normalized;
		// The unit vector is used only for its signs and the 0.4 slope test, and the raw vector is
		// used for the thresholds.
		if (floatf.Abs(directionVector.x) > distanceTreshold)
		{
			if (x.x > (floatf)0)
			{
				Move(Side.RIGHT);
			}
			else if (x.x < (floatf)0)
			{
				Move(Side.LEFT);
			}
		}
		// Targets higher than jumpRange above the floor go to GetUpAboveJumpRange, which is empty
		// here, so no vertical input is pressed.
		if (pos.y > world.stageMin.y + jumpRange)
		{
			GetUpAboveJumpRange();
		}
		else if (floatf.Abs(directionVector.y) > distanceTresholdY)
		{
			// On the ground, a jump needs a steep climb: the unit y must exceed 0.4, roughly 24°
			// above horizontal. In the air, any upward target presses jump.
			if (body.entityData.onGround && x.y > (floatf)0.4m)
			{
				Jump();
			}
			if (!body.entityData.onGround && x.y > (floatf)0)
			{
				Jump();
			}
			if (body.playerData.abilityState == "CROC_CLIMB_L" || body.playerData.abilityState == "CROC_CLIMB_R")
			{
				if (directionVector.y < (floatf)0)
				{
					Move(Side.DOWN);
				}
				else
				{
					Move(Side.UP);
				}
			}
		}
		// This is recomputed on every call from both axes, independent of which inputs were
		// pressed.
		if (floatf.Abs(directionVector.x) <= distanceTreshold && floatf.Abs(directionVector.y) <= distanceTresholdY)
		{
			movementDone = true;
		}
		else
		{
			movementDone = false;
		}
	}

	public void MoveAwayFromPosition(Vector2f pos)
	{
		Vector2f directionVector = body.GetPosition() - pos;
		Vector2f x = directionVector.normalized;
		// A zero threshold means any horizontal offset moves the body. The target is one unit
		// directly away from pos, and this zero persists for later calls.
		distanceTreshold = (floatf)0;
		MoveToPosition(body.GetPosition() + x);
	}

	public void MoveToHitBall(Side fromSide = Side.NONE)
	{
		Vector2f aPos = body.GetPosition();
		Vector2f ballPos = ball.GetPosition();
		if (fromSide == Side.NONE)
		{
			// With the ball to the right, the body approaches from the left and the target sits
			// hitboxOffset left of the ball.
			fromSide = ((!(ballPos.x > aPos.x)) ? Side.RIGHT : Side.LEFT);
		}
		if (fromSide == Side.LEFT)
		{
			targetPosition = ballPos - new Vector2f(hitboxOffset, (floatf)0);
		}
		else
		{
			targetPosition = ballPos + new Vector2f(hitboxOffset, (floatf)0);
		}
		if (ball.ballData.velocity.y == (floatf)0 && ball.GetPixelFlySpeed(true) > (floatf)50)
		{
			ballPos.x = aPos.x;
		}
		if (ball.ballData.velocity.x == (floatf)0 && ball.GetPixelFlySpeed(true) > (floatf)50)
		{
			ballPos.y = aPos.y;
		}
		// Clamps the target x to the stage bounds.
		if (targetPosition.x > world.stageMax.x)
		{
			targetPosition.x = world.stageMax.x;
		}
		if (targetPosition.x < world.stageMin.x)
		{
			targetPosition.x = world.stageMin.x;
		}
		// Once within 0.7 in full 2D distance, the horizontal threshold widens to 1.2, so small
		// drift does not restart movement.
		if (DistanceToTargetPos() <= (floatf)0.7m)
		{
			distanceTreshold = (floatf)1.2m;
		}
		else
		{
			distanceTreshold = (floatf)0.7m;
		}
		MoveToPosition(targetPosition);
	}

	public void MoveToHitVolleyballOnGround(Side fromSide = Side.NONE)
	{
		Vector2f aPos = body.GetPosition();
		Vector2f ballPos = ball.GetPosition();
		// Projects the target onto the floor so only horizontal placement matters.
		ballPos.y = world.stageMin.y;
		if (fromSide == Side.NONE)
		{
			fromSide = ((!(ballPos.x > aPos.x)) ? Side.RIGHT : Side.LEFT);
		}
		if (fromSide == Side.LEFT)
		{
			targetPosition = ballPos - new Vector2f(hitboxOffset, (floatf)0);
		}
		else
		{
			targetPosition = ballPos + new Vector2f(hitboxOffset, (floatf)0);
		}
		distanceTreshold = (floatf)0.4m;
		MoveToPosition(targetPosition);
	}

	public void MoveToHostileParryBall(Side fromSide = Side.NONE)
	{
		Vector2f aPos = body.GetPosition();
		Vector2f ballPos = ball.GetPosition();
		if (fromSide == Side.NONE)
		{
			fromSide = ((!(ballPos.x > aPos.x)) ? Side.RIGHT : Side.LEFT);
		}
		if (fromSide == Side.LEFT)
		{
			targetPosition = ballPos - new Vector2f(hitboxOffset, (floatf)0);
		}
		else
		{
			targetPosition = ballPos + new Vector2f(hitboxOffset, (floatf)0);
		}
		if (DistanceToTargetPos() <= (floatf)0.7m)
		{
			distanceTreshold = (floatf)1.2m;
		}
		else
		{
			distanceTreshold = (floatf)0.7m;
		}
		MoveToPosition(targetPosition);
	}

	public floatf DistanceToTargetPos()
	{
		return (targetPosition - body.GetPosition()).magnitude;
	}

	public void Move(Side side)
	{
		// Every direction is sent with value 100 and false, and any other Side falls through to
		// RIGHT.
		switch (side)
		{
		case Side.LEFT:
			SetInput(InputAction.LEFT, 100, false);
			break;
		case Side.DOWN:
			SetInput(InputAction.DOWN, 100, false);
			break;
		case Side.UP:
			SetInput(InputAction.UP, 100, false);
			break;
		default:
			SetInput(InputAction.RIGHT, 100, false);
			break;
		}
	}

	public void TurnToBall()
	{
		floatf targetX = ball.GetPosition().x;
		if (!ball.IsActivelyInMatch())
		{
			targetX = (floatf)0;
		}
		// No input is pressed when the body is within 0.0075 of targetX, which is 0 when the ball
		// is not in play.
		if (!(floatf.Abs(targetX - body.GetPosition().x) < (floatf)0.0075m))
		{
			if (ball.GetPosition().x > body.GetPosition().x)
			{
				if (body.playerData.heading != Side.RIGHT)
				{
					Move(Side.RIGHT);
				}
			}
			else if (body.playerData.heading != Side.LEFT)
			{
				Move(Side.LEFT);
			}
		}
	}

	public bool IsTurnedToBall()
	{
		floatf targetX = ball.GetPosition().x;
		if (!ball.IsActivelyInMatch())
		{
			targetX = (floatf)0;
		}
		// Within 0.0075 this counts as facing; otherwise the heading must match the side of
		// targetX.
		if (floatf.Abs(targetX - body.GetPosition().x) < (floatf)0.0075m)
		{
			return true;
		}
		if (targetX > body.GetPosition().x)
		{
			return body.playerData.heading == Side.RIGHT;
		}
		return body.playerData.heading == Side.LEFT;
	}

	public void TurnAwayFrom(Side side)
	{
		// Faces the opposite side from the one given.
		if (side == Side.LEFT)
		{
			if (body.playerData.heading != Side.RIGHT)
			{
				Move(Side.RIGHT);
			}
		}
		else if (body.playerData.heading != Side.LEFT)
		{
			Move(Side.LEFT);
		}
	}

	public void TurnToCenterStage()
	{
		// Stage center is taken as x = 0.
		floatf x = (floatf)0;
		if (floatf.Abs(x - body.GetPosition().x) < (floatf)0.0075m)
		{
			return;
		}
		if (x > body.GetPosition().x)
		{
			if (body.playerData.heading != Side.RIGHT)
			{
				Move(Side.RIGHT);
			}
		}
		else if (body.playerData.heading != Side.LEFT)
		{
			Move(Side.LEFT);
		}
	}

	public void Jump()
	{
		SetInput(InputAction.JUMP, 100, false);
	}

	/// <summary>
	/// This is empty here, so MoveToPosition does nothing vertically for high targets unless it is
	/// overridden.
	/// </summary>
	public virtual void GetUpAboveJumpRange()
	{
	}
}
