/*
 * Jump cancel types, with NONE at 0 as the default.
 */
using UnityEngine;


public enum JumpCancelType : int
{
	NONE		= 0,
	ON_HIT		= 1,
	AT_END		= 2
}
