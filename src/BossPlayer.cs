/*
 * Defines the "boss" character, whose movement values are given directly in world units, plus a
 * sound-blast hitbox and snipe and sound-blast abilities. Its extra jump is a fuel-limited hover.
 * A new jump press with an extra jump left refills specialFAmount to maxFuel and turns gravity
 * off. Movement then burns fuel every frame and gives vertical control. CheckJumpAndFastFall ends
 * the hover when jump is released or fuel runs out, and StageCollision ends it near goals or past
 * the volleyball net. On its last stock in a boss fight, GetKilled replaces death with a DIE_STUN,
 * and UpdateHitstun fills it with random explosion effects until the final blast.
 */
using UnityEngine;

public class BossPlayer : PlayerEntity {

	/// <summary>
	/// Hitstun length given to the final-stock DIE_STUN in GetKilled.
	/// </summary>
	[System.NonSerialized] protected floatf bossLastGetHitDuration;
	/// <summary>
	/// Hover fuel in seconds, since Movement subtracts FDELTA_TIME each frame; 4 gives four seconds
	/// of hover.
	/// </summary>
	public floatf maxFuel;

	public override void Init(object data) {
		characterIdentifier = "boss";
		base.Init(data);
	}

	public override void SetEntityValues() {
		base.SetEntityValues();
		
		// A local value in seconds per frame, so frames × it gives seconds; for example, 7 frames
		// ≈ 0.117 s.
		floatf framesDuration60fps = 1f/(floatf)60f;
		/* Movement */
		gravityForce = (floatf)15.6f;
		gravityForceUp = (floatf)7.8f;
		gravityForceApex = (floatf)1.8f;
		jumpPower = (floatf)12f;	
		groundAcc = (floatf)19.2f;
		groundDeacc = (floatf)72f;
		airDeacc = (floatf)30;
		maxMove = (floatf)6.6f;
		maxAirMove = maxMove;
		apexIn = (floatf)2.4f;
		apexOut = -(floatf)2.4f;
		gravityForceFastFall = (floatf)15f;
		maxGravity = gravityForceFastFall;
		// The chained assignment also fills the current fuel, so the first hover starts full.
		maxFuel = playerData.specialFAmount = (floatf)4f;
		/* Ability - swing */
		preWindUpDuration = framesDuration60fps*7f;
		windUpDuration = framesDuration60fps*6f;
		swing1Duration = framesDuration60fps*4f;
		swing2Duration = framesDuration60fps*3;
		followThroughDuration = framesDuration60fps*8f;
		swingReturnDuration = framesDuration60fps*3f;
		/* Ability - bunt */
		preBuntDuration = framesDuration60fps*4;
		buntInDuration = framesDuration60fps*10; 
		buntWooshDuration = framesDuration60fps*3;           
		buntOutDuration = framesDuration60fps*8;  
		/* Ability - charge*/
		smashWindUpDuration = framesDuration60fps*4;
		smashReadyDuration = framesDuration60fps*8;
		smashOverheadSwingDuration = framesDuration60fps*3;
		smashFrontSwingDuration = framesDuration60fps*2f;
		smashOutDuration = framesDuration60fps*10;
		/* Ability - hit angles */
		hitAngleDown = 50;
		hitAngleUp = 300;
		hitAngleNeutralDownAir = 64;
		hitAngleSmash = 45;
		hitAngleDownAirForward = 59;
		hitAngleDownAirBackward = 160;
		hitAngleUpForward = hitAngleUp;
		canJumpCancelCharge = true;
		specialShineOffset = new Vector2f(0, 29)*World.FPIXEL_SIZE;
		bossLastGetHitDuration = .3f;
		swishOffset = new Vector2f(200, 50);
		/* Express taunt */
		expressTauntPhase1Duration = (floatf).25f;
		expressTauntPhase2Duration = (floatf).16f;
	}

