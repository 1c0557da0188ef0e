/*
 * Adds special-ability behaviour on top of the bouncing ball. When a special hitstun ends, the
 * ball switches to a matching special state. Per-frame update methods then steer that state: a
 * sound ball pulses, a pong ball is turned by the last hitter's input, a bubble pops on a timer,
 * and a grinding ball slides along a wall. In candy state or under a warp powerup, a wall hit
 * wraps the ball to the opposite stage edge instead of bouncing. Nearly everything reads and
 * writes the shared bouncingData and relies on GetLastPlayerHitter for input and special amount.
 */
using System;
using UnityEngine;

public class AbilityBallEntity : BouncableEntity {
	
	// Specials var
	[NonSerialized] protected floatf soundBallSpeed;
	/// <summary>
	/// Multiplied by flyDirection every pong frame, so a pong ball's speed stays fixed whatever its
	/// flySpeed is.
	/// </summary>
	[NonSerialized] protected floatf pongBallSpeed;
	/// <summary>
	/// Upper limit on velocity along the grind axis; wallGrindAcc below is the per-second change
	/// toward it.
	/// </summary>
	[NonSerialized] protected floatf wallGrindSpeed;
	[NonSerialized] protected floatf wallGrindAcc;
	/// <summary>
	/// With candyBallMaxSpeed, the range GetFlySpeed clamps flySpeed into while the ball is a candy
	/// ball.
	/// </summary>
	[NonSerialized] protected floatf candyBallMinSpeed;
	[NonSerialized] protected floatf candyBallMaxSpeed;
	[NonSerialized] protected floatf pitchedBallMinSpeed;
	protected floatf kickflipBallMinSpeed;
	protected floatf graffitiBallMinSpeed;
	protected floatf invisiballSpeed;
	protected floatf snipeBallMinSpeed;
	protected floatf cuffBallSpeed;
	protected floatf cuffBallMaxSpeed;
	protected floatf bubbleBallInSpeed;
	protected floatf bubbleBallOutMinSpeed;
	protected floatf bubbleBallOutMaxSpeed;

	/// <summary>
	/// Maps the hitstun being left to the next ball state and clears hitstun to NONE. Returns true
	/// for any handled special stun and false for other stuns, which leave the ball untouched.
	/// </summary>
	public bool EndSpecialHitstun() {
		if (hitableData.hitstunState == HitstunState.CANDY_STUN) {
			SetBallState(BallState.CANDYBALL, HitstunState.NONE);
		} else if (hitableData.hitstunState == HitstunState.CUFFED_STUN) {
			((CopPlayer)GetLastPlayerHitter()).LaunchCuffBall(this as BallEntity);
			SetBallState(BallState.CUFFEDBALL, HitstunState.NONE);
		} else if (hitableData.hitstunState == HitstunState.BUBBLE_STUN || hitableData.hitstunState == HitstunState.BUBBLE_WALL_STUN) {
			SetBallState(BallState.BUBBLEBALL, HitstunState.NONE);
		} else if (hitableData.hitstunState == HitstunState.BUBBLE_POP_STUN || hitableData.hitstunState == HitstunState.BUBBLE_OUT_WALL_STUN) {
			SetBallState(BallState.BUBBLEBALL_OUT, HitstunState.NONE);
		} else if (IsNowInSoundwaveStun()) {
			SetBallState(BallState.SOUNDBALL, HitstunState.NONE);
		} else if (hitableData.hitstunState == HitstunState.SOUNDWAVE_START_STUN) {
			SetBallState(BallState.SOUNDBALL, HitstunState.NONE);
		} else if (hitableData.hitstunState == HitstunState.PONG_STUN) {
			SetBallState(BallState.PONGBALL, HitstunState.NONE);
		} else if (hitableData.hitstunState == HitstunState.PONGWALL_STUN) {
			// Grinding side UP: holding DOWN starts a grind along the last wall hit, otherwise the
			// ball just becomes active.
			if (bouncingData.wallGrindSide == Side.UP) {
				if (GetLastPlayerHitter().GetInput(InputAction.DOWN)) {
					bouncingData.wallGrindSide = bouncingData.lastWall;
					SetBallState(BallState.WALLGRINDBALL, HitstunState.NONE);
				} else {
					SetBallState(BallState.ACTIVE, HitstunState.NONE);
				}
			} else {
				// With exactly one unit of special left, the ball is bunted, aimed by the hitter
				// if they are aiming and straight up otherwise.
				if (GetLastPlayerHitter().playerData.specialAmount == 1) {
					PlayerEntity hitter = playerHandler.GetPlayerEntity(hitableData.lastHitterIndex);
					if (GetLastPlayerHitter().IsAiming()) {
						bouncingData.flyDirection = GetLastPlayerHitter().GetHitDirection(HitstunState.PONG_BUNT_STUN);
					} else {
						bouncingData.flyDirection = Vector2f.up;
					}
					SetBallState(BallState.BUNTED, HitstunState.NONE);
				} else {
					SetBallState(BallState.ACTIVE, HitstunState.NONE);
				}
			}
		} else if (hitableData.hitstunState == HitstunState.SHADOWBALL_STUN || hitableData.hitstunState == HitstunState.SHADOWBALL_WALL_STUN) {
			SetBallState(BallState.SHADOWBALL, HitstunState.NONE);
		} else if (hitableData.hitstunState == HitstunState.KICKFLIP_STUN) {
			SetBallState(BallState.KICKFLIPBALL, HitstunState.NONE);
		} else if (hitableData.hitstunState == HitstunState.SNIPE_STUN) {
			SetBallState(BallState.SNIPEBALL, HitstunState.NONE);
		} else if (hitableData.hitstunState == HitstunState.EATEN_STUN) {
			// Eaten and pitch stuns count as handled but keep the current ball state.
			return true;
		} else if (hitableData.hitstunState == HitstunState.PITCH_STUN) {
			return true;
		} else {
			return false;
		}
		return true;
	}

