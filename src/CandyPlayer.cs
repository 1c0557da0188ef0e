/*
 * Sets up the candy character's movement tuning, collision boxes and candy special. During a swing
 * hit pause, a new or buffered special input turns the first eligible tracked ball into
 * CANDY_STUN, sends it along the candy hit angle mirrored by heading, and moves the player into
 * one of four CANDY_* hit-pause states chosen from the ability that landed the hit. When a
 * non-bunt hitbox strikes a same-team ball already in CANDYBALL state, ReCandy cuts both the
 * player's hit pause and the ball's hitstun to a quarter and applies candy again with the lighter
 * activation. SetSpecialState then plays the animation for whichever CANDY_* state is current.
 */
using System;

public class CandyPlayer : PlayerEntity {
	[NonSerialized] floatf candyBallTransformDuration;
	public override void Init(object data){ 
		this.characterIdentifier = "candy";
        base.Init(data);
	}
	/// <summary>
	/// base.SetEntityValues runs first, so every assignment below replaces whatever default the
	/// base class set for the same field.
	/// </summary>
	public override void SetEntityValues(){
		base.SetEntityValues();


		this.gravityForce = 28.8M/100;
		this.gravityForceUp = 34.2M/100;
		this.gravityForceApex = 10.8M/100;
		this.jumpPower = 14.4M/100;
		this.groundAcc = 54;
		this.groundDeacc = 54;
		this.airDeacc = 9;
		this.maxMove = 6.3M/10;
		this.maxAirMove = 6.15M/10;
		this.apexIn = 24M/100;
		this.apexOut = -24M/100;
		this.gravityForceFastFall = 12;
        this.extraJumpPower = 9.3M/10;
		floatf oneFrame60fps = floatf.one/(60M/100); // 0.6

		// Durations are given as frame counts at 60 fps and converted by framesDuration60fps.
		this.smashWindUpDuration = framesDuration60fps(5);
		this.smashReadyDuration = framesDuration60fps(9);
		this.smashOverheadSwingDuration = framesDuration60fps(7);
		this.smashFrontSwingDuration = framesDuration60fps(3);
		this.smashOutDuration = framesDuration60fps(11);
		this.hitAngleDown = 55;
		this.hitAngleUp = 335;
		this.hitAngleUpForward = 335;
		this.hitAngleNeutralDownAir = 8;
		this.hitAngleSmash = 70;
		this.hitAngleDownAirForward = 25;
		this.hitAngleDownAirBackward = 255;
		this.candyBallTransformDuration = 3M/10; //0.3

		// The offset is written in pixels and scaled to world units by World.FPIXEL_SIZE, the same
		// conversion SetEntityBoxes uses.
		this.specialShineOffset = new Vector2f(-5,45) * World.FPIXEL_SIZE;
		
		//FLOAT
		this.chargeMaxDuration = oneFrame60fps * 23;
    	this.canJumpCancelCharge = true;

		this.expressTauntPhase1Duration = 3M/10;
		this.expressTauntPhase2Duration = 12M/10;

		this.pxHeight = 152;
	}

