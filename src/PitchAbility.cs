/*
 * Holds a caught ball or entity at the thrower's hand and then throws it. The normal path is
 * THROW, THROW2, OUT; the counter path is HOLD_COUNTER, THROW_COUNTER, OUT. CheckPitchStart finds
 * a ball stuck to this entity, tracks it and starts the ability. Until OUT, Update pins each
 * tracked entity to the thrower, and AfterAnimationUpdate moves its visual to the throwing hand.
 * The direction is set on THROW2 or HOLD_COUNTER. Entering OUT places, launches and releases the
 * tracked entities, while InterruptAbility releases them without a throw.
 */
using UnityEngine;

public class PitchAbility : Ability {
    public PitchAbility(AbilityEntity abilityEntity) {
        Init("pitch", abilityEntity, InputAction.GRAB, AbilityGroundType.BOTH, int.MaxValue);
        activatedByHand = true;
        canSlideInto = true;
        entity.SetAnimInfo("throw", 1, false);

        AbilityState abilityState = AddState(new AbilityState("PITCH_THROW", "throw", framesDuration60fps(23), string.Empty, AbilityGroundType.AIR));
        abilityState.canTurnOnStart = true;
        SetStateValues(ref abilityState);
        
        abilityState = AddState(new AbilityState("PITCH_THROW2", string.Empty, framesDuration60fps(5), string.Empty, AbilityGroundType.AIR));
        SetStateValues(ref abilityState);

        abilityState = AddState(new AbilityState("PITCH_OUT", string.Empty, framesDuration60fps(23), string.Empty, AbilityGroundType.AIR));
		abilityState.jumpCancel = JumpCancelType.AT_END;
		SetStateValues(ref abilityState);
        
        // The counter hold lasts 0.2 and leads into THROW_COUNTER. The player cannot move during
        // it, and it uses its own gravity setting.
        abilityState = AddSingleState(new AbilityState(PlayerState.ACTION, "PITCH_HOLD_COUNTER", "PITCH_THROW_COUNTER", "throwHold", (floatf)0.2m, null, AbilityGroundType.AIR));
        abilityState.moveableOn = AbilityGroundType.NONE;
		abilityState.useUniqueGravity = true;

		// The counter throw runs 28 frames before the shared PITCH_OUT.
		abilityState = AddSingleState(new AbilityState(PlayerState.ACTION, "PITCH_THROW_COUNTER", "PITCH_OUT", "throw", framesDuration60fps(28), null, AbilityGroundType.AIR));
		SetStateValues(ref abilityState);
    }

	/// <summary>
	/// Scales acceleration, maximum move and the apex gravity to a quarter of the entity's values;
	/// for example, a maxMove of 8 becomes 2.
	/// </summary>
	public void SetStateValues(ref AbilityState abilityState) {
		floatf accMultiplier = (floatf)0.25m;

		abilityState.useUniqueAcc = true;
		abilityState.groundAcc = entity.groundAcc * accMultiplier;
		abilityState.airAcc = entity.airAcc * accMultiplier;
		abilityState.useUniqueMaxMove = true;
		abilityState.maxMove = entity.maxMove * accMultiplier;
		abilityState.useUniqueGravity = true;
		abilityState.gravity = entity.gravityForceApex * accMultiplier;
	}

    /// <summary>
    /// Returns true for the first ball that meets three conditions: this entity was its last
    /// hitter, it lies within 1 of the sticking position, and it is stuck to the player. A ball
    /// stuck for a serve also counts unless withSwingInput is set. The matching ball is tracked,
    /// put in pitch stun, moved onto the thrower, and the pitch is started.
    /// </summary>
    public bool CheckPitchStart(bool withSwingInput = false) {
		for (int i = 0; i < World.MAX_BALLS; i++) {
			BallEntity ball = BallHandler.instance.balls[i];
			Vector2f stickingBallPosition = entity.GetStickingBallPos() - ball.GetPosition();
			bool serveTest = (!withSwingInput && ball.ballData.ballState == BallState.STICK_TO_PLAYER_SERVE);

			if (ball.GetLastPlayerHitter() == entity && stickingBallPosition.magnitude < 1) {
				if (ball.ballData.ballState == BallState.STICK_TO_PLAYER || serveTest) {
					entity.AddTrackedHitEntityID(ball.entityID);
					ball.SetBallState(BallState.HITSTUN, HitstunState.PITCH_STUN);
					ball.SetPosition(entity.GetPosition());
					entity.StartAbility("pitch");
					return true;
				}
			}
		}
		return false;
    }

