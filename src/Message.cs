using System;

/// <summary>
/// A message to the current state: what happened (msg), from which player, an index (a button,
/// a setting, a value), and an object with its size for the messages that carry data.
/// </summary>
[Serializable]
public struct Message
{
	public Msg msg;
	public int playerNr;
	public int index;
	public object ob;
	public int obSize;

	public Message(Msg msg, int playerNr = -1, int index = -1, object ob = null, int obSize = -1)
	{
		this.msg = msg;
		this.playerNr = playerNr;
		this.index = index;
		this.ob = ob;
		this.obSize = obSize;
	}

	public override string ToString()
	{
		return msg + " (player " + playerNr + ", index " + index + (ob != null ? ", " + ob : "") + ")";
	}
}
