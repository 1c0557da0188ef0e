/*
 * Movement key layouts 1 to 4 lie between NONE at 0 and MAX.
 */
using UnityEngine;


public enum MovementKeys : int
{
	NONE		= 0,
	ARROWS		= 1,
	WASD		= 2,
	ZQSD		= 3,
	NUMPAD		= 4,
	MAX			= 5
}
