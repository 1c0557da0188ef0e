using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// All comics of the story mode, shipped as one data asset ("Story" in the STORY bundle). Each
/// story event has up to one comic per ComicType; the comic editor adds new ones to the list.
/// </summary>
public class Story : ScriptableObject {

	public List<Comic> comics = new List<Comic>();

	/// <summary>
	/// The first comic for this event and type, or null when the story has none (the comic state
	/// then skips the sequence).
	/// </summary>
	public Comic GetComic(EventCode eventCode, ComicType comicType) {
		if (comics == null) {
			return null;
		}
		foreach (Comic comic in comics) {
			if (comic != null && comic.eventCode == eventCode && comic.comicType == comicType) {
				return comic;
			}
		}
		return null;
	}
}
