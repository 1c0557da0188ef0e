/// <summary>
/// Runs the pong special: a 15-frame wind-up and a 12-frame follow-through, both without hitboxes.
/// Entering the wind-up consumes the special and puts each tracked ball at the pong angle in pong
/// stun. Activation needs remaining hitstun under 1.75 plus the base check. Any other state change
/// clears the tracked entities.
/// </summary>
public class PongAbility : SpecialAbility {
    private floatf windUpDuration;

    public PongAbility(AbilityEntity abilityEntity) {
        Init("pongSpecial", abilityEntity, InputAction.SWING, AbilityGroundType.BOTH, int.MaxValue);
        SetSettingsForSpecialMove("pongSpecial");
        // 15 frames. Used both as the state length and as the hitstun given to tracked entities.
        windUpDuration = framesDuration60fps(15);
        AddState(new AbilityState("PONG_SPECIAL_WIND_UP", "swingHit", windUpDuration, string.Empty, AbilityGroundType.NONE));
        AddState(new AbilityState("PONG_SPECIAL_FOLLOW_THROUGH", "swingOut", entity.framesDuration60fps(12), string.Empty, AbilityGroundType.NONE));
    }

    public override bool CheckActivation(bool newPress = true) {
        return entity.RemainingHitstunTime() < (floatf)1.75m && base.CheckActivation(newPress);
    }

	public override void Update() {
        // Holding bunt sets the special amount to 1 on every update during the special.
        if (entity.GetInput(InputAction.BUNT)) {
            entity.playerData.specialAmount = 1;
        }
        
        entity.UpdateAbilityState();
	}

	public override void SetAbilityState(string state) {
		if (state == "PONG_SPECIAL_WIND_UP") {
            entity.SpecialActivated(null, true, true, true);
            // The special amount is emptied on entry.
            entity.playerData.specialAmount = 0;
            floatf waitTime = windUpDuration;
            // windUpDuration minus an equal waitTime leaves zero, so the state timer starts one
            // frame in.
            entity.playerData.abilityStateTimer = windUpDuration - waitTime + framesDuration60fps(1);

            for (int i = 0; i < data.trackedHitEntityID.Count; i++) {
				if (data.trackedHitEntityID[i] == World.NO_ENTITY_ID) {
					continue;
				}

				HitableEntity hitableEntity = (HitableEntity)World.instance.GetEntity(data.trackedHitEntityID[i]);
				// Each tracked entity's hitstun timer is set to the full 15-frame wind-up.
				hitableEntity.SetHitstunTimer(waitTime);

				// Balls get HUD stun, shockwave and twist effects, the pong angle, pong stun and
				// the deflect animation, and are marked as coming from a special.
				if (hitableEntity.IsBall()) {
					BallEntity ball = (BallEntity)World.instance.GetEntity(data.trackedHitEntityID[i]);
					ScreenGameHud.StartHitStun(ball, true);
					EffectHandler.instance.CreateSpecialShockwaveEffect(ball.GetPosition());
					((PongPlayer)entity).SetBallToPongAngle(ball);
					ball.SetBallState(BallState.HITSTUN, HitstunState.PONG_STUN);
					EffectHandler.instance.CreateTwistEffect(ball.GetPosition());
					ball.ballData.fromSpecial = true;
					ball.PlayAnim("deflect", "main");
				}
			}
        } else {
            // Leaving the wind-up drops all tracked entities.
            entity.ClearTrackedHitEntityID();
        }
		base.SetAbilityState(state);
	}
}
