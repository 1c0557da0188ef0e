using UnityEngine;

public class PlayingVoiceInfo
{
	public int playerNr;
	public Voice voice;
	public int prio;
	/// <summary>
	/// Set while resimulating so the voice chosen during rollback can be compared with the one
	/// already playing.
	/// </summary>
	public Voice voiceInRollback; // if we already picked a new voice that we want to play in rollback
	
	int frameStart;
	float timeEnd;

	public PlayingVoiceInfo(int _playerNr)
	{
		playerNr = _playerNr;
		voice = Voice.NONE;
	}

	public void SetPlayStop()
	{
		voice = Voice.NONE;
	}

	public void SetPlay(Voice _voice, int _prio, float dur)
	{
		voice = _voice;
		prio = _prio;
		// The start frame lets rollback tell whether this voice began after the frame being
		// restored.
		frameStart = GameStatesGame.curFrame;
		// End time is wall clock, so rollback does not shorten or extend a voice already heard.
		timeEnd = Time.realtimeSinceStartup + dur;
	}

	public bool IsPlaying()
	{
		// Stopped voices and ones past their duration both count as not playing.
		return voice != Voice.NONE && Time.realtimeSinceStartup < timeEnd;
	}

	public bool StartedAfter(int frame)
	{
		return frameStart > frame;
	}
}
