/*
 * Names four AI parry behaviors, from DONT at 0 to AT_START_AND_END at 3.
 */
using UnityEngine;


public enum AIParryBehavior : int
{
	DONT					= 0,
	FULL					= 1,
	AT_END					= 2,
	AT_START_AND_END		= 3
}
