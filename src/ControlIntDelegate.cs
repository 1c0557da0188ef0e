/// <summary>A control changed by a player: the player's number and the step (-1 or 1).</summary>
public delegate void ControlIntDelegate(int playerNr, int delta);
