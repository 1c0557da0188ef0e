using UnityEngine;
using System;

/// <summary>
/// What actors and props have in common: a local position and rotation under the panel's root,
/// and a pose, given by an animation clip name and a time in that clip at which it is frozen.
/// </summary>
[Serializable]
public abstract class ComicThing {

	public Vector3 pos = Vector3.zero;
	public Quaternion rot = Quaternion.identity;
	/// <summary>
	/// Empty or unknown falls back to "idle", then to the model's first clip.
	/// </summary>
	public string animName = string.Empty;
	public float animTime;

	/// <summary>
	/// ACTOR or PROP, from the kind of thing; never stored.
	/// </summary>
	public abstract ComicElement element { get; }

	protected ComicThing() {
	}

	protected ComicThing(ComicThing source) {
		pos = source.pos;
		rot = source.rot;
		animName = source.animName;
		animTime = source.animTime;
	}
}