	/// <summary>
	/// Sizes and offsets are in pixels times pxToWorld. Each crouch hurtbox is shifted down by half
	/// its height loss: (152-110)/2 = 21 and (152-74)/2 = 39. So if boxes are centred on their
	/// offset, their bottoms line up with the standing hurtbox.
	/// </summary>
	public override void SetEntityBoxes(){
		floatf pxToWorld = World.FPIXEL_SIZE;
		floatf stupidOptimizer;
        moveBox = (Box)AddBox(new Box(GetPosition(), Vector2f.zero, new Vector2f(60,pxHeight) * pxToWorld, BoxType.MOVEBOX));
        moveBox.active = true;

        CreateHurtbox("NORMAL_HURTBOX", new Vector2f(60,pxHeight) * pxToWorld, Vector2f.zero);
        CreateHurtbox("HALF_CROUCH_HURTBOX", new Vector2f(60,110) * pxToWorld, Vector2f.down * 21 * pxToWorld);
        CreateHurtbox("CROUCH_HURTBOX", new Vector2f(80,74) * pxToWorld, Vector2f.down * 39 * pxToWorld);

		// These two vectors stay in pixels when passed to SetFrontHitboxesAndParryBoxes, while the
		// boxes created directly here are scaled first.
		Vector2f smallAirSize = new Vector2f(124,pxHeight);
		Vector2f smallAirOffset = new Vector2f(57,0);

		Vector2f overhandSize = new Vector2f(110,70);
		Vector2f overhandOffset = new Vector2f(0,111);
		
		SetFrontHitboxesAndParryBoxes(smallAirSize, smallAirOffset);
		CreateHitbox("SMASH_TOP_HITBOX", overhandSize * pxToWorld, overhandOffset * pxToWorld, "SMASH_OVERHEAD_HIT", true, 0, "");
        // The width is 1.1 times the overhead box: 110 × 1.1 = 121 px wide, 170 px tall, centred
        // 95 px below the player.
        CreateHitbox("DOWN_AIR_HITBOX", new Vector2f(overhandSize.x*pxToWorld*11M/10,  170*pxToWorld), new Vector2f(0, -95*pxToWorld), "DOWN_AIR_HIT");


		stupidOptimizer = 8M/100;
		PlayerHitbox buntOne = (PlayerHitbox)CreateHitbox("BUNT_HITBOX", 
			new Vector2f(90,78) * pxToWorld, 
			new Vector2f(75,77) * pxToWorld, 
			"BUNT_HIT", false, stupidOptimizer);
		// The bunts flag is what HandleHitboxHit checks, so a hit from either bunt box never
		// re-candies a candy ball.
		buntOne.canStealPitchBall = true;
		buntOne.bunts = true;
		stupidOptimizer = 8M/100;
		PlayerHitbox buntTwo = (PlayerHitbox)CreateHitbox("BUNT_HITBOX2", 
			new Vector2f(126,114) * pxToWorld, 
			new Vector2f(57,-19) * pxToWorld, 
			"BUNT_HIT", false, stupidOptimizer);
 		buntTwo.canStealPitchBall = true;
		buntTwo.bunts = true;


        // Uses the standing height (152 px) as its width, giving a wide, low box 45 px tall placed
        // 40 px down.
        CreateHurtbox("LIE_HURTBOX", new Vector2f(smallAirSize.y, 45) * pxToWorld, Vector2f.down * 40 * pxToWorld);
	}
	/// <summary>
	/// Registers the four CANDY_* hit-pause states that ActivateCandy enters. Each is paired with
	/// the same animation name SetSpecialState plays for it. They are added before
	/// base.SetEntityAbilities runs.
	/// </summary>
	public override void SetEntityAbilities(){
		this.AddSingleAbilityState(new AbilityState(PlayerState.HITPAUSE, "CANDY_HIT", "SWING_WOOSH2","swingHit",AbilityState.NO_DURATION,null,AbilityGroundType.AIR));
		this.AddSingleAbilityState(new AbilityState(PlayerState.HITPAUSE, "CANDY_DOWN_HIT", "DOWN_AIR_FOLLOW_THROUGH","downSwingHit",AbilityState.NO_DURATION,null,AbilityGroundType.AIR));
		this.AddSingleAbilityState(new AbilityState(PlayerState.HITPAUSE, "CANDY_SMASH1","SMASH_FRONT_SWING","smashOverheadHit",AbilityState.NO_DURATION,null,AbilityGroundType.AIR));
		this.AddSingleAbilityState(new AbilityState(PlayerState.HITPAUSE, "CANDY_SMASH2","SMASH_FOLLOW_THROUGH","smashFrontHit",AbilityState.NO_DURATION,null,AbilityGroundType.AIR));
		base.SetEntityAbilities();
	}
	
	public override void UpdateHitPause(){
		// Only a swing pause that allows a special from hitstun can start candy, and only on a
		// fresh special press or a buffered one.
		if(playerData.hitPauseState == HitPauseState.SWING_PAUSE && CanActivateSpecialFromHitstun()){
			if(NewSpecialInput() || playerData.bufferedSpecial){
				// The break is reached only after an activation, so a ball already in CANDY_STUN
				// lets the scan move on to the next tracked entity. At most one ball is candied
				// per call.
				for (int i = 0; i < playerData.trackedHitEntityID.Count; i++){
					if(playerData.trackedHitEntityID[i] == 0){continue;}
					if(world.GetEntity(playerData.trackedHitEntityID[i]).IsBall()){
						BallEntity ball = (BallEntity)world.GetEntity(playerData.trackedHitEntityID[i]);
						
						if(!ball.CanActivateSpecialOnThisBall()){continue;}
						if(ball.ballData.hitstunState != HitstunState.CANDY_STUN){//so no double candy
							if(playerData.abilityState == "SMASH_OVERHEAD_HIT"){
								ActivateCandy(ball, "CANDY_SMASH1");
							}
							else if(playerData.abilityState == "SMASH_FRONT_HIT"){
								ActivateCandy(ball, "CANDY_SMASH2");
							}
							else if(playerData.abilityState == "DOWN_AIR_HIT"){
								ActivateCandy(ball, "CANDY_DOWN_HIT");
							}
							else{
								ActivateCandy(ball, "CANDY_HIT");
							}
							break;
						}
					} 
				}
			}
		}
		base.UpdateHitPause();
	}
	/// <summary>
	/// alreadyWasCandy is true only from ReCandy; then hit pause stays SWING_PAUSE and SpecialActivated
	/// gets false flags in place of the full activation.
	/// </summary>
	private void ActivateCandy(BallEntity ball, string candyState, bool alreadyWasCandy = false){
		ball.SetBallState(BallState.HITSTUN, HitstunState.CANDY_STUN);

		// Example: facing left, the x component of the candy angle's direction is negated. A
		// direction with x exactly 0 takes the transformLeft branch below.
		Vector2f dir = Math.AngleToDirection(GetHitAngle(HitstunState.CANDY_STUN));
		if(playerData.heading == Side.LEFT){
			dir.x = -dir.x;
		}
		ball.ballData.flyDirection = dir;
		
		if(dir.x > 0){
			ball.PlayAnim("transformRight","candyBallVisual");
		}
		else{
			ball.PlayAnim("transformLeft","candyBallVisual");
		}

		// A fresh activation gets SPECIAL_PAUSE. ReCandy keeps SWING_PAUSE, matching the hit pause
		// it has just restarted.
		SetPlayerState(PlayerState.HITPAUSE, candyState, alreadyWasCandy ? HitPauseState.SWING_PAUSE : HitPauseState.SPECIAL_PAUSE,HitstunState.NONE);
		SpecialActivated(ball, !alreadyWasCandy, !alreadyWasCandy, !alreadyWasCandy);
        ball.ballData.fromSpecial = true;
	}

