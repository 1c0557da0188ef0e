/*
 * A player character built on PlayerEntity that tunes its movement, swing timing and hit angles in
 * fixed-point values, lays out its move, hurt and hit boxes, and adds a grounded super jump and a
 * ball return steered by input. The base class calls the Init, SetEntityValues, SetEntityBoxes and
 * SetEntityAbilities overrides. During hit pause, the "pongSpecial" ability can start, and
 * SetBallToPongAngle picks the ball's flight direction and curve from the held input and the
 * heading.
 */
using System;
using UnityEngine;
using FPLibrary;

public class PongPlayer : PlayerEntity 
{
	/// <summary>
	/// These four angles are in degrees, turned into a direction by Math.AngleToDirection in
	/// SetBallToPongAngle and mirrored on x when facing left.
	/// </summary>
	[NonSerialized] floatf pongHitAngleUp;
	[NonSerialized] floatf pongHitAngleDown;
	[NonSerialized] floatf pongHitAngleStraight;
	[NonSerialized] floatf pongHitAngleBack;

	public override void Init (object data)
	{
		// Set before base.Init so the identifier is already in place when the base runs.
		characterIdentifier = "pong";
		base.Init (data);
	}

	public override void SetEntityValues()
	{
		base.SetEntityValues ();
		floatf PIXEL = World.FPIXEL60_SIZE;

		// Values multiplied by 60 are per-second rates: gravityForce = 2.2 * 60 = 132 PIXEL, while
		// jumpPower and maxMove stay per-frame sizes.
		gravityForce = (floatf)2.2 * PIXEL * 60;
		gravityForceUp = (floatf)1.4 * PIXEL * 60;
		gravityForceApex = (floatf)0.28 * PIXEL * 60;
		jumpPower = (floatf)23.0 * PIXEL;
		groundAcc = groundDeacc = (floatf)2.5f * PIXEL * 60;
		airDeacc = (floatf)0.4 * PIXEL * 60;
		maxMove = (floatf)10.75 * PIXEL;
		apexIn = (floatf)3.0 * PIXEL;
		apexOut = -(floatf)3.0 * PIXEL;
		maxGravity =  gravityForceFastFall = (floatf)26.0 * PIXEL;
		extraJumpPower = (floatf)13.8;
		highJumpPower = (floatf)30 * PIXEL;

		// f60 is one 60fps frame in seconds, so chargeMaxDuration is 17/60, about 0.283 s.
		floatf f60 = floatf.one / (floatf)60;
		preWindUpDuration = framesDuration60fps(7);
		windUpDuration = framesDuration60fps(6);
		swing1Duration = framesDuration60fps(4);
		swing2Duration = framesDuration60fps(3);
		followThroughDuration = framesDuration60fps(8);
		swingReturnDuration = framesDuration60fps(3);
		buntOutDuration = framesDuration60fps(8);
		smashWindUpDuration = framesDuration60fps(4);
		smashReadyDuration = framesDuration60fps(9);
		smashOverheadSwingDuration = framesDuration60fps(7);
		smashFrontSwingDuration = framesDuration60fps(3);
		smashOutDuration = framesDuration60fps(11);
		hitAngleDown = hitAngleNeutralDownAir = 46;
		hitAngleUp = 280;
		hitAngleSmash = 30;
		hitAngleDownAirForward = 80;
		hitAngleDownAirBackward = 110;
		hitAngleUpForward = hitAngleUp;
		pongHitAngleUp = (floatf)275.0;
		pongHitAngleDown = (floatf)0;
		pongHitAngleStraight = (floatf)315.0;
		pongHitAngleBack = (floatf)260.0;
		// Uses FPIXEL_SIZE, not the 60fps unit used for movement above.
		specialShineOffset = new Vector2f(-5, 45) * World.FPIXEL_SIZE;
		chargeMaxDuration = f60 * 17;

		expressTauntPhase1Duration = (floatf)0.35;
		expressTauntPhase2Duration = (floatf)1.15;
		pxHeight = 148;
	}

	public override void SetEntityBoxes ()
	{
		floatf PIXEL = World.FPIXEL_SIZE;
		// The height reads pxHeight, which SetEntityValues sets to 148.
		moveBox = AddBox (new Box (GetPosition (), Vector2f.zero, new Vector2f (60, pxHeight) * PIXEL, BoxType.MOVEBOX, false));
		moveBox.active = true;

		CreateHurtbox ("NORMAL_HURTBOX", new Vector2f (60, 148) * PIXEL, Vector2f.zero);
		CreateHurtbox ("HALF_CROUCH_HURTBOX", new Vector2f (60, 110) * PIXEL, Vector2f.up * (floatf)(-19) * PIXEL);
		CreateHurtbox ("CROUCH_HURTBOX", new Vector2f (80, 74) * PIXEL, Vector2f.up * (floatf)(-38) * PIXEL);

		Vector2f frontHitboxSize = new Vector2f(124, 148);
		Vector2f frontHitboxOffset = new Vector2f(57, 0);
		Vector2f topHitboxSize = new Vector2f(110, 64);
		Vector2f topHitboxOffset = new Vector2f(0, 106);
		// The front size and offset stay in raw pixels and are multiplied by PIXEL at each use
		// below.
		SetFrontHitboxesAndParryBoxes(frontHitboxSize, frontHitboxOffset);

		CreateHitbox ("SMASH_TOP_HITBOX", topHitboxSize * PIXEL, topHitboxOffset * PIXEL, "SMASH_OVERHEAD_HIT", true);
		CreateHitbox ("DOWN_AIR_HITBOX", new Vector2f (topHitboxSize.x * PIXEL * (floatf)1.1, (floatf)170 * PIXEL), new Vector2f ((floatf)0, (floatf)(-95) * PIXEL), "DOWN_AIR_HIT", false);
		// Front box at 75% height: 148 * 0.75 = 111 px tall, shifted down 148 * 0.125 = 18.5 px,
		// which is half of the 37 px lost.
		PlayerHitbox hb = CreateHitbox ("BUNT_HITBOX", new Vector2f (frontHitboxSize.x * PIXEL, frontHitboxSize.y * (floatf)0.75 * PIXEL), new Vector2f (frontHitboxOffset.x * PIXEL, frontHitboxOffset.y - frontHitboxSize.y * (floatf)0.125 * PIXEL), "BUNT_HIT", false, (floatf)0.08);
		hb.canStealPitchBall = true;
		hb.bunts = true;
		hb = CreateHitbox ("BUNT_HITBOX2", new Vector2f (89, 77) * PIXEL, new Vector2f ((floatf)74.5, (floatf)75.5) * PIXEL, "BUNT_HIT", false, (floatf)0.08);
		hb.stunState = HitstunState.BUNT_STUN;
		hb.canStealPitchBall = true;
		hb.bunts = true;

		// The lying box's width reuses the front hitbox height, 148 px.
		CreateHurtbox("LIE_HURTBOX", new Vector2f(frontHitboxSize.y, 45) * PIXEL, Vector2f.down * 40 * PIXEL);
	}

