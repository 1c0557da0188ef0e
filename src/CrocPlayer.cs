/*
 * Defines a playable character that can cling to stage walls, along with its movement tuning,
 * timings and collision boxes. It also registers two climb states plus wall-swing and eat
 * abilities. While the player is airborne and pressing into a touched wall, CheckActions switches
 * to a CROC_CLIMB_L or CROC_CLIMB_R special state. SetSpecialState stops all motion on entry, and
 * UpdateSpecial then moves the player along the wall, calls ReleaseWall when the wall ends or
 * input stops, and reruns CheckActions so bunts, grabs and jumps can start from the wall.
 * CantClimbHere is used by both the grab check and the climb loop, and also rules out goal heights
 * and, in volleyball, one wall per team.
 */
using System;

public class CrocPlayer : PlayerEntity {

	//difines wall climb deangle
	[NonSerialized]
	private floatf wallClimbDownAim;

	[NonSerialized]
	private floatf climbSpeed;

	/// <summary>
	/// The identifier is assigned before base.Init so it is already set while base initialization
	/// runs.
	/// </summary>
	public override void Init(object data) {
		this.characterIdentifier = "croc";
		base.Init(data);
	}

	public override void SetEntityValues() {
		base.SetEntityValues();

		floatf onePixelIn60FPS = World.FPIXEL60_SIZE;

		// Values followed by * 60 are accelerations scaled from per-frame to per-second; lines
		// without it keep the plain 60 FPS pixel amount.
		this.gravityForce = (floatf)1.2m * onePixelIn60FPS * 60;
		this.gravityForceUp = (floatf)1.25m * onePixelIn60FPS * 60;
		this.gravityForceApex = (floatf)0.28m * onePixelIn60FPS * 60;

		this.jumpPower = (floatf)24.2m * onePixelIn60FPS;
		this.groundAcc = (floatf)3.2m * onePixelIn60FPS * 60;
		this.groundDeacc = (floatf)2.0m * onePixelIn60FPS * 60;
		this.airDeacc = (floatf)0.3m * onePixelIn60FPS * 60;
		this.maxMove = (floatf)10.5m * onePixelIn60FPS;
		this.apexIn = (floatf)4.0m * onePixelIn60FPS;
		this.apexOut = -(floatf)4.0m * onePixelIn60FPS;
		this.gravityForceFastFall = (floatf)25.0m * onePixelIn60FPS;
		this.maxGravity = this.gravityForceFastFall;
		this.extraJumpPower = (floatf)11.4m;

		this.climbSpeed = (floatf)7.0m * onePixelIn60FPS;

		// One frame at 60 FPS in seconds, so buntOutDuration = 8/60 ≈ 0.133 s.
		floatf _60toSecond = floatf.one / (floatf)60.0m;
		this.buntOutDuration = _60toSecond * 8;
		this.smashWindUpDuration = framesDuration60fps(4);
		this.smashReadyDuration = framesDuration60fps(8);
		this.smashOverheadSwingDuration = framesDuration60fps(4);
		this.smashFrontSwingDuration = framesDuration60fps(3);
		this.smashOutDuration = framesDuration60fps(11);

		// Angles are in degrees; the up angle mirrors the down angle, 360 - 28 = 332.
		this.hitAngleDown = 28;
		this.hitAngleUp = 360 - this.hitAngleDown;
		this.hitAngleNeutralDownAir = this.hitAngleSmash = 38;
		this.hitAngleDownAirForward = 66;
		this.hitAngleDownAirBackward = 110;
		this.hitAngleUpForward = hitAngleUp;
		this.specialShineOffset = new Vector2f(0, 29) * World.FPIXEL_SIZE;
		this.wallClimbDownAim = (floatf)120.0m;

		this.chargeMaxDuration = _60toSecond * 17; //own val

		this.expressTauntPhase1Duration = (floatf)0.4m;
		this.expressTauntPhase2Duration = (floatf)1.1m;

		this.pxHeight = 136;
	}

