/*
 * Holds per-entity attack, parry and hit-tracking state on top of MovableData, and copies it
 * between snapshots in both directions. Load overwrites every field from another AttackingData and
 * then defers to the base class, while Pack writes a short or an extensive form into a
 * SendableState before the base class writes its own. The tracked hit list records entity IDs
 * already struck and treats World.NO_ENTITY_ID entries as free slots that later additions reuse.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class AttackingData : MovableData
{
	public HitPauseState hitPauseState;
	public int energy;
	[System.NonSerialized]
	public floatf chargePower;
	public bool counteredParry;
	public bool counterParryActive;
	public int counteredAmount;
	public bool bufferedParry;
	public bool hitSomething;
	[System.NonSerialized]
	public floatf parryKnockbackDuration;
	public Vector2f parryPos;
	public bool parrySuccess;
	public floatf parryActiveTimer;
	public bool inParryExtendedHitpause;
	public floatf grabGuardTimer;
	public List<int> trackedHitEntityID;

	/// <summary>
	/// Starts every counter, flag and timer at zero or false, with no hitpause and an empty tracked
	/// list with room reserved for six IDs.
	/// </summary>
	public AttackingData(int maxVisuals) : base(maxVisuals)
	{
		energy = counteredAmount = 0;
		chargePower = 0;
		hitSomething = bufferedParry = counterParryActive = counteredParry = parrySuccess = inParryExtendedHitpause = false;
		parryKnockbackDuration = parryActiveTimer = grabGuardTimer = 0;
		hitPauseState = HitPauseState.NONE;
		parryPos = Vector2f.zero;
		trackedHitEntityID = new List<int>(6);
	}

	public override void Load(EntityData load)
	{
		// The source must be an AttackingData; with any other type ld is null and the next line
		// throws.
		var ld = load as AttackingData;
		hitPauseState = ld.hitPauseState;
		energy = ld.energy;
		chargePower = ld.chargePower;
		parrySuccess = ld.parrySuccess;
		counterParryActive = ld.counterParryActive;
		counteredAmount = ld.counteredAmount;
		counteredParry = ld.counteredParry;
		hitSomething = ld.hitSomething;
		bufferedParry = ld.bufferedParry;
		parryKnockbackDuration = ld.parryKnockbackDuration;
		parryPos = ld.parryPos;
		parryActiveTimer = ld.parryActiveTimer;
		inParryExtendedHitpause = ld.inParryExtendedHitpause;
		grabGuardTimer = ld.grabGuardTimer;
		// The list is cleared and refilled rather than reassigned, so this instance keeps its own
		// list, and NO_ENTITY_ID entries are dropped: a source of [4, NO_ENTITY_ID, 7] becomes [4,
		// 7].
		trackedHitEntityID.Clear();
		for (int i = 0; i < ld.trackedHitEntityID.Count; i++)
		{
			if (ld.trackedHitEntityID[i] != World.NO_ENTITY_ID)
				AddTrackedHitEntityID(ld.trackedHitEntityID[i]);
		}
		base.Load(load);
	}

	public override void Pack(SendableState p, bool extensive)
	{
		p.AddInt((int)hitPauseState, "Attacking.hitPauseState");
		p.AddFloatf(chargePower, "Attacking.chargePower");
		p.AddBool(parrySuccess, "Attacking.parrySuccess");
		// Without extensive, only hitPauseState, chargePower and parrySuccess are written;
		// everything else, including the tracked list as a count followed by each ID and a
		// separator, is written only here.
		if (extensive)
		{
			p.AddInt(energy, "Attacking.energy");
			p.AddBool(counteredParry, "Attacking.grabGuardUp");
			p.AddBool(counterParryActive, "Ability.counterParryActive");
			p.AddInt(counteredAmount, "Attacking.counteredAmount");
			p.AddBool(hitSomething, "Attacking.hitSomething");
			p.AddBool(bufferedParry, "Attacking.bufferedParry");
			p.AddFloatf(parryKnockbackDuration, "Attacking.parryKnockbackDuration");
			p.AddVector2f(parryPos, "AttackingData.parryPos");
			p.AddFloatf(parryActiveTimer, "Attacking.parryActiveTimer");
			p.AddBool(inParryExtendedHitpause, "Attacking.inParryExtendedHitpause");
			p.AddFloatf(grabGuardTimer, "Attacking.grabGuardTimer");
			p.AddList(trackedHitEntityID.Count, "Attacking.trackedHitEntityID.Count");
			for (int i = 0; i < trackedHitEntityID.Count; i++)
			{
				p.AddInt(trackedHitEntityID[i], "Attacking.trackedHitEntityID[" + i + "]");
				p.AddListSeparator();
			}
		}
		base.Pack(p, extensive);
	}

	public void ClearTrackedHitEntityID()
	{
		trackedHitEntityID.Clear();
	}

	/// <summary>
	/// Fills the first NO_ENTITY_ID slot if there is one and appends otherwise; an ID already
	/// present is not checked for, so it can appear twice.
	/// </summary>
	public void AddTrackedHitEntityID(int ID)
	{
		int index = trackedHitEntityID.IndexOf(World.NO_ENTITY_ID);
		if (index < 0)
		{
			trackedHitEntityID.Add(ID);
		}
		else
			trackedHitEntityID[index] = ID;
	}

	public bool EntityTracked(int ID)
	{
		return trackedHitEntityID.Contains(ID);
	}
}
