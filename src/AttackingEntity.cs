/*
 * Extends an ability entity with named hitboxes and hurtboxes, parry shutdown, aim selection and a
 * check for being struck by other players' fully charged attacks. Init binds the AttackingData
 * before base initialisation, the Create methods register boxes under string keys, and the Check
 * methods report the key of the first matching box or PlayerBox.NONE. Hit tracking is forwarded to
 * AttackingData so an attacker can skip entities it already hit, which OtherPlayerHitCheck relies
 * on.
 */
using System.Collections.Generic;
using UnityEngine;

public class AttackingEntity : AbilityEntity
{
	public AttackingData attackingData;
	public Box parryBox;
	public Box counterParryBox;

	public Dictionary<string, PlayerHitbox> hitboxes = new Dictionary<string, PlayerHitbox>();
	public Dictionary<string, PlayerBox> hurtboxes = new Dictionary<string, PlayerBox>();

	protected int hitAngleUp;
	protected int hitAngleUpForward;
	protected int hitAngleDown;
	protected int hitAngleNeutralDownAir;
	public int hitAngleSmash;
	protected int hitAngleDownAirForward;
	protected int hitAngleDownAirBackward;

	[System.NonSerialized]
	protected floatf deflectSpeedDamage;
	[System.NonSerialized]
	protected floatf deflectVelocity;

	public override void Init(object data)
	{
		// attackingData is assigned before base.Init so it is already set while the base class
		// initialises.
		attackingData = data as AttackingData;
		base.Init(attackingData);
		deflectSpeedDamage = 3.0m * World.FPIXEL60_SIZE;
	}

	//returns name of hitbox as key
	public virtual string CheckHitboxes(Box against, bool evenIfAgainstIsNotActive = false, bool evenIfSelfIsNotActive = false)
	{
		// An inactive target gives PlayerBox.NONE unless evenIfAgainstIsNotActive is set;
		// otherwise the first hitbox in dictionary enumeration order whose Intersects call
		// succeeds wins.
		if (!against.active && !evenIfAgainstIsNotActive)
			return PlayerBox.NONE;
		foreach (KeyValuePair<string, PlayerHitbox> pair in hitboxes)
		{
			PlayerBox hitbox = pair.Value;
			if (hitbox.Intersects(against, evenIfAgainstIsNotActive: evenIfAgainstIsNotActive, evenIfSelfIsNotActive: evenIfSelfIsNotActive))
				return pair.Key;
		}
		return PlayerBox.NONE;
	}

	public virtual string CheckHitboxesEvenWithoutIntersection(Box against, bool evenIfAgainstIsNotActive = false, bool evenIfSelfIsNotActive = false)
	{
		// No geometry is tested here: the key of the first active hitbox is returned wherever it
		// lies.
		if (!against.active && !evenIfAgainstIsNotActive)
			return PlayerBox.NONE;
		foreach (KeyValuePair<string, PlayerHitbox> pair in hitboxes)
		{
			PlayerBox hitbox = pair.Value;
			if (hitbox.active)
				return pair.Key;
		}
		return PlayerBox.NONE;
	}

	//returns name of hurtbox as key
	public string CheckHurtboxes(Box against, bool evenIfAgainstIsNotActive = false, bool evenIfSelfIsNotActive = false)
	{
		if (!against.active && !evenIfAgainstIsNotActive)
			return PlayerBox.NONE;
		foreach (KeyValuePair<string, PlayerBox> pair in hurtboxes)
		{
			PlayerBox hurtbox = pair.Value;
			if (hurtbox.Intersects(against, evenIfAgainstIsNotActive: evenIfAgainstIsNotActive, evenIfSelfIsNotActive: evenIfSelfIsNotActive))
				return pair.Key;
		}
		return PlayerBox.NONE;
	}

	public override PlayerHitbox CreateHitbox(string name, Vector2f size, Vector2f localPos, string abilityHitState, bool doubleSpeed = false, floatf stunDuration = default(floatf), string fullChargeHitAbilityState = "")
	{
		// New hitboxes start inactive at the entity's current position with localPos as offset; a
		// name already in hitboxes makes Dictionary.Add throw before AddBox runs.
		PlayerHitbox newBox = new PlayerHitbox(GetPosition(), localPos, size, BoxType.HITBOX, false)
		{
			abilityHitState = abilityHitState,
			stunDuration = stunDuration,
			doubleSpeed = doubleSpeed
		};
		if (fullChargeHitAbilityState != AbilityState.NO_ABILITYSTATE)
		{
			newBox.canCharge = true;
			newBox.fullChargeHitAbilityState = fullChargeHitAbilityState;
		}
		hitboxes.Add(name, newBox);
		AddBox(newBox);
		return newBox;
	}

	public PlayerBox CreateHurtbox(string name, Vector2f size, Vector2f localPos)
	{
		PlayerBox newBox = new PlayerBox(GetPosition(), localPos, size, BoxType.HURTBOX, false);
		hurtboxes.Add(name, newBox);
		AddBox(newBox);
		return newBox;
	}

	public override void TurnOffParry(BallEntity ballForEndEffect = null)
	{
		attackingData.parryActiveTimer = 0;
		if (ballForEndEffect != null)
			effectHandler.CreateParryEndEffect(ballForEndEffect.GetPosition());
		PlayAnim("off", "parryVisual");
	}

