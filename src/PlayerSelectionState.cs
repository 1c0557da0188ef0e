/*
 * Player selection states, with INACTIVE at 0 being the default.
 */
using UnityEngine;

public enum PlayerSelectionState
{
	INACTIVE		= 0,
	ACTIVE			= 1,
	HIDDEN			= 2
}
