/*
 * User option flags, each a separate bit so they can be combined; NONE is 0.
 */
using System;

[Flags]
public enum NeedUserOption
{
	NONE					= 0,
	FORCE_PICKER			= 1 << 0,
	CONTINUE_ON_CHANGE		= 1 << 1,
	IGNORE_IN_INTRO			= 1 << 2,
	STOP_ON_CANCEL			= 1 << 3,
	CAN_KEEP_NOACTIVEUSER	= 1 << 4
}