	public override void SetEntityBoxes() {
		floatf onePixel = World.FPIXEL_SIZE;

		this.moveBox = this.AddBox(new Box(this.GetPosition(), Vector2f.zero, new Vector2f(80, 136) * onePixel, BoxType.MOVEBOX));
		this.moveBox.active = true;

		// Each crouch hurtbox keeps its bottom edge level with the normal one: half crouch gives
		// -20 - 96/2 = -68 px and crouch gives -38 - 60/2 = -68 px, matching -136/2 for the normal
		// box while pxHeight is 136.
		this.CreateHurtbox("NORMAL_HURTBOX", new Vector2f(80, this.pxHeight) * onePixel, Vector2f.zero);
		this.CreateHurtbox("HALF_CROUCH_HURTBOX", new Vector2f(80, 96) * onePixel, Vector2f.down * 20 * onePixel);
		this.CreateHurtbox("CROUCH_HURTBOX", new Vector2f(80, 60) * onePixel, Vector2f.down * 38 * onePixel);

		this.CreateHitbox("WALL_SWING", new Vector2f(130, 158) * onePixel, new Vector2f(55, 11) * onePixel, "CROC_CLIMB_SWING_HIT");

		var rapierHurtbox = new Vector2f(124, this.pxHeight);
		var rapierOffset = new Vector2f(57, 0);
		var overheadHitboxSize = new Vector2f(110, 72);
		var overheadOffset = new Vector2f(0, 104);
		this.SetFrontHitboxesAndParryBoxes(rapierHurtbox, rapierOffset);
		this.CreateHitbox("SMASH_TOP_HITBOX", overheadHitboxSize * onePixel, overheadOffset * onePixel, "SMASH_OVERHEAD_HIT", true);
		// The down-air hitbox is 1.1 times the overhead width, 110 * 1.1 = 121 px, and is centred
		// 95 px below the player.
		this.CreateHitbox("DOWN_AIR_HITBOX", new Vector2f(overheadHitboxSize.x * onePixel * (floatf)1.1m, 170 * onePixel), new Vector2f(0, -95) * onePixel, "DOWN_AIR_HIT");

		// Both bunt hitboxes lead into the BUNT_HIT state, and both can take a pitched ball and
		// count the hit as a bunt.
		var buntHitbox = this.CreateHitbox("BUNT_HITBOX", new Vector2f(79, 74) * onePixel, new Vector2f((floatf)79.5m, 71) * onePixel, "BUNT_HIT", false, (floatf)0.08m);
		buntHitbox.canStealPitchBall = true;
		buntHitbox.bunts = true;
		buntHitbox = this.CreateHitbox("BUNT_HITBOX2", new Vector2f(124, 102) * onePixel, new Vector2f(57, -17) * onePixel, "BUNT_HIT", false, (floatf)0.08m);
		buntHitbox.canStealPitchBall = true;
		buntHitbox.bunts = true;

		// The lying hurtbox uses the standing height as its width, so it is 136 px wide and 45 px
		// tall.
		this.CreateHurtbox("LIE_HURTBOX", new Vector2f(rapierHurtbox.y, 45) * onePixel, Vector2f.down * 40 * onePixel);
	}

	public override void SetEntityAbilities() {
		// Both climb states are airborne special states whose animation is climbIdle;
		// SetSpecialState, UpdateSpecial and CheckActions recognise them by these exact names.
		this.AddSingleAbilityState(new AbilityState(PlayerState.SPECIAL, "CROC_CLIMB_L",
				AbilityState.NO_ABILITYSTATE, "climbIdle", null, AbilityGroundType.AIR));
		this.AddSingleAbilityState(new AbilityState(PlayerState.SPECIAL, "CROC_CLIMB_R",
				AbilityState.NO_ABILITYSTATE, "climbIdle", null, AbilityGroundType.AIR));

		this.AddAbility(new WallSwingAbility(this));
		this.AddAbility(new EatAbility(this));

		base.SetEntityAbilities();
	}

