/*
 * Names controller light states, with INACTIVE at 0 as the default.
 */
using UnityEngine;


public enum ControllerLight : int
{
	INACTIVE			= 0,
	ACTIVE				= 1,
	RED					= 2,
	BLUE				= 3,
	YELLOW				= 4,
	GREEN				= 5
}
