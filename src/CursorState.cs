/*
 * Four cursor states, with HIDDEN at 0 being the default.
 */
using UnityEngine;

public enum CursorState
{
	HIDDEN			= 0,
	FOCUS			= 1,
	POINTER_HW		= 2,
	POINTER_IM		= 3
}
