using System;
using System.Collections.Generic;

/// <summary>
/// A game model placed in a comic panel by name, with the materials to put on it.
/// </summary>
[Serializable]
public class ComicProp : ComicThing {

	/// <summary>
	/// Model name as ModelValues.StoryModel takes it.
	/// </summary>
	public string name = string.Empty;
	public List<string> mats = new List<string>();
	public bool outline = true;
	/// <summary>
	/// Rendered by the background cameras (under the panel's posterize effect) instead of the
	/// objects camera.
	/// </summary>
	public bool posterizedAndInBG;

	public override ComicElement element {
		get { return ComicElement.PROP; }
	}

	public ComicProp() {
	}

	public ComicProp(string _name, List<string> _mats, bool _outline) {
		name = _name;
		mats = _mats == null ? new List<string>() : new List<string>(_mats);
		outline = _outline;
	}

	public ComicProp(ComicProp source) : base(source) {
		name = source.name;
		mats = new List<string>(source.mats);
		outline = source.outline;
		posterizedAndInBG = source.posterizedAndInBG;
	}
}
