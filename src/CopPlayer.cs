/// <summary>
/// Sets up the cop character's tuning, boxes and cuff special. In a swing hit pause, a special
/// input puts tracked balls into CUFFED_STUN and the player into a CUFF_*_HIT hit pause. The
/// ability table pairs these with CUFF_*_STAY special states that use their own gravity and allow
/// no movement. LaunchCuffBall places the ball beside the player, activates the shared chain and
/// records the ball's cuffBallOwner. CuffReturned and InterruptCuff end the cuff by clearing that
/// owner to -1 and moving a stay state on to its follow-through. InterruptAbilities releases every
/// ball this player owns, and GetHitAngle steers cuffed balls by directional input.
/// </summary>
public class CopPlayer : PlayerEntity {
    /// <summary>
    /// Both launch offsets are in world units relative to the player position; LaunchCuffBall
    /// mirrors x when the heading is left.
    /// </summary>
    Vector2f cuffLaunchPos;
    Vector2f cuffLaunchDownPos;
    /// <summary>
    /// RetractChain and ExtendChain do nothing when chain is null. LaunchCuffBall, InterruptCuff,
    /// MendCuff and LoadedState call it directly.
    /// </summary>
    protected Chain chain;
    /// <summary>
    /// GetHitAngle returns this for a cuffed ball hit from a non-down cuff state while DOWN is
    /// held.
    /// </summary>
    floatf cuffAngleDown;

    public override void Init(object data){ 
		this.characterIdentifier = "cop";
        base.Init(data);
	}
	public override void SetEntityValues(){
		base.SetEntityValues();
		floatf stupidOptimizer;
		stupidOptimizer = 684M/10; 
		this.gravityForce = floatf.inverse(stupidOptimizer); 
		this.gravityForceUp = 36;
		this.gravityForceApex = 10; 
		this.jumpPower = 126M/100;
		this.groundAcc = 90;
		this.groundDeacc = 54;
		this.airDeacc = 9;
		this.maxMove = 65M/100; 
		this.maxAirMove = 6;
		this.apexIn = 24M/100;
		this.apexOut = -1;
		this.gravityForceFastFall = 144M/100;
		// Fast fall and the gravity cap share one value, so changing gravityForceFastFall here
		// also changes maxGravity.
		this.maxGravity = gravityForceFastFall; 
        this.extraJumpPower = 98M/100;

		floatf oneFrame60fps = 1M/60; // 0.0166666666666666666666666666666

		this.windUpDuration = framesDuration60fps(7);
		this.preWindUpDuration = framesDuration60fps(6);
		this.swing1Duration = framesDuration60fps(4);
		this.swing2Duration = framesDuration60fps(3);
		this.followThroughDuration = framesDuration60fps(8);
		this.swingReturnDuration = framesDuration60fps(3);
		this.preBuntDuration = framesDuration60fps(4);
		this.buntInDuration = framesDuration60fps(10);
		this.buntWooshDuration = framesDuration60fps(3);
		this.buntOutDuration = framesDuration60fps(8);
		this.smashWindUpDuration = framesDuration60fps(5);
		this.smashReadyDuration = framesDuration60fps(9);
		this.smashOverheadSwingDuration = framesDuration60fps(4);
		this.smashFrontSwingDuration = framesDuration60fps(3);
		this.smashOutDuration = framesDuration60fps(11);
		this.hitAngleDown = 62;
		this.hitAngleUp = 340;
		this.hitAngleNeutralDownAir = 62;
		this.hitAngleSmash = 41;
		this.hitAngleDownAirForward = 77;
		this.hitAngleDownAirBackward = 180;
		this.hitAngleUpForward = this.hitAngleUp;
		this.cuffAngleDown = 20; 
		this.specialShineOffset = new Vector2f(0,29);

		// This is 20 frames at 1/60 each: 20 × 1/60 ≈ 0.333.
		this.chargeMaxDuration = oneFrame60fps * 20; //FLOAT
    	this.canJumpCancelCharge = true;

		this.expressTauntPhase1Duration = 5M/10;
		this.expressTauntPhase2Duration = 10M/10;

		// throwOffset and cuffLaunchPos hold the same values, so a thrown ball and a launched cuff
		// start from the same spot.
		this.throwOffset = new Vector2f(7M/10,26M/100);
		
		this.cuffLaunchPos = new Vector2f(7M/10,26M/100);
		// This offset sits directly below the player with x = 0, so mirroring by heading leaves it
		// unchanged.
		this.cuffLaunchDownPos = new Vector2f(0,-35M/100);
		
		this.pxHeight = 148;
	}