	/// <summary>
	/// Returns true once something starts. It returns false at once under an active shock powerup
	/// or while focus is on the powerup slot; otherwise it ends with the jump and fast-fall check.
	/// </summary>
	public override bool CheckActions() {
		if (this.MyPowerupIs(Powerup.SHOCK, PowerupPhase.ACTIVE)
				|| this.powerupHandler.GetFocusIsOnPowerupSlot()) { return false; }
		// The side of the wall being held, derived from the ability state name; it stays NONE when
		// not climbing.
		var wallClimb = Side.NONE;

		if (this.playerData.abilityState == "CROC_CLIMB_R") {
			wallClimb = Side.RIGHT;
		}
		if (this.playerData.abilityState == "CROC_CLIMB_L") {
			wallClimb = Side.LEFT;
		}

		if (wallClimb != Side.NONE) { //when we are climbing a wall
							//start a wall bunt
			if (this.GetInputNew(InputAction.BUNT)) {
				// The bunt faces away from the wall and begins with an upward push of 10 pixels at
				// 60 FPS.
				if (wallClimb == Side.LEFT) {
					this.playerData.heading = Side.RIGHT;
				} else {
					this.playerData.heading = Side.LEFT;
				}
				this.playerData.velocity = new Vector2f(0, 10 * World.FPIXEL60_SIZE);

				this.StartAbility("bunt");
				return true;
			}
		} else if (!this.OnGround()) { //otherwise check for grabbing a wall
			// A grab needs reUseWallTimer at or below zero, a climbable spot and input held toward
			// the touched wall; the right wall is tried before the left.
			if (this.playerData.reUseWallTimer <= 0 && !this.CantClimbHere()) {
				if (this.entityData.onRightWall && GetInput(InputAction.RIGHT)) {
					this.SetPlayerState(PlayerState.SPECIAL, "CROC_CLIMB_R");
					return true;
				} else if (this.entityData.onLeftWall && GetInput(InputAction.LEFT)) {
					this.SetPlayerState(PlayerState.SPECIAL, "CROC_CLIMB_L");
					return true;
				}
			}
		}

		if (!this.abilityData.isEatingStuff) {
			var swinging = this.GetInputNew(InputAction.SWING);

			// On a new grab input a pitch is tried first. With no swing pressed, a grab starts
			// facing away from any wall being climbed; with swing pressed, control goes on to the
			// ability loop.
			if (this.GetInputNew(this.grabAbility.input)) { //check for grabbing
				var pitching = this.pitchAbility.CheckPitchStart(swinging);
				if (pitching) {
					return true;
				} else if (!swinging) {
					this.StartAbility("grab");
					if (wallClimb == Side.RIGHT) {
						this.playerData.heading = Side.LEFT;
					}
					if (wallClimb == Side.LEFT) {
						this.playerData.heading = Side.RIGHT;
					}
					return true;
				}
				//fall through to check other actions even if holding bunt and interacting
			}

			foreach (var abilityKeyVal in this.abilities) { //check all other ability activations
				Ability ability = abilityKeyVal.Value;
				// The first ability whose CheckActivation(true) succeeds is started under its
				// dictionary key.
				if (ability.CheckActivation(true)) {
					this.StartAbility(abilityKeyVal.Key);
					return true;
				}
			}
		}

		// This line is reached only when no other action has started, so the flag is set only on
		// this path.
		this.playerData.checkedActionsThisFrame = true;

		return this.CheckJumpAndFastFall();
	}

	public override void PlayAnim(string animName, string onVisual = "main") {
		var visual = this.GetAnimDataOfVisual(onVisual);
		
		var currentAnim = visual.currentAnim;
	
		// While eating, a request for idle becomes spitWindUp. If a spit animation other than
		// spitWindUp is already playing, idle is played as requested.
		if (this.playerData.isEatingStuff) {
			if (animName == "idle") {
				if (!currentAnim.Contains("spit") || currentAnim == "spitWindUp") {
					animName = "spitWindUp";
				}
			}
		}

		base.PlayAnim(animName, onVisual);
	}

	public override void UpdateHitPause() {
		base.UpdateHitPause();

		// Each hit-pause update gives the eat ability a chance to start; the cast assumes the
		// ability stored under eat is an EatAbility.
		EatAbility ability = (EatAbility)this.GetAbility("eat");
		if (ability.CheckActivation(true)) {
			this.StartAbility("eat");
		}
	}

	public override floatf GetHitAngle(HitstunState ballHitStunState) {
		if (this.playerData.abilityState == "CROC_CLIMB_SWING_HIT") {
			// Holding DOWN during a wall swing hit sends the ball at wallClimbDownAim (120)
			// instead of the base angle.
			if (this.GetInput(InputAction.DOWN)) {
				return this.wallClimbDownAim;
			}
		}

		return base.GetHitAngle(ballHitStunState);
	}

