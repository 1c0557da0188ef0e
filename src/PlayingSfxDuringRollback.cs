/*
 * Pairs a player number with a sound effect, defaulting to none.
 */
using UnityEngine;

public class PlayingSfxDuringRollback
{
	public int playerNr;
	public Sfx sfx;
	
	public PlayingSfxDuringRollback()
	{
		playerNr = 0;
		sfx = Sfx.NONE;
	}
}
