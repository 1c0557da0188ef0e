using UnityEngine;
using System;

/// <summary>
/// Posterize settings of a comic panel, the values of PostFXPosterize kept as data: they are put
/// on the background camera's effect when the panel is set, and read back from it while editing.
/// A numColors below PostFXPosterize.COLORS_MIN (0 by default) means the panel has no posterize.
/// </summary>
[Serializable]
public class ComicPosterize {

	public int numColors;

	public Color colorSrc0 = Color.black;
	public Color colorSrc1 = Color.white;
	public Color colorSrc2 = Color.grey;
	public Color colorSrc3 = Color.red;

	public Color colorDest0 = Color.black;
	public Color colorDest1 = Color.white;
	public Color colorDest2 = Color.grey;
	public Color colorDest3 = Color.red;

	public float weight0 = 1;
	public float weight1 = 1;
	public float weight2 = 1;
	public float weight3 = 1;

	public ComicPosterize() {
	}

	public ComicPosterize(ComicPosterize source) {
		numColors = source.numColors;
		colorSrc0 = source.colorSrc0;
		colorSrc1 = source.colorSrc1;
		colorSrc2 = source.colorSrc2;
		colorSrc3 = source.colorSrc3;
		colorDest0 = source.colorDest0;
		colorDest1 = source.colorDest1;
		colorDest2 = source.colorDest2;
		colorDest3 = source.colorDest3;
		weight0 = source.weight0;
		weight1 = source.weight1;
		weight2 = source.weight2;
		weight3 = source.weight3;
	}

	public bool IsUsed() {
		return numColors >= PostFXPosterize.COLORS_MIN;
	}

	/// <summary>
	/// The colour count is clamped to what the effect supports, so an unused setting pasted onto
	/// the effect still leaves it valid.
	/// </summary>
	public void SetValuesOnComponent(PostFXPosterize posterize) {
		posterize.numColors = Mathf.Clamp(numColors, PostFXPosterize.COLORS_MIN, PostFXPosterize.COLORS_MAX);
		posterize.colorSrc0 = colorSrc0;
		posterize.colorSrc1 = colorSrc1;
		posterize.colorSrc2 = colorSrc2;
		posterize.colorSrc3 = colorSrc3;
		posterize.colorDest0 = colorDest0;
		posterize.colorDest1 = colorDest1;
		posterize.colorDest2 = colorDest2;
		posterize.colorDest3 = colorDest3;
		posterize.weight0 = weight0;
		posterize.weight1 = weight1;
		posterize.weight2 = weight2;
		posterize.weight3 = weight3;
	}

	/// <summary>
	/// Taking the values of the effect makes this setting used, since the effect always has a
	/// valid colour count.
	/// </summary>
	public void CopyValuesFromComponent(PostFXPosterize posterize) {
		numColors = posterize.numColors;
		colorSrc0 = posterize.colorSrc0;
		colorSrc1 = posterize.colorSrc1;
		colorSrc2 = posterize.colorSrc2;
		colorSrc3 = posterize.colorSrc3;
		colorDest0 = posterize.colorDest0;
		colorDest1 = posterize.colorDest1;
		colorDest2 = posterize.colorDest2;
		colorDest3 = posterize.colorDest3;
		weight0 = posterize.weight0;
		weight1 = posterize.weight1;
		weight2 = posterize.weight2;
		weight3 = posterize.weight3;
	}
}
