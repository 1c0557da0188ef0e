using System.Collections.Generic;

/// <summary>
/// The ids of the input actions, as the Input Manager's bindings name them. The game actions (the
/// first nGameActions ids) are what a player sends each frame; each has an index in FrameInput's
/// bits. The rest are menu actions, read from controllers directly.
/// </summary>
public static class InputAction
{
	public const int NONE = -1;

	// Game actions
	public const int UP = 0;
	public const int DOWN = 1;
	public const int LEFT = 2;
	public const int RIGHT = 3;
	public const int JUMP = 4;
	public const int SWING = 5;
	public const int BUNT = 6;
	public const int GRAB = 7;
	public const int TAUNT = 8;
	public const int EXPRESS_UP = 9;
	public const int EXPRESS_DOWN = 10;
	public const int EXPRESS_LEFT = 11;
	public const int EXPRESS_RIGHT = 12;

	public const int nGameActions = 13;

	// Menu actions
	public const int OK = 20;
	public const int BACK = 21;
	public const int ESC = 22;
	public const int MENU = 23;
	public const int PAUSE = 24;
	public const int SHLEFT = 25;
	public const int SHRIGHT = 26;
	public const int HOR_AXIS = 27;
	public const int VERT_AXIS = 28;

	private static readonly int[] configurables = { SWING, BUNT, JUMP, GRAB, TAUNT, PAUSE };

	/// <summary>The actions a player can bind in the options, in the order they are listed.</summary>
	public static int[] EConfigurables()
	{
		return configurables;
	}

	/// <summary>The game actions have the ids 0 to nGameActions-1, so an action's index is its id.</summary>
	public static int ActionToIndex(int action)
	{
		return action;
	}

	public static int IndexToAction(int index)
	{
		return index;
	}

	/// <summary>
	/// Whether holding the action matters (moving, a jump's height, charging); the others only
	/// count on the frame they are pressed.
	/// </summary>
	public static bool ActionHeldRelevant(int action)
	{
		return action >= UP && action <= GRAB;
	}
}
