/*
 * Runs a chainable teleport special. START stuns every tracked hit entity, and GO hides those
 * entities. Once the go duration passes, Teleport moves the player along the held direction and
 * carries the tracked entities into the new state's first hitbox. While in a STAY state, the
 * player can teleport again, at most twice per use since specialAmount starts at 2. A held bunt
 * instead hits every tracked entity. trackedHitEntityID, specialVector, bufferAbility and
 * bufferedSpecial in the ability data carry state between the steps.
 */
using System.Collections.Generic;
using UnityEngine;

using System;
using System.Linq;

public class TeleportAbility : SpecialAbility {

	floatf teleportGoDuration;
	floatf teleportMinStayDuration;
	floatf hitstunFullDuration;
	floatf activationMargin;
	floatf teleportDistance;

	public TeleportAbility(AbilityEntity abilityEntity)
	{
        Init("teleport", abilityEntity, InputAction.SWING, AbilityGroundType.BOTH, int.MaxValue, false, PlayerState.ACTION);

		SetSettingsForSpecialMove("teleport");

		// The go phase lasts 8 frames, the minimum stay 14 frames, full hitstun 20 frames, and the
		// margin 5 frames. A chained teleport is only allowed while the stay timer is above 14
		// frames and below 20-5=15 frames.
		teleportGoDuration = framesDuration60fps(8);
		teleportMinStayDuration = framesDuration60fps(14);
		hitstunFullDuration = framesDuration60fps(20);
		teleportDistance = 3.3m;
		activationMargin = framesDuration60fps(5);

		AddState(new AbilityState("ELECTRO_TELEPORT_START", "", framesDuration60fps(9), "", AbilityGroundType.NONE));
		AddState(new AbilityState("ELECTRO_TELEPORT_GO", "off", teleportGoDuration, "", AbilityGroundType.NONE));
		// Stay states have no duration of their own. Each names the swing state it leads into and
		// the hitbox that tracked entities are placed in.
		AddSingleState(new AbilityState(PlayerState.ACTION, "ELECTRO_TELEPORT_STAY_SMASH_TOP", 			"SMASH_FRONT_SWING", 		"smashOverheadHit", 	AbilityState.NO_DURATION, new List<string>(){"SMASH_TOP_HITBOX"}, AbilityGroundType.NONE));
		AddSingleState(new AbilityState(PlayerState.ACTION, "ELECTRO_TELEPORT_STAY_SMASH", 				"SMASH_FOLLOW_THROUGH", 	"smashFrontHit", 		AbilityState.NO_DURATION, new List<string>(){"SMASH_HITBOX"}, AbilityGroundType.NONE));
		AddSingleState(new AbilityState(PlayerState.ACTION, "ELECTRO_TELEPORT_STAY_DOWN", 					"DOWN_AIR_FOLLOW_THROUGH", 	"downSwingHit", 		AbilityState.NO_DURATION, new List<string>(){"DOWN_AIR_HITBOX"}, AbilityGroundType.NONE));
		AddSingleState(new AbilityState(PlayerState.ACTION, "ELECTRO_TELEPORT_STAY_NEUTRAL", 				"SWING_WOOSH2", 			"swingHit", 			AbilityState.NO_DURATION, new List<string>(){"NEUTRAL_HITBOX"}, AbilityGroundType.NONE));
	}

	public override bool CheckActivation(bool newPress = true)
	{
		// The teleport cannot activate while the down air swing is the current ability.
		return base.CheckActivation(newPress) &&
				!(entity.GetCurrentAbility() == entity.downAirSwingAbility);
	}

	public override void Start()
	{
		// for parrying
		data.hitSomething = true;

		base.Start();
	}

