/*
 * Keeps per-frame records in lists where index i holds frame firstFrame + i. AddToList appends
 * while checking that frames stay consecutive. The GetItem overloads find an item by subtracting
 * frames rather than by searching. They leave lastIndex and lastBorderFrame in static fields,
 * which callers read right after the call.
 */
using System.Collections.Generic;

public abstract class FrameObject
{
	public static bool AddToList<T>(List<T> list, T item) where T : FrameObject
	{
		int lastItemIndex = list.Count - 1;
		bool result = true;
		if (lastItemIndex >= 0)
		{
			int frame = list[lastItemIndex].frame;
			// The item is appended even when this check fails; only the false result and lastError
			// report it.
			if (frame != item.frame - 1)
			{
				FrameObject.lastError = string.Concat(new object[]
				{
					"Adding frame object: frame nrs aren't in order; ",
					frame,
					" -> ",
					item.frame,
					" (",
					typeof(T).ToString(),
					")"
				});
				result = false;
			}
		}
		list.Add(item);
		return result;
	}

	public static int GetItem<T>(List<T> list, int frame, out T item) where T : FrameObject
	{
		FrameObject.lastIndex = -1;
		if (list.Count == 0)
		{
			FrameObject.lastBorderFrame = frame;
			item = (default(T));
			// The result is 1 for past the end, -1 for before the start and 0 for found; an empty
			// list counts as past the end.
			return 1;
		}
		int firstFrame = list[0].frame;
		if (frame < firstFrame)
		{
			item = (default(T));
			FrameObject.lastBorderFrame = firstFrame;
			return -1;
		}
		// With first frame 10 and 5 items, the list covers 10..14. Frame 15 gives 15 - 10 = 5 > 4,
		// so the result is 1 with border 14.
		if (frame - firstFrame > list.Count - 1)
		{
			item = (default(T));
			FrameObject.lastBorderFrame = firstFrame + list.Count - 1;
			return 1;
		}
		FrameObject.lastBorderFrame = frame;
		FrameObject.lastIndex = frame - firstFrame;
		item = list[FrameObject.lastIndex];
		return 0;
	}

	public static T GetItem<T>(List<T> list, int frame) where T : FrameObject
	{
		// Unlike the out overload, this one leaves lastBorderFrame unchanged.
		FrameObject.lastIndex = -1;
		if (list.Count == 0)
		{
			return null;
		}
		int firstFrame = list[0].frame;
		if (frame < firstFrame || frame - firstFrame > list.Count - 1)
		{
			return null;
		}
		FrameObject.lastIndex = frame - firstFrame;
		return list[FrameObject.lastIndex];
	}

	public int frame;

	public static int lastIndex;

	public static int lastBorderFrame;

	public static string lastError;
}