	/// <summary>
	/// Crouch hurtboxes drop by half their height loss: (148-114)/2 = 17 and (148-90)/2 = 29. If
	/// boxes are centred, all three share one bottom edge.
	/// </summary>
	public override void SetEntityBoxes(){
		floatf pxToWorld = World.FPIXEL_SIZE;
		floatf stupidOptimizer;
        moveBox = (Box)AddBox(new Box(GetPosition(), Vector2f.zero, new Vector2f(65,pxHeight) * pxToWorld, BoxType.MOVEBOX));
        moveBox.active = true;

        CreateHurtbox("NORMAL_HURTBOX", new Vector2f(65,pxHeight) * pxToWorld, new Vector2f(0,0));
        CreateHurtbox("HALF_CROUCH_HURTBOX", new Vector2f(65,114) * pxToWorld, Vector2f.down * 17 * pxToWorld);
        CreateHurtbox("CROUCH_HURTBOX", new Vector2f(80,90) * pxToWorld, Vector2f.down * 29 * pxToWorld);

		Vector2f smallAirSize = new Vector2f(124,pxHeight);
		Vector2f smallAirOffset = new Vector2f(57,0);

		Vector2f overhandSize = new Vector2f(110,64);
		Vector2f overhandOffset = new Vector2f(0,106);

		SetFrontHitboxesAndParryBoxes(smallAirSize, smallAirOffset);
		CreateHitbox("SMASH_TOP_HITBOX", overhandSize * pxToWorld, overhandOffset * pxToWorld, "SMASH_OVERHEAD_HIT", true, 0, "");
        CreateHitbox("DOWN_AIR_HITBOX", new Vector2f(overhandSize.x*pxToWorld*11M/10,  170*pxToWorld), new Vector2f(0, -95*pxToWorld), "DOWN_AIR_HIT");

        //THESE BUNTS ARE COPIED FROM PITCHER TO ALIGN UP
		stupidOptimizer = 8M/100;
		// The size is 124 px wide and 148 × 0.75 = 111 px tall. The offset y is smallAirOffset.y
		// (0) minus 148 × 0.125 = 18.5 px scaled to world units.
		PlayerHitbox buntOne = (PlayerHitbox)CreateHitbox("BUNT_HITBOX", 
			new Vector2f(smallAirSize.x * pxToWorld,smallAirSize.y * 75M/100 * pxToWorld), 
			new Vector2f(smallAirOffset.x*pxToWorld,smallAirOffset.y - smallAirSize.y*125M/1000 * pxToWorld), 
			"BUNT_HIT", false, stupidOptimizer);
		buntOne.canStealPitchBall = true;
		buntOne.bunts = true;

		stupidOptimizer = 8M/100;
		// Pixel sizes and offsets are scaled as a whole by pxToWorld. Both bunt boxes can steal a
		// pitched ball and are flagged as bunts.
		PlayerHitbox buntTwo = (PlayerHitbox)CreateHitbox("BUNT_HITBOX2", new Vector2f(865M/10, 77) * pxToWorld, new Vector2f(7575M/100, 755M/10) * pxToWorld, 
			"BUNT_HIT", false, stupidOptimizer);
 		buntTwo.canStealPitchBall = true;
		buntTwo.bunts = true;

        CreateHurtbox("LIE_HURTBOX", new Vector2f(smallAirSize.y, 45) * pxToWorld, Vector2f.down * 40 * pxToWorld);
	}
	/// <summary>
	/// The three neutral and smash hit states all name CUFF_NEUTRAL_STAY, while the down hit names
	/// CUFF_DOWN_STAY. Each is registered before base.SetEntityAbilities.
	/// </summary>
	public override void SetEntityAbilities(){
		this.AddSingleAbilityState(new AbilityState(PlayerState.HITPAUSE, "CUFF_NEUTRAL_HIT", "CUFF_NEUTRAL_STAY","swingHit",AbilityState.NO_DURATION,null,AbilityGroundType.AIR));
		this.AddSingleAbilityState(new AbilityState(PlayerState.HITPAUSE, "CUFF_SMASH1_HIT", "CUFF_NEUTRAL_STAY","swingHit",AbilityState.NO_DURATION,null,AbilityGroundType.AIR));
		this.AddSingleAbilityState(new AbilityState(PlayerState.HITPAUSE, "CUFF_SMASH2_HIT", "CUFF_NEUTRAL_STAY","swingHit",AbilityState.NO_DURATION,null,AbilityGroundType.AIR));
		this.AddSingleAbilityState(new AbilityState(PlayerState.HITPAUSE, "CUFF_DOWN_HIT", "CUFF_DOWN_STAY","downSwingHit",AbilityState.NO_DURATION,null,AbilityGroundType.AIR));
		
		// All three cuff states use their own gravity and set moveableOn to NONE. The hookshot
		// uses a constructor call without the NO_DURATION argument.
		AbilityState cuffNeutralStay = this.AddSingleAbilityState(new AbilityState(PlayerState.SPECIAL, "CUFF_NEUTRAL_STAY","SWING_WOOSH2","cuffShoot",AbilityState.NO_DURATION,null,AbilityGroundType.AIR));
			cuffNeutralStay.useUniqueGravity = true;
			cuffNeutralStay.moveableOn = AbilityGroundType.NONE;
		AbilityState cuffDownStay = this.AddSingleAbilityState(new AbilityState(PlayerState.SPECIAL, "CUFF_DOWN_STAY","DOWN_AIR_FOLLOW_THROUGH","downSwingHit",AbilityState.NO_DURATION,null,AbilityGroundType.AIR));
			cuffDownStay.useUniqueGravity = true;
			cuffDownStay.moveableOn = AbilityGroundType.NONE;
		AbilityState cuffHookshot = this.AddSingleAbilityState(new AbilityState(PlayerState.SPECIAL, "CUFF_HOOKSHOT", "SWING_WOOSH2", "", null, AbilityGroundType.AIR));
			cuffHookshot.useUniqueGravity = true;
			cuffHookshot.moveableOn = AbilityGroundType.NONE;
		
		base.SetEntityAbilities();
	}