	protected void UpdateSoundBall() {
		// Startup of 0.155 s; the loop marks 20% steps at 0.031, 0.062, 0.093 and 0.124 s.
		floatf specialStartup = (floatf).155;
		PlayerEntity hitter = GetLastPlayerHitter();

		floatf timeBefore = bouncingData.specialTimeSinceHit;
		bouncingData.specialTimeSinceHit += World.FDELTA_TIME;
		
		for (int i = 1; i < 5; i++) {
			// Comparing the time before and after this frame fires each pulse exactly once, even
			// when a frame step jumps past a mark.
			if (timeBefore < specialStartup * (floatf).2 * i && bouncingData.specialTimeSinceHit >= specialStartup * (floatf).2 * i) {
				effectHandler.CreateSoundWaveEffect(GetPosition(), (float)Math.FlyDirectionToAngle(bouncingData.flyDirection) - 90, true);
			}
		}

		// After startup, each frame with special left spends one unit and calls the hitter's Hit
		// with SOUNDWAVE_STUN, so the wave repeats until special runs out.
		if (hitter.playerData.specialAmount > 0 && bouncingData.specialTimeSinceHit > specialStartup) {
			hitter.playerData.specialAmount -= 1;
			hitter.Hit(this, true, (floatf).15, HitstunState.SOUNDWAVE_STUN, false);

			// An x of exactly zero counts as RIGHT.
			if (bouncingData.flyDirection.x < (floatf)0) {
				hitter.playerData.specialHeading = Side.LEFT;
			} else {
				hitter.playerData.specialHeading = Side.RIGHT;
			}

			bouncingData.fromSpecial = true;
			
			effectHandler.CreateSoundWaveEffect(GetPosition(), (float)Math.FlyDirectionToAngle(bouncingData.flyDirection) - 90, false);
		}
	}

