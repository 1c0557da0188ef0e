/*
 * Records which effect plays, for which player and from which game frame; it counts as playing
 * until stopped or until its real-time duration runs out.
 */
using UnityEngine;

public class PlayingSfxInfo
{
	public Sfx sfx;
	public AudioSource audioSource;
	public int playerNr;
	int frameStart;
	float timeEnd;

	public PlayingSfxInfo()
	{
		sfx = Sfx.NONE;
	}

	public void SetPlayStop()
	{
		sfx = Sfx.NONE;
	}

	public void SetPlay(Sfx _sfx, float _dur, int _playerNr)
	{
		sfx = _sfx;
		frameStart = GameStatesGame.curFrame;
		timeEnd = Time.realtimeSinceStartup + _dur;
		playerNr = _playerNr;
	}

	public bool IsPlaying()
	{
		return sfx != Sfx.NONE && Time.realtimeSinceStartup < timeEnd;
	}

	public bool StartedAfter(int frame)
	{
		return frameStart > frame;
	}
}
