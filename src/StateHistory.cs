/*
 * Keeps world snapshots for consecutive frames so the world can be rewound. SaveFrame copies the
 * live world into a pooled WorldData and appends it. LoadFrame copies a snapshot back and drops
 * later ones. The Delete methods trim either end and return each dropped WorldData to the pool.
 */
using System.Collections.Generic;
using UnityEngine;

public class StateHistory
{
	public StateHistory()
	{
		this.history = new List<FrameState>(50);
	}

	public void LoadFrame(int frame)
	{
		// The lookup leaves the item's index in FrameObject.lastIndex, which is used below to cut
		// the history.
		FrameState frameState = FrameObject.GetItem<FrameState>(this.history, frame);
		if (frameState == null)
		{
			Debug.LogError(string.Concat(new object[]
			{
				"Couldn't get savedgame for frame ",
				frame,
				" (history: ",
				this.GetHistoryString(),
				")"
			}));
			return;
		}
		World.instance.worldData.Load(frameState.worldData, false);
		World.instance.LoadedState();
		// The loaded frame itself stays, so history 10..14 loaded at 12 keeps 10..12, and the next
		// save must be for frame 13.
		if (this.history.Count > FrameObject.lastIndex + 1)
		{
			this.history.RemoveRange(FrameObject.lastIndex + 1, this.history.Count - (FrameObject.lastIndex + 1));
		}
	}

	public void SaveFrame(int frame)
	{
		WorldData worldData = WorldDataPool.Get();
		worldData.Load(World.instance.worldData, true);
		// Frames must be saved one after another, because lookups find a snapshot by its offset
		// from the first frame.
		FrameObject.AddToList<FrameState>(this.history, new FrameState(worldData, frame));
	}

	public void DeleteFramesBefore(int frame)
	{
		while (this.history.Count > 0 && this.history[0].frame < frame)
		{
			WorldDataPool.Return(this.history[0].worldData);
			this.history.RemoveAt(0);
		}
	}

	public void DeleteFramesAfter(int frame)
	{
		while (this.history.Count > 0 && this.history[this.history.Count - 1].frame > frame)
		{
			WorldDataPool.Return(this.history[this.history.Count - 1].worldData);
			this.history.RemoveAt(this.history.Count - 1);
		}
	}

	public int GetFirstFrame()
	{
		// Returns -1 when no frame is stored.
		return this.history.Count > 0 ? this.history[0].frame : -1;
	}

	public string GetHistoryString()
	{
		List<string> list = new List<string>(50);
		using (List<FrameState>.Enumerator enumerator = this.history.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				FrameState frameState = enumerator.Current;
				list.Add(frameState.frame.ToString());
			}
		}
		return string.Join(",", list.ToArray());
	}

	public FrameState GetFrameState(int frame)
	{
		FrameState result;
		FrameObject.GetItem<FrameState>(this.history, frame, out result);
		// Returns null when the frame is outside the stored range.
		return result;
	}

	public override string ToString()
	{
		if (this.history.Count == 0)
		{
			return "[empty]";
		}
		int frame = this.history[0].frame;
		int lastFrame = this.history[this.history.Count - 1].frame;
		string text = string.Concat(new object[]
		{
			"[",
			frame,
			" - ",
			lastFrame
		});
		// The count and the frame span disagree only when frames are not consecutive; frames 10,
		// 11 and 13 show "[10 - 13 (length 3??)]".
		if (this.history.Count - 1 != lastFrame - frame)
		{
			string rangeText = text;
			text = string.Concat(new object[]
			{
				rangeText,
				" (length ",
				this.history.Count,
				"??)"
			});
		}
		return text + "]";
	}

	private List<FrameState> history;
}
