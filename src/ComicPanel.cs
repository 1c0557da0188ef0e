using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// One panel of a comic: where the camera stands, the actors and props placed in front of it, the
/// dialogue lines clicked through while it shows, and its effects (posterize, screen shake).
/// </summary>
[Serializable]
public class ComicPanel {

	public List<ComicActor> actors = new List<ComicActor>();
	public List<ComicProp> props = new List<ComicProp>();
	public List<ComicLine> lines = new List<ComicLine>();

	// camera
	public Vector3 cameraPos = Vector3.zero;
	public Quaternion cameraRot = Quaternion.identity;
	/// <summary>
	/// Negative means "not set": the camera uses the background's field of view.
	/// </summary>
	public float cameraFov = -1f;

	/// <summary>
	/// Seconds before a click may move on to the next line. Negative means the comic state's
	/// default duration.
	/// </summary>
	public float duration = -1f;

	public ComicPosterize posterize = new ComicPosterize();
	/// <summary>
	/// Started on the next panel's camera once this panel has slid out; a duration of 0 means no
	/// shake.
	/// </summary>
	public ComicScreenShake shake = new ComicScreenShake();

	public ComicPanel() {
	}

	/// <summary>
	/// Deep copy, so editing the clone leaves the source panel untouched.
	/// </summary>
	public ComicPanel(ComicPanel source) {
		foreach (ComicActor actor in source.actors) {
			actors.Add(new ComicActor(actor));
		}
		foreach (ComicProp prop in source.props) {
			props.Add(new ComicProp(prop));
		}
		lines.AddRange(source.lines);

		cameraPos = source.cameraPos;
		cameraRot = source.cameraRot;
		cameraFov = source.cameraFov;
		duration = source.duration;

		posterize = source.posterize == null ? null : new ComicPosterize(source.posterize);
		shake = source.shake == null ? null : new ComicScreenShake(source.shake.duration, source.shake.intensity);
	}

	/// <summary>
	/// Null for an index outside the actors.
	/// </summary>
	public ComicActor GetActor(int index) {
		if (index < 0 || index >= actors.Count) {
			return null;
		}
		return actors[index];
	}

	public int GetActorIndex(ComicActor actor) {
		return actors.IndexOf(actor);
	}

	/// <summary>
	/// Null for an index outside the props.
	/// </summary>
	public ComicProp GetProp(int index) {
		if (index < 0 || index >= props.Count) {
			return null;
		}
		return props[index];
	}

	public int GetPropIndex(ComicProp prop) {
		return props.IndexOf(prop);
	}
}
