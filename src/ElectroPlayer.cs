/// <summary>
/// A playable character whose movement uses plain per-second numbers and whose swing, bunt and
/// smash timings are counted in 60 FPS frames. It adds a teleport ability on top of the base set.
/// GetHitAngle gives teleport-stay attack states their own angles, and GetTeleportDir returns a
/// direction vector based on held horizontal input. UpdateHitPause lets a special input during a
/// swing hit pause start the teleport before the base hit-pause update runs. Init sets both the
/// identifier and the Character value before base initialization.
/// </summary>
public class ElectroPlayer : PlayerEntity 
{
    /// <summary>
    /// Up-air angle that mirrors the neutral down-air angle: 360 - 15 = 345.
    /// </summary>
    public int hitAngleNeutralUpAir;

    /// <summary>
    /// Set in SetEntityAbilities through an as cast, which gives null if AddAbility returns
    /// anything other than a TeleportAbility.
    /// </summary>
    private TeleportAbility teleportAbility;

    public override void Init(object data)
    {
        this.characterIdentifier = "electro";
        this.character = Character.ELECTRO;
        base.Init(data);
    }

    public override void SetEntityValues()
    {
        base.SetEntityValues();

		// These movement values are plain numbers, not multiples of the pixel size.
		this.gravityForce = 38;
		this.gravityForceUp = 39;
		this.gravityForceApex = (floatf)10.8m;
		this.jumpPower = (floatf)11.5m;
		this.groundAcc = 60;
		this.groundDeacc = 40;
		this.airDeacc = 9;
		this.maxMove = (floatf)6.3m;
		this.maxAirMove = 6;
		this.apexIn = (floatf)2.4m;
		this.apexOut = (floatf)(-2.4m);
		this.gravityForceFastFall = (floatf)25.5m;
		this.maxGravity = (floatf)13.8m;
		this.extraJumpPower = (floatf)10.9m;

		this.preWindUpDuration = framesDuration60fps(7);
		this.windUpDuration = framesDuration60fps(6);
		this.swing1Duration = framesDuration60fps(4);
		this.swing2Duration = framesDuration60fps(3);
		this.followThroughDuration = framesDuration60fps(8);
		this.swingReturnDuration = framesDuration60fps(3);
		this.preBuntDuration = framesDuration60fps(4);
		this.buntInDuration = framesDuration60fps(10);
		this.buntWooshDuration = framesDuration60fps(3);
		this.buntOutDuration = framesDuration60fps(8);
		this.smashWindUpDuration = framesDuration60fps(4);
		this.smashReadyDuration = framesDuration60fps(8);
		this.smashOverheadSwingDuration = framesDuration60fps(4);
		this.smashFrontSwingDuration = framesDuration60fps(3);
		this.smashOutDuration = framesDuration60fps(11);
		
		// A down angle of 50 gives an up angle of 310; down-air hits go 32 degrees forward and 117
		// degrees backward.
		this.hitAngleDown = 50;
		this.hitAngleUp = 360 - this.hitAngleDown;
		this.hitAngleNeutralDownAir = 15;
		this.hitAngleNeutralUpAir = 360 - this.hitAngleNeutralDownAir;
		this.hitAngleSmash = 28;
		this.hitAngleDownAirBackward = 117;
		this.hitAngleDownAirForward = 32;
		this.hitAngleUpForward = hitAngleUp;
		this.specialShineOffset = new Vector2f(0,-45);
		this.chargeMaxDuration = framesDuration60fps(22);
		this.canJumpCancelCharge = true;

		this.expressTauntPhase1Duration = (floatf)0.6m;
		this.expressTauntPhase2Duration = (floatf)0.9m;
    }

