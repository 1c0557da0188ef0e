/*
 * Names five AI combat actions, numbered 0 to 4 without gaps.
 */
using UnityEngine;


public enum AICombatAction : int
{
	SWING		= 0,
	SMASH		= 1,
	DOWN_SWING		= 2,
	BUNT			= 3,
	GRAB			= 4
}
