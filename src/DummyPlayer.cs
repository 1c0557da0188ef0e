/// <summary>
/// A practice target character. It only applies gravity and deceleration, runs abilities, hitstun
/// and hit pause, and turns off parry, serve indicator, aiming and voice through empty overrides.
/// Its level, read in SetEntityValues, sets canGetHitAtSpeed. ActivateBoxes turns its hitboxes on
/// only while ball 0 flies slower than that limit and belongs to the other team, or while corpses
/// are active. Any ball hit kills it at once, and when the hitstun timer reaches its duration it
/// enters the DEAD state.
/// </summary>
public class DummyPlayer : PlayerEntity {
	/// <summary>
	/// Ball speed, as given by GetPixelFlySpeed(false), below which the hitboxes are active;
	/// SetEntityValues derives it from level.
	/// </summary>
	public floatf canGetHitAtSpeed;
	/// <summary>
	/// Difficulty read by SetEntityValues; a change takes effect only if it is made before that
	/// method runs.
	/// </summary>
	public int level = 1;

	public override void Init(object data) {
		this.characterIdentifier = "dummy";
		base.Init(data);
	}

	public override void SetEntityVisuals() {
		ModelValues modelValues = Assets.GetCharacterModelValues(this.character, this.variant);
		this.standardScale = modelValues.scale;
		this.SetVisualModel("main", modelValues, false, true);

		// headTf is found by a fixed bone path under the main visual's transform, so it depends on
		// that model's hierarchy.
		this.headTf = this.GetVisual("main").gameObject.transform.Find("root/s1/s2/s3/s4/s5/s6/head");
	}

	public override void SetEntityValues() {
		base.SetEntityValues();

		floatf onePixelIn60FPS = World.FPIXEL60_SIZE;

		this.gravityForce = (floatf)1.5m * onePixelIn60FPS * 60;
		this.gravityForceUp = (floatf)1.0m * onePixelIn60FPS * 60;
		this.gravityForceApex = (floatf)0.3m * onePixelIn60FPS * 60;

		this.jumpPower = (floatf)22.0m * onePixelIn60FPS;
		this.groundAcc = this.groundDeacc = (floatf)2.0m * onePixelIn60FPS * 60;
		this.airDeacc = (floatf)0.4m * onePixelIn60FPS * 60;
		this.maxMove = (floatf)11.0m * onePixelIn60FPS;
		this.apexIn = (floatf)4.0m * onePixelIn60FPS;
		this.apexOut = -(floatf)4.0m * onePixelIn60FPS;
		this.gravityForceFastFall = (floatf)24.0m * onePixelIn60FPS;
		this.maxGravity = this.gravityForceFastFall;

		floatf _60toSecond = floatf.one / (floatf)60.0m;
		this.preWindUpDuration = _60toSecond * 7;
		this.windUpDuration = _60toSecond * 6;
		this.swing1Duration = _60toSecond * 4;
		this.swing2Duration = _60toSecond * 3;
		this.followThroughDuration = _60toSecond * 8;
		this.buntOutDuration = _60toSecond * 8;
		this.smashWindUpDuration = _60toSecond * 13;
		this.smashOverheadSwingDuration = _60toSecond * 4;
		this.smashFrontSwingDuration = _60toSecond * 3;
		this.smashOutDuration = _60toSecond * 11;

		this.hitAngleDown = 30;
		this.hitAngleUp = 360 - this.hitAngleDown;
		this.hitAngleNeutralDownAir = this.hitAngleSmash = 42;
		this.specialShineOffset = World.OFF_SCREEN_POSITION;

		this.chargeMaxDuration = _60toSecond * 17; //own val


		this.expressTauntPhase1Duration = (floatf)0.8m;
		this.expressTauntPhase2Duration = (floatf)0.7m;

		// Levels map to limits 1→20, 2→40, 3→100, 4→250 and 5→1000. Zero or negative levels count
		// as level 1, and anything above 5 gets 9999999.
		if(this.level <= 1) {
			this.canGetHitAtSpeed = 20;
		} else if(this.level == 2) {
			this.canGetHitAtSpeed = 40;
		} else if(this.level == 3) {
			this.canGetHitAtSpeed = 100;
		} else if(this.level == 4) {
			this.canGetHitAtSpeed = 250;
		} else if(this.level == 5) {
			this.canGetHitAtSpeed = 1000;
		} else {
			this.canGetHitAtSpeed = 9999999;
		}
	}

