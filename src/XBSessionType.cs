/// <summary>
/// Session kinds, with LOBBY at zero and GAME at one.
/// </summary>
public enum XBSessionType
{
	LOBBY,
	GAME
}
