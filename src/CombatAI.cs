/*
 * Drives an AI fighter's reactions to the ball. The defensive and offensive collision checks ask
 * BallPrediction for upcoming contacts and turn them into swing, bunt or grab inputs. Most swings
 * pass through ActivateSwing, which rolls for skips, misses and wrong directions before setting
 * input. UpdateHitpause picks an aim direction during hit pause. OnHitBall fills the parry fields,
 * and the kill and score hooks fill wantsToExpress, which Express consumes. The offensive,
 * defensive and re-swing timers are set here and each check runs only while they are at or below
 * zero.
 */
using System;
using UnityEngine;

public class CombatAI : MovementAI
{
	public CombatAI()
	{
	}

	/// <summary>
	/// Takes the chosen direction and the predicted frames until contact. The default of 100 keeps
	/// the bunt checks below, which need fewer than 7 frames, from firing for callers that pass no
	/// prediction.
	/// </summary>
	public virtual void ActivateSwing(int inputAction, int framesTillImpact = 100)
	{
		var ballSpeed = this.ball.GetPixelFlySpeed(true);
		var isPlayerBall = ball.ballData.team == body.playerData.team;
		// A teammate's ball launched by a special is never swung at, except by the CANDY and SKATE
		// characters. The half-second offensive timer blocks CheckCollisionOffensive until it
		// drops to zero.
		if (isPlayerBall && ball.ballData.fromSpecial && body.character != Character.CANDY && body.character != Character.SKATE){
			offensiveSwingTimer = (floatf)0.5m;
			return;
		}
		// Outside the HUG, GET_BALL and GET_ENERGY states, a teammate's ball that was not bunted
		// is let through with probability skipChance.
		if (aiState != AIState.HUG && aiState != AIState.GET_BALL && aiState != AIState.GET_ENERGY){
			if (isPlayerBall && ball.ballData.ballState != BallState.BUNTED && UnityEngine.Random.value < skipChance){
				offensiveSwingTimer = (floatf)0.5m;
				return;
			}
		}

		// chance to fail at hitting weaker attacks
		// SPECIAL
		if (ballSpeed > this.weakerAfterSpeed && !isPlayerBall && ball.ballData.fromSpecial && this.MissSpecialBall(ballSpeed))
		{
			// Each of the four miss rolls applies only to an opponent ball faster than
			// weakerAfterSpeed. A miss sets both swing timers, so neither collision check reacts
			// again for half a second.
			this.defensiveSwingTimer = (floatf)0.5m;
			this.offensiveSwingTimer = (floatf)0.5m;
			return;
		}
		// SHORT
		if (ballSpeed > this.weakerAfterSpeed && !isPlayerBall && ball.ballData.fromShortendHitstun && this.MissShortendBall(ballSpeed))
		{
			this.defensiveSwingTimer = (floatf)0.5m;
			this.offensiveSwingTimer = (floatf)0.5m;
			return;
		}
		// PITCHED
		if (ballSpeed > this.weakerAfterSpeed && !isPlayerBall && ball.ballData.ballState == BallState.PITCHEDBALL && this.MissPitchedBall(ballSpeed)) {
			this.defensiveSwingTimer = (floatf)0.5m;
			this.offensiveSwingTimer = (floatf)0.5m;
			return;
		}
		// BUNT
		if (this.ball.GetPixelFlySpeed(true) > this.weakerAfterSpeed && this.ball.GetTeam() != this.body.GetTeam() && this.ball.ballData.fromDownBunt && this.MissDownBuntedBall(this.ball.GetPixelFlySpeed(true))) {
			this.defensiveSwingTimer = (floatf)0.5m;
			this.offensiveSwingTimer = (floatf)0.5m;
			return;
		}
		// An opponent ball hit more recently than canReturnBallAfterTime is ignored. No timer is
		// set, so the next check can try again.
		if (!isPlayerBall && ball.ballData.timeSinceHit < this.canReturnBallAfterTime){
			return;
		}

		// Input is cleared and the re-swing cooldown started only once every early exit above has
		// been passed.
		ClearInputExceptJump();
		this.reSwingTimer = this.reSwingTime;

		// A direct ball above directBallCertainKillOnSpeed leaves the input cleared with no swing,
		// while the re-swing cooldown set above still runs.
		if (this.ball.GetPixelFlySpeed(false) > this.directBallCertainKillOnSpeed && this.ball.ballData.isDirect)
		{
			return;
		}
		// Wrong-direction roll: the horizontal direction is flipped, using the facing side when
		// the request was UP or DOWN. For example, UP while heading LEFT sets RIGHT, and the UP
		// branch below still swings.
		if (ballSpeed > this.weakerAfterSpeed && UnityEngine.Random.value < this.wrongDirectionChance)
		{
			this.ClearInputExceptJump();
			var newInput = inputAction == InputAction.RIGHT || inputAction == InputAction.LEFT ? inputAction : (this.body.playerData.heading == Side.LEFT ? InputAction.LEFT : InputAction.RIGHT);
			this.SetInput(newInput == InputAction.RIGHT ? InputAction.LEFT : InputAction.RIGHT, 100, false);
		} else if (inputAction == InputAction.RIGHT || inputAction == InputAction.LEFT) {
			SetInput(inputAction, 100, false);
		}

		// Vertical swings go out at once and skip the state-based choice between swing and bunt.
		if (inputAction == InputAction.UP || inputAction == InputAction.DOWN) {
			SetInput(inputAction, 100, false);
			Swing();
			return;
		}
		switch (aiState){
			case AIState.HUG:
			case AIState.GET_BALL:
				// In HUG and GET_BALL, an airborne AI adds UP with probability smashChance before
				// swinging.
				if (!this.body.OnGround() && UnityEngine.Random.value < this.smashChance){
					this.SetInput(InputAction.UP, 100, false);
				}
				this.Swing();
				break;
			case AIState.GET_ENERGY:
				// In GET_ENERGY a bunted ball is swung at. Otherwise the AI bunts only when
				// contact is under 7 frames away or the ball is its own team's, and does nothing
				// else.
				if (ball.ballData.ballState == BallState.BUNTED){
					this.Swing();
					return;
				}
				if (framesTillImpact < 7 || ball.GetTeam() == body.GetTeam()){
					this.Bunt();
				}
				break;
			default:
				// Other states bunt instead of swinging with a 40 percent chance (value above
				// 0.6). This needs contact under 7 frames away, a ball that was not bunted and an
				// opponent more than 300 units away.
				if (framesTillImpact < 7 && UnityEngine.Random.value > 0.6f && ball.ballData.ballState != BallState.BUNTED && this.opponent != null && (this.opponent.GetPosition() - this.body.GetPosition()).magnitude > 300){
					this.Bunt();
					break;
				}
				this.Swing();
				break;
		}
	}

