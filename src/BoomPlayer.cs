/*
 * Sets up the "boom" character's movement tuning and collision boxes, and adds its sound-wave
 * special. During hit pause, a special input sends every tracked ball into SOUNDWAVE_START_STUN
 * through ActivateSpecial. ActivateSpecial gives each ball its fly direction from GetHitAngle and
 * stores that direction and the current heading in playerData. Later hits on a ball in the other
 * soundwave stun states go through GetHitDirection, which steers playerData.specialVector from
 * directional input. GetFlipHitAngle leaves those states unflipped, because GetHitDirection
 * already mirrors x itself.
 */
using UnityEngine;

public class BoomPlayer : PlayerEntity {

	/// <summary>
	/// Soundwave angles in degrees. They are set in SetEntityValues and read by GetHitAngle and
	/// GetHitDirection.
	/// </summary>
	[System.NonSerialized] floatf hitAngleUpSoundWave; 
	[System.NonSerialized] floatf hitAngleDownSoundWave; 
	[System.NonSerialized] floatf soundWaveSpeed; 
	[System.NonSerialized] floatf soundWaveDuration; 

	public override void Init(object data) {
		characterIdentifier = "boom";
		base.Init(data);
	}

	public override void SetEntityValues() {
		base.SetEntityValues();
		
		floatf pixelSize = World.FPIXEL60_SIZE;
		/* Gravity */
		gravityForce = (floatf)1.6f*pixelSize*60f;
		gravityForceUp = (floatf)1.3f*pixelSize*60f;
		gravityForceApex = (floatf)0.25f*pixelSize*60f;
		jumpPower = (floatf)23.5f*pixelSize;
		/* Ground */
		groundAcc = groundDeacc = (floatf)2f*pixelSize*60f;
		airDeacc = (floatf)0.4f*pixelSize*60f;
		maxMove = (floatf)10.75f*pixelSize;
		/* Extra jumps */
		apexIn = (floatf)4.0f*pixelSize;
		apexOut = -(floatf)4.0f*pixelSize;
		gravityForceFastFall = (floatf)25f*pixelSize;
		// Normal falling is capped at the fast-fall speed, so both use the same terminal velocity.
		maxGravity = gravityForceFastFall;
		extraJumpPower = (floatf)19f*pixelSize;
		extraJumpAmount = 2;
		/* Ability - charge*/
		floatf framesDuration = 1f/(floatf)60f;
		smashWindUpDuration = framesDuration60fps(5);
		smashReadyDuration = framesDuration60fps(9);
		smashOverheadSwingDuration = framesDuration60fps(4);
		smashFrontSwingDuration = framesDuration60fps(3);
		smashOutDuration = framesDuration60fps(11);
		/* Ability - down air*/
		hitAngleDown = 55;
		hitAngleUp = 340;
		hitAngleNeutralDownAir = hitAngleSmash = 55;
		hitAngleDownAirForward = 55;
		hitAngleDownAirBackward = 195;
		hitAngleUpForward = hitAngleUp;
		/* Special */
		hitAngleUpSoundWave = (floatf)315f;
		hitAngleDownSoundWave = (floatf)45f;
		specialShineOffset = new Vector2f(0, 29)*World.FPIXEL_SIZE;
		soundWaveSpeed = (floatf)30f;
		soundWaveDuration = (floatf)0.28f;
		// 23 frames × 1/60 s gives about 0.383 s.
		chargeMaxDuration = framesDuration*23;
		/* Express taunt */
		expressTauntPhase1Duration = (floatf).5f;
		expressTauntPhase2Duration = (floatf)1.0f;
		// NORMAL_HURTBOX and several hitbox sizes in SetEntityBoxes read pxHeight.
		pxHeight = 140;

	}

