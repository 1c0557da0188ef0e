/*
 * Runs a special double strike. Entering the wind-up holds every tracked entity in a long swing
 * stun. When the wind-up ends, the entities are released with either a normal hit or a smash hit.
 * Update runs the wind-up itself instead of calling UpdateAbilityState: it picks the wait from
 * held input, and once the wait passes it chooses the hit state and strikes each tracked entity.
 * SetAbilityState does the entry work, so the wind-up must be entered through it before Update can
 * finish it. All three durations are counts of 1/60 frames.
 */
using UnityEngine;

public class DoubleStrikeAbility : SpecialAbility {
	/// <summary>
	/// Normal wind-up wait: 14 frames, about 0.233.
	/// </summary>
	private floatf doubleStrikeWindUpDuration;
	/// <summary>
	/// Wait used while special or swing input is held: 30 frames, about 0.5. Reaching it selects
	/// the smash hit.
	/// </summary>
	private floatf doubleStrikeWindUpMaxDuration;
    /// <summary>
    /// Hitstun given to struck entities on the non-bunt path: 14 frames.
    /// </summary>
    private floatf doubleStrikeHitstunDuration;

    public DoubleStrikeAbility(AbilityEntity abilityEntity) {
		Init("doubleStrike", abilityEntity, InputAction.SWING, AbilityGroundType.BOTH, int.MaxValue);
		SetSettingsForSpecialMove("doubleStrike");

		// Turning is allowed both in the air and on the ground, so the heading can follow input
		// during the wait.
		AbilityState abilityState = new AbilityState("KID_DOUBLESTRIKE_WIND_UP", "specialSpin", entity.preWindUpDuration);
		abilityState.canTurnInAir = true;
		abilityState.canTurnOnGround = true;
		AddState(abilityState);
		// Both hit states get an empty hitbox list; struck entities are hit directly in Update
		// instead.
		AddSingleState(new AbilityState(PlayerState.ACTION, "KID_DOUBLESTRIKE_HIT", "SWING_WOOSH2", "swingHit", entity.swing1Duration, new System.Collections.Generic.List<string>(0)));
		// Only the smash variant blinks its outline.
		AddSingleState(new AbilityState(PlayerState.ACTION, "KID_DOUBLESTRIKE_SMASH_HIT", "SWING_WOOSH2", "swingHit", entity.swing1Duration, new System.Collections.Generic.List<string>(0))).blinkColorOutline = true;

		// One frame at 60 fps in fixed point; the durations below are frame counts times this
		// value.
		floatf singleFrameDuration = (floatf)0.0166667m;
		this.doubleStrikeWindUpDuration = singleFrameDuration * 14;
		this.doubleStrikeWindUpMaxDuration = singleFrameDuration * 30;
        this.doubleStrikeHitstunDuration = singleFrameDuration * 14;
    }

    public override bool CheckActivation(bool newPress = true) {
		// Needs remaining hitstun under 1.75, the base check, and not being in the down-air swing.
		// The hitstun test runs first and short-circuits the rest.
		return entity.RemainingHitstunTime() < (floatf)1.75m && base.CheckActivation(newPress) && entity.GetCurrentAbility() != entity.downAirSwingAbility;
    }

    public override void Start() {
        // Set before base.Start, so whatever base.Start does already sees hitSomething as true.
        data.hitSomething = true;
        base.Start();
    }

	public override void Update() {
		// The wind-up does not go through UpdateAbilityState, so its exit is decided here and not
		// by its registered duration.
		if (data.abilityState == "KID_DOUBLESTRIKE_WIND_UP") {
			entity.TurnHeadingToInput();
			floatf waitTime = doubleStrikeWindUpDuration;

			// The wait is recomputed on every update. Holding special or swing when the timer
			// passes 14 frames extends the wait to 30. Letting go before 30 frames triggers the
			// normal hit on the next update.
			if (entity.NewSpecialInput() || entity.GetInput(InputAction.SWING)) {
				waitTime = doubleStrikeWindUpMaxDuration;
			}
			if (data.abilityStateTimer >= waitTime) {
				string hitState = "KID_DOUBLESTRIKE_HIT";

				// waitTime equals the maximum only when the input branch set it. For example,
				// input still held at 30 frames gives KID_DOUBLESTRIKE_SMASH_HIT.
				if (waitTime >= doubleStrikeWindUpMaxDuration) {
					hitState = "KID_DOUBLESTRIKE_SMASH_HIT";
				}
				SetAbilityState(hitState);

				// Slots holding NO_ENTITY_ID are skipped, and entities that are no longer found
				// are skipped by the null test below.
				for (int i = 0; i < data.trackedHitEntityID.Count; i++) {
					if (data.trackedHitEntityID[i] == World.NO_ENTITY_ID) {
						continue;
					}

					HitableEntity hitableEntity = (HitableEntity)World.instance.GetEntity(data.trackedHitEntityID[i]);

					if (hitableEntity != null) {
                        // Held bunt switches to a slow bunt hit: 10 frames of bunt stun, the
                        // stored pre-hitstun velocity cleared, and no hit pause.
                        if (entity.GetInput(InputAction.BUNT)) {
                            SetAbilityState("BUNT_HIT_SLOW");
                            entity.Hit(hitableEntity, true, framesDuration60fps(10), HitstunState.BUNT_STUN);
                            entity.abilityData.preHitstunVelocity = Vector2f.zero;
                        } else {
                            entity.Hit(hitableEntity, true, doubleStrikeHitstunDuration, HitstunState.DOUBLESTRIKE_STUN);
                            // Normal path: 14 frames of double-strike stun, then a special hit
                            // pause whose state carries the chosen hit state.
                            data.hitPauseState = HitPauseState.SPECIAL_PAUSE;
                            entity.SetPlayerState(PlayerState.HITPAUSE, hitState);
                            if (hitableEntity.IsBall()) {
                                ((BallEntity)hitableEntity).ballData.fromSpecial = true;
                            }
                        }
					}
				}
			}
		} else {
			// Every state other than the wind-up advances through the shared state update.
			entity.UpdateAbilityState();
		}
	}

	public override void SetAbilityState(string state) {
		// Entering the wind-up plays the swing sound. Each tracked entity is then held in swing
		// stun for 60, far beyond the 30-frame maximum wait, so it stays held until the hit lands.
		if (state == "KID_DOUBLESTRIKE_WIND_UP") {
			entity.PlaySfx(Sfx.SWING);
			
			BallEntity ball = null;
			
			for (int i = 0; i < data.trackedHitEntityID.Count; i++) {
				if (data.trackedHitEntityID[i] == World.NO_ENTITY_ID) {
					continue;
				}

				HitableEntity hitableEntity = (HitableEntity)World.instance.GetEntity(data.trackedHitEntityID[i]);
				if (hitableEntity == null) {
					continue;
				}
				hitableEntity.StartHitstun((floatf)60m, HitstunState.SWING_STUN);
				ScreenGameHud.StartHitStun(hitableEntity, true);
                
				if (hitableEntity.IsBall()) {
					ball = (BallEntity)hitableEntity;
					ball.ballData.fromSpecial = true;
				}
            }
			// Consumes the special: activation, energy reset and buffered special cleared, all
			// before base.SetAbilityState switches the state.
			entity.SpecialActivated(null, true, true, true);
			entity.ResetEnergy();
			data.bufferedSpecial = false;
		}
        base.SetAbilityState(state);
	}

    /// <summary>
    /// The empty body means base.InterruptAbility is not called, so the base interrupt handling is
    /// skipped for this ability.
    /// </summary>
    public override void InterruptAbility() {
        // do nothing
    }
}
