using System;

public class EatAbility : SpecialAbility
{
	public EatAbility(AbilityEntity abilityEntity) : base()
	{
		// Swing input with an unlimited use count; the special-move settings come from the "eat"
		// entry.
		this.Init("eat", abilityEntity, InputAction.SWING, AbilityGroundType.BOTH, 2147483647, false, PlayerState.ACTION);
		SetSettingsForSpecialMove("eat");
		this.activatedByHand = false;
		// One frame at 60 fps. The phases below last 6, 7, 13 and 10 frames.
		floatf frameDuration = 0.0166667f;
		this.spitWindUpDuration = frameDuration * 6;
		this.spitDuration = frameDuration * 7;
		this.spitOutDuration = frameDuration * 13; // non-deflected spit out phase
		this.eatDuration = frameDuration * 10;

		AbilityState AS = this.AddState(new AbilityState("CROC_BALL_EAT", "eat", eatDuration, string.Empty, AbilityGroundType.NONE));
		AS.blinkColorOutline = true;
		// No duration: this state only ends when UpdateEatenBallMove switches to a spit state.
		AS = this.AddState(new AbilityState(PlayerState.ACTION, "CROC_BALL_MOVE", AbilityState.NO_ABILITYSTATE, string.Empty, (floatf)AbilityState.NO_DURATION, null, AbilityGroundType.BOTH));
		AS.blinkColorOutline = true;
		AS = this.AddSingleState(new AbilityState(PlayerState.ACTION, "CROC_BALL_SPIT_WIND_UP", "CROC_BALL_SPIT", "spitWindUp", this.spitWindUpDuration, null, AbilityGroundType.NONE));
		AS.blinkColorOutline = true;
		AS = this.AddSingleState(new AbilityState(PlayerState.ACTION, "CROC_BALL_EAT_CORPSE", AbilityState.NO_ABILITYSTATE, "eat", this.eatDuration, null, AbilityGroundType.NONE));
		AS = this.AddSingleState(new AbilityState(PlayerState.ACTION, "CROC_BALL_SPIT", "CROC_BALL_SPIT_FOLLOW_THROUGH", string.Empty, this.spitDuration, null, AbilityGroundType.NONE));
		AS.blinkColorOutline = true;
		AS.noAim = true;
		AS = this.AddSingleState(new AbilityState(PlayerState.ACTION, "CROC_BALL_SPIT_DEFLECT", "CROC_BALL_SPIT_FOLLOW_THROUGH", string.Empty, this.spitDuration, null, AbilityGroundType.NONE));
		AS.blinkColorOutline = true;
		AS.noAim = true;
		AS = this.AddSingleState(new AbilityState(PlayerState.ACTION, "CROC_BALL_SPIT_FOLLOW_THROUGH", AbilityState.NO_ABILITYSTATE, string.Empty, this.spitOutDuration, null, AbilityGroundType.NONE));
		AS.noAim = true;

		this.ballSpitOffset = new Vector2f(25, 15) * World.FPIXEL_SIZE;
	}