    public override void Update() {
		// Until the throw goes out, tracked entities are snapped to the thrower on every update.
		if (data.abilityState != "PITCH_OUT") {
			foreach (int trackedEntityID in data.trackedHitEntityID) {
				if (trackedEntityID == World.NO_ENTITY_ID) {
					continue;
				}
				World.instance.GetEntity(trackedEntityID).SetPosition(entity.GetPosition());
			}
        }
        
        entity.UpdateAbilityState();
    }

    public override void AfterAnimationUpdate() {
        // Runs only while this ability is current and before OUT. Each tracked entity's visual is
        // offset to the hand, measured from the entity's position.
        if (entity.GetCurrentAbility() == this && data.abilityState != "PITCH_OUT") {
            foreach(int trackedEntityID in data.trackedHitEntityID) {
				if (trackedEntityID == World.NO_ENTITY_ID) {
					continue;
				}
                HitableEntity hitable = World.instance.GetEntity(trackedEntityID) as HitableEntity;
				
				if (entity.throwingHand != null) {
					Vector3 handPosition = entity.throwingHand.position - (Vector3)entity.GetPosition();

					hitable.SetParentRotation(0, "main");
					// Balls shift both their main and main2D visuals; other entities add their own
					// mainVisualOffset on top.
					if (hitable.IsBall()) {
						hitable.SetVisualOffset(handPosition, "main");
						hitable.SetVisualOffset(handPosition, "main2D");
					} else {
						hitable.SetVisualOffset(handPosition + hitable.mainVisualOffset, "main");
					}
				}
			}
		}
	}
	
	private void SetPitchDirection(bool overruleStrikersAngle = false) {
		foreach (int trackedEntityID in data.trackedHitEntityID) {
			if (trackedEntityID == World.NO_ENTITY_ID) {
				continue;
			}
			HitableEntity hitable = World.instance.GetEntity(trackedEntityID) as HitableEntity;

			// Default: straight along the heading. Down held overrides everything. In Strikers
			// mode, unless overruled, the smash angle is used, mirrored in x when facing left.
			hitable.hitableData.flyDirection = (data.heading == Side.LEFT) ? Vector2f.left : Vector2f.right;
			if (entity.GetInput(InputAction.DOWN)) {
				hitable.hitableData.flyDirection = Vector2f.down;
			} else if (!overruleStrikersAngle && GameSettings.current.gameMode == GameMode.STRIKERS) {
				hitable.hitableData.flyDirection = Math.AngleToDirection(entity.hitAngleSmash);
				if (data.heading == Side.LEFT) {
					hitable.hitableData.flyDirection.x = -hitable.hitableData.flyDirection.x;
				}
			}
        }
    }

