/*
 * Names five hostile-parry behaviors; NOT_DECIDED is 0, so an uninitialized field holds it.
 */
using UnityEngine;


public enum AIhostileParryBehavior : int
{
	NOT_DECIDED			= 0,
	NOTHING_SPECIAL		= 1,
	COUNTER_WITH_GRAB	= 2,
	HIT_IT				= 3,
	SWING_EARLY			= 4
}