	public override void SetAbilityState(string state)
	{
		if (state == "CROC_BALL_EAT")
		{
			bool ballEaten = false;
			// Only the first tracked ball is eaten. Its stun covers the carry, the wind-up and the
			// spit, so it stays held until the spit releases it.
			for (int i = 0; i < this.data.trackedHitEntityID.Count; i++)
			{
				if (this.data.trackedHitEntityID[i] != World.NO_ENTITY_ID)
				{
					Entity entity = World.instance.GetEntity(this.data.trackedHitEntityID[i]);
					if (entity.IsBall())
					{
						BallEntity ballEntity = (BallEntity)entity;
						// The carry lasts at least 0.5 s plus the eat animation, whatever hitstun
						// remains.
						this.data.eatBallMoveDuration = floatf.Max(this.entity.RemainingHitstunTime(), 0.5f); // safeguard against anims not telling movement properly
						this.data.eatBallMoveDuration += eatDuration;
						ballEntity.StartHitstun(this.data.eatBallMoveDuration + this.spitWindUpDuration + this.spitDuration, HitstunState.EATEN_STUN);
						ScreenGameHud.StartHitStun(ballEntity, false);
						EffectHandler.instance.CreateBiteEffect(entity.GetPosition(), this.data.team);
						this.entity.SpecialActivated(ballEntity, true, true, true);
						ballEaten = true;
						break;
					}
				}
			}
			// Every tracked corpse is consumed, not just the first, and independently of whether a
			// ball was caught.
			for (int i = 0; i < this.data.trackedHitEntityID.Count; i++)
			{
				if (this.data.trackedHitEntityID[i] != World.NO_ENTITY_ID)
				{
					Entity entity = World.instance.GetEntity(this.data.trackedHitEntityID[i]);
					if (entity.entityType == EntityType.CORPSE)
					{
						CorpseEntity corpseEntity = (CorpseEntity)entity;
						EffectHandler.instance.CreateBiteEffect(entity.GetPosition(), this.data.team);
						ItemHandler.instance.Deactivate(corpseEntity);
					}
				}
			}
			// Energy is spent only when a ball was actually eaten.
			if (ballEaten)
			{
				this.entity.ResetEnergy();
			}
			this.data.bufferedSpecial = false;
			
			this.entity.PlayVoice(Voice.SPECIAL_ACTIVATION);
		}
		else
		{
			if (state == "CROC_BALL_MOVE")
			{
				this.data.isEatingStuff = true;
				this.data.hitSomething = false;
				this.data.eatBallTimer = 0;
				this.entity.SetPlayerState(PlayerState.NORMAL, string.Empty, HitPauseState.NONE, HitstunState.NONE);
				if (!this.entity.OnGround() && this.data.velocity.y > 2f * World.FPIXEL60_SIZE)
				{
					this.entity.PlayAnim("fallHold", "main");
				}
				// Returns early so base.SetAbilityState is skipped for the carry state, and
				// isEatingStuff stays true.
				return;
			}
			if (state == "CROC_BALL_SPIT_WIND_UP")
			{
				this.data.velocity = Vector2f.zero;
			}
			else if (state == "CROC_BALL_SPIT" || state == "CROC_BALL_SPIT_DEFLECT")
			{
				this.data.velocity = Vector2f.zero;
				for (int i = 0; i < this.data.trackedHitEntityID.Count; i++)
				{
					if (this.data.trackedHitEntityID[i] != World.NO_ENTITY_ID)
					{
						Entity entity2 = World.instance.GetEntity(this.data.trackedHitEntityID[i]);
						if (entity2.IsBall())
						{
							BallEntity ballEntity2 = (BallEntity)entity2;
							if (ballEntity2.ballData.flyDirection.y > 0)
							{
								this.entity.PlayAnim("spitUp", "main");
							}
							else if (ballEntity2.ballData.flyDirection.y < 0)
							{
								this.entity.PlayAnim("spitDown", "main");
							}
							else
							{
								this.entity.PlayAnim("spitForward", "main");
							}
							// A deflect always ends on the upward spit animation, overriding the
							// one picked from the ball's direction.
							if (state == "CROC_BALL_SPIT_DEFLECT")
							{
								this.entity.PlayAnim("spitUp", "main");
							}
							break;
						}
					}
				}
			}
			else if (state == "CROC_BALL_SPIT_FOLLOW_THROUGH")
			{
				this.data.velocity = Vector2f.zero;
			}
		}
		base.SetAbilityState(state);
		// Any state other than the carry clears the eating flag.
		if (state != "CROC_BALL_MOVE")
		{
			this.data.isEatingStuff = false;
		}
	}

	public override void Update()
	{
		string abilityState = this.data.abilityState;
		if (abilityState == "CROC_BALL_EAT")
		{
			if (this.data.abilityStateTimer >= this.eatDuration)
			{
				// Nothing was caught, so the move ends after the bite instead of entering the
				// carry.
				if ((UnityEngine.Object)this.entity.GetTrackedBall() == (UnityEngine.Object)null)
				{
					this.entity.SetPlayerState(PlayerState.NORMAL, string.Empty, HitPauseState.NONE, HitstunState.NONE);
				}
				else
				{
					this.entity.SetAbilityState("CROC_BALL_MOVE");
				}
			}
		}
		else if (abilityState == "CROC_BALL_MOVE")
		{
			this.UpdateEatenBallMove();
		}
		else if (abilityState == "CROC_BALL_SPIT" || abilityState == "CROC_BALL_SPIT_DEFLECT")
		{
			if (this.data.abilityStateTimer >= this.spitDuration)
			{
				for (int i = 0; i < this.data.trackedHitEntityID.Count; i++)
				{
					if (this.data.trackedHitEntityID[i] != World.NO_ENTITY_ID)
					{
						Entity entity = World.instance.GetEntity(this.data.trackedHitEntityID[i]);
						if (entity.IsBall())
						{
							BallEntity ballEntity = (BallEntity)entity;
							Vector2f spitOffset = this.ballSpitOffset;
							// The spit offset is mirrored when facing left.
							if (this.data.heading == Side.LEFT)
							{
								spitOffset.x = spitOffset.x * -1;
							}
							ballEntity.SetPosition(this.entity.GetPosition() + spitOffset);
							// prePosition is set to the player so the ball's movement starts from
							// the mouth rather than its last position.
							ballEntity.entityData.prePosition = this.entity.GetPosition();
							ballEntity.ClampWithinStage();
							ballEntity.ClampWithinVolleyballSide(this.entity.GetTeam());
							if (abilityState == "CROC_BALL_SPIT_DEFLECT")
							{
								// A deflect defaults to straight up; right, left or down choose
								// 295, 245 or 90 degrees, checked in that order.
								ballEntity.ballData.flyDirection = Vector2f.up;
								if (this.entity.GetInput(InputAction.RIGHT))
								{
									ballEntity.ballData.flyDirection = Math.AngleToDirection(295);
								}
								else if (this.entity.GetInput(InputAction.LEFT))
								{
									ballEntity.ballData.flyDirection = Math.AngleToDirection(245);
								}
								else if (this.entity.GetInput(InputAction.DOWN))
								{
									ballEntity.ballData.flyDirection = Math.AngleToDirection(90);
								}
								ballEntity.SetBallState(BallState.BUNTED, HitstunState.NONE);
								this.entity.PlaySfx(Sfx.DEFLECT);
							}
							else
							{
								ballEntity.SetBallState(BallState.ACTIVE, HitstunState.NONE);
								EffectHandler.instance.CreateHitBallEffect(ballEntity.GetPosition());
								this.entity.PlaySfx(Sfx.HIT_MEDIUM);
							}
							ballEntity.ballData.fromSpecial = true;
						}
					}
				}
				this.entity.SetAbilityState("CROC_BALL_SPIT_FOLLOW_THROUGH");
			}
		}
		else
		{
			this.entity.UpdateAbilityState();
		}
	}

