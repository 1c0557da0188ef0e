/*
 * Names the AI states, with explicit int values running from 0 to 20 without gaps.
 */
using UnityEngine;


public enum AIState : int
{
	STANDBY					= 0,
	SPACING					= 1,
	BALLSPACING				= 2,
	GET_ENERGY				= 3,
	HUG						= 4,
	GET_BALL				= 5,
	COUNTER_GRAB_BALL		= 6,
	HIT_HOSTILE_PARRY		= 7,
	RETURN					= 8,
	DEFEND_GOAL				= 9,
	VOLLEY					= 10,
	MOVEAROUND				= 11,
	IDLE					= 12,
	MOVEAWAYFROMPOS			= 13,

	CROUCHED				= 14,
	CONTROL_SOUNDBALL		= 15,
	CONTROL_PONGBALL		= 16,
	CONTROL_EATENBALL		= 17,
	MIRROR					= 18,
	WAIT_TO_SERVE			= 19,
	PANIC					= 20,

	/// <summary>
	/// MAX_STATES is 21, one past the last state, so it equals the number of states.
	/// </summary>
	MAX_STATES				= 21
}