	public override void UpdateSpecial(){
		// This override never calls the base, so it must advance the ability timer itself each
		// update.
		this.playerData.abilityStateTimer += World.FDELTA_TIME;

		string state = playerData.abilityState;
		if(state == "CUFF_NEUTRAL_STAY" || state == "CUFF_DOWN_STAY" || state == "CUFF_HOOKSHOT"){
			// A bunt pressed while the cuff is out is stored in bufferAbility. CuffReturned then
			// starts it instead of the default return hit.
			if(GetInput(InputAction.BUNT)){
				playerData.bufferAbility = "bunt";
			}
		}
		
		// The velocity is recomputed each update toward the first tracked ball, at magnitude 20,
		// so it follows a moving ball. If no ball is tracked, velocity is left as it was.
		if(state == "CUFF_HOOKSHOT"){
			BallEntity targetBall = null;
			
			//find the ball
			for (int i = 0; i < playerData.trackedHitEntityID.Count; i++){
				if(playerData.trackedHitEntityID[i] == World.NO_ENTITY_ID){continue;}
				if(world.GetEntity(playerData.trackedHitEntityID[i]).IsBall()){
					targetBall = world.GetEntity(playerData.trackedHitEntityID[i]) as BallEntity;
						
					Vector2f targetBallPos = targetBall.GetPosition();
						
					Vector2f dirTowardsBall = targetBallPos - GetPosition();

					playerData.velocity = dirTowardsBall.normalized * 20;
						
					break;
				}
			}
		}
        
	}
	public override void UpdateHitPause(){
		if(playerData.hitPauseState == HitPauseState.SWING_PAUSE && CanActivateSpecialFromHitstun()){
			if(NewSpecialInput() || playerData.bufferedSpecial){
				BallEntity ball = null;
				// The loop has no break, so each eligible tracked ball is cuffed, and
				// SpecialActivated runs once per such ball.
				for (int i = 0; i < playerData.trackedHitEntityID.Count; i++){
					if(playerData.trackedHitEntityID[i] == World.NO_ENTITY_ID){continue;}
					if(world.GetEntity(playerData.trackedHitEntityID[i]).IsBall()){
						ball = (BallEntity)world.GetEntity(playerData.trackedHitEntityID[i]);
						
						if(!ball.CanActivateSpecialOnThisBall()){continue;} 
						
						// Clearing bufferAbility here stops an earlier buffered bunt from firing
						// when the cuff returns. The hit pause state is set to NONE, unlike
						// candy's pause states.
						SpecialActivated(null, true, true, true);
						playerData.bufferAbility = "";
						
						ball.SetBallState(BallState.HITSTUN, HitstunState.CUFFED_STUN);

						ball.ballData.fromSpecial = true;
						
						if(playerData.abilityState == "SMASH_OVERHEAD_HIT"){
							SetPlayerState(PlayerState.HITPAUSE, "CUFF_SMASH1_HIT", HitPauseState.NONE, HitstunState.NONE);
						}
						else if(playerData.abilityState == "SMASH_FRONT_HIT"){
							SetPlayerState(PlayerState.HITPAUSE, "CUFF_SMASH2_HIT", HitPauseState.NONE, HitstunState.NONE);
						}
						else if(playerData.abilityState == "DOWN_AIR_HIT"){
							SetPlayerState(PlayerState.HITPAUSE, "CUFF_DOWN_HIT", HitPauseState.NONE, HitstunState.NONE);
						}
						else{
							SetPlayerState(PlayerState.HITPAUSE, "CUFF_NEUTRAL_HIT", HitPauseState.NONE, HitstunState.NONE);
						}
					} 
				}
			}
		}
		base.UpdateHitPause();
	}
	public void LaunchCuffBall(BallEntity ball){
		chain.ActivateChain(ball);
		PlaySfx(Sfx.THROW);
		Vector2f pos = cuffLaunchPos;
		// The down-stay state launches from below the player; every other state uses the side
		// offset.
		if(GetCurrentAbilityState().name == "CUFF_DOWN_STAY"){
			pos = cuffLaunchDownPos;
		}
		if(abilityData.heading == Side.LEFT){
			pos.x *= -1;
		}
		Vector2f bPos = GetPosition()+ pos;
		ball.SetPosition(bPos);
		// prePosition is set to the player position rather than the ball's old spot. The ball is
		// then clamped to the stage first and to this team's volleyball side second.
		ball.entityData.prePosition = GetPosition();
		ball.ClampWithinStage();
		ball.ClampWithinVolleyballSide(GetTeam());
		effectHandler.CreateCuffLaunchEffect(bPos, ball.ballData.flyDirection);

		// cuffBallOwner comes from lastHitterIndex, and InterruptAbilities compares it against
		// playerIndex.
		ball.ballData.cuffBallOwner = ball.ballData.lastHitterIndex;
		ball.ballData.fromSpecial = true;

		// The cuff visual takes the player's first main material, so the cuff is drawn with the
		// player's own material.
		ball.GetVisual("cuffVisual").SetMainMaterials(
			new UnityEngine.Material[]{this.GetVisual("main").GetMainMaterial(0)} );
	}
	public void RetractChain(){
		if(chain != null){
			chain.Retract();
		}
	}
	public void ExtendChain(){
		if(chain != null){
			chain.Extend();
		}
	}
	public void CuffReturned(BallEntity ball){
		// The buffered ability is read before InterruptCuff and ClearTrackedHitEntityID run, so
		// the value held when the cuff came back decides the branch.
		string bufferAbility = playerData.bufferAbility;
		InterruptCuff(ball);
		ClearTrackedHitEntityID();
		if(bufferAbility != ""){
			StartAbility(bufferAbility);
		}
		else{
			// Default return: the ball is hit as if by NEUTRAL_HITBOX, then its hitstun is halved
			// (0.6 becomes 0.3) and used for the player's hitstun timer. Extra jumps reset on both
			// branches.
			HandleHitboxHit("NEUTRAL_HITBOX", ball);
			ball.ballData.hitstunDuration /= 20M/10;
			ball.ballData.fromSpecial = true;
			SetHitstunTimer(ball.ballData.hitstunDuration);
			ScreenGameHud.StartHitStun(ball, true);
			ResetEnergy();
		}
		ResetExtraJumps();
	}
	/// <summary>
	/// Turns off the cuff visual, drops the chain and clears ownership. Each stay state moves to
	/// its follow-through; any other state is left unchanged.
	/// </summary>
	public void InterruptCuff(BallEntity ball){
		ball.PlayAnim("off", "cuffVisual");
		chain.DeactivateChain();
		ball.ballData.cuffBallOwner = -1;
		if(GetCurrentAbilityState().name == "CUFF_NEUTRAL_STAY"){
			SetAbilityState("SWING_WOOSH2");
		}
		else if(GetCurrentAbilityState().name == "CUFF_DOWN_STAY"){
			SetAbilityState("DOWN_AIR_FOLLOW_THROUGH");
		}
		else if(GetCurrentAbilityState().name == "CUFF_HOOKSHOT"){
			SetAbilityState("SWING_WOOSH2");
		}
	}
	/// <summary>
	/// Reattaches the chain to the ball without moving it or changing ownership.
	/// </summary>
	public void MendCuff(BallEntity ball){
		chain.ActivateChain(ball);
	}