	public override void SetAbilityState(string state) {
		if (state == "PITCH_HOLD_COUNTER") {
			// The counter hold stops movement and aims without the Strikers angle, so the throw
			// goes either horizontal or down.
			data.velocity = Vector2f.zero;
            entity.PlayVoice(Voice.SCORE);
            
            SetPitchDirection(true); // it is counter
		} else if (state == "PITCH_THROW2") {
			entity.PlayVoice(Voice.SWING_NORMAL);
			entity.PlaySfx(Sfx.THROW);

			SetPitchDirection(false);
		} else if (state.Contains("PITCH_THROW")) {
			data.gravityOff = false;
			if (!entity.OnGround()) {
				data.velocity = new Vector2f(0, (floatf)0.5m);
			} else {
				data.velocity = Vector2f.zero;
			}
		} else if (state == "PITCH_OUT") {
			// Throwing adds one hit of energy.
			entity.AddOneHitOfEnergy();

            // The throw offset is mirrored in x when heading left.
            Vector2f offsetPosition = entity.throwOffset;
            if (entity.abilityData.heading == Side.LEFT) {
                offsetPosition.x = offsetPosition.x * -1;
            }

            Vector2f pitchPosition = entity.GetPosition() + offsetPosition;

            if (GameSettings.current.gameMode == GameMode.VOLLEYBALL) {
                // In volleyball the release stays at least 0.5 from x=0 on the thrower's side. For
                // example, a thrower at x=2 with pitch x 0.2 gives 0.5; a thrower at x≤0 with
                // pitch x -0.1 gives -0.5.
                if (entity.GetPosition().x > 0) {
                    pitchPosition.x = floatf.Max(pitchPosition.x, (floatf)0.5m);
                } else {
                    pitchPosition.x = floatf.Min(pitchPosition.x, (floatf)(-0.5m));
                }
            }
            
			floatf totalVisualFlySpeed = 0;
			foreach (int trackedEntityID in data.trackedHitEntityID) {
				if (trackedEntityID == World.NO_ENTITY_ID) {
					continue;
				}
				HitableEntity hitable = World.instance.GetEntity(trackedEntityID) as HitableEntity;

				hitable.ResetMainVisualOffset();
				hitable.SetPosition(pitchPosition);
				// Rumble strength follows the entity's pixel fly speed.
				ControllerHandler.Rumble(entity.player, RumbleEffect.PITCH, hitable.GetPixelFlySpeed(true));
				if (hitable.IsBall()) {
					(hitable as BallEntity).SetBallState(BallState.PITCHEDBALL);
					BallEntity ball = (BallEntity)hitable;
					ball.entityData.prePosition = entity.GetPosition();
					ball.ClampWithinStage();

					if (GameSettings.current.gameMode == GameMode.VOLLEYBALL) {
						// In volleyball, more than 3 combos by this player score a point for the
						// other team and kill the ball. This comes with sound, a camera wave and
						// shake, and a dead-ball effect facing against the fly direction.
						if (ball.ballData.volleyballCombos[entity.player.nr] > 3) {
							Rules.current.BallHitGoal(entity.player.team == Team.BLUE ? Team.RED : Team.BLUE, entity.player.nr);
							AudioHandler.PlaySfx(Sfx.KILL);
							GameCamera.StartWave(entity.GetPosition());
							GameCamera.instance.StartShake((floatf)0.67m, (floatf)0.4m);
							ball.CreateDeadBallEffect(ball.ballData.flyDirection.x > 0 ? -1 : 1);
							ball.SetBallState(BallState.DEAD);
						}
					}
					hitable.GetVisual("main2D").SetVisualOffset(Vector3.zero);
					// The HUD speed is refreshed only when the ball leaves at its minimum speed.
					if (ball.GetFlySpeed(true) == ball.minFlySpeed) {
						ScreenGameHud.UpdateSpeed(ball.minFlySpeed);
					}
				} else {
					if (hitable.entityType == EntityType.CORPSE) {
						entity.PlayVoice(Voice.SCORE);
					}
					// Non-ball entities are freed from hitstun at once, and a corpse also triggers
					// the score voice.
					hitable.EndHitstun();
				}

				// Downward throws lose a quarter of their fly speed.
				if (hitable.hitableData.flyDirection == Vector2f.down) {
					hitable.SetFlySpeed(hitable.GetFlySpeed(true) * (floatf)0.75m, true);
				}
				totalVisualFlySpeed = hitable.GetPixelFlySpeed(true);
				// The throw effect uses its strong variant at a pixel fly speed of 100 or more.
				EffectHandler.instance.CreateThrowEffect(pitchPosition, hitable.hitableData.flyDirection, totalVisualFlySpeed >= 100);
			}
			// Tracking is cleared after the launch, so nothing thrown is still held.
			entity.RemoveRecovery();
            entity.ClearTrackedHitEntityID();
        }
        base.SetAbilityState(state);
    }
	public override void InterruptAbility() {
		// Interrupting releases held entities where they are: visual offset reset, hitstun ended,
		// no throw.
		foreach (int trackedEntityID in data.trackedHitEntityID) {
			if (trackedEntityID == World.NO_ENTITY_ID) {
				continue;
			}
			HitableEntity hitable = World.instance.GetEntity(trackedEntityID) as HitableEntity;

			hitable.ResetMainVisualOffset();
			hitable.EndHitstun();
		}
		base.InterruptAbility();
	}
}
