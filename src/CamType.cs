/*
 * Camera type flags, each a separate bit, so values can be combined.
 */
using System;

[Flags]
public enum CamType
{
	NONE		= 0 << 0,
	GAMEPLAY	= 1 << 0,
	BG			= 1 << 1,
	MAIN		= 1 << 2,
	UI			= 1 << 3
}
