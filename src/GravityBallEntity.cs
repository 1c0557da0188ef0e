/*
 * A ball whose ACTIVE and PITCHEDBALL flight bends under gravity each step, with every other state
 * left to BallEntity. UpdateState records the gravity-bent speed of an active ball in
 * gravityBallSpeed. SetBallState reads that value back when a wall-stunned ball turns ACTIVE
 * again, so the ball leaves the wall at the speed last recorded in flight.
 */
using UnityEngine;

public class GravityBallEntity : BallEntity {
	public static Vector2i GetFrameSize() {
		// Each animation frame is 64 by 64.
		return new Vector2i(64, 64);
	}

	/// <summary>
	/// Gravity is applied at 1.5 × gravityForce per step. ACTIVE balls keep the resulting speed and
	/// store it in gravityBallSpeed. PITCHED balls keep only the new direction, and their speed is
	/// held at least at pitchedBallMinSpeed.
	/// </summary>
	public override void UpdateState() {
		if (ballData.ballState == BallState.ACTIVE) {
			ballData.timeSinceHit += World.FDELTA_TIME;
			Vector2f force = ballData.velocity;
			// Only the vertical component is reduced; the horizontal speed is kept.
			force.y -= gravityForce * 1.5f * World.FDELTA_TIME;
			ballData.flyDirection = force.normalized;
			TurnToDirection(ballData.flyDirection);
			ballData.velocity = force;
			floatf flySpeed = force.magnitude;
			SizeToSpeed(flySpeed);
			ballData.gravityBallSpeed = flySpeed;
		}
		else if (ballData.ballState == BallState.PITCHEDBALL) {
			ballData.timeSinceHit += World.FDELTA_TIME;
			Vector2f force = ballData.velocity;
			force.y -= gravityForce * 1.5f * World.FDELTA_TIME;
			ballData.flyDirection = force.normalized;
			force = force.normalized * floatf.Max(ballData.flySpeed, pitchedBallMinSpeed);
			TurnToDirection(ballData.flyDirection);
			ballData.velocity = force;
			SizeToSpeed(force.magnitude);
		}
		else {
			base.UpdateState();
		}
	}

	public override void SetBallState(BallState ballState, HitstunState hitstunState = HitstunState.NONE) {
		HitstunState oldState = ballData.hitstunState;
		// Only the WALL_STUN to ACTIVE change is handled here; every other change goes to the
		// base.
		if (ballState == BallState.ACTIVE && oldState == HitstunState.WALL_STUN) {
			ballData.hitstunState = hitstunState;
			ballData.ballState = ballState;
			ballData.hasStageCollision = true;
			ballData.canBeHitByPlayer = true;
			ballData.canHitPlayer = true;
			ballData.stateTimer = 0;
			CheckTrailActive();
			// The velocity is rebuilt from gravityBallSpeed rather than flySpeed.
			ballData.velocity = (ballData.flyDirection * ballData.gravityBallSpeed);
			if (ballData.lastWall == Side.DOWN) {
				// After a floor bounce, y drops by one pixel unit and is then raised to at least
				// 12. For example, 20 becomes 19, while 5 becomes 4 and then 12, so the ball
				// always rebounds upward.
				ballData.velocity.y -= 1 * World.FPIXEL60_SIZE;
				if (ballData.velocity.y < 12 * World.FPIXEL60_SIZE) {
					ballData.velocity.y = 12 * World.FPIXEL60_SIZE;
				}
			}
			TurnToDirection(ballData.flyDirection);
			SizeToSpeed(ballData.flySpeed);
			PlayAnim("normal");
			ActivateBoxes();
		}
		else {
			base.SetBallState(ballState, hitstunState);
		}
	}
}