	public override void SetSpecialState(string abilityState) {
		if (abilityState == "CROC_CLIMB_L" || abilityState == "CROC_CLIMB_R") {
			// A grab clears extra jumps, and ReleaseWall restores them if the player is airborne.
			// The 0.1 timer stops UpdateSpecial from releasing on missing input right after the
			// grab.
			this.playerData.extraJumps = 0;
			this.playerData.reUseWallTimer = (floatf)0.1m;

			this.PlayAnim("climbIdle");

			// All velocity is zeroed first, then entityData gets a unit x velocity toward the
			// wall, the same value UpdateSpecial applies on every update.
			this.playerData.velocity = Vector2f.zero;
			if (abilityState == "CROC_CLIMB_R") {
				this.entityData.velocity.x = 1;
				this.playerData.heading = Side.RIGHT;
			} else {
				this.entityData.velocity.x = -1;
				this.playerData.heading = Side.LEFT;
			}
		}
	}

	public override void UpdateSpecial() {
		this.playerData.abilityStateTimer += World.FDELTA_TIME;

		var abilityState = this.playerData.abilityState;
		var wallClimb = Side.NONE;

		if (abilityState == "CROC_CLIMB_L") {
			wallClimb = Side.LEFT;
		} else if (abilityState == "CROC_CLIMB_R") {
			wallClimb = Side.RIGHT;
		}

		if (wallClimb != Side.NONE) {
			//get the point to the side of the side of us we are checking we are still on top of a wall
			Vector2f pivot;
			if (wallClimb == Side.RIGHT) {
				pivot = new Vector2f(this.moveBox.bounds.max.x, this.moveBox.bounds.max.y - (floatf)0.2m);
			} else {
				pivot = new Vector2f(this.moveBox.bounds.min.x, this.moveBox.bounds.max.y - (floatf)0.2m);
			}

			// A point just inside the bottom edge on the wall side; DOWN only moves the player
			// while this point is in stage collision.
			Vector2f climbUpCheck;
			if (wallClimb == Side.RIGHT) {
				climbUpCheck = new Vector2f(this.moveBox.bounds.max.x, this.moveBox.bounds.min.y + (floatf)0.2m);
			} else {
				climbUpCheck = new Vector2f(this.moveBox.bounds.min.x, this.moveBox.bounds.min.y + (floatf)0.2m);
			}

			Vector2f topCheck = new Vector2f(this.moveBox.bounds.center.x, this.moveBox.bounds.max.y);

			//climbing
			if (this.GetInput(InputAction.UP) && this.world.PointInStageCollision(pivot)) {
				this.PlayAnim("climbUp");
				this.playerData.velocity.y = this.climbSpeed;
			} else if (this.GetInput(InputAction.DOWN) && this.world.PointInStageCollision(climbUpCheck)) {
				this.PlayAnim("climbDown");
				this.playerData.velocity.y = -this.climbSpeed;
			} else {
				this.PlayAnim("climbIdle");
				this.playerData.velocity.y = 0;
			}

			if (wallClimb == Side.LEFT) {
				this.entityData.velocity.x = -1;
			}if (wallClimb == Side.RIGHT) {
				this.entityData.velocity.x = 1;
			}

			// When the top centre is in stage collision, the idle animation replaces climbUp, but
			// the climbing velocity set above stays unchanged.
			if (this.world.PointInStageCollision(topCheck)) {
				PlayAnim("climbIdle");
			}

			//stop wall climb if we are on the ground
			if (this.OnGround() || this.CantClimbHere()) {
				this.ReleaseWall();
			}

			// Letting go of the wall direction only releases the wall once reUseWallTimer is at or
			// below zero.
			if (this.playerData.reUseWallTimer <= 0) {
				//stop wall climb if we stop holding towards the wall
				if (!this.GetInput(InputAction.RIGHT) && wallClimb == Side.RIGHT
						|| !this.GetInput(InputAction.LEFT) && wallClimb == Side.LEFT) {
					this.ReleaseWall();
				}
			}

			// Actions are still checked after a release in the same update, which lets wall bunts,
			// grabs and jumps start from the climb.
			this.CheckActions();
		}
	}