	public override void SetEntityBoxes() {

		floatf pixelSize = World.FPIXEL_SIZE;
		moveBox = AddBox( new Box(GetPosition(), Vector2f.zero, new Vector2f(100, pxHeight)*pixelSize, BoxType.MOVEBOX) );
		moveBox.active = true;
		
		CreateHurtbox("NORMAL_HURTBOX", new Vector2f(100, pxHeight)*pixelSize, Vector2f.zero);
		CreateHurtbox("HALF_CROUCH_HURTBOX", new Vector2f(100, 84)*pixelSize, Vector2f.down*pixelSize*43);
		CreateHurtbox("CROUCH_HURTBOX", new Vector2f(100, 60)*pixelSize, Vector2f.down*pixelSize*62);

		Vector2f hitboxSize = new Vector2f(170, pxHeight);
		Vector2f hitboxOffset = new Vector2f(87, 0);
		SetFrontHitboxesAndParryBoxes(hitboxSize, hitboxOffset);
		
		CreateHitbox("SMASH_TOP_HITBOX", new Vector2f(120, 120)*pixelSize, new Vector2f((10), (145))*pixelSize, "SMASH_OVERHEAD_HIT");
		CreateHitbox("DOWN_AIR_HITBOX", new Vector2f(120, 170)*pixelSize, new Vector2f((0), (- 95))*pixelSize, "DOWN_AIR_HIT", false);

		PlayerHitbox buntHitbox = CreateHitbox("BUNT_HITBOX", new Vector2f(hitboxSize.x, (floatf)128)*pixelSize, new Vector2f((floatf)hitboxOffset.x, (floatf)(- 21))*pixelSize, abilityHitState:"BUNT_HIT", doubleSpeed:false, stunDuration:0.08f); 
		buntHitbox.canStealPitchBall = true;
		buntHitbox.bunts = true;	
		buntHitbox = CreateHitbox("BUNT_HITBOX2", new Vector2f(122, 82)*pixelSize, new Vector2f(111, 84)*pixelSize, abilityHitState:"BUNT_HIT", doubleSpeed:false, stunDuration:0.08f); 
		buntHitbox.canStealPitchBall = true;
		buntHitbox.bunts = true;

		// A 23-frame stun whose stunState makes GetHitDirection return Vector2f.right.
		PlayerHitbox soundBlastHitbox = CreateHitbox("SOUNDBLAST_HITBOX", new Vector2f(300, 110)*pixelSize, new Vector2f(120, -40)*pixelSize, abilityHitState:"SOUNDBLAST_HIT", doubleSpeed:false, stunDuration:framesDuration60fps(23)); 
		soundBlastHitbox.stunState = HitstunState.HIT_BY_SOUNDBLAST_STUN;
		
		CreateHurtbox("LIE_HURTBOX", new Vector2f(hitboxSize.y, (floatf)45)*pixelSize, Vector2f.down*(floatf)40*pixelSize);
	}

	public override void SetEntityAbilities() {
		base.SetEntityAbilities();
		AddAbility(new SnipeAbility(this));
		AddAbility(new SoundBlastAbility(this));
		// DropInAbility is only added in a boss fight, so dropInAbility is left unassigned
		// otherwise.
		if (GameStatesGame.isBossFight) {
			dropInAbility = (DropInAbility)AddAbility(new DropInAbility(this));
		}
	}

	public override bool CheckJumpAndFastFall() {
		// The ground jump fires while JUMP is held, while the hover below needs a new press.
		if (playerData.onGround && !playerData.gravityOff && GetInput(InputAction.JUMP)) {
			DoJump();
		}
		if (HasExtraJumpLeft() && GetInputNew(InputAction.JUMP)) {
			abilityData.extraJumps--;
			// Each extra jump refills fuel completely, whatever is left over.
			playerData.specialFAmount = maxFuel;
			playerData.gravityOff = true;
		}
		// This runs after the refill, so a fresh press is not cancelled in the same frame; fuel at
		// or below zero ends the hover.
		if (playerData.gravityOff && (!GetInput(InputAction.JUMP) || playerData.specialFAmount <= 0)) {
			playerData.gravityOff = false;
		}
		return base.CheckJumpAndFastFall();
	}