	public Vector2f MostDirectAimDirectionTo(Vector2f target)
	{
		if (attackingData.abilityState == "SMASH_FRONT_HIT" || attackingData.abilityState == "SMASH_OVERHEAD_HIT")
			return Math.AngleToDirection(hitAngleSmash);
		floatf angle = 0;
		// A target whose y exceeds ours by more than 1.0 picks the down angle for ground or air,
		// one more than 1.0 smaller picks hitAngleUp, and within that band the angle stays 0:
		// pos.y 10 and target.y 11.5 on the ground give hitAngleDown.
		if (target.y > GetPosition().y + 1.0m)
		{
			if (entityData.onGround)
				angle = hitAngleDown;
			else
				angle = hitAngleNeutralDownAir;
		}
		else if (target.y < GetPosition().y - 1.0m)
		{
			angle = hitAngleUp;
		}
		return Math.AngleToDirection(angle);
	}

	public Vector2f ProbableAimDirection()
	{
		Vector2f target;
		if (GameSettings.current.gameMode == GameMode.STRIKERS)
		{
			// In Strikers the target is the other team's goal center; a team other than RED or
			// BLUE keeps its own goal and logs a warning.
			Team team = (attackingData.team == Team.RED) ? Team.BLUE : (attackingData.team == Team.BLUE) ? Team.RED : attackingData.team;
			if (attackingData.team != Team.RED && attackingData.team != Team.BLUE)
				Debug.LogWarning("Unexpected Strikers team: " + team);
			target = world.GetGoalCenter(team);
		}
		else
		{
			floatf closestDistance = floatf.MaxValue;
			PlayerEntity closestHostile = null;
			Vector2f pos = GetPosition();
			Player.ForAllInMatch((PlayerEntity otherPlayer) =>
			{
				if (otherPlayer != this && otherPlayer.IsActivelyInMatch() && otherPlayer.playerData.team != attackingData.team)
				{
					Vector2f otherPos = otherPlayer.GetPosition();
					floatf distance = (otherPos - pos).sqrMagnitude;
					// A hostile to the right while heading is Side.LEFT, or to the left while
					// heading is 0, gets 10000 added to its squared distance: one 50 units away
					// otherwise scores 2500, one 20 units away on the penalised side scores 10400,
					// so the first is chosen.
					if (attackingData.heading == Side.LEFT && pos.x - otherPos.x < 0 || attackingData.heading == 0 && pos.x - otherPos.x > 0)
						distance += 10000;
					if (distance < closestDistance)
					{
						closestHostile = otherPlayer;
						closestDistance = distance;
					}
				}
			});
			if (closestHostile == null)
				return Math.AngleToDirection(0);
			target = closestHostile.GetPosition();
		}
		return MostDirectAimDirectionTo(target);
	}

	public bool IsInHitpause()
	{
		return (IsInHitpause(abilityData.hitPauseState));
	}

	public bool IsInHitpause(HitPauseState state)
	{
		// Hitpause counts only after something was hit and while the state is not NONE.
		return (attackingData.hitSomething && state != HitPauseState.NONE);
	}

	public void AddTrackedHitEntityID(int ID)
	{
		attackingData.AddTrackedHitEntityID(ID);
	}

	public override void ClearTrackedHitEntityID()
	{
		attackingData.ClearTrackedHitEntityID();
	}

	public bool EntityTracked(int ID)
	{
		return attackingData.EntityTracked(ID);
	}

	public override void SetChildBoundsPosition(Vector2f pos)
	{
		for (int i = 0; i < boxList.Count; i++)
		{
			// Parentless boxes stay where they are; every other box follows pos and is placed by
			// heading.
			if (!boxList[i].parentless)
				boxList[i].SetPosition(pos, attackingData.heading);
		}
	}

	public override AbilityState AddSingleAbilityState(AbilityState abilityState)
	{
		abilityStates.Add(abilityState.name, abilityState);
		return abilityState;
	}

	public override bool OtherPlayerHitCheck()
	{
		// Scans four player slots for another in-match player whose charge has reached
		// chargeMaxDuration and who has not yet tracked this entity; only the first qualifying hit
		// is handled before returning true.
		if (abilityData.canBeHitByPlayer)
		{
			for (int otherIndex = 0; otherIndex < 4; otherIndex++)
			{
				Player player = Player.Get(otherIndex);
				if (!player.inMatch)
					continue;
				PlayerEntity pushEnt = player.playerEntity;
				if (pushEnt.playerIndex != playerIndex)
				{
					if (pushEnt.playerData.chargePower >= pushEnt.chargeMaxDuration && pushEnt.IsActivelyInMatch())
					{
						if (!pushEnt.EntityTracked(entityID))
						{
							string hitbox = PlayerBox.NONE;
							// Requires a hurtbox created under CROUCH_HURTBOX; the dictionary
							// indexer throws if it is absent.
							hitbox = pushEnt.CheckHitboxes(hurtboxes["CROUCH_HURTBOX"]);
							if (pushEnt.character == Character.ROBOT && hitbox.Contains("KICKFLIP"))
								continue;
							// Bunting or grabbing hitboxes do not count here; the attacker's
							// HandleHitboxHit receives this entity.
							if (hitbox != PlayerBox.NONE && !pushEnt.hitboxes[hitbox].bunts && !pushEnt.hitboxes[hitbox].grabs)
							{
								(pushEnt).HandleHitboxHit(hitbox, this);
								return true;
							}
						}
					}
				}
			}
		}
		return false;
	}
}