	/// <summary>
	/// Returns true when the spot beside the player cannot be climbed. The side checked is the
	/// heading unless a wall is touched; when both walls are touched, the left one is checked.
	/// </summary>
	public bool CantClimbHere() {
		var checkSide = this.playerData.heading;
		if (this.entityData.onRightWall) {
			checkSide = Side.RIGHT;
		}
		if (this.entityData.onLeftWall) {
			checkSide = Side.LEFT;
		}

		Vector2f pivot;
		if (checkSide == Side.RIGHT) {
			pivot = new Vector2f(this.moveBox.bounds.max.x, this.moveBox.bounds.max.y - (floatf)0.2m);
		} else {
			pivot = new Vector2f(this.moveBox.bounds.min.x, this.moveBox.bounds.max.y - (floatf)0.2m);
		}

		Vector2f climbUpCheck;
		if (checkSide == Side.RIGHT) {
			climbUpCheck = new Vector2f(this.moveBox.bounds.max.x, this.moveBox.bounds.min.y + (floatf)0.2m);
		} else {
			climbUpCheck = new Vector2f(this.moveBox.bounds.min.x, this.moveBox.bounds.min.y + (floatf)0.2m);
		}

		if (!this.world.PointInStageCollision(pivot) || !this.world.PointInStageCollision(climbUpCheck)) { //don't climb empty corners
			return true;
		}
		//check if we are near a goal
		if (GameSettings.current.gameMode == GameMode.STRIKERS && !this.GetInput(InputAction.UP) && !this.GetInput(InputAction.DOWN)) {
			// Each probe sits a third of the half-height in from the bottom or top edge; for a 136
			// px box, extents.y is 68 px, so about 22.7 px in. Holding UP or DOWN skips this goal
			// check.
			if (World.instance.PosYIsInGoal(this.moveBox.bounds.min.y + this.moveBox.bounds.extents.y / (floatf)3.0m)
					|| World.instance.PosYIsInGoal(this.moveBox.bounds.max.y - this.moveBox.bounds.extents.y / (floatf)3.0m)) {
				return true;
			}
		} else if (GameSettings.current.gameMode == GameMode.VOLLEYBALL) {
			// In volleyball the red team cannot climb a right wall and the blue team cannot climb
			// a left wall.
			if (this.entityData.onRightWall && this.GetTeam() == Team.RED
				|| this.entityData.onLeftWall && this.GetTeam() == Team.BLUE) {
					return true;
				}
		}
		return false;
	}

	/// <summary>
	/// Ends the climb: clears velocity and sets reUseWallTimer to 0.25, which blocks the grab check
	/// in CheckActions while the timer is above zero. It then returns to NORMAL with hit pause and
	/// hitstun cleared, and if airborne it plays fallHold and restores extra jumps.
	/// </summary>
	private void ReleaseWall() {
		this.entityData.velocity = Vector2f.zero;

		this.playerData.reUseWallTimer = (floatf)0.25m;

		this.SetPlayerState(PlayerState.NORMAL, hitPauseState : HitPauseState.NONE, hitstunState : HitstunState.NONE);
		if(!OnGround()) {
			PlayAnim("fallHold");
			this.ResetExtraJumps();
		}
	}

	public override void SetMoveDirection(Side heading, Vector2f preVelocity) {
		base.SetMoveDirection(heading, preVelocity);

		// In the ball-move state, spitWindUp plays on the ground when no horizontal input is held.
		// In the air it plays unless the player is falling faster than 120 downward.
		if (this.playerData.abilityState == "CROC_BALL_MOVE") {
			if (this.OnGround()) {
				if (!GetInput(InputAction.LEFT) && !GetInput(InputAction.RIGHT)) {
					this.PlayAnim("spitWindUp");
				}
			} else if (this.playerData.velocity.y > -(floatf)120.00m) {
				this.PlayAnim("spitWindUp");
			}
		}
	}

	public override void DoTauntEffects() 
	{
		// The effect sits 90 px ahead and 30 px up, with x mirrored when facing left.
		Vector2f specialPos = new Vector2f(90, 30) * World.FPIXEL_SIZE;
		if (this.playerData.heading == Side.LEFT){
			specialPos.x = -specialPos.x;
		}

		effectHandler.CreateSpecialReadyEffect(specialPos, this.playerIndex);

		PlayVoice(Voice.SPECIAL_ACTIVATION);

		base.DoTauntEffects();
	}
}