	public override void SetEntityBoxes() {

		floatf pixelSize = World.FPIXEL_SIZE;
		moveBox = AddBox( new Box(GetPosition(), Vector2f.zero, new Vector2f(60, 140)*pixelSize, BoxType.MOVEBOX) );
		moveBox.active = true;
		
		CreateHurtbox("NORMAL_HURTBOX", new Vector2f(60, pxHeight)*pixelSize, Vector2f.zero);
		// The downward offsets equal half the height lost: (140-104)/2 = 18 and (140-70)/2 = 35.
		CreateHurtbox("HALF_CROUCH_HURTBOX", new Vector2f(60, 104)*pixelSize, Vector2f.down*18*pixelSize);
		CreateHurtbox("CROUCH_HURTBOX", new Vector2f(80, 70)*pixelSize, Vector2f.down*35*pixelSize);

		Vector2f hitboxSize = new Vector2f(124, pxHeight);
		Vector2f hitboxOffset = new Vector2f(57, 0);
		Vector2f topHitbox = new Vector2f(110, 68);
		Vector2f downAirHitbox = new Vector2f(0, 104);
		SetFrontHitboxesAndParryBoxes(hitboxSize, hitboxOffset);
		
		// The offset reuses downAirHitbox, placing this box 104 px along y.
		CreateHitbox("SMASH_TOP_HITBOX", topHitbox*pixelSize, downAirHitbox*pixelSize, abilityHitState:"SMASH_OVERHEAD_HIT");
		// The width is 10% wider than the top hitbox: 110 × 1.1 = 121 px.
		CreateHitbox("DOWN_AIR_HITBOX", new Vector2f(topHitbox.x*pixelSize*1.1f, 170f*pixelSize), new Vector2f((0), (- 95)*pixelSize), "DOWN_AIR_HIT", false);

		// Both bunt boxes share the BUNT_HIT state and the 0.08 s stun, and both may steal a
		// pitched ball.
		PlayerHitbox buntHitbox = CreateHitbox("BUNT_HITBOX", new Vector2f(124, 106)*pixelSize, new Vector2f(57, -17)*pixelSize, "BUNT_HIT", false, 0.08f); 
		buntHitbox.canStealPitchBall = true;
		buntHitbox.bunts = true;	
		buntHitbox = CreateHitbox("BUNT_HITBOX2", new Vector2f(89, 74)*pixelSize, new Vector2f(74.5f, 73)*pixelSize, abilityHitState:"BUNT_HIT", doubleSpeed:false, stunDuration:0.08f); 
		buntHitbox.canStealPitchBall = true;
		buntHitbox.bunts = true;

		// The lying hurtbox is as wide as the standing height (hitboxSize.y = pxHeight).
		CreateHurtbox("LIE_HURTBOX", new Vector2f(hitboxSize.y, (floatf)45)*pixelSize, Vector2f.down*(floatf)40*pixelSize);
	}

	public override void UpdateHitPause() {
		// The special only triggers outside an active pause state, and it needs a fresh or
		// buffered special input.
		if (playerData.hitPauseState == HitPauseState.NONE && CanActivateSpecialFromHitstun() && (NewSpecialInput() || playerData.bufferedSpecial)) {
			for (int i=0; i<playerData.trackedHitEntityID.Count; i++) {
				if (playerData.trackedHitEntityID[i] != World.NO_ENTITY_ID && world.GetEntity(playerData.trackedHitEntityID[i]).IsBall()){
					if (!((BallEntity)world.GetEntity(playerData.trackedHitEntityID[i])).CanActivateSpecialOnThisBall()) {
						continue;
					}
					// ActivateSpecial switches every tracked ball to SOUNDWAVE_START_STUN, so
					// later iterations skip balls it already switched.
					if (((BallEntity)world.GetEntity(playerData.trackedHitEntityID[i])).ballData.hitstunState != HitstunState.SOUNDWAVE_START_STUN) {
						ActivateSpecial();	
					}
				}
			}
		}
		// The base runs after the special, so it sees the balls' new stun state.
		base.UpdateHitPause();
	}