	public override void HitWall(Side side) {
		// Ignores further wall hits while one is already being handled.
		if (IsHittingWall()) {
			return;
		}
		bool powerupIsWarp = MatchPowerupIsWarp();

		if (powerupIsWarp) {
			PlaySfx(Sfx.POWERUP_WARP);
		}

		// A candy ball wraps on the first hit per axis and bounces on a later one, since CandyWrap
		// sets that axis flag; warp always wraps.
		if (bouncingData.ballState == BallState.CANDYBALL || powerupIsWarp) {
			if (side == Side.RIGHT || side == Side.LEFT) {
				if (!bouncingData.specialHitHoriWall || powerupIsWarp) {
					CandyWrap(side);
				} else {
					WallBounce(side);
				}
			}
			if (side == Side.DOWN || side == Side.UP) {
				if (!bouncingData.specialHitVertWall || powerupIsWarp) {
					CandyWrap(side);
				} else {
					WallBounce(side);
				}
			}
		} else {
			base.HitWall(side);
		}
	}

	public void CandyWrap(Side wrapSide) {
		bouncingData.fromSpecial = true;
		bool powerupIsWarp = MatchPowerupIsWarp();
		
		Vector2f warpPos;
		switch (wrapSide) {
			case Side.RIGHT: // right-left
				effectHandler.CreateCandySplash(GetPosition(), Side.RIGHT, powerupIsWarp);
				// The ball is placed one half-extent inside the opposite edge so it does not start
				// touching that wall; with the edge at x = -10 and extents.x = 0.5, x becomes
				// -9.5.
				warpPos = world.GetPosAtStageEdgeNoCollision(GetPosition(), Side.LEFT);
				SetPositionX(warpPos.x + hitbox.bounds.extents.x);
				effectHandler.CreateCandySplash(warpPos, Side.LEFT, powerupIsWarp);
				break;
			case Side.LEFT: // left-right
				effectHandler.CreateCandySplash(GetPosition(), Side.LEFT, powerupIsWarp);
				warpPos = world.GetPosAtStageEdgeNoCollision(GetPosition(), Side.RIGHT);
				SetPositionX(warpPos.x - hitbox.bounds.extents.x);
				effectHandler.CreateCandySplash(warpPos, Side.RIGHT, powerupIsWarp);
				break;
			case Side.UP: // up-down
				effectHandler.CreateCandySplash(GetPosition(), Side.DOWN, powerupIsWarp);
				warpPos = world.GetPosAtStageEdgeNoCollision(GetPosition(), Side.DOWN);
				SetPositionY(warpPos.y + hitbox.bounds.extents.y);
				effectHandler.CreateCandySplash(warpPos, Side.UP, powerupIsWarp);
				break;
			case Side.DOWN: // down-up
				effectHandler.CreateCandySplash(GetPosition(), Side.UP, powerupIsWarp);
				warpPos = world.GetPosAtStageEdgeNoCollision(GetPosition(), Side.UP);
				SetPositionY(warpPos.y - hitbox.bounds.extents.y);
				effectHandler.CreateCandySplash(warpPos, Side.DOWN, powerupIsWarp);
				break;
		}
		// The ball arrives with no velocity.
		bouncingData.velocity = Vector2f.zero;
		// Records the wrapped axis so HitWall bounces the next candy hit on it.
		if (wrapSide == Side.RIGHT || wrapSide == Side.LEFT) {
			bouncingData.specialHitHoriWall = true;
		}
		if (wrapSide == Side.UP || wrapSide == Side.DOWN) {
			bouncingData.specialHitVertWall = true;
		}
	}

	public void UpdatePongBall() {
		floatf angle = Math.DirectionToAngle(bouncingData.flyDirection);
		bouncingData.specialTimeSinceHit += World.FDELTA_TIME;
		// Spawns a twist effect about every 0.042 s, then restarts the timer.
		if (bouncingData.specialTimeSinceHit > (floatf).042) {
			bouncingData.specialTimeSinceHit = floatf.zero;
			effectHandler.CreateTwistEffect(GetPosition());
		}

		PongAim();

		// Moves turnSpeed toward zero at 6 per second, clamping at zero. With FDELTA_TIME = 1/60 a
		// turnSpeed of 1 falls by 0.1 a frame and reaches zero in 10 frames; a value already on
		// the wrong side of zero is set to zero at once.
		if (bouncingData.pongTurnSide > 0) {
			bouncingData.turnSpeed -= (floatf)6 * World.FDELTA_TIME;
			if (bouncingData.turnSpeed <= floatf.zero) {
				bouncingData.turnSpeed = floatf.zero;
			}
		} else {
			bouncingData.turnSpeed += (floatf)6 * World.FDELTA_TIME;
			if (bouncingData.turnSpeed >= floatf.zero) {
				bouncingData.turnSpeed = floatf.zero;
			}
		}

		// turnSpeed acts as an angle step per 1/60 s, scaled by the actual frame time.
		angle += bouncingData.turnSpeed * (floatf)60 * World.FDELTA_TIME;
		bouncingData.flyDirection = Math.AngleToDirection(-angle);
		
		bouncingData.velocity = bouncingData.flyDirection * pongBallSpeed;
	}