	public void UpdateEatenBallMove()
	{
		// Runs on the fixed world step, so the carry time does not depend on the render frame
		// rate.
		this.data.eatBallTimer += World.FDELTA_TIME;
		if (this.data.abilityState != "CROC_CLIMB_L" && this.data.abilityState != "CROC_CLIMB_R")
		{
			this.entity.TurnHeadingToInput();
		}
		for (int i = 0; i < this.data.trackedHitEntityID.Count; i++)
		{
			if (this.data.trackedHitEntityID[i] != World.NO_ENTITY_ID)
			{
				HitableEntity hitableEntity = (HitableEntity)World.instance.GetEntity(this.data.trackedHitEntityID[i]);
				if (hitableEntity.IsBall())
				{
					BallEntity ballEntity = (BallEntity)hitableEntity;
					Vector2f spitOffset = this.ballSpitOffset;
					if (this.data.heading == Side.LEFT)
					{
						spitOffset.x = -spitOffset.x;
					}
					ballEntity.SetPosition(this.entity.GetPosition() + spitOffset);
					ballEntity.ClampWithinVolleyballSide(this.entity.GetTeam());
				}
				// Hit direction is refreshed every frame so turning while carrying changes where
				// the ball will fly.
				hitableEntity.hitableData.flyDirection = this.entity.GetHitDirection(hitableEntity.hitableData.hitstunState);
				if (this.entity.GetFlipHitAngle(hitableEntity.hitableData.hitstunState))
				{
					hitableEntity.hitableData.flyDirection.x = -hitableEntity.hitableData.flyDirection.x;
				}
			}
		}
		// Timeout takes priority over a bunt press on the same frame. Only a bunt press gives the
		// deflect.
		if (this.data.eatBallTimer >= this.data.eatBallMoveDuration)
		{
			this.entity.PlayVoice(Voice.SWING_NORMAL);
			this.entity.SetAbilityState("CROC_BALL_SPIT_WIND_UP");
		}
		else if (this.entity.GetInputNew(InputAction.BUNT))
		{
			this.entity.PlayVoice(Voice.SWING_NORMAL);
			this.entity.SetAbilityState("CROC_BALL_SPIT_DEFLECT");
		}
		else
		{
			// In STRIKERS mode a carrier within 3.5 units of the far stage edge spits at once. The
			// left team checks the max edge, the right team the min edge.
			if (GameSettings.current.gameMode == GameMode.STRIKERS)
			{
				if (this.data.team == Team.RED)
				{
					Vector2f carrierPos = this.entity.GetPosition();
					if (carrierPos.x > World.instance.stageMax.x - 3.5f)
					{
						this.entity.SetAbilityState("CROC_BALL_SPIT");
					}
				}
				else if (this.entity.GetPosition().x < World.instance.stageMin.x + 3.5f)
				{
					this.entity.SetAbilityState("CROC_BALL_SPIT");
				}
			}
		}
	}

	public floatf spitWindUpDuration;

	public floatf spitDuration;

	public floatf spitOutDuration;

	public floatf eatDuration;

	private Vector2f ballSpitOffset;
}