	public override Vector2f GetHitDirection(HitstunState victimHitstunState) {
		if (victimHitstunState == HitstunState.SOUNDWAVE_STUN || victimHitstunState == HitstunState.SOUNDWAVE_CEILING_STUN || victimHitstunState == HitstunState.SOUNDWAVE_FLOOR_STUN) {
			if (victimHitstunState == HitstunState.SOUNDWAVE_FLOOR_STUN || victimHitstunState == HitstunState.SOUNDWAVE_CEILING_STUN) {
				// A floor or ceiling stun snaps the stored vector to pure horizontal by its sign;
				// an x of exactly 0 becomes left.
				playerData.specialVector = (playerData.specialVector.x <= 0 ? Vector2f.left : Vector2f.right);
			}
			// RIGHT is checked before LEFT, and either one also updates specialHeading, which the
			// vertical branches below use for mirroring.
			if (GetInput(InputAction.RIGHT)) {
				playerData.specialVector = Vector2f.right;
				playerData.specialHeading = Side.RIGHT;
			} else if (GetInput(InputAction.LEFT)) {
				playerData.specialVector = Vector2f.left;
				playerData.specialHeading = Side.LEFT;
			}
			// DOWN wins over UP. A vertical redirect is refused toward the surface the ball is
			// already stunned against.
			if (GetInput(InputAction.DOWN) && victimHitstunState != HitstunState.SOUNDWAVE_FLOOR_STUN) {
				playerData.specialVector = Math.AngleToDirection(hitAngleDownSoundWave);
				if (playerData.specialHeading == Side.LEFT) {
					playerData.specialVector.x *=-1;
				}
			} else if (GetInput(InputAction.UP) && victimHitstunState != HitstunState.SOUNDWAVE_CEILING_STUN) {
				playerData.specialVector = Math.AngleToDirection(hitAngleUpSoundWave);
				if (playerData.specialHeading == Side.LEFT) {
					playerData.specialVector.x *=-1;
				}
			}
			// The result stays in specialVector, so the next redirect starts from it.
			return playerData.specialVector;
		}
		return base.GetHitDirection(victimHitstunState);
	}

	public override bool GetFlipHitAngle(HitstunState victimHitState) {
		if (victimHitState == HitstunState.SOUNDWAVE_START_STUN) {
			// Only the initial launch is mirrored by heading; the later soundwave states return
			// false because GetHitDirection already negates x.
			return (playerData.specialHeading == Side.LEFT);
		} else if (victimHitState == HitstunState.SOUNDWAVE_STUN || victimHitState == HitstunState.SOUNDWAVE_CEILING_STUN || victimHitState == HitstunState.SOUNDWAVE_FLOOR_STUN) {
			return false;
		}
		return abilityData.heading == Side.LEFT;
	}

	public override floatf GetHitAngle(HitstunState ballHitStunState) {
		if (ballHitStunState == HitstunState.SOUNDWAVE_START_STUN) {
			if (GetInput(InputAction.DOWN)) {
				return hitAngleDownSoundWave;
			}
			// DOWN takes priority; with no vertical input the launch is straight at 0°.
			return ((GetInput(InputAction.UP)) ? hitAngleUpSoundWave : (floatf) 0f);
		}
		return base.GetHitAngle(ballHitStunState);
	}

	void ActivateSpecial() {
		BallEntity hitBall = null;
		// Every tracked ball gets the same direction, and hitBall ends up as the last ball found,
		// or null if none.
		for (int i=0; i<playerData.trackedHitEntityID.Count; i++) {
			if (playerData.trackedHitEntityID[i] == World.NO_ENTITY_ID) {
				continue;
			}
			if (world.GetEntity(playerData.trackedHitEntityID[i]).IsBall()) {
				hitBall = (BallEntity)world.GetEntity(playerData.trackedHitEntityID[i]);
				hitBall.SetBallState(BallState.HITSTUN, HitstunState.SOUNDWAVE_START_STUN);
				hitBall.ballData.fromSpecial = true;
				// The effect faces 180° when heading left and 0° otherwise.
				effectHandler.CreateSoundWaveEffect(hitBall.GetPosition(), (playerData.heading == Side.LEFT ? 180 : 0), false);
				Vector2f inDir = Math.AngleToDirection(GetHitAngle(HitstunState.SOUNDWAVE_START_STUN));
				if (playerData.heading == Side.LEFT) {
					inDir.x = -inDir.x;
				}
				hitBall.ballData.flyDirection = inDir;
				// Stored for GetFlipHitAngle and GetHitDirection on later hits.
				playerData.specialHeading = playerData.heading;
				playerData.specialVector = inDir;
				playerData.specialAmount = 2;
			}
		}
		SpecialActivated(hitBall);
	}

	public override void DoTauntEffects() {
		// The effect offset is mirrored on x when facing left.
		Vector2f pos = new Vector2f(-75,7)*World.FPIXEL_SIZE;
		if (playerData.heading == Side.LEFT) {
			pos.x = -pos.x;
		}
		effectHandler.CreateSpecialReadyEffect(pos, playerIndex);
		PlayVoice(Voice.SWING_INTENSE);
		base.DoTauntEffects();
	}
}
