using System.Collections.Generic;
using UnityEngine;

/// <summary>Helpers for the video options: the screen's resolutions and finding one among them.</summary>
public static class Utility
{
	/// <summary>The screen's resolutions, lowest first, each size once (at its highest refresh rate).</summary>
	public static Resolution[] GetAvailableResolutions()
	{
		List<Resolution> list = new List<Resolution>();
		foreach (Resolution r in Screen.resolutions) {
			int i = list.FindIndex(x => x.width == r.width && x.height == r.height);
			if (i < 0) {
				list.Add(r);
			} else if (r.refreshRate > list[i].refreshRate) {
				list[i] = r;
			}
		}
		list.Sort((a, b) => a.width != b.width ? a.width.CompareTo(b.width) : a.height.CompareTo(b.height));
		return list.ToArray();
	}

	/// <summary>The index of that size among the available ones; the highest when it is not among them.</summary>
	public static int ResolutionToIndex(int width, int height, int refreshRate)
	{
		Resolution[] resolutions = GetAvailableResolutions();
		for (int i = 0; i < resolutions.Length; i++) {
			if (resolutions[i].width == width && resolutions[i].height == height) {
				return i;
			}
		}
		return resolutions.Length - 1;
	}
}
