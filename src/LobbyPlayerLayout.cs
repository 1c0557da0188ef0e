/// <summary>
/// Lobby player layouts, implicitly numbered 0 to 3.
/// </summary>
public enum LobbyPlayerLayout : int
{
	FOUR,
	TWO,
	TWO_RANKED,
	ONE_WITH_DESC_SPACE
}
