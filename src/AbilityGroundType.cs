/*
 * Names five ability ground types, from BOTH at 0 through NONE at 4.
 */
using UnityEngine;


public enum AbilityGroundType : int
{
	BOTH		= 0,
	GROUND		= 1,
	AIR			= 2,
	WALL		= 3,
	NONE		= 4
}
