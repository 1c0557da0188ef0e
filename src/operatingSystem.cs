/*
 * Operating systems, with Unknown at 0 as the default.
 */
using System;


public enum OperatingSystem : int
{
	Unknown		= 0,
	Win32		= 1,
	Win64		= 2,
	PS4			= 3,
	XBoxOne		= 4,
	Switch		= 5
}