	public override void SetEntityAbilities()
	{
		AddAbility (new PongAbility (this));
		base.SetEntityAbilities ();
	}

	/// <summary>
	/// Returns true only when a jump starts; a fast fall returns false.
	/// </summary>
	public override bool CheckJumpAndFastFall()
	{
		if(OnGround()){
			if(GetInput(InputAction.JUMP)){
				// Down plus jump on the ground gives highJumpPower (30 px) instead of the normal
				// jump.
				if(GetInput (InputAction.DOWN)) {
					DoSuperJump ();
				} else {
					DoJump();
				}
				return true;
			}
		}
		else{
			// In the air, a fresh jump press is needed, while on the ground a held jump is enough.
			if(HasExtraJumpLeft() && GetInputNew(InputAction.JUMP)){
				DoJump();
				return true;
			}
			// Fast fall needs a new down press, jump not held, the normal state and falling
			// already; it sets y straight to -26 px.
			if(GetInputNew(InputAction.DOWN) && !GetInput(InputAction.JUMP) && (int)moveableData.playerState == (int)PlayerState.NORMAL && moveableData.velocity.y < (floatf)0){
				moveableData.velocity = new Vector2f(moveableData.velocity.x, -gravityForceFastFall);
			}
		}
		return false;
	}

	public override void UpdateHitPause ()
	{
		base.UpdateHitPause ();

		if (GetAbility ("pongSpecial").CheckActivation (true)) {
			StartAbility ("pongSpecial");
		}
	}

	public override void SetBallToPongAngle (HitableEntity hitEntity)
	{
		// A hit entity of another type makes this cast throw, so the null check only catches a
		// null hitEntity.
		BallEntity ball = (BallEntity)hitEntity;
		if (ball == null)
			return;
		// Example: facing right with no input, the angle is 315, the turn is 4.2 * 1.55 = 6.51,
		// and turnMult -1 makes it -6.51; back input gives 260, 9.3 and a positive turn.
		int turnMult = -1;
		floatf pongAngle = pongHitAngleStraight;
		floatf turnSpeed = (floatf)4.2;
		if ((GetInput (InputAction.RIGHT) && playerData.heading == Side.LEFT) || (GetInput (InputAction.LEFT) && playerData.heading == Side.RIGHT)) {
			turnMult *= -1;
			pongAngle = pongHitAngleBack;
			turnSpeed = (floatf)6.0;
		} else if (GetInput (InputAction.DOWN)) {
			pongAngle = pongHitAngleDown;
			turnSpeed = (floatf)4.0;
		} else if (GetInput (InputAction.UP)) {
			pongAngle = pongHitAngleUp;
			turnSpeed = (floatf)5.25;
		}
		turnSpeed *= (floatf)1.55;
		Vector2f dir = Math.AngleToDirection (pongAngle);
		// Facing left mirrors both the direction and the curve side.
		if (playerData.heading == Side.LEFT) {
			dir.x = -dir.x;
			turnMult *= -1;
		}
		ball.ballData.flyDirection = dir;
		ball.ballData.turnSpeed = turnSpeed;
		if (turnMult < 0)
			ball.ballData.turnSpeed = -ball.ballData.turnSpeed;
		ball.ballData.pongTurnSide = turnMult;
	}
		
	/// <summary>
	/// Callers pass false to keep the current player state.
	/// </summary>
	public void DoSuperJump(bool setNormalState = true)
	{
		moveableData.velocity.y = highJumpPower;
		moveableData.onGround = false;
		PlayAnim ("doubleJump", "main");
		PlaySfx (Sfx.JUMP);
		PlayVoice (Voice.JUMP);
		// Dust starts at the bottom center of the move box.
		effectHandler.CreateJumpDustEffect (new Vector2f (moveBox.bounds.center.x, moveBox.bounds.min.y), playerData.heading);
		if(setNormalState)
			SetPlayerState (PlayerState.NORMAL);
	}

	public override void DoTauntEffects ()
	{
		PlayVoice (Voice.SPECIAL_ACTIVATION);
		base.DoTauntEffects ();
	}
}
