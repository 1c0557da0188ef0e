/*
 * Stores one player's inputs by frame and answers reads past the end with a prediction built from
 * the last stored input. As real inputs arrive, AddInput checks them against that prediction.
 * Matches shrink the predicted range from its front, and the first mismatch is held in
 * firstIncorrectFrame until ClearPrediction. GetInput logs an error while a mismatch is pending,
 * so the caller must clear it first.
 */
using System.Collections.Generic;
using UnityEngine;

public class InputTimeline
{
	public InputTimeline(int _playerNr)
	{
		this.playerNr = _playerNr;
		this.timeline = new List<FrameInput>(50);
		this.ClearPrediction();
		this.cachedInput = 0;
		this.lastAddedFrame = 0;
		if (Player.Get(this.playerNr).isLocal)
		{
			// Local players start with Sync.inputDelay zero-input frames from frame 0, so their
			// next added frame must equal inputDelay.
			this.AddEmptyFramesForInputDelay(0);
		}
	}

	public void AddInput(int frame, int input)
	{
		FrameInput frameInput = new FrameInput(frame, input);
		if (!FrameObject.AddToList<FrameInput>(this.timeline, frameInput))
		{
			Debug.LogError(FrameObject.lastError + " (adding frame " + frameInput.frame + " for P" + this.playerNr + ")");
		}
		// Inputs are compared only while no mismatch is known; after a mismatch, later inputs are
		// stored but not checked.
		if (this.prediction != null && this.firstIncorrectFrame == -1)
		{
			if (frameInput.input == this.prediction.input)
			{
				// Matches must arrive in order. For a prediction over 5..8, a matching frame 5
				// moves predictionFirst to 6; once first equals last, a match drops the
				// prediction.
				if (frame == this.predictionFirst)
				{
					if (frame == this.predictionLast)
					{
						this.ClearPrediction();
					}
					else
					{
						this.predictionFirst++;
					}
				}
				else
				{
					Debug.LogWarning(string.Concat(new object[]
					{
						"[TL ",
						this.playerNr,
						" F ",
						GameStatesGame.curFrame,
						"]: Skipped predicted frame?  predictionFirst: ",
						this.predictionFirst,
						", cur added frame: ",
						frame
					}));
				}
			}
			else
			{
				// Only the first wrong frame is kept, because the check above skips comparisons
				// until ClearPrediction resets this to -1.
				this.firstIncorrectFrame = frame;
			}
		}
	}

	public FrameInput GetInput(int frame)
	{
		if (this.firstIncorrectFrame != -1)
		{
			Debug.LogError("Shouldn't do GetInput when frames are known to be incorrect");
		}
		FrameInput frameInput;
		int position = FrameObject.GetItem<FrameInput>(this.timeline, frame, out frameInput);
		if (position == 0)
		{
			if (frameInput == null)
			{
				frameInput = FrameInput.zero;
			}
		}
		else if (position > 0)
		{
			// One prediction object serves all frames past the end. It is created from the last
			// stored input, and its frame is moved to each requested frame, so predictionLast is
			// the most recently requested frame.
			if (this.prediction == null)
			{
				int predictedInput;
				if (this.timeline.Count > 0)
				{
					FrameInput lastInput = this.timeline[this.timeline.Count - 1];
					predictedInput = lastInput.CreatePrediction();
					// predictionFirst is the first frame not yet stored, which is where AddInput
					// expects the next input.
					this.predictionFirst = lastInput.frame + 1;
				}
				else
				{
					// With nothing stored, the prediction is no input from frame 0.
					predictedInput = 0;
					this.predictionFirst = 0;
				}
				this.prediction = new FrameInput(frame, predictedInput);
			}
			this.prediction.frame = frame;
			this.predictionLast = frame;
			frameInput = this.prediction;
		}
		else if (position < 0)
		{
			Debug.LogError("Requesting frame input for frame that's already dropped");
			// Falls back to the earliest stored frame, which GetItem recorded as the border.
			return this.GetInput(FrameObject.lastBorderFrame);
		}
		return frameInput;
	}

	public FrameInput GetInputUnchecked(int frame)
	{
		FrameInput result;
		// Returns null outside the stored range and leaves the prediction state untouched.
		FrameObject.GetItem<FrameInput>(this.timeline, frame, out result);
		return result;
	}

	public void ClearPrediction()
	{
		this.prediction = null;
		this.firstIncorrectFrame = -1;
		this.predictionFirst = (this.predictionLast = -1);
	}

	public void DeleteFramesBefore(int frame)
	{
		while (this.timeline.Count > 0 && this.timeline[0].frame < frame)
		{
			this.timeline.RemoveAt(0);
		}
	}

	public void DeleteFramesAfter(int frame)
	{
		while (this.timeline.Count > 0 && this.timeline[this.timeline.Count - 1].frame > frame)
		{
			this.timeline.RemoveAt(this.timeline.Count - 1);
		}
	}

	public void AddEmptyFramesForInputDelay(int frame)
	{
		for (int i = 0; i < Sync.inputDelay; i++)
		{
			FrameInput frameInput = FrameInput.zero;
			frameInput.frame = frame + i;
			FrameObject.AddToList<FrameInput>(this.timeline, frameInput);
		}
	}

	public string GetTimeLineString()
	{
		List<string> list = new List<string>(20);
		using (List<FrameInput>.Enumerator enumerator = this.timeline.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				FrameInput frameInput = enumerator.Current;
				list.Add(frameInput.frame.ToString());
			}
		}
		return string.Join(",", list.ToArray());
	}

	public void SaveToCache(int frame)
	{
		// This goes through GetInput, so caching a frame past the end uses the prediction and may
		// create it.
		this.cachedInput = this.GetInput(frame).input;
	}

	public int GetCachedInput()
	{
		return this.cachedInput;
	}

	public int GetFirstIncorrectFrame()
	{
		return this.firstIncorrectFrame;
	}

	public int lastAddedFrame;

	private List<FrameInput> timeline;

	private FrameInput prediction;

	private int cachedInput;

	private int firstIncorrectFrame;

	private int predictionFirst;

	private int predictionLast;

	private int playerNr;
}