	public override void SetAbilityState(string state)
	{
		if(state == "ELECTRO_TELEPORT_START")
		{
			entity.SpecialActivated();
			data.bufferedSpecial = false;
			// This sets two teleports for the whole chain; Teleport decrements it after each move.
			data.specialAmount = 2;

			// give a nice effect
			EffectHandler.instance.CreateTeleportStartEffect(entity.GetPosition());
			
			// Slots holding NO_ENTITY_ID are skipped. Each real entity gets 60 frames of teleport
			// stun, and a ball also starts the HUD hitstun and is marked as coming from a special.
			for(int i = 0; i < entity.abilityData.trackedHitEntityID.Count; i++)
			{
				if(data.trackedHitEntityID[i] == World.NO_ENTITY_ID)
					continue;

				HitableEntity hitable = (HitableEntity) World.instance.GetEntity(data.trackedHitEntityID[i]);

				hitable.StartHitstun(60, HitstunState.TELEPORT_STUN);

				if(hitable.IsBall())
                {
					ScreenGameHud.StartHitStun(hitable);
					(hitable as BallEntity).ballData.fromSpecial = true;
                }
			}
		}
		else if (state == "ELECTRO_TELEPORT_GO")
		{
			entity.PlaySfx(Sfx.TELEPORT);
			// give a nice effect
			EffectHandler.instance.CreateTeleportLeaveEffect(entity.GetPosition());
			// The buffer is cleared so that only a down press during this GO phase can pick the
			// down stay state.
			data.bufferAbility = "";
			
			for(int i = 0; i < entity.abilityData.trackedHitEntityID.Count; i++)
			{
				if(data.trackedHitEntityID[i] == World.NO_ENTITY_ID)
					continue;

				HitableEntity hitable = (HitableEntity) World.instance.GetEntity(data.trackedHitEntityID[i]);

				// Tracked entities vanish along with the player, and their hitstun is set to 60.
				hitable.PlayAnim("off");
				hitable.SetHitstunTimer(60);

				if(hitable.IsBall())
					ScreenGameHud.StartHitStun(hitable);
			}
		}
		else if(state.Contains("ELECTRO_TELEPORT_STAY"))
		{
			// Teleport decrements specialAmount only after entering the stay state. So this reads
			// 2 on the first arrival and 1 on a chained one, and the voice plays only when
			// chaining.
			if (data.specialAmount < 2)
				entity.PlayVoice(Voice.JUMP);

			EffectHandler.instance.CreateTeleportArriveEffect(entity.GetPosition(), data.specialVector);
			entity.PlayAnim("on");

			for(int i = 0; i < entity.abilityData.trackedHitEntityID.Count; i++)
			{
				if(data.trackedHitEntityID[i] == World.NO_ENTITY_ID)
					continue;

				HitableEntity hitable = (HitableEntity) World.instance.GetEntity(data.trackedHitEntityID[i]);

				hitable.PlayAnim("on");
			}
		}

		base.SetAbilityState(state);
	}

	public override void Update()
	{
		if(data.abilityState.Contains("ELECTRO_TELEPORT_START"))
		{
			// check if we want to go anywhere.
			SetTeleportDirection();
		}
		else if(data.abilityState.Contains("ELECTRO_TELEPORT_GO"))
		{
			// check if we want to make a bouncy bounce.
			if(entity.GetInputNew(InputAction.DOWN))
				data.bufferAbility = "downAirSwing";

			// Teleport runs from here, and the state it sets is a STAY state, so the
			// UpdateAbilityState call at the end then runs on that new state.
			if(data.abilityStateTimer > teleportGoDuration)
				Teleport();
		}
		else if(data.abilityState.Contains("ELECTRO_TELEPORT_STAY"))
		{
			// check if we want to move again
			SetTeleportDirection();

			// can buffer new teleports
			if(entity.GetInputNew(input) || entity.GetInputNew(InputAction.GRAB))
				data.bufferedSpecial = true;

			// A bunt leaves the teleport states entirely. Because BUNT_HIT_SLOW does not contain
			// ELECTRO_TELEPORT, the UpdateAbilityState at the end is skipped for that frame.
			if(entity.GetInput(InputAction.BUNT) && data.abilityStateTimer > teleportMinStayDuration && data.abilityState != "ELECTRO_TELEPORT_STAY_DOWN")
            {
				SetAbilityState("BUNT_HIT_SLOW");

				for(int i = 0; i < data.trackedHitEntityID.Count; i++)
				{
					if(data.trackedHitEntityID[i] == World.NO_ENTITY_ID)
						continue;

					HitableEntity hitable = (HitableEntity) World.instance.GetEntity(data.trackedHitEntityID[i]);

					if(hitable != null)
						entity.Hit(hitable, true, framesDuration60fps(10), HitstunState.BUNT_STUN, true);
				}

				entity.abilityData.preHitstunVelocity = Vector2f.zero;
			}
			// or start new teleport if it hasn't been too long.
			else if(data.bufferedSpecial && data.specialAmount > 0 && data.abilityStateTimer > teleportMinStayDuration && data.abilityStateTimer < hitstunFullDuration-activationMargin)
				SetAbilityState("ELECTRO_TELEPORT_GO");
			
			// or keep timer going for successfully hitting guy.
			else
				entity.UpdateHitPause();

		}

		// UpdateAbilityState runs only while the state is still one of the teleport states.
		if(data.abilityState.Contains("ELECTRO_TELEPORT"))
			entity.UpdateAbilityState();
	}

	/// <summary>
	/// Later checks overwrite earlier ones, so the priority is left, then right, then down, then
	/// up. Holding up and right gives (1,0), and holding nothing gives zero.
	/// </summary>
	public void SetTeleportDirection()
	{
		entity.abilityData.specialVector = Vector2f.zero;

		if(entity.GetInput(InputAction.UP))
			entity.abilityData.specialVector = new Vector2f(0, 1);

		if(entity.GetInput(InputAction.DOWN))
			entity.abilityData.specialVector = new Vector2f(0, -1);

		if(entity.GetInput(InputAction.RIGHT))
			entity.abilityData.specialVector = new Vector2f(1, 0);

		if(entity.GetInput(InputAction.LEFT))
			entity.abilityData.specialVector = new Vector2f(-1, 0);
	}