	public void UpdateBubbleBall() {
		bouncingData.specialTimeSinceHit += World.FDELTA_TIME;
		// Out phase: a water effect every framesDuration60fps(2) on the special timer, then back
		// to ACTIVE once timeSinceHit passes 0.75 s.
		if (bouncingData.ballState == BallState.BUBBLEBALL_OUT) {
			if (bouncingData.specialTimeSinceHit > framesDuration60fps(2)) {
				bouncingData.specialTimeSinceHit = floatf.zero;
				effectHandler.CreateWaterEffect(GetPosition());
			}
			if (bouncingData.timeSinceHit > (floatf).75) {
				SetBallState(BallState.ACTIVE, HitstunState.NONE);
			}
		} else {
			// Inflated phase: after 0.75 s the bubble pops with BUBBLE_POP_STUN, which
			// EndSpecialHitstun later turns into BUBBLEBALL_OUT.
			if (bouncingData.timeSinceHit > (floatf).75) {
				PlayerEntity hitter = GetLastPlayerHitter();
				hitter.Hit(this, true, (floatf)0.1, HitstunState.BUBBLE_POP_STUN, false);
				effectHandler.CreateBubblePopEffect(GetPosition());
				PlaySfx(Sfx.BUBBLE_POP);
				bouncingData.fromSpecial = true;
				PlayAnim("off", "bubbleVisual");
			}
		}
	}

	public void UpdateWallGrindBall() {
		bouncingData.specialTimeSinceHit += World.FDELTA_TIME;
		if (bouncingData.specialTimeSinceHit > (floatf).042) {
			bouncingData.specialTimeSinceHit = floatf.zero;
			effectHandler.CreateTwistEffect(GetPosition());
		}

		PongAim();
		// Direction is rebuilt each frame with only the grind axis set.
		bouncingData.flyDirection = Vector2f.zero;
		if (bouncingData.wallGrindSide == Side.UP) {
			// On the top wall, a negative pongTurnSide accelerates right up to wallGrindSpeed and
			// anything else accelerates left; with wallGrindAcc 30 at 1/60 s that is 0.5 per
			// frame.
			if (bouncingData.pongTurnSide < 0) {
				bouncingData.flyDirection.x = floatf.one;
				bouncingData.velocity.x += wallGrindAcc * World.FDELTA_TIME;
				if (bouncingData.velocity.x > wallGrindSpeed) {
					bouncingData.velocity.x = wallGrindSpeed;
				}
			} else {
				bouncingData.flyDirection.x = -floatf.one;
				bouncingData.velocity.x -= wallGrindAcc * World.FDELTA_TIME;
				if (bouncingData.velocity.x < -wallGrindSpeed) {
					bouncingData.velocity.x = -wallGrindSpeed;
				}
			}
		} else {
			// On any other grind side the ball slides downward at up to wallGrindSpeed.
			bouncingData.flyDirection.y = -floatf.one;
			bouncingData.velocity.y -= wallGrindAcc * World.FDELTA_TIME;
			if (bouncingData.velocity.y < -wallGrindSpeed) {
				bouncingData.velocity.y = -wallGrindSpeed;
			}
		}
	}