	/// <summary>
	/// Miss chance grows linearly with speed above weakerAfterSpeed. With chanceToMissSpecialBall
	/// 0.1, speedIncreaseChanceToFail 0.01, weakerAfterSpeed 20 and speed 40, the chance is 0.1 +
	/// 0.01 * 20 = 0.3.
	/// </summary>
	protected bool MissSpecialBall(floatf speed)
	{
		float value = UnityEngine.Random.value;
		var chanceToFail = this.chanceToMissSpecialBall + (float)(this.speedIncreaseChanceToFail * (speed - (floatf)this.weakerAfterSpeed));
		return value < chanceToFail;
	}

	/// <summary>
	/// Same formula as MissSpecialBall, using chanceToMissShortHitstunBall as the base.
	/// </summary>
	protected bool MissShortendBall(floatf speed)
	{
		float value = UnityEngine.Random.value;
		var chanceToFail = this.chanceToMissShortHitstunBall + (float)(this.speedIncreaseChanceToFail * (speed - (floatf)this.weakerAfterSpeed));
		return value < chanceToFail;
	}

	/// <summary>
	/// Same formula, using chanceToMissPitchedBall as the base.
	/// </summary>
	protected bool MissPitchedBall(floatf speed)
	{
		float value = UnityEngine.Random.value;
		var chanceToFail = this.chanceToMissPitchedBall + (float)(this.speedIncreaseChanceToFail * (speed - (floatf)this.weakerAfterSpeed));
		return value < chanceToFail;
	}

	/// <summary>
	/// Same formula, using chanceToMissDownBuntedBall as the base.
	/// </summary>
	protected bool MissDownBuntedBall(floatf speed)
	{
		float value = UnityEngine.Random.value;
		var chanceToFail = this.chanceToMissDownBuntedBall + (float)(this.speedIncreaseChanceToFail * (speed - (floatf)this.weakerAfterSpeed));
		return value < chanceToFail;
	}

