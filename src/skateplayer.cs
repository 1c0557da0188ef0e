/*
 * Tunes a player character with its own movement, timing and hit-angle values, builds its
 * hurtboxes and hitboxes, and adds a hover and a bubble special. Hover fuel in specialFAmount
 * refills on the ground or on an extra jump, is zeroed outside the NORMAL state, and drains while
 * jump is held at the apex, with gravity off and vertical speed eased toward zero. A special press
 * turns a tracked ball into a bubble-stunned ball, and a non-bunt hit on a same-team bubble ball
 * makes it wet-stunned, which a later special can bubble again.
 */
using System.Linq;
using UnityEngine;

public class SkatePlayer:PlayerEntity {
	floatf bubbleBallHitMaxDuration;
	floatf bubbleMinHeight = 0.7m;
	public floatf maxFuel;
	public SkatePlayer() {}
	public override void Init(object data) {
		characterIdentifier = "skate";
		character = Character.SKATE;
		base.Init(data);
	}
	public override void SetEntityValues() {
		base.SetEntityValues();

		gravityForce = 32.4m;
		gravityForceUp = 38;
		gravityForceApex = 10.8m;
		jumpPower = 12.6m;
		groundAcc = 50;
		groundDeacc = 50;
		airDeacc = 9;
		maxMove = 7.3m;
		maxAirMove = 6;
		apexIn = (floatf)4.0m*World.FPIXEL60_SIZE;
		apexOut = -(floatf)4.0m*World.FPIXEL60_SIZE;
		gravityForceFastFall = 15.6m;
		maxGravity = gravityForceFastFall;
		extraJumpPower = 10;
		// Fuel falls by FDELTA_TIME per hover call, so with FDELTA_TIME of 1/60 a full tank of 1.1
		// lasts 66 calls.
		maxFuel = playerData.specialFAmount = 1.1m;

		bubbleBallHitMaxDuration = framesDuration60fps(8);

		preWindUpDuration = framesDuration60fps(7);
		windUpDuration = framesDuration60fps(6);
		swing1Duration = framesDuration60fps(4);
		swing2Duration = framesDuration60fps(3);
		followThroughDuration = framesDuration60fps(8);
		swingReturnDuration = framesDuration60fps(3);

		preBuntDuration = framesDuration60fps(4);
		buntInDuration = framesDuration60fps(10);
		buntWooshDuration = framesDuration60fps(3);
		buntOutDuration = framesDuration60fps(8);

		smashWindUpDuration = framesDuration60fps(5);
		smashReadyDuration = framesDuration60fps(9);
		smashOverheadSwingDuration = framesDuration60fps(4);
		smashFrontSwingDuration = framesDuration60fps(3);
		smashOutDuration = framesDuration60fps(11);

		hitAngleDown = 17;
		hitAngleUp = 300;
		hitAngleNeutralDownAir = hitAngleSmash = 35;
		hitAngleDownAirForward = 80;
		// Mirrors the forward angle, so 180-80 gives 100.
		hitAngleDownAirBackward = 180-hitAngleDownAirForward;
		hitAngleUpForward = hitAngleUp;
		specialShineOffset = new Vector2f(0,-45);
		chargeMaxDuration = framesDuration60fps(22);

		expressTauntPhase1Duration = 0.8m;
		expressTauntPhase2Duration = 0.7m;

		startRunDuration = framesDuration60fps(12);
		turnRunFrames = 18;

		pxHeight = 148;
	}
	public override void SetEntityBoxes() {
		floatf fpixel = World.FPIXEL_SIZE;
		moveBox = AddBox(new Box(GetPosition(), Vector2f.zero, new Vector2f(60, pxHeight)*fpixel, BoxType.MOVEBOX));
		moveBox.active = true;

		CreateHurtbox("NORMAL_HURTBOX", new Vector2f(60, pxHeight)*fpixel, Vector2f.zero);
		CreateHurtbox("HALF_CROUCH_HURTBOX", new Vector2f(60, 104)*fpixel, Vector2f.down*22*fpixel);
		CreateHurtbox("CROUCH_HURTBOX", new Vector2f(80, 70)*fpixel, Vector2f.down*39*fpixel);

		var frontHitboxSize = new Vector2f(124, pxHeight);
		var blockOffset = new Vector2f(57,0);
		SetFrontHitboxesAndParryBoxes(frontHitboxSize, blockOffset);
		{
			var hitbox = new Vector2f(110,64);
			var offset = new Vector2f(0,106);
			CreateHitbox("SMASH_TOP_HITBOX", hitbox*fpixel, offset*fpixel, "SMASH_OVERHEAD_HIT", true);
		}
		{
			var hitbox = new Vector2f(110,64);
			// 10% wider than the 110 pixel base, so 121 by 170 pixels, centered 95 pixels below
			// the player.
			CreateHitbox("DOWN_AIR_HITBOX", new Vector2f(hitbox.x*fpixel*1.1m, 170*fpixel), new Vector2f(0, -95*fpixel), "DOWN_AIR_HIT", false);
		}
		{
			// Full front-hitbox width of 124 pixels and 75% of the 148 pixel height, 111, pushed
			// forward 57 and lowered by 12.5% of 148, 18.5 pixels.
			var hitboxSize = new Vector2f(frontHitboxSize.x*fpixel, frontHitboxSize.y*0.75m*fpixel);
			var hitboxPos = new Vector2f(blockOffset.x*fpixel, blockOffset.y-frontHitboxSize.y*0.125m*fpixel);
			var hitbox = CreateHitbox("BUNT_HITBOX", hitboxSize, hitboxPos, "BUNT_HIT", false, stunDuration:0.08m);
			hitbox.canStealPitchBall = true;
			hitbox.bunts = true;
		}
		{
			var hitboxSize = new Vector2f(89,77);
			var hitboxPos = new Vector2f(74.5m, 75.5m);
			var hitbox = CreateHitbox("BUNT_HITBOX2", hitboxSize*fpixel, hitboxPos*fpixel, "BUNT_HIT", false, stunDuration:0.08m);
			hitbox.canStealPitchBall = true;
			hitbox.bunts = true;
		}
		// Uses the standing height as its width, giving a 148 by 45 pixel box.
		CreateHurtbox("LIE_HURTBOX", new Vector2f(frontHitboxSize.y, 45)*fpixel, Vector2f.down*40*fpixel);
	}
	/// <summary>
	/// On the ground fuel refills on each call; in the air a new jump press with an extra jump left
	/// refills fuel, jumps and returns true without running the base check.
	/// </summary>
	public override bool CheckJumpAndFastFall() {
		if (OnGround()) {
			playerData.specialFAmount = maxFuel;
		} else if(HasExtraJumpLeft() && GetInputNew(InputAction.JUMP)) {
			playerData.specialFAmount = maxFuel;
			ExtraJump();
			return true;
		}
		return base.CheckJumpAndFastFall();
	}
	public override void DoTauntEffects() {
		PlayVoice(Voice.SCORE);
		base.DoTauntEffects();
	}
	public override void Movement() {
		// Any non-NORMAL player state drains fuel to zero, so the hover cannot start or continue
		// during attacks, hitpause or other states.
		if(playerData.playerState != PlayerState.NORMAL) {
			playerData.specialFAmount = 0;
		}
		// Hover runs only while in the apex band, with jump held and fuel left.
		if(IsInApex(playerData.velocity.y) && GetInput(InputAction.JUMP) && playerData.specialFAmount > 0) {
			playerData.gravityOff = true;
			floatf zero = 0;
			// Speed moves toward zero by 15 pixels-at-60 per unit of FDELTA_TIME each call and is
			// clamped so it never crosses zero.
			if(playerData.velocity.y > zero) {
				playerData.velocity.y -= 15 * World.FPIXEL60_SIZE * World.FDELTA_TIME;
				if(playerData.velocity.y < zero) {
					playerData.velocity.y = zero;
				}
			} else if(playerData.velocity.y < zero) {
				playerData.velocity.y += 15 * World.FPIXEL60_SIZE * World.FDELTA_TIME;
				if(playerData.velocity.y > zero) {
					playerData.velocity.y = zero;
				}
			}
			playerData.specialFAmount -= World.FDELTA_TIME;
		} else {
			// Gravity comes back as soon as any hover condition fails, including empty fuel.
			playerData.gravityOff = false;
		}
		base.Movement();
	}
	public override void UpdateHitPause() {
		// The special is checked only outside hitpause, with no match powerup, on a new or
		// buffered special press and while no parry is running.
		if(playerData.hitPauseState == HitPauseState.NONE && MatchPowerupIs(Powerup.NONE)) {
			if(NewSpecialInput() || playerData.bufferedSpecial) {
				if(playerData.parryActiveTimer <= 0) {
					BallEntity ball = null;
					// Empty slots, non-balls and balls that refuse the special are skipped; the
					// first ball that qualifies is used.
					for (int i = 0; i < playerData.trackedHitEntityID.Count; i++) {
						if (playerData.trackedHitEntityID[i] == World.NO_ENTITY_ID) {
							continue;
						}
						if (world.GetEntity(playerData.trackedHitEntityID[i]).IsBall()) {
							ball = (BallEntity)world.GetEntity(playerData.trackedHitEntityID[i]);
							if(!ball.CanActivateSpecialOnThisBall()) {
								continue;
							}
							var ballPos = ball.GetPosition();
							// A wet-stunned ball of the player's own team can be bubbled without
							// full energy while specialAmount is below 2.
							var canHitWetBall = ball.ballData.hitstunState == HitstunState.WET_STUN && ball.ballData.team == playerData.team && playerData.specialAmount < 2;
							if(canHitWetBall) {
								SpecialActivated(null, true, true, true);
								playerData.specialAmount++;
								ball.SetBallState(BallState.HITSTUN, HitstunState.BUBBLE_STUN);
								SetPlayerState(PlayerState.HITPAUSE, playerData.abilityState, HitPauseState.SPECIAL_PAUSE, HitstunState.NONE);
								// Keeps the bubble at least 0.7 from the floor and the stage top,
								// e.g. with stageMax.y 5 a ball at 0.3 moves to 0.7 and one at 4.6
								// to 4.3.
								ballPos.y = floatf.Max(ballPos.y, bubbleMinHeight);
								ballPos.y = floatf.Min(ballPos.y, world.stageMax.y-bubbleMinHeight);
								ball.SetPosition(ballPos);
								// With prePosition at the player, ClampWithinStage picks block
								// push sides from the player's location.
								ball.entityData.prePosition = GetPosition();
								ball.ClampWithinStage();
								// Returning skips the base hitpause update for this call; if no
								// ball qualifies the base update runs.
								return;
							} else if(HasFullEnergy()) {
								SpecialActivated(null, true, true, true);
								playerData.specialAmount = 1;
								ball.SetBallState(BallState.HITSTUN, HitstunState.BUBBLE_STUN);
								SetPlayerState(PlayerState.HITPAUSE, playerData.abilityState, HitPauseState.SPECIAL_PAUSE, HitstunState.NONE);
								ballPos.y = floatf.Max(ballPos.y, bubbleMinHeight);
								ballPos.y = floatf.Min(ballPos.y, world.stageMax.y-bubbleMinHeight);
								ball.SetPosition(ballPos);
								ball.entityData.prePosition = GetPosition();
								ball.ClampWithinStage();
								return;
							}
						}
					}
				}
			}
		}
		base.UpdateHitPause();
	}
	public override void HandleHitboxHit (string boxName, HitableEntity hitEntity) {
		var bubV = false;
		var isball = hitEntity.IsBall();
		if(isball) {
			// Captured before the base handler runs so the check uses the ball's state at contact.
			bubV = (((BallEntity)hitEntity).ballData.ballState == BallState.BUBBLEBALL || ((BallEntity)hitEntity).ballData.ballState == BallState.BUBBLEBALL_OUT) && ((BallEntity)hitEntity).ballData.team == playerData.team;
		}
		base.HandleHitboxHit(boxName, hitEntity);
		if(bubV && !hitboxes[boxName].bunts && hitEntity.IsActivelyInMatch()) {
			BallEntity ball = (BallEntity)hitEntity;
			ball.SetBallState(BallState.HITSTUN, HitstunState.WET_STUN);
			ResetEnergy();

			// The player's hitstun time is quartered unless the ball came from a shortened
			// hitstun, e.g. 0.4 becomes 0.1, and the same time is used for the player's hitpause
			// and the ball's hitstun.
			floatf time = playerData.hitstunDuration;
			if(!ball.ballData.fromShortendHitstun) {
				time /= 4;
			}
			StartHitPause(time, playerData.hitPauseState, playerData.abilityState, true);
			ball.ballData.hitstunDuration = time;
			ScreenGameHud.StartHitStun(ball, true);
			var pos = hitEntity.GetPosition();
			// Only the lower height bound is applied here before the stage clamp.
			pos.y = floatf.Max(pos.y, bubbleMinHeight);
			hitEntity.SetPosition(pos);
			hitEntity.entityData.prePosition = GetPosition();
			hitEntity.ClampWithinStage();
		}
	}
}
