/*
 * Posterizes the screen into 2 to 4 colors. Each source color is remapped to a destination color,
 * and a weight transforms each one. One shader per color count is looked up in Start.
 * UpdateMaterial builds a material from the shader that matches numColors, rebuilding it whenever
 * the count changes, and pushes the colors and weights to it before each blit. OnDisable destroys
 * the material.
 */
using UnityEngine;


[ExecuteInEditMode]
public class PostFXPosterize : MonoBehaviour
{
	public const int COLORS_MIN = 2;
    public const int COLORS_MAX = 4;

	public int numColors = COLORS_MAX;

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
 
	[System.NonSerialized] int oldNumColors;
	[System.NonSerialized] Material material;
    /// <summary>
    /// Holds one shader for each allowed count, so there are three slots, for 2, 3 and 4 colors.
    /// </summary>
    [System.NonSerialized] Shader[] shaders = new Shader[COLORS_MAX - COLORS_MIN + 1];

	void Start()
	{
		CreateMaterials();
		UpdateMaterial();
	}

	private void CreateMaterials()
	{
        for (int i = 0; i <= COLORS_MAX - COLORS_MIN; ++i) {
            if (shaders[i] == null) {
                // The index is offset by COLORS_MIN, so slot 0 loads "LL/PostFXPosterize2".
                shaders[i] = Shader.Find("LL/PostFXPosterize" + (i + COLORS_MIN));
            }
        }
	}

	private void UpdateMaterial()
	{
		// numColors must stay between COLORS_MIN and COLORS_MAX, because the shader index below is
		// numColors - 2.
		if (numColors != oldNumColors || material == null)
		{
			oldNumColors = numColors;
            material = new Material(shaders[numColors - COLORS_MIN]);
			material.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
		}
		material.SetColor("_SrcColor0", colorSrc0);
		material.SetColor("_SrcColor1", colorSrc1);
		// Colors beyond numColors are not sent, so the material keeps whatever values it had for
		// those slots.
		if (numColors >2)
			material.SetColor("_SrcColor2", colorSrc2);
		if (numColors >3)
			material.SetColor("_SrcColor3", colorSrc3);

		// All four weights are always sent, even when fewer colors are in use.
		material.SetVector("_Weights", new Vector4(WeightVal(weight0), WeightVal(weight1), WeightVal(weight2), WeightVal(weight3)));

		material.SetColor("_DestColor0", colorDest0);
		material.SetColor("_DestColor1", colorDest1);
		if (numColors >2)
			material.SetColor("_DestColor2", colorDest2);
		if (numColors >3)
			material.SetColor("_DestColor3", colorDest3);
	}

	// --------------------------------------------------------
	// Called by the camera to apply the image effect

	public void OnRenderImage(RenderTexture src, RenderTexture dest)
	{
		UpdateMaterial();

		Graphics.Blit(src, dest, material);
	}

	private float WeightVal (float slider)
	{
		// Maps a slider value to 10^(2 - slider) - 1. Slider 0 gives 99, slider 1 gives 9 and
		// slider 2 gives 0.
		return Mathf.Pow (10f, 2f - slider) - 1f;
	}

	void OnDisable()
	{
		if (material != null)
		{
			DestroyImmediate(material);
		}
	}

	/// <summary>
	/// Drops to two colors, then lets StageHandler fill the first three source colors, weights and
	/// destination colors through the ref parameters.
	/// </summary>
	public void SetForScene (Stage stage)
	{
		numColors = 2;
		StageHandler.SetPosterizeFx (stage,
			ref colorSrc0, ref colorSrc1, ref colorSrc2,
			ref weight0, ref weight1, ref weight2,
			ref colorDest0, ref colorDest1, ref colorDest2);
	}
}