	public void Teleport()
	{
		Vector2f oldPosition = entity.GetPosition();

		floatf tempTeleportDistance = teleportDistance;

		// With no direction held, the teleport goes the way the player faces.
		if(data.specialVector == Vector2f.zero)
			data.specialVector = (data.heading == Side.RIGHT) ? Vector2f.right : Vector2f.left;

		// distinguish different distanced teleports
		if(data.specialVector.y != 0)
		{
			// Vertical teleports cover 3.3*0.75=2.475 units instead of 3.3.
			tempTeleportDistance *= 0.75m; // still feels too high.
		}

		Vector2f newPosition = oldPosition + data.specialVector*tempTeleportDistance;

		// Heading changes only for a horizontal move; a vertical teleport keeps the current
		// facing.
		if (data.specialVector.x > 0)
		{
			data.heading = Side.RIGHT;
		}
		else if (data.specialVector.x < 0)
		{
			data.heading = Side.LEFT;
		}
        entity.SetPosition(newPosition);
		entity.ClampWithinStage();
        entity.ClampWithinVolleyballSide(entity.GetTeam());

		// A buffered down press gives the down stay, teleporting up gives the overhead smash, and
		// left, right or down give the neutral stay. Every direction SetTeleportDirection can
		// produce is covered, so a stay state is always set before the hitbox lookup below.
		if (data.bufferAbility != "")
			SetAbilityState("ELECTRO_TELEPORT_STAY_DOWN");
		else if (data.specialVector.x > 0)
			SetAbilityState("ELECTRO_TELEPORT_STAY_NEUTRAL");
		else if (data.specialVector.x < 0)
			SetAbilityState("ELECTRO_TELEPORT_STAY_NEUTRAL");
		else if (data.specialVector.y > 0)
			SetAbilityState("ELECTRO_TELEPORT_STAY_SMASH_TOP");
		else if (data.specialVector.y < 0)
			SetAbilityState("ELECTRO_TELEPORT_STAY_NEUTRAL");

		// This reads the first hitbox of the stay state just set.
		Boundsf bounds = entity.hitboxes[entity.GetCurrentAbilityState().hitboxes[0]].bounds;
		// By default, entities land a quarter of the hitbox width ahead of the player's facing.
		Vector2f teleportedOffset = ((data.heading == Side.RIGHT) ? Vector2f.right : Vector2f.left)*(bounds.extents.x/2m);

		if(data.abilityState.Contains("TOP"))
			teleportedOffset = teleportedOffset + Vector2f.up*bounds.extents.y;
		else if(data.abilityState.Contains("SMASH"))
		{
			teleportedOffset.x = (data.heading == Side.RIGHT ? bounds.extents.x : -bounds.extents.x);
			teleportedOffset.y = -bounds.extents.y*0.75m;
		}
		else if(data.abilityState.Contains("DOWN"))
			teleportedOffset = Vector2f.down*(bounds.extents.y/2m);

		// max(14, 20) frames gives 20 frames of hitstun for carried entities.
		floatf chainHitstunTimer = floatf.Max(teleportMinStayDuration, hitstunFullDuration);

		bool isVolleyball = (GameSettings.current.gameMode == GameMode.VOLLEYBALL);
		BallEntity ball = null;

		for(int i = 0; i < entity.abilityData.trackedHitEntityID.Count; i++)
		{
			if(data.trackedHitEntityID[i] == World.NO_ENTITY_ID)
				continue;

			HitableEntity hitable = (HitableEntity) World.instance.GetEntity(data.trackedHitEntityID[i]);

			// Entities are clamped to the stage and to the player's volleyball side after being
			// placed, so their final position can differ from the hitbox point.
			hitable.SetPosition(bounds.center + teleportedOffset);
			hitable.entityData.prePosition = entity.GetPosition();
			hitable.ClampWithinStage();
			hitable.ClampWithinVolleyballSide(entity.GetTeam());
			hitable.SetHitstunTimer(chainHitstunTimer);

			if(hitable.IsBall())
			{
				ball = (BallEntity) hitable;

				// parryPos records the ball's position after clamping.
				data.parryPos = ball.GetPosition();
			}
		}

		// update hitpause, for parry
		if(ball != null)
			ScreenGameHud.StartHitStun(ball);

		// Hitpause is one FDELTA_TIME shorter than the hitstun given to carried entities.
		entity.ChangeHitpauseTime(chainHitstunTimer-World.FDELTA_TIME);

		entity.playerData.grabGuardTimer = 0;
		data.specialAmount--;

		data.velocity = Vector2f.zero;
	}
}