    public override void SetEntityBoxes()
    {
		floatf onePixel = World.FPIXEL_SIZE;

        this.moveBox = this.AddBox(new Box(this.GetPosition(), Vector2f.zero, new Vector2f(70, this.pxHeight) * onePixel,
                BoxType.MOVEBOX));
        this.moveBox.active = true;
		this.CreateHurtbox("NORMAL_HURTBOX", new Vector2f(70, this.pxHeight) * onePixel, Vector2f.zero);
		this.CreateHurtbox("HALF_CROUCH_HURTBOX", new Vector2f(70, 160) * onePixel, Vector2f.down * 80 * onePixel);
		this.CreateHurtbox("CROUCH_HURTBOX", new Vector2f(70, 130) * onePixel, Vector2f.down * 65 * onePixel);
		var rapierHurtbox = new Vector2f(130, this.pxHeight);
		var rapierOffset = new Vector2f(55, 0);
		var overheadHitboxSize = new Vector2f(110, 68);
		var overheadOffset = new Vector2f(0, 114);
		this.SetFrontHitboxesAndParryBoxes(rapierHurtbox, rapierOffset);
		this.CreateHitbox("SMASH_TOP_HITBOX", overheadHitboxSize * onePixel, overheadOffset * onePixel, "SMASH_OVERHEAD_HIT", true);
		this.CreateHitbox("DOWN_AIR_HITBOX", new Vector2f(overheadHitboxSize.x * onePixel * (floatf)1.1m, 170 * onePixel), new Vector2f(0, -95) * onePixel, "DOWN_AIR_HIT");

		// The first bunt hitbox spans the rapier width and three quarters of pxHeight. It is
		// shifted down by an eighth, so its bottom edge meets the rapier box's: -0.125h - 0.375h =
		// -0.5h.
		var buntHitbox = this.CreateHitbox("BUNT_HITBOX", new Vector2f(rapierHurtbox.x * onePixel, rapierHurtbox.y * (floatf)0.75m * onePixel), 
				new Vector2f(rapierOffset.x * onePixel, rapierOffset.y - rapierHurtbox.y * (floatf)0.125m * onePixel), "BUNT_HIT", false, (floatf)0.08m);
		buntHitbox.canStealPitchBall = true;
		buntHitbox.bunts = true;
		buntHitbox = this.CreateHitbox("BUNT_HITBOX2", new Vector2f(85, 80) * onePixel, new Vector2f((floatf)77.5m, 80) * onePixel, "BUNT_HIT", false, (floatf)0.08m);
		buntHitbox.canStealPitchBall = true;
		buntHitbox.bunts = true;

		this.CreateHurtbox("LIE_HURTBOX", new Vector2f(rapierHurtbox.y, 45) * onePixel, Vector2f.down * 40 * onePixel);
    }
	
	public override void SetEntityAbilities() {
		base.SetEntityAbilities();

		this.teleportAbility = this.AddAbility(new TeleportAbility(this)) as TeleportAbility;
	}
	
	public override void SetSpecialState(string abilityState) {
		base.SetSpecialState(abilityState);
	}

	public override floatf GetHitAngle(HitstunState ballHitStunState) {
		// Only teleport-stay states get their own angles, chosen by substring: SMASH first, then
		// NEUTRAL, then DOWN. Any other state falls through to the base angle.
		if(this.playerData.abilityState.Contains("TELEPORT_STAY")) {
			if(this.playerData.abilityState.Contains("SMASH")) {
				return this.hitAngleSmash;
			} else if(this.playerData.abilityState.Contains("NEUTRAL")) {
				return 0;
			} else if(this.playerData.abilityState.Contains("DOWN")) {
				// For down attacks, holding toward the heading gives the forward angle (32) and
				// holding away gives the backward angle (117); with no horizontal input the
				// forward angle is used.
				if(this.GetInput(InputAction.RIGHT)) {
					return this.attackingData.heading == Side.RIGHT ? this.hitAngleDownAirForward : this.hitAngleDownAirBackward;
				} else if(this.GetInput(InputAction.LEFT)) {
					return this.attackingData.heading == Side.RIGHT ? this.hitAngleDownAirBackward : this.hitAngleDownAirForward;
				}

				return this.hitAngleDownAirForward;
			}
		}

		return base.GetHitAngle(ballHitStunState);
	}
	
	public override void Movement() {
		base.Movement();
	}

	public Vector2f GetTeleportDir() {
		// Straight up by default; RIGHT gives (0.5, 0.62), and LEFT overrides it when both are
		// held. The diagonals are about 0.80 long instead of 1.
		var dir = Vector2f.up;
		if(this.GetInput(InputAction.RIGHT)) {
			dir = new Vector2f((floatf)0.5m, (floatf)0.62m);
		}

		if(this.GetInput(InputAction.LEFT)) {
			dir = new Vector2f((floatf)(-0.5m), (floatf)0.62m);
		}

		return dir;
	}

	public override bool CheckJumpAndFastFall() {
		return base.CheckJumpAndFastFall();
	}

	public override void DoTauntEffects() {
		// The effect sits 120 px toward the side the player faces and 65 px up.
		if(this.playerData.heading == Side.RIGHT) {
			this.effectHandler.CreateSpecialReadyEffect(new Vector2f(120, 65) * World.FPIXEL_SIZE, this.playerIndex);
		} else {
			this.effectHandler.CreateSpecialReadyEffect(new Vector2f(-120, 65) * World.FPIXEL_SIZE, this.playerIndex);
		}

		PlayVoice(Voice.SPECIAL_ACTIVATION);

		base.DoTauntEffects();
	}

	public override void UpdateHitPause() {
        // A new or buffered special during a swing hit pause starts a teleport. It is skipped if a
        // teleport is already running. This is checked before the base hit pause update.
        if(this.playerData.hitPauseState == HitPauseState.SWING_PAUSE) {
            if(this.NewSpecialInput() || this.playerData.bufferedSpecial) {
                if(!this.abilityData.abilityState.Contains("ELECTRO_TELEPORT") && this.CanActivateSpecialFromHitstun() && this.CanActivateSpecialOnThing()) {
                    this.StartAbility("teleport");
                }
            }
        }

		base.UpdateHitPause();
	}
}
