/// <summary>
/// Peer statuses; after OFFLINE at 0 the rest count up implicitly to 3.
/// </summary>
public enum PeerStatus : int
{
	OFFLINE = 0,
	TRYING_TO_JOIN,
	JOINED,
	HOSTING,
}