	/// <summary>
	/// Only CUFFED_STUN is steered here. Facing uses attackingData.heading, and RIGHT is tested
	/// before LEFT, so holding both takes the RIGHT branch. Example: a down hit with no direction
	/// held returns 90. A non-down cuffed hit without DOWN falls through to the base angle.
	/// </summary>
	public override floatf GetHitAngle(HitstunState ballHitStunState){
		if(ballHitStunState == HitstunState.CUFFED_STUN){
			if(GetCurrentAbilityState().name == "CUFF_DOWN_HIT"){
				if(GetInput(InputAction.RIGHT)){
					return attackingData.heading == Side.LEFT ? hitAngleDownAirForward : hitAngleDownAirBackward;
				}
				else if(GetInput(InputAction.LEFT)){
					return attackingData.heading == Side.LEFT ? hitAngleDownAirBackward : hitAngleDownAirForward;
				}
				else{
					return 90;
				}
			}
			else{
				if(GetInput(InputAction.DOWN)){
					return this.cuffAngleDown;
				}
			}
		}
		return base.GetHitAngle(ballHitStunState);
	}
	
	public override void InterruptAbilities(){
		// Checks every ball slot. A cuffed ball still stuck to this player is bunted straight up
		// before the cuff is released.
		for(int i = 0; i < World.MAX_BALLS; i++){
			BallEntity ball = BallHandler.instance.balls[i];
			if(ball.ballData.cuffBallOwner == this.playerIndex){
				if(ball.IsStickingToPlayer()){
					ball.ballData.flyDirection = Vector2f.up;
					ball.SetBallState(BallState.BUNTED, HitstunState.NONE);
				}
				
				InterruptCuff(ball);
			}
		}
		base.InterruptAbilities();
	}

	public override void DoTauntEffects(){
		// The effect offset is in pixels, 75 right and 45 up, mirrored when the heading is left.
		Vector2f losePos = new Vector2f(75, 45) * World.FPIXEL_SIZE;
		if(playerData.heading == Side.LEFT){losePos.x = -losePos.x;}
		effectHandler.CreateSpecialReadyEffect(losePos, playerIndex);
		
		this.PlayVoice(Voice.SCORE);
		base.DoTauntEffects();
	}

	public override void LoadedState(){
		// The chain is deactivated after base.LoadedState, so it ends up inactive whatever state
		// was loaded.
		base.LoadedState();
		this.chain.DeactivateChain();
	}
}