	public override void Movement() {
		base.Movement();
		if (playerData.gravityOff) {

			// Fuel drains by frame time only while hovering.
			playerData.specialFAmount -= World.FDELTA_TIME;

			if (CanMove()) {
				floatf acc = airAcc;
				floatf limit = maxMove;
				if (GetCurrentAbilityState().useUniqueAcc) {
					acc = GetCurrentAbilityState().airAcc;
				}
				if (GetCurrentAbilityState().useUniqueMaxMove) {
					limit = GetCurrentAbilityState().maxMove;
				}
				// Hover uses 1.4× the air acceleration and speed cap, or the ability's own values
				// if it overrides them; for example, maxMove 6.6 gives a 9.24 cap.
				acc *= 1.4f;
				limit *= 1.4f;
				if (GetInput(InputAction.UP) && !playerData.onGround) {
					moveableData.velocity.y += acc*World.FDELTA_TIME;
					if (moveableData.velocity.y > limit) {
						moveableData.velocity.y = limit;
					} 
				}
				// Holding DOWN during the down-air swing does not count as dropping, so the swing
				// keeps its own vertical motion.
				bool dropping = GetInput(InputAction.DOWN) && GetCurrentAbility() != downAirSwingAbility;
				if (dropping) {
					moveableData.velocity.y -= acc*World.FDELTA_TIME;
					if (moveableData.velocity.y < -limit) {
						moveableData.velocity.y = -limit;
					} 
				} 
				// With no vertical input, vertical speed decays toward zero by 60 × FPIXEL60_SIZE
				// per second and is clamped so it never crosses zero.
				if (!GetInput(InputAction.UP) && !dropping) {
					if (playerData.velocity.y > 0) {
						playerData.velocity.y -= (floatf)60f*World.FPIXEL60_SIZE*World.FDELTA_TIME;
						if (playerData.velocity.y < 0) playerData.velocity.y = 0;	
					} else if (playerData.velocity.y < 0) {
						playerData.velocity.y += (floatf)60f*World.FPIXEL60_SIZE*World.FDELTA_TIME;
						if (playerData.velocity.y > 0) playerData.velocity.y = 0;
					}
				}
			}
		}
	}

	public override bool StageCollision() {
		if (GameSettings.current.gameMode == GameMode.STRIKERS) {
			if (world.PosYIsInGoal(GetPosition().y) || world.PosYIsInGoal(GetPosition().y)) {
				// In Strikers, hovering at goal height within 3.3 units of either side wall
				// cancels the hover.
				if (GetPosition().x < world.stageMin.x+3.3f) {
					playerData.gravityOff = false;
				}
				if (GetPosition().x > world.stageMax.x-3.3f) {
					playerData.gravityOff = false;
				}
			}
		}
		if (GameSettings.current.gameMode == GameMode.VOLLEYBALL) {
			// In Volleyball, above the net top the hover is cancelled once a red player goes past
			// centre − 2.25 or a blue player goes before centre + 2.25.
			if (GetPosition().y > world.volleybalNetBox.max.y) {
				if (playerData.team == Team.RED && GetPosition().x > world.GetStageCenter().x-2.25f) {
					playerData.gravityOff = false;
				} else if (playerData.team == Team.BLUE && GetPosition().x < world.GetStageCenter().x+2.25f) {
					playerData.gravityOff = false;
				}
			}
		}
		return base.StageCollision();
	}

	public override void UpdateHitPause() {
		base.UpdateHitPause();
		// Snipe is checked after the base hit-pause update on every hit-pause frame.
		if (GetAbility("snipe").CheckActivation(true)) {
			StartAbility("snipe");
		}
	}

	public override Vector2f GetHitDirection(HitstunState victimHitstunState) {
		if (playerData.abilityState == "BOSS_SNIPE") {
			Vector2f hitPos = new Vector2f();
			int count = 0;
			// Aims from the average position of all tracked hit entities.
			for (int i=0; i<playerData.trackedHitEntityID.Count; i++) {
				if (playerData.trackedHitEntityID[i] == World.NO_ENTITY_ID) {
					continue;
				} 
				hitPos += World.instance.GetEntity(playerData.trackedHitEntityID[i]).GetPosition();	
				count++;
			}
			hitPos /= count;

			PlayerEntity victim = playerHandler.GetClosestHostilePlayer(hitPos, playerData.team);
			if (victim != null) {
				Vector2f dir = victim.GetPosition()-hitPos;
				// y is negated before the angle conversion and the angle is then shifted by −90°,
				// matching the convention Math.DirectionToAngle uses here.
				dir.y *= -1;

				floatf angle = Math.DirectionToAngle(dir);
				angle = angle - 90;

				// The 15° input nudge is applied with the opposite sign for angles above 270° or
				// below 90°.
				int mirror = (angle > 270 || angle<90)?-1:1;

				if (GetInput(InputAction.UP)) {
					angle += 15*mirror;
				} else if (GetInput(InputAction.DOWN)) {
					angle -= 15*mirror;
				}
				return Math.AngleToDirection(angle);
			} 
			// With no hostile player found, it falls back to the base direction, mirrored when
			// GetFlipHitAngle says so.
			Vector2f defaultAngle = base.GetHitDirection(victimHitstunState);
			if (GetFlipHitAngle(victimHitstunState)) {
				defaultAngle.x *= -1;
			}
			return defaultAngle; 

		} else if (victimHitstunState == HitstunState.HIT_BY_SOUNDBLAST_STUN) {
			return Vector2f.right;
		}
		return base.GetHitDirection(victimHitstunState);
	}

