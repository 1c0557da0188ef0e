/*
 * Link direction flags, with UP, LEFT and RIGHT each a separate bit.
 */
using System;
using UnityEngine;

[Flags]
public enum LinkDir : int
{
	NONE		= 0 << 0,
	UP			= 1 << 0,
	LEFT		= 1 << 1,
	RIGHT		= 1 << 2,
	LEFT_RIGHT  = 5
}