	public override void HandleHitboxHit(string boxName, HitableEntity hitEntity){
		// The ball's speed and candy status are read before base.HandleHitboxHit, so they describe
		// the ball as it was before this hit was processed. ReCandy uses that old speed for the
		// HUD speed change.
		bool wasActiveCandy = false;
		floatf oldSpeed = 0;
        if(hitEntity.IsBall()){ 
            BallEntity ball = (BallEntity)hitEntity;
			oldSpeed = ball.GetFlySpeed(true);
			wasActiveCandy = ball.ballData.ballState == BallState.CANDYBALL && (ball.ballData.team == playerData.team);
		}

		base.HandleHitboxHit(boxName, hitEntity);

		if(wasActiveCandy){
			BallEntity ball = (BallEntity)hitEntity;
			if(!ball.IsActivelyInMatch()){return;} 
			// The state is picked from the hitbox name here, while UpdateHitPause picks it from
			// the ability state. An unlisted non-bunt box falls back to CANDY_HIT.
			if(!(this.hitboxes[boxName].bunts)){
				if(boxName == "SMASH_TOP_HITBOX"){
					ReCandy(ball, oldSpeed, "CANDY_SMASH1");
				}
				else if(boxName == "SMASH_HITBOX"){
					ReCandy(ball, oldSpeed, "CANDY_SMASH2");
				}
				else if(boxName == "DOWN_AIR_HITBOX"){
					ReCandy(ball, oldSpeed, "CANDY_DOWN_HIT");
				}
				else{
					ReCandy(ball, oldSpeed, "CANDY_HIT");
				}	
				ScreenGameHud.StartHitStun(ball, true);
			}
		}
	}
	/// <summary>
	/// Divides by 4. Example: a hitstun duration of 0.8 gives a 0.2 hit pause, keeping the current
	/// hit-pause state and ability state. The ball's hitstun is quartered before the HUD gets the
	/// new value.
	/// </summary>
	public void ReCandy(BallEntity ball, floatf oldSpeed, string state){
		this.StartHitPause(this.playerData.hitstunDuration/(40M/10), playerData.hitPauseState, playerData.abilityState, true);
		ball.ballData.hitstunDuration /= 40M/10;
		ScreenGameHud.BallHitSpeedChange(oldSpeed,ball.GetFlySpeed(true), ball.ballData.hitstunDuration);
		this.ActivateCandy(ball, state, true);
	}

	/// <summary>
	/// Only the four CANDY_* states start an animation here; any other state leaves the main
	/// animation unchanged.
	/// </summary>
	public override void SetSpecialState(string abilityState){
		if(abilityState == "CANDY_HIT"){
			this.PlayAnim("swingHit", "main");
		}
		else if(abilityState == "CANDY_SMASH1"){
			this.PlayAnim("smashOverheadHit", "main");
		}
		else if(abilityState == "CANDY_SMASH2"){
			this.PlayAnim("smashFrontHit", "main");
		}
		else if(abilityState == "CANDY_DOWN_HIT"){
			this.PlayAnim("downSwingHit", "main");
		}
	}
	public override void DoTauntEffects(){
		this.PlayVoice(Voice.SCORE);
		base.DoTauntEffects();
	}
}
