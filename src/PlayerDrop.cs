/// <summary>
/// Carries a single player number, set through its constructor.
/// </summary>
public struct PlayerDrop {
	public int playerNr;
	public PlayerDrop(int _playerNr) { playerNr = _playerNr; }
}
