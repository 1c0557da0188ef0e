using System.Collections.Generic;
using UnityEngine;

public class BuntAbility : Ability {

	public BuntAbility(AbilityEntity abilityEntity) : base() {
		Init("bunt", abilityEntity, InputAction.BUNT, AbilityGroundType.BOTH, int.MaxValue, false, PlayerState.ACTION);
		this.airAnimVariationFeetAngle = -18;
		this.canSlideInto = true;
		this.isSwingingTypeAbility = true;
		this.entity.SetAnimInfo("bunt", 1, true, string.Empty, 0);
		this.entity.SetAnimInfo("buntHit", 1, true, string.Empty, 0);
		// Bunt states run in the order added: PRE_BUNT, BUNT_IN, BUNT_WOOSH, BUNT_OUT. Only
		// BUNT_WOOSH and BUNT_OUT may hit items; the first two turn canHitItems off.
		this.AddState(new AbilityState("PRE_BUNT", "bunt", entity.preBuntDuration, new List<string>{ "BUNT_HITBOX", "BUNT_HITBOX2" }, AbilityGroundType.AIR)).canHitItems = false;
		this.AddState(new AbilityState("BUNT_IN", string.Empty, entity.buntInDuration, new List<string>{ "BUNT_HITBOX", "BUNT_HITBOX2" }, AbilityGroundType.AIR)).canHitItems = false;
		this.AddState(new AbilityState("BUNT_WOOSH", "buntOut", entity.buntWooshDuration, new List<string>{ "BUNT_HITBOX", "BUNT_HITBOX2" }, AbilityGroundType.AIR)).hitboxesOffAfterHitSomething = true;
		this.AddState(new AbilityState("BUNT_OUT", string.Empty, entity.buntOutDuration, string.Empty, AbilityGroundType.AIR));
		// Hit reactions are single states that hand back to BUNT_WOOSH, so a hit pauses the swing
		// and then resumes its active phase.
		this.AddSingleState(new AbilityState(PlayerState.HITSTUN, "BUNT_HIT", "BUNT_WOOSH", "buntHit", 0.075f, new List<string>{ "BUNT_HITBOX", "BUNT_HITBOX2" }, AbilityGroundType.AIR));
		// Slower hit reaction of 10 frames at 60 fps, about 0.167 s, against 0.075 s for BUNT_HIT.
		this.AddSingleState(new AbilityState(PlayerState.HITSTUN, "BUNT_HIT_SLOW", "BUNT_WOOSH", "buntHit", framesDuration60fps(10), new List<string>{ "BUNT_HITBOX", "BUNT_HITBOX2" }, AbilityGroundType.AIR));

	}
	public override void SetAbilityState(string state){
		if(state == "PRE_BUNT"){
			// A jump pressed on the same frame as the bunt is still honoured: a ground jump, or an
			// extra jump in the air if one is left.
			if(entity.GetInputNew(InputAction.JUMP)){
				if(entity.OnGround()){
					entity.Jump();
				}else if(entity.HasExtraJumpLeft()){
					entity.ExtraJump();
				}
			}
			data.gravityOff = false;
		}
		if(state == "BUNT_IN"){
			entity.PlaySfx(Sfx.SWING);
		}
		if(state == "BUNT_WOOSH"){
			entity.RemoveRecovery();
			if(data.hitSomething){
				// Coming back from a hit state, restore the velocity saved before hitstun so the
				// bunt keeps its momentum after the pause.
				data.velocity = data.preHitstunVelocity;
			}
		}
		base.SetAbilityState(state);
	}
}