	public void DirectionToPongWallDirection() {
		// Offset in degrees from horizontal for the sideways launches: 352 to the right, 188 to
		// the left.
		floatf angle = (floatf)8;
		int dir = bouncingData.pongTurnSide;
		// Off a horizontal wall, aim is cleared and the ball goes up diagonally at 135 or 45
		// according to its horizontal sign.
		if (bouncingData.hitHorizontalWall) {
			bouncingData.pongAim = Side.NONE;
			if (bouncingData.flyDirection.x < floatf.zero) {
				bouncingData.flyDirection = Math.AngleToDirection((floatf)135); // CCW
			} else {
				bouncingData.flyDirection = Math.AngleToDirection((floatf)45);	// CLW
			}
		} else {
			PongAim();
			// UP aim with no grind side wins first; RIGHT aim or a left grind wall comes before
			// LEFT aim or a right grind wall. If nothing matches, dir keeps pongTurnSide, and a
			// value other than -1, 0 or 1 leaves flyDirection unchanged.
			if (bouncingData.wallGrindSide == Side.NONE && bouncingData.pongAim == Side.UP) { // Pong wall dir UP
				dir = 0;
			} else if (bouncingData.pongAim == Side.RIGHT || bouncingData.wallGrindSide == Side.LEFT) { // Pong wall dir LEFT
				dir = 1;
				bouncingData.pongAim = Side.RIGHT;
			} else if (bouncingData.pongAim == Side.LEFT || bouncingData.wallGrindSide == Side.RIGHT) { // Pong wall dir RIGHT
				dir = -1;
				bouncingData.pongAim = Side.LEFT;
			}
			if (dir == 1) { // CLW
				bouncingData.flyDirection = Math.AngleToDirection((floatf)360 - angle);
			} else if (dir == -1)	// CCW
			{
				bouncingData.flyDirection = Math.AngleToDirection((floatf)180 + angle);
			} else if (dir == 0)
			{
				bouncingData.flyDirection = Vector2f.up;
			}
		}
	}

	private void PongAim() {
		// Vertical input is checked second, so it overrides horizontal; with no input the aim is
		// kept.
		PlayerEntity hitter = GetLastPlayerHitter();
		if (hitter.GetInput(InputAction.RIGHT)) {
			bouncingData.pongAim = Side.RIGHT;
		} else if (hitter.GetInput(InputAction.LEFT)) {
			bouncingData.pongAim = Side.LEFT;
		}
		if (hitter.GetInput(InputAction.UP)) {
			bouncingData.pongAim = Side.UP;
		} else if (hitter.GetInput(InputAction.DOWN)) {
			bouncingData.pongAim = Side.DOWN;
		}
	}

	public override floatf GetFlySpeed(bool ignoreSpecialSpeed = false) {
		// Sound balls use their fixed speed and candy balls a clamped flySpeed, so flySpeed 5 with
		// a candy range of 8 to 20 gives 8. Passing ignoreSpecialSpeed returns raw flySpeed.
		if (!ignoreSpecialSpeed) {
			if (bouncingData.ballState == BallState.SOUNDBALL) {
				return soundBallSpeed;
			} else if (bouncingData.ballState == BallState.CANDYBALL) {
				return floatf.Clamp(bouncingData.flySpeed, candyBallMinSpeed, candyBallMaxSpeed);
			} else {
				return bouncingData.flySpeed;
			}
		} else {
			return bouncingData.flySpeed;
		}
	}

	public override void TurnToDirection(Vector2f dir) {
		SetParentRotation(dir, "main");
		if (bouncingData.ballState == BallState.CANDYBALL) {
			// An x of zero picks the left candy animation.
			if (dir.x > (floatf)0) {
				PlayAnim("candyRight", "candyBallVisual");
			} else {
				PlayAnim("candyLeft", "candyBallVisual");
			}
		}
	}

	public override void SetHitScale(bool smash) {
		// A smash stretches the main visual twice as wide; otherwise it is stretched twice as
		// tall.
		if (smash) {
			SetScale(new Vector3(standardScale * 2, standardScale, standardScale), "main");
		} else {
			SetScale(new Vector3(standardScale, standardScale * 2, standardScale), "main");
		}
		// Keeps the candy visual at standard scale whatever stretch the main visual gets.
		base.SetScale(standardScale, "candyBallVisual");
	}
}
