using UnityEngine;


/// <summary>
/// Custom yield instruction that waits on GameStatesGame.curFrame rather than Unity's frame count,
/// so it follows game frames.
/// </summary>
public class WaitForFrames : CustomYieldInstruction
{
	int frameTarget;


	public WaitForFrames(int wait)
	{
		frameTarget = GameStatesGame.curFrame + wait;
	}

	public WaitForFrames(float secs)	// even if float is rounded down, frame target will be correct (hopefully) due to truncation
	{
		frameTarget = GameStatesGame.curFrame + (int)(secs * World.FPS);
	}

	public WaitForFrames(floatf secs)
	{
		frameTarget = GameStatesGame.curFrame + floatf.FloorToInt(secs * World.FPS);
	}

	public override bool keepWaiting
	{
        get
        {
            return GameStatesGame.curFrame < frameTarget;
        }
	}
}