	public override void SetEntityBoxes() {
		floatf onePixelOn60FPS = World.FPIXEL_SIZE;

		this.moveBox = this.AddBox(new Box(this.GetPosition(), Vector2f.zero, new Vector2f(60, 152) * onePixelOn60FPS, BoxType.MOVEBOX));
		this.moveBox.active = true;

		this.CreateHurtbox("NORMAL_HURTBOX", new Vector2f(60, 152)  * onePixelOn60FPS, Vector2f.zero);

		this.CreateHitbox("NEUTRAL_HITBOX", new Vector2f(60, 152) * onePixelOn60FPS, Vector2f.zero, "SWING_HIT", false, 0, "SWING_FULLCHARGE_HIT");

		this.parryBox = this.AddBox(new Box(this.GetPosition(), Vector2f.zero, Vector2f.zero, BoxType.OTHER));
		this.counterParryBox = this.AddBox(new Box(this.GetPosition(), Vector2f.zero, Vector2f.zero, BoxType.OTHER));
		this.parryBox.parentless = true;
	}

	public override void SetEntityAnimations() {
		this.AddClipsToAnimInfo();

		this.SetAnimInfo("land", (floatf)1m, false);
		this.SetAnimInfo("swingOut", (floatf)1m, false);

		this.PlayAnim("idle");
	}

	public override void UpdateState() {
		// States other than these four do nothing here, but boxes are still updated and the
		// per-frame flags are still reset below.
		switch (this.playerData.playerState) {
		case PlayerState.NORMAL:
			this.Gravity();
			this.Deaccelerate();
			break;
		case PlayerState.ACTION:
			this.UpdateAbility(); 
			break;
		case PlayerState.HITSTUN:
			this.UpdateHitstun();	
			break;
		case PlayerState.HITPAUSE:
			this.UpdateHitPause();
			break;
		}

		this.ActivateBoxes();

		this.playerData.checkedActionsThisFrame = false;
		this.hasUpdatedThisFrame = true;
	}

	/// <summary>
	/// Restarts the count at zero; UpdateHitstun then adds FDELTA_TIME on each update until the
	/// count reaches this duration.
	/// </summary>
	public override void SetHitstunTimer(floatf duration) {
		this.hitableData.hitstunTimer = 0;
		this.hitableData.hitstunDuration = duration;
	}

	public override void ActivateBoxes() {
		var active = false;

		BallEntity ball = BallHandler.instance.GetBall(0);
		if(ball != null) {
			// && binds tighter than ||, so this reads as (slow enough and other team) or corpses
			// active. With no ball, the hitboxes stay off even when corpses are active.
			active = ball.GetPixelFlySpeed(false) < this.canGetHitAtSpeed && ball.ballData.team != this.playerData.team
				|| ItemHandler.instance.CorpsesActive() > 0;
		}

		//normal boxes
		foreach (var hurtboxKeyVal in this.hurtboxes) {
			// Hurtboxes follow the list held by the current ability state.
			hurtboxKeyVal.Value.active = this.GetCurrentAbilityState().hurtboxes.Contains(hurtboxKeyVal.Key);
		}

		foreach (var hitboxKeyVal in this.hitboxes) {
			hitboxKeyVal.Value.active = active;
		}
	}

	public override void GetHitByBall(Side side, int lastHitterIndex, GetHitBallEntity ball) {
		// Any hit kills: the dummy gets the kill effect, a camera shake and GetKilled, and the
		// ball enters KILL_PLAYER_STUN for the same HitKillDuration.
		this.InterruptAbilities();

		this.PlayAnim("getHit");
		this.attackingData.heading = side;
		this.attackingData.lastHitterIndex = lastHitterIndex;
		this.attackingData.gravityOff = false;

		this.ReleaseHitEntities();

		GameCamera.instance.StartShake((floatf)0.5m, (floatf)0.4m, ball.ballData.flyDirection);
		this.effectHandler.CreateKillPlayerEffect(ball.GetPosition(), ball.ballData.flyDirection * -1, ball.GetPixelFlySpeed(true));
		this.GetKilled(ball.HitKillDuration(), ball.ballData.flyDirection);
		ball.StartHitstun(ball.HitKillDuration(), HitstunState.KILL_PLAYER_STUN);
	}

	public override void UpdateServeIndicator() {
	}

	public override void UpdateParryBox() {
	}

	public override void TurnOffParry(BallEntity ballForEndEffect = null) {
	}

	public override void CheckParry() {
	}

	public override bool IsAiming() {
		return false;
	}

	public override floatf GetHitAngle(HitstunState victimHitstunState) {
		return 0;
	}

	public override void UpdateHitstun() {
		this.hitableData.hitstunTimer += World.FDELTA_TIME;
		if (this.hitableData.hitstunTimer >= this.hitableData.hitstunDuration) {
			this.EndHitstun();
		}
	}

	public override void EndHitstun() {
		// Hitstun always ends in DEAD instead of returning to normal play.
		this.SetPlayerState(PlayerState.DEAD);
	}

	public override void PlayVoice(Voice voice) {
	}
}
