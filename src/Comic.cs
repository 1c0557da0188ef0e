using System;
using System.Collections.Generic;

/// <summary>
/// One comic sequence of a story event: the panels shown in order and the music played under
/// them. Its dialogue texts are the Dialogue rows of the same event code and comic type
/// (TextHandler.GetDialogueLines), which the panels' lines point into by index.
/// </summary>
[Serializable]
public class Comic {

	public EventCode eventCode;
	public ComicType comicType;
	public AudioTrack music;
	public List<ComicPanel> panels = new List<ComicPanel>();

	public Comic() {
	}

	public Comic(EventCode _eventCode, ComicType _comicType) {
		eventCode = _eventCode;
		comicType = _comicType;
	}

	/// <summary>
	/// Null for an index outside the panels, so callers may step past either end.
	/// </summary>
	public ComicPanel GetPanel(int index) {
		if (index < 0 || index >= panels.Count) {
			return null;
		}
		return panels[index];
	}

	/// <summary>
	/// -1 for a null panel or one that is not in this comic.
	/// </summary>
	public int GetPanelIndex(ComicPanel panel) {
		if (panel == null) {
			return -1;
		}
		return panels.IndexOf(panel);
	}
}