	public override void UpdateHitstun() {
		base.UpdateHitstun();
		// The death show only plays in a boss fight on the last stock, the case where GetKilled
		// started DIE_STUN.
		if (playerData.hitstunState == HitstunState.DIE_STUN && GameStatesGame.isBossFight && playerData.stocks == 1) {
			playerData.abilityStateTimer += World.FDELTA_TIME;
			// abilityStateTimer serves as an accumulator here, spawning an effect burst about
			// every 0.075 s.
			if (playerData.abilityStateTimer > 0.075f) {
				playerData.abilityStateTimer = 0;
				Vector2f pos = GetPosition();
				// The burst position is randomized within ±130 px horizontally and ±80 px
				// vertically around the boss.
				pos.x += (-130 + UnityEngine.Random.value*260)*World.FPIXEL_SIZE;
				pos.y += (-80 + UnityEngine.Random.value*160)*World.FPIXEL_SIZE;
				// Under 2.2 s remaining, bursts are bigger and flash more often (55% against 30%).
				if (RemainingGetHitstunTime() < 2.2f) {
					if (UnityEngine.Random.value > 0.7f) { 
						effectHandler.CreateHitBallColorEffect(pos, Team.RED);
					} else {
						effectHandler.CreateSmashEffect(pos, Team.RED);
					}
					if (UnityEngine.Random.value > 0.45f) {
						effectHandler.CreateFlashEffect(false);
						PlaySfx(Sfx.KILL);
					}
				} else {
					if (UnityEngine.Random.value > 0.5f) { 
						effectHandler.CreateHitBallColorEffect(pos, Team.RED);
					} else {
						effectHandler.CreateSmallSmashEffect(pos, Team.RED);
					}
					if (UnityEngine.Random.value > 0.7f) {
						effectHandler.CreateFlashEffect(false);
						PlaySfx(Sfx.KILL);
					}
				}
			}
			// When less than one frame of hitstun remains, the final explosion plays, player 0's
			// controller rumbles and the music stops.
			if (RemainingGetHitstunTime()-World.FDELTA_TIME <= 0) {
				GameCamera.StartWave(GetPosition(), false);
				effectHandler.CreateBombExplodeEffect(GetPosition()+Vector2f.up*(floatf)1.25f);
				ControllerHandler.Rumble(playerHandler.GetPlayerEntity(0).player, RumbleEffect.DIE, 1.4f);
				PlaySfx(Sfx.SMASH_STRONG);
				AudioHandler.StopMusic();
			}
		}
	}

	public override void GetKilled(floatf killHitDuration, Vector2f inDirection) {
		// Outside a boss fight, or with stocks left, death is handled by the base.
		if (!GameStatesGame.isBossFight || playerData.stocks != 1) {
			base.GetKilled(killHitDuration, inDirection);
			return;
		}
		// Instead of dying, the boss drops to 0 hp and enters DIE_STUN, and UpdateHitstun drives
		// the rest of the sequence.
		attackingData.hp = 0;
		StartHitstun(bossLastGetHitDuration, HitstunState.DIE_STUN);
		GameCamera.instance.StartShake(4.4f, .11f);
		ControllerHandler.Rumble(playerHandler.GetPlayerEntity(0).player, RumbleEffect.DIE, 3.8f);
		GameCamera.StartWave(GetPosition(), false);
		PlaySfx(Sfx.KILL);
		PlayVoice(Voice.GETHIT);	
	}

	public override void HandleHitboxHit(string boxName, HitableEntity hitEntity) {
		base.HandleHitboxHit(boxName, hitEntity);
		// The boss special effect only plays for sound-blast hits that leave more than 14 frames
		// of hitstun, and it uses that remaining time.
		if (hitEntity.RemainingHitstunTime() > framesDuration60fps(14) && boxName == "SOUNDBLAST_HITBOX") {
			EffectHandler.instance.CreateBossSpecialEffect(hitEntity.GetPosition(), hitEntity.RemainingHitstunTime());
		}
	}

	public override void DoTauntEffects() {
		PlayVoice(Voice.SPECIAL_ACTIVATION);
		base.DoTauntEffects();
	}
}
