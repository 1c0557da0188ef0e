using UnityEngine;

/// <summary>
/// The boss's special, started out of a hit pause: the struck targets are held still during a
/// short aim, then struck again in BOSS_SNIPE, where BossPlayer.GetHitDirection sends them at the
/// nearest opponent (up or down nudges the aim for as long as the snipe stun lasts). A struck ball
/// leaves its stun as a snipe ball.
/// </summary>
public class SnipeAbility : SpecialAbility
{
	private floatf aimDuration;
	private floatf snipeHitstunDuration;

	public SnipeAbility(AbilityEntity abilityEntity)
	{
		Init("snipe", abilityEntity, InputAction.SWING, AbilityGroundType.BOTH, int.MaxValue, false, PlayerState.ACTION);
		SetSettingsForSpecialMove("snipe");

		aimDuration = framesDuration60fps(12);
		snipeHitstunDuration = framesDuration60fps(18);

		AbilityState abilityState = AddState(new AbilityState("BOSS_SNIPE_AIM", "swingHit", aimDuration, string.Empty, AbilityGroundType.NONE));
		abilityState.blinkColorOutline = true;
		// Normally left at once for the hit pause of the strike; the two frames only count when
		// nothing was tracked to strike.
		abilityState = AddState(new AbilityState("BOSS_SNIPE", string.Empty, framesDuration60fps(2), string.Empty, AbilityGroundType.NONE));
		abilityState.blinkColorOutline = true;
		abilityState.noAim = true;
		AddState(new AbilityState("BOSS_SNIPE_FOLLOW_THROUGH", "swingOut", framesDuration60fps(12), string.Empty, AbilityGroundType.NONE)).noAim = true;
	}

	public override bool CheckActivation(bool newPress = true)
	{
		// As the other specials out of a hit: only while less than 1.75 s of the pause remains.
		return entity.RemainingHitstunTime() < (floatf)1.75m && base.CheckActivation(newPress);
	}

	public override void Start()
	{
		// Counts as having hit from the start, so hit-dependent logic (parrying) treats the
		// special as connected.
		data.hitSomething = true;
		base.Start();
	}

	public override void Update()
	{
		if (data.abilityState == "BOSS_SNIPE_AIM")
		{
			data.velocity = Vector2f.zero;
			if (data.abilityStateTimer >= aimDuration)
			{
				// The state is set first: GetHitDirection aims only in BOSS_SNIPE.
				SetAbilityState("BOSS_SNIPE");
				for (int i = 0; i < data.trackedHitEntityID.Count; i++)
				{
					if (data.trackedHitEntityID[i] == World.NO_ENTITY_ID)
					{
						continue;
					}
					HitableEntity hitableEntity = World.instance.GetEntity(data.trackedHitEntityID[i]) as HitableEntity;
					if (hitableEntity != null)
					{
						entity.Hit(hitableEntity, true, snipeHitstunDuration, HitstunState.SNIPE_STUN);
					}
				}
			}
			return;
		}
		entity.UpdateAbilityState();
	}

	public override void SetAbilityState(string state)
	{
		if (state == "BOSS_SNIPE_AIM")
		{
			entity.SpecialActivated(null, true, true, true);
			data.bufferedSpecial = false;
			for (int i = 0; i < data.trackedHitEntityID.Count; i++)
			{
				if (data.trackedHitEntityID[i] == World.NO_ENTITY_ID)
				{
					continue;
				}
				HitableEntity hitableEntity = World.instance.GetEntity(data.trackedHitEntityID[i]) as HitableEntity;
				if (hitableEntity == null)
				{
					continue;
				}
				// A long stun holds the targets until the strike sets the real one.
				hitableEntity.StartHitstun((floatf)60, HitstunState.SWING_STUN);
				if (hitableEntity.IsBall())
				{
					ScreenGameHud.StartHitStun(hitableEntity, true);
					((BallEntity)hitableEntity).ballData.fromSpecial = true;
				}
			}
		}
		else if (state == "BOSS_SNIPE")
		{
			entity.PlaySfx(Sfx.SWING);
		}
		base.SetAbilityState(state);
	}
}