	/// <summary>
	/// Runs only when the AI can be hit and is not recovering, both cooldowns are at zero, and an
	/// opponent ball is live and not being served. Returns true once it has started a reaction.
	/// </summary>
	public bool CheckCollisionDefensive()
	{
		if (body.playerData.canBeHitByBall && !body.IsRecovering() && !ball.GetIsServing() && ball.ballData.ballState != BallState.READY && ball.IsActivelyInMatch() && reSwingTimer <= 0 && defensiveSwingTimer <= 0 && ball.GetTeam() != team)
		{
			// A predicted hit on the current hurtbox within MAX_FRAMES_UNTIL_IMPACT frames hands
			// off to SelfDefence.
			var impactPrediction = BallPrediction.Get(AgainstBoxType.HURT_CURRENT, body);
			if (impactPrediction.IsInPredictionRange(CombatAI.MAX_FRAMES_UNTIL_IMPACT))
			{
				this.SelfDefence(impactPrediction);
				return true;
			}
			// ball flewby goal

			if (this.aiState !=  AIState.DEFEND_GOAL && GameSettings.current.gameMode == GameMode.STRIKERS)
			{
				// In STRIKERS, a predicted goal contact within MAX_FRAMES_UNTIL_IMPACT_GOAL frames
				// switches to DEFEND_GOAL. The box type is computed from the team value offset by
				// 14.
				var ballGoalPredisction = BallPrediction.Get((AgainstBoxType)(14+(int)team), body);
				if (ballGoalPredisction.IsInPredictionRange(CombatAI.MAX_FRAMES_UNTIL_IMPACT_GOAL))
				{
					SetAIState(AIState.DEFEND_GOAL, default(Vector2f));
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Tries a side swing toward the ball first; while airborne it then tries a down swing and, if
	/// smashChance is positive, an up smash. Each attempt needs CheckActionHitbox to find its box
	/// in range, and no swing is tried during serve danger. When nothing fires, any AI level other
	/// than 0 moves away from the predicted hit position.
	/// </summary>
	private void SelfDefence(ImpactPrediction prediction)
	{
		if (!this.BallServeDanger())
		{
			Vector2f position = this.ball.GetPosition();
			if (position.x > this.body.GetPosition().x)
			{
				if (CheckActionHitbox(InputAction.RIGHT, prediction.numFramesUntilImpact + 1)){
					this.ActivateSwing(InputAction.RIGHT);
					return;
				}
			} else {
				if (CheckActionHitbox(InputAction.LEFT, prediction.numFramesUntilImpact + 1)){
					this.ActivateSwing(InputAction.LEFT);
					return;
				}
			}
			if (!this.body.OnGround())
			{
				if (CheckActionHitbox(InputAction.DOWN, prediction.numFramesUntilImpact + 1))
				{
					this.ActivateSwing(InputAction.DOWN);
					return;
				}
				if (smashChance > 0 && CheckActionHitbox(InputAction.UP, prediction.numFramesUntilImpact + 1))
				{
					this.ActivateSwing(InputAction.UP);
					return;
				}
			}
		}
		if (aiLevel != 0)
		{
			this.SetAIState(AIState.MOVEAWAYFROMPOS, prediction.hitPos);
		}
	}

	/// <summary>
	/// Priority order: timed random swings, hostile-parry handling, grabs, side swings, ground
	/// bunts, then air swings. Returns true when it committed to an action; the counter-grab branch
	/// changes state yet returns false.
	/// </summary>
	public bool CheckCollisionOffensive()
	{
		if (this.offensiveSwingTimer <= 0 && this.reSwingTimer <= 0)
		{
			if (!this.ball.GetIsServing() && this.ball.ballData.ballState != BallState.READY && this.ball.IsActivelyInMatch() && this.ball.GetPixelFlySpeed(true) > this.weakerAfterSpeed)
			{
				if (aiState == AIState.PANIC)
				{
					// The swing timers add thinkInterval per call and roll only when the sum
					// exceeds the interval. With thinkInterval 0.25 and interval 0.5, the sum is
					// exactly 0.5 after two calls, which is not above it, so the roll comes on the
					// third call and the timer restarts at zero.
					this.randomSwingTimer += this.thinkInterval;
					if (this.randomSwingTimer > this.panicSwingInterval)
					{
						this.randomSwingTimer = 0;
						if (this.CheckCompleteRandomSwing(this.panicSwingChance))
						{
							return true;
						}
					}
				}
				else
				{
					// Outside PANIC, the random and approx swings follow the same pattern with
					// separate intervals. randomSwingTimer is shared with the panic branch.
					this.randomSwingTimer += this.thinkInterval;
					if (this.randomSwingTimer > this.randomSwingInterval)
					{
						this.randomSwingTimer = 0;
						if (this.CheckRandomSwing(this.randomSwingChance))
						{
							return true;
						}
					}
					this.approxSwingTimer += this.thinkInterval;
					if (this.approxSwingTimer > this.approxSwingInterval)
					{
						this.approxSwingTimer = 0;
						if (this.CheckApproxSwing(this.approxSwingChance))
						{
							return true;
						}
					}
				}
			}
			// PANIC stops here, so a panicking AI swings only through the complete-random roll
			// above.
			if (aiState == AIState.PANIC)
			{
				return false;
			}
			// The response to a parried hostile ball is rolled once and kept while the hit stays
			// hostile. When it stops, the choice resets to NOT_DECIDED for the next one.
			var hostileHit = BallHostileHitstun() && ball.GetLastPlayerHitter().playerData.parryActiveTimer > 0;
			decidedHostileParryResponse = hostileHit ? decidedHostileParryResponse : AIhostileParryBehavior.NOT_DECIDED;
			if (hostileHit && decidedHostileParryResponse == AIhostileParryBehavior.NOT_DECIDED)
			{
				// Cumulative thresholds: with counter 0.2, hit 0.3 and early 0.1, a roll of 0.15
				// grabs, 0.4 hits, 0.55 swings early and 0.7 does nothing special.
				var rand = UnityEngine.Random.value;
				if (rand < chanceToCounterParry){
					decidedHostileParryResponse = AIhostileParryBehavior.COUNTER_WITH_GRAB;
				} else if (rand < chanceToCounterParry + chanceToHithostileParry) {
					decidedHostileParryResponse = AIhostileParryBehavior.HIT_IT;
				} else if (rand < chanceToCounterParry + chanceToHithostileParry + chanceToSwingEarlyAtHostileParry) {
					decidedHostileParryResponse = AIhostileParryBehavior.SWING_EARLY;
				} else {
					decidedHostileParryResponse = AIhostileParryBehavior.NOTHING_SPECIAL;
				}
			}
			if (decidedHostileParryResponse != AIhostileParryBehavior.NOT_DECIDED && decidedHostileParryResponse != AIhostileParryBehavior.NOTHING_SPECIAL)
			{
				if (decidedHostileParryResponse == AIhostileParryBehavior.COUNTER_WITH_GRAB)
				{
					SetAIState(AIState.COUNTER_GRAB_BALL, new Vector2f());
					return false;
				} else if (decidedHostileParryResponse == AIhostileParryBehavior.HIT_IT)
				{
					SetAIState(AIState.HIT_HOSTILE_PARRY, new Vector2f());
					return true;
				} else if (decidedHostileParryResponse == AIhostileParryBehavior.SWING_EARLY)
				{
					// An early swing waits until under 0.6 of hitstun remains, then holds off
					// re-swinging for at least 0.2.
					if (ball.RemainingHitstunTime() < (floatf)0.6m)
					{
						ActivateSwing(ball.GetPosition().x > body.GetPosition().x ? InputAction.RIGHT : InputAction.LEFT);
						reSwingTimer = floatf.Max(reSwingTimer, (floatf)0.2m);
						return true;
					}
				}
			}
			// The grab roll against grabChance repeats on every call, and the right box is tried
			// before the left.
			if (this.aiState != AIState.GET_ENERGY && this.aiState != AIState.PANIC && UnityEngine.Random.value < this.grabChance)
			{
				var grabbable = BallPrediction.Get(AgainstBoxType.GRAB_RIGHT, body);
				if (grabbable.IsInPredictionRange(5, CombatAI.MAX_FRAMES_UNTIL_IMPACT))
				{
					this.SetInput(InputAction.RIGHT, 100, false);
					this.Grab();
					return true;
				}
				grabbable = BallPrediction.Get(AgainstBoxType.GRAB_LEFT, body);
				if (grabbable.IsInPredictionRange(5, CombatAI.MAX_FRAMES_UNTIL_IMPACT))
				{
					this.SetInput(InputAction.LEFT, 100, false);
					this.Grab();
					return true;
				}
			}
			// The swing on the side facing the ball is tried first, then the other side.
			if (ball.GetPosition().x > body.GetPosition().x) {
				ImpactPrediction prediction = BallPrediction.Get(AgainstBoxType.HIT_RIGHT_SWING, body);
				if (prediction.IsInPredictionRange(CombatAI.MAX_FRAMES_UNTIL_IMPACT))
				{
					ActivateSwing(InputAction.RIGHT, prediction.numFramesUntilImpact);
					return true;
				}
				prediction = BallPrediction.Get(AgainstBoxType.HIT_LEFT_SWING, body);
				if (prediction.IsInPredictionRange(CombatAI.MAX_FRAMES_UNTIL_IMPACT))
				{
					ActivateSwing(InputAction.LEFT, prediction.numFramesUntilImpact);
					return true;
				}
				// Ground bunts apply only to an opponent ball with no vertical velocity, and the
				// prediction must pass both the impact and the deflect frame limits.
				if (body.OnGround() && ball.ballData.team != body.playerData.team && ball.ballData.velocity.y == 0)
				{
					prediction = BallPrediction.Get(AgainstBoxType.HIT_BUNT_RIGHT_TOP, body);
					if (prediction.IsInPredictionRange(CombatAI.MAX_FRAMES_UNTIL_IMPACT) && prediction.IsInPredictionRange(CombatAI.MAX_FRAMES_UNTIL_IMPACT_DEFLECT))
					{
						SetInput(InputAction.RIGHT, 100, false);
						Bunt();
						return true;
					}
				}
			} else {
				ImpactPrediction prediction = BallPrediction.Get(AgainstBoxType.HIT_LEFT_SWING, body);
				if (prediction.IsInPredictionRange(CombatAI.MAX_FRAMES_UNTIL_IMPACT))
				{
					ActivateSwing(InputAction.LEFT, prediction.numFramesUntilImpact);
					return true;
				}
				prediction = BallPrediction.Get(AgainstBoxType.HIT_RIGHT_SWING, body);
				if (prediction.IsInPredictionRange(CombatAI.MAX_FRAMES_UNTIL_IMPACT))
				{
					ActivateSwing(InputAction.RIGHT, prediction.numFramesUntilImpact);
					return true;
				}

				if (body.OnGround() && ball.ballData.team != body.playerData.team && ball.ballData.velocity.y == 0)
				{
					prediction = BallPrediction.Get(AgainstBoxType.HIT_BUNT_LEFT_TOP, body);
					if (prediction.IsInPredictionRange(CombatAI.MAX_FRAMES_UNTIL_IMPACT) && prediction.IsInPredictionRange(CombatAI.MAX_FRAMES_UNTIL_IMPACT_DEFLECT))
					{
						SetInput(InputAction.LEFT, 100, false);
						Bunt();
						return true;
					}
				}
			}
			// Airborne fallbacks: a down swing, then an up smash only when the body is within 1
			// unit of x = 0.
			if (!body.OnGround())
			{
				if (this.CheckActionHitbox(InputAction.DOWN, CombatAI.MAX_FRAMES_UNTIL_IMPACT))
				{
					ActivateSwing(InputAction.DOWN);
					return true;
				}


				if (smashChance > 0 && this.CheckActionHitbox(InputAction.UP, CombatAI.MAX_FRAMES_UNTIL_IMPACT))
				{
					if (floatf.Abs(body.GetPosition().x) < 1)
					{
						ActivateSwing(InputAction.UP);
						return true;
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Rolls the chance, then rejects a ball whose flight path cannot cross the current hurtbox. It
	/// swings toward the ball only if the ball is heading at the AI and is closer than 5. Returns
	/// true whenever both path checks pass, whether or not a swing was started.
	/// </summary>
	private bool CheckApproxSwing(float chance)
	{
		if (UnityEngine.Random.value > chance)
		{
			return false;
		}

		Vector2f myPos = body.GetPosition();
		Vector2f ballPos = ball.GetPosition();
		var minDot = (floatf)0.35m;
		if (ball.ballData.velocity.y == 0 && !ball.hitbox.IntersectsVertical(this.body.GetCurrentlyActiveHurtbox(), false, false))
		{
			return false;

		}
		if (ball.ballData.velocity.x == 0 && !ball.hitbox.IntersectsHorizontal(this.body.GetCurrentlyActiveHurtbox(), false, false))
		{
			return false;

		}
		var dir = myPos - ballPos;

		// dir points from the ball to the AI, so a dot product above 0.35 means the flight
		// direction is within about 70 degrees of straight at it.
		if (Math.Dot(dir.normalized, ball.ballData.flyDirection.normalized) > minDot)
		{

			if ((ballPos - myPos).magnitude < 5)
			{
				if (ballPos.x > myPos.x)
				{
					ActivateSwing(InputAction.RIGHT);
				} else {
					ActivateSwing(InputAction.LEFT);
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Same path checks as CheckApproxSwing, but with no direction test and a wider reach of 7.
	/// </summary>
	private bool CheckRandomSwing(float chance)
	{
		if (UnityEngine.Random.value > chance)
		{
			return false;
		}
		Vector2f myPos = body.GetPosition();
		Vector2f ballPos = ball.GetPosition();
		if (ball.ballData.velocity.y == 0 && !ball.hitbox.IntersectsVertical(this.body.GetCurrentlyActiveHurtbox(), false, false))
		{
			return false;

		}
		if (ball.ballData.velocity.x == 0 && !ball.hitbox.IntersectsHorizontal(this.body.GetCurrentlyActiveHurtbox(), false, false))
		{
			return false;

		}
		if ((ballPos - myPos).magnitude < 7)
		{
			if (ballPos.x > myPos.x)
			{
				ActivateSwing(InputAction.RIGHT);
			} else {
				ActivateSwing(InputAction.LEFT);
			}
		}
		return true;
	}

	/// <summary>
	/// Used in PANIC: after the roll, a coin flip picks either an up swing or a swing toward the
	/// facing side, with no position check.
	/// </summary>
	public bool CheckCompleteRandomSwing(float chance)
	{
		if (UnityEngine.Random.value > chance)
		{
			return false;
		}
		if (UnityEngine.Random.value > 0.5f)
		{
			ActivateSwing(InputAction.UP);
		}
		else
		{
			ActivateSwing((body.playerData.heading == Side.RIGHT ? InputAction.RIGHT : InputAction.LEFT));
		}
		return true;
	}

	/// <summary>
	/// Places a copy of the counter-parry box at the body facing left, then right, and grabs toward
	/// the first side that overlaps the ball's hitbox. Because it is a copy, the body's own box is
	/// not moved.
	/// </summary>
	public bool CheckParryGrab()
	{
		var pBox = BallPrediction.CopyBox(this.body.counterParryBox);
		pBox.SetPosition(this.body.GetPosition(), Side.LEFT);
		if (pBox.Intersects(ball.hitbox, true, true))
		{
			this.SetInput(InputAction.LEFT, 100, false);
			this.Grab();
			return true;
		}
		pBox.SetPosition(this.body.GetPosition(), Side.RIGHT);
		if (pBox.Intersects(ball.hitbox, true, true))
		{
			this.SetInput(InputAction.RIGHT, 100, false);
			this.Grab();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Same two-sided overlap test as CheckParryGrab, using a copy of NEUTRAL_HITBOX and swinging
	/// instead of grabbing.
	/// </summary>
	public bool CheckHostileParryHit()
	{
		var pBox = BallPrediction.CopyBox(this.body.hitboxes["NEUTRAL_HITBOX"]);
		pBox.SetPosition(this.body.GetPosition(), Side.LEFT);
		if (pBox.Intersects(ball.hitbox, true, true))
		{
			this.SetInput(InputAction.LEFT, 100, false);
			this.Swing();
			return true;
		}
		pBox.SetPosition(this.body.GetPosition(), Side.RIGHT);
		if (pBox.Intersects(ball.hitbox, true, true))
		{
			this.SetInput(InputAction.RIGHT, 100, false);
			this.Swing();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Maps a direction to its swing box and asks BallPrediction whether contact falls within
	/// MAX_FRAMES_UNTIL_IMPACT. Any other action returns false.
	/// </summary>
	private bool CheckActionHitbox(int action, int framesUntilImpact)
	{
		AgainstBoxType againstBox;
		if (action == InputAction.RIGHT)
		{
			againstBox = AgainstBoxType.HIT_RIGHT_SWING;
		} else if (action == InputAction.LEFT)
		{
			againstBox = AgainstBoxType.HIT_LEFT_SWING;
		} else if (action == InputAction.UP)
		{
			againstBox = AgainstBoxType.HIT_SMASH_TOP;
		} else if (action == InputAction.DOWN)
		{
			againstBox = AgainstBoxType.HIT_DOWN_SWING;
		} else {
			return false;
		}
		var prediction = BallPrediction.Get(againstBox, body);
		return prediction.IsInPredictionRange(CombatAI.MAX_FRAMES_UNTIL_IMPACT);
	}

	/// <summary>
	/// While airborne, jumps whenever the body is above a point 100 units below targetPosition. For
	/// example, target y 500 and body y 450 gives 400 &lt; 450, so it jumps.
	/// </summary>
	public virtual void UpdateSwing()
	{
		if (!body.OnGround())
		{
			if (targetPosition.y - 100 < body.GetPosition().y)
			{
				Jump();
			}
		}
	}

	/// <summary>
	/// Prepares parry timing after this AI hits a ball; the parameter shadows the ball field. The
	/// defaults (no parry, start at 10, hold 2) are written before the parryChance roll, so a
	/// failed roll leaves them in place.
	/// </summary>
	public void OnHitBall(BallEntity ball)
	{
		if (this.parryBehavior == AIParryBehavior.DONT)
		{
			return;
		}
		this.doParry = false;
		this.parryHoldLength = 2;
		this.parryStartAtRemainingTime = 10;
		if (UnityEngine.Random.value > this.parryChance)
		{
			return;
		}
		this.doParry = true;
		if (this.parryBehavior == AIParryBehavior.AT_END)
		{
			this.parryStartAtRemainingTime = (floatf)0.5m;
		}
		else if (this.parryBehavior == AIParryBehavior.AT_START_AND_END)
		{
			// Chooses by the ball's distance to the opponent, or to World.OFF_SCREEN_POSITION when
			// there is none. Under 2 gives a 0.1 hold; over 5.5 gives a random start and hold from
			// 0.8 to 2; anything else starts at 0.5.
			var boxPosition = ball.GetPosition();
			var opponentPosition = World.OFF_SCREEN_POSITION;
			if (this.opponent != null)
			{
				opponentPosition = this.opponent.GetPosition();
			}
			var diff = boxPosition - opponentPosition;
			if (diff.magnitude < 2)
			{
				this.parryHoldLength = (floatf)0.1m;
			} else if ((boxPosition - opponentPosition).magnitude > (floatf)5.5m) {
				this.parryStartAtRemainingTime = (floatf)UnityEngine.Random.Range(0.8f, 2f);
				this.parryHoldLength = (floatf)UnityEngine.Random.Range(0.8f, 2f);
			} else {
				this.parryStartAtRemainingTime = (floatf)0.5m;
			}
		}
	}

	/// <summary>
	/// Does nothing without an opponent, a ball or a recorded opponentPosForHitstun. VOLLEYBALL
	/// hands off to VolleyballHitpause.
	/// </summary>
	public virtual void UpdateHitpause()
	{
		if (opponent == null || ball == null || this.opponentPosForHitstun == Vector2f.zero)
		{
			return;
		}
		if (GameSettings.current.gameMode == GameMode.VOLLEYBALL){
			this.VolleyballHitpause();
			return;
		}
		// A bunt pause clears input and, at any AI level but 0, switches to GET_ENERGY when energy
		// is not full and that state is allowed, otherwise HUG. It returns before the GET_BALL
		// timer reset at the end.
		if (body.playerData.hitPauseState == HitPauseState.BUNT_PAUSE)
		{
			this.ClearInputExceptJump();
			if (aiLevel != 0 && this.aiState != AIState.GET_ENERGY && this.aiState != AIState.HUG)
			{
				if (!body.HasFullEnergy() && this.canGetEnergyState)
				{
					this.SetAIState(AIState.GET_ENERGY, new Vector2f());
				}else{
					this.SetAIState(AIState.HUG, default(Vector2f));
				}
			}
			return;
		}
		Vector2f ballPosition = this.ball.GetPosition();
		if (GameSettings.current.gameMode == GameMode.STRIKERS)
		{
			var worldGoalCenter = world.GetOpposingGoalCenter(body.playerData.team);
			// STRIKERS: a soundwave-stunned ball flying away from the opposing goal is sent back
			// toward it. A ball at goal height goes along the heading; otherwise it is aimed up or
			// down toward the goal centre's height.
			if (ball.IsNowInSoundwaveStun() && ((worldGoalCenter.x > 0 && ball.ballData.flyDirection.x < 0) || (worldGoalCenter.x < 0 && ball.ballData.flyDirection.x > 0)) )
			{
				if (ball.ballData.flyDirection.x > 0)
				{
					SetInput(InputAction.LEFT, 100, false);
				} else {
					SetInput(InputAction.RIGHT, 100, false);
				}
			} else if (world.PosYIsInGoal(ballPosition.y))
			{
				if (body.playerData.heading == Side.RIGHT)
				{
					this.SetInput(InputAction.RIGHT, 100, false);
				}
				else
				{
					this.SetInput(InputAction.LEFT, 100, false);
				}
			} else {
				if (world.GetOpposingGoalCenter(body.playerData.team).y > ballPosition.y)
				{
					SetInput(InputAction.UP, 100, false);
				}
				else
				{
					SetInput(InputAction.DOWN, 100, false);
				}
			}
		}
		else
		{
			// minDY is a dead zone of 1 around the opponent's height.
			floatf minDY = (floatf)1.0m;
			// With full energy and a 65 percent roll, the AI aims up when the opponent is behind
			// the ball relative to its heading: heading RIGHT with the opponent left of the ball,
			// or the reverse.
			if ((this.body.HasFullEnergy() && UnityEngine.Random.value > 0.35f && ((body.playerData.heading == Side.RIGHT && this.opponentPosForHitstun.x < ballPosition.x) || (body.playerData.heading == Side.LEFT && this.opponentPosForHitstun.x > ballPosition.x ))))
			{
				this.SetInput(InputAction.UP, 100, false);
			}
			else if (this.canAimDirectly)
			{
				// Direct aim compares heights. Ball y 3 and opponent y 5 gives 3 + 1 < 5, so UP.
				// Ball y 4.5 falls inside the dead zone and goes forward, unless the opponent
				// crouches, which gives DOWN.
				if (ballPosition.y + minDY < this.opponentPosForHitstun.y)
				{
					this.SetInput(InputAction.UP, 100, false);
				}
				else if (ballPosition.y - minDY > this.opponentPosForHitstun.y || this.opponent.playerData.playerState == PlayerState.CROUCH)
				{
					this.SetInput(InputAction.DOWN, 100, false);
				} else if (this.body.playerData.heading == Side.LEFT) {
					this.SetInput(InputAction.LEFT, 100, false);
				}
				else
				{
					this.SetInput(InputAction.RIGHT, 100, false);
				}
			} else if (!this.body.OnGround() && ballPosition.y - minDY > this.opponentPosForHitstun.y)
			{
				if (UnityEngine.Random.value > 0.5f)
				{
					this.SetInput(InputAction.DOWN, 100, false);
				} else {
					this.SetInput(InputAction.UP, 100, false);
				}
			} else if (this.body.playerData.heading == Side.LEFT) {
				this.SetInput(InputAction.LEFT, 100, false);
			}
			else
			{
				this.SetInput(InputAction.RIGHT, 100, false);
			}
			// The random-aim roll replaces the choice with UP, forward or DOWN in thirds, calling
			// ClearInput rather than ClearInputExceptJump first.
			if (UnityEngine.Random.value < this.randomAimChance)
			{
				var randomValue = UnityEngine.Random.value;
				this.ClearInput();
				if (randomValue < 0.33f)
				{
					this.SetInput(InputAction.UP, 100, false);
				}
				else if (randomValue < 0.66f)
				{
					if (this.body.playerData.heading == Side.LEFT) {
						this.SetInput(InputAction.LEFT, 100, false);
					}
					else
					{
						this.SetInput(InputAction.RIGHT, 100, false);
					}
				}
				else
				{
					this.SetInput(InputAction.DOWN, 100, false);
				}
			}
			// In CONTROL_EATENBALL a second roll sets UP or DOWN at even odds without clearing
			// input first.
			if (this.aiState == AIState.CONTROL_EATENBALL && UnityEngine.Random.value < this.randomAimChance)
			{
				var randomValue = UnityEngine.Random.value;
				if (randomValue < 0.5f)
				{
					this.SetInput(InputAction.UP, 100, false);
				}
				else
				{
					this.SetInput(InputAction.DOWN, 100, false);
				}
			}
		}
		// GET_BALL's state timer restarts on each hit pause that reaches this point.
		if (aiState == AIState.GET_BALL)
		{
			this.aiStateTimer = 0;
		}
	}

	public virtual void VolleyballHitpause()
	{

	}

	/// <summary>
	/// These three ball checks share a core: the ball is live, has a team and belongs to the other
	/// team. Serve danger adds that it is being served.
	/// </summary>
	public bool BallServeDanger()
	{
		return this.ball.IsActivelyInMatch() && this.ball.ballData.team != Team.NONE && this.ball.ballData.team != this.body.playerData.team && this.ball.GetIsServing();
	}

	public bool BallHostileHitstun()
	{
		// Adds a speed above 20 and hitstun caused by a player.
		return this.ball.IsActivelyInMatch() && this.ball.ballData.team != Team.NONE && this.ball.ballData.team != this.body.playerData.team && this.ball.GetPixelFlySpeed(false) > 20 && this.ball.InHitstunByAPlayer();
	}

	public bool BallHitstunDanger(Vector2f pos, Vector2f ballPos)
	{
		// Adds that pos is within 2 of ballPos.
		return this.ball.IsActivelyInMatch() && this.ball.ballData.team != Team.NONE && this.ball.ballData.team != this.body.playerData.team && this.ball.GetPixelFlySpeed(false) > 20 && (pos - ballPos).magnitude < 2 && this.ball.InHitstunByAPlayer();
	}

	/// <summary>
	/// With more than 2 players, only NONE is requested. Otherwise each failed attempt falls
	/// through to the next: BRING_IT on a last stock without points, OOPS at speed 15 or less, then
	/// NICE once speed reaches impressedAtSpeed. That mark then rises to the kill speed: from 30, a
	/// kill at 40 raises it to 40, and a later kill at 35 gets NONE.
	/// </summary>
	public void KilledAtPixelSpeed(floatf speed, int hitterStocks)
	{
		if (Player.nPlayersInMatch > 2)
		{
			CheckExpression(Expression.NONE);
			return;
		}
		if (!GameSettings.current.usePoints && (body.playerData.stocks == 1 || hitterStocks == 1))
		{
			if (CheckExpression(Expression.BRING_IT))
			{
				return;
			}
		}
		if (speed <= 15 && CheckExpression(Expression.OOPS))
		{
			return;
		}
		if (speed >= impressedAtSpeed)
		{
			impressedAtSpeed = speed;
			CheckExpression(Expression.NICE);
		} else {
			CheckExpression(Expression.NONE);
		}
	}

	/// <summary>
	/// BRING_IT is tried when either side is down to a last stock. Below 15 with every hostile
	/// player dead it tries WOW, and above 15 it rolls for a taunt, so a speed of exactly 15 gets
	/// neither.
	/// </summary>
	public void ScoredAtPixelSpeed(floatf speed, int victimStocks)
	{
		if ((body.playerData.stocks == 1 && victimStocks > 0) || victimStocks == 1)
		{
			if (!GameSettings.current.usePoints && CheckExpression(Expression.BRING_IT))
			{
				return;
			}
		}
		if (speed < 15 && PlayerHandler.AllHostilePlayersAreDead(this.body.playerData.team))
		{
			if (this.CheckExpression(Expression.WOW))
			{
				return;
			}
		}
		if (speed > 15 && this.CheckTauntAfterKill())
		{
			return;
		}
	}

	/// <summary>
	/// Works only on the ground: clears input, presses the matching express input and consumes
	/// wantsToExpress. Values not listed in the switch, NONE included, fall through to
	/// EXPRESS_DOWN.
	/// </summary>
	public bool Express(Expression e)
	{
		if (body.OnGround() == false)
		{
			return false;
		}
		this.ClearInput();
		if (e == Expression.TAUNT)
		{
			this.SetInput(InputAction.TAUNT, 100);
			this.wantsToExpress = Expression.NONE;
			return true;
		}
		int inputAction = InputAction.EXPRESS_DOWN;
		switch (e)
		{
		case Expression.WOW:
			inputAction = InputAction.EXPRESS_RIGHT;
			break;
		case Expression.OOPS:
			inputAction = InputAction.EXPRESS_LEFT;
			break;
		case Expression.NICE:
			inputAction = InputAction.EXPRESS_UP;
			break;
		case Expression.BRING_IT:
			inputAction = InputAction.EXPRESS_DOWN;
			break;
		}
		this.SetInput(inputAction, 100);
		this.wantsToExpress = Expression.NONE;
		return true;
	}

	/// <summary>
	/// Overwrites wantsToExpress on every call, so a failed roll also cancels any expression
	/// already queued.
	/// </summary>
	public bool CheckTauntAfterKill()
	{
		if (UnityEngine.Random.value < this.chanceToTauntAfterKill)
		{
			this.wantsToExpress = Expression.TAUNT;
		}
		else
		{
			this.wantsToExpress = Expression.NONE;
		}
		return this.wantsToExpress != Expression.NONE;
	}

	/// <summary>
	/// Overwrites wantsToExpress on every call. NICE depends only on canBeImpressed, and any other
	/// expression on a chanceToExpress roll. Returns whether something is now wanted.
	/// </summary>
	public bool CheckExpression(Expression exp)
	{
		if (exp == Expression.NICE)
		{
			if (this.canBeImpressed)
			{
				this.wantsToExpress = Expression.NICE;
			}
			else
			{
				this.wantsToExpress = Expression.NONE;
			}
		}
		else if (UnityEngine.Random.value < this.chanceToExpress)
		{
			this.wantsToExpress = exp;
		}
		else
		{
			this.wantsToExpress = Expression.NONE;
		}
		return this.wantsToExpress != Expression.NONE;
	}

	/// <summary>
	/// The body is empty, so state changes requested from this class take effect only where a
	/// subclass overrides it.
	/// </summary>
	public virtual void SetAIState(AIState _aiState, Vector2f target = default(Vector2f))
	{
	}

	public void Swing()
	{
		SetInput(InputAction.SWING, 100);
	}

	public void Grab()
	{
		SetInput(InputAction.GRAB, 100);
	}

	public void Bunt()
	{
		SetInput(InputAction.BUNT, 100);
	}

	public AIState aiState;

	public int aiLevel;

	/// <summary>
	/// Added to the random, approx and panic swing timers on each CheckCollisionOffensive call.
	/// </summary>
	public floatf thinkInterval;

	public floatf intervalTimer;

	public static floatf MAX_PREDICTION_DISTANCE = 1500 * World.FPIXEL_SIZE;

	/// <summary>
	/// Frame horizon for swing, grab and hurt predictions. Bunts also need the 7-frame deflect
	/// limit, and goal defence uses 30.
	/// </summary>
	public const int MAX_FRAMES_UNTIL_IMPACT = 11;

	public const int MAX_FRAMES_UNTIL_IMPACT_DEFLECT = 7;

	public const int MAX_FRAMES_UNTIL_IMPACT_GOAL = 30;

	/// <summary>
	/// A zero value makes UpdateHitpause return at once.
	/// </summary>
	public Vector2f opponentPosForHitstun;

	public floatf aiStateTimer;

	public float smashChance;

	public float grabChance;

	/// <summary>
	/// Skips and misses in ActivateSwing set this and defensiveSwingTimer to 0.5. Each collision
	/// check runs only while its own timer is at or below zero.
	/// </summary>
	public floatf offensiveSwingTimer;

	public floatf defensiveSwingTimer;

	/// <summary>
	/// Set to reSwingTime by each swing that gets past ActivateSwing's early exits; blocks both
	/// collision checks while positive.
	/// </summary>
	public floatf reSwingTimer;

	public float randomAimChance;

	public floatf reSwingTime;

	public bool doParry;

	public floatf parryStartAtRemainingTime;

	public floatf parryHoldLength;

	/// <summary>
	/// Kept between calls so that one hostile parry gets one decision.
	/// </summary>
	public AIhostileParryBehavior decidedHostileParryResponse;

	public bool parryOnShortenedBall;

	public float parryChance;

	public AIParryBehavior parryBehavior;

	public float skipChance;

	public float crouchDefenceChance;

	public float specialChance;

	public bool canAimDirectly;

	public float wrongDirectionChance;

	public floatf panicOnSpeed;

	public floatf stopHittingDuringPanicSpeed;

	public floatf canReturnBallAfterTime;

	public float panicSwingChance;

	public floatf panicSwingInterval;

	public float randomSwingChance;

	public floatf randomSwingInterval;

	public floatf randomSwingTimer;

	public float approxSwingChance;

	public floatf approxSwingInterval;

	public floatf approxSwingTimer;

	/// <summary>
	/// An integer speed threshold: the miss rolls, the wrong-direction roll and the timed swings
	/// apply only above it.
	/// </summary>
	public int weakerAfterSpeed;

	public float chanceToMissSpecialBall;

	public float chanceToMissShortHitstunBall;

	public float chanceToMissDownBuntedBall;

	public float chanceToMissPitchedBall;

	public floatf directBallCertainKillOnSpeed;

	public floatf speedIncreaseChanceToFail;

	public bool canGetEnergyState;

	public float chanceToExpress;

	public bool canBeImpressed;

	public float chanceToTauntAfterKill;

	/// <summary>
	/// Raised to each kill speed that earns NICE, so later kills must match or beat it.
	/// </summary>
	public floatf impressedAtSpeed;

	public float chanceToHithostileParry;

	public float chanceToSwingEarlyAtHostileParry;

	public float chanceToCounterParry;

	/// <summary>
	/// Set by CheckExpression and CheckTauntAfterKill, and reset to NONE by Express.
	/// </summary>
	protected Expression wantsToExpress;

	public Box debugBox;

	public Box debugBallBox;

	protected floatf standOnGroundPos;

	public bool activateSpecial;

	public bool inHitStun;

	public floatf activateSpecialAtTime;
}
