/*
 * Draws an expanding circular wave as a full-screen image effect. StartWave turns the effect on at
 * a world position and runs a coroutine that grows the radius fields each frame. OnRenderImage
 * copies those fields into the material through UpdateMaterial before each blit. When the
 * coroutine finishes, it disables the component, which stops the effect.
 */
using UnityEngine;
using System.Collections;


[ExecuteInEditMode]
public class PostFXCircle : MonoBehaviour
{
	public Shader shaderPostFXCircle;
	public Material materialCircle;

	public float x = 0.5f;
	public float y = 0.5f;

	public float radiusHole;
	public float radiusInner = 0.2f;
	public float radiusDistort = 0.3f;
	public float radiusOuter = 0.4f;

	public bool doInvert = true;
	public bool doDistort = true;

	void Start()
	{
		CreateMaterial();
		UpdateMaterial();
		// The effect stays off until StartWave enables it.
		enabled = false;
	}

	private void CreateMaterial()
	{
		if (shaderPostFXCircle == null) 
		{
			shaderPostFXCircle = Shader.Find("LL/PostFXCircle");
		}
		materialCircle = new Material(shaderPostFXCircle);
		materialCircle.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
	}

	private void UpdateMaterial()
	{
		if (materialCircle != null) 
		{
			// These clamps keep the distort radius non-zero and the outer radius strictly larger
			// than it. For example, distort 0 and outer 0 become 0.001 and 0.002.
			if (radiusDistort == 0)
				radiusDistort = 0.001f;
			if (radiusOuter <= radiusDistort)
				radiusOuter = radiusDistort + 0.001f;
			// The aspect ratio is fixed at 16:9 and sent squared in _Settings.x, so the shader
			// works with the same value whatever the screen size.
			float aspect = 1280f / 720f;
			materialCircle.SetVector ("_Radii", new Vector4 (radiusHole, radiusInner, radiusDistort, radiusOuter));
			materialCircle.SetVector ("_RadiiSq", new Vector4 (radiusHole*radiusHole, radiusInner * radiusInner, radiusDistort * radiusDistort, radiusOuter * radiusOuter));
			materialCircle.SetVector ("_Circle", new Vector4 (x, y, 0, 0));
			materialCircle.SetVector ("_Settings", new Vector4 (aspect*aspect, doInvert ? 1 : 0, doDistort ? 1 : 0, 0));
		}
	}

	// --------------------------------------------------------
	// Called by the camera to apply the image effect

	void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
		if (materialCircle == null)
			CreateMaterial();

		if (materialCircle == null)
		{
			Debug.LogError("Couldn't create material");
			enabled = false;
			return;
		}

		UpdateMaterial();

		Graphics.Blit (source, destination, materialCircle);
	}

	Coroutine curRoutine;

	public void StartWave (Vector2f fpos, bool inverted, floatf fInvertDuration)
	{
		// A new wave cancels the running one, so only one coroutine ever edits the radii.
		if (curRoutine != null) {
			StopCoroutine (curRoutine);
		}
		enabled = true;
		Camera cam = GameCamera.GetBackCam ();
		if (cam == null) {
			cam = UIScreen.activeCamera;
		}
		Vector2 pos = cam.WorldToViewportPoint ((Vector2)fpos);
		// Viewport y counts upward from the bottom, so it is flipped to match the circle's y
		// convention.
		pos.y = 1 - pos.y;
		curRoutine = StartCoroutine (CStartWave (pos, inverted, (float)fInvertDuration));
	}

	IEnumerator CStartWave (Vector2 pos, bool inverted, float invertDuration)
	{
		x = pos.x;
		y = pos.y;
		radiusHole = 0;
		doInvert = inverted;

		float dur = 0.5f;
		// Progress f runs from 0 to 1 over dur / BG.timeScale seconds, so the outer radius grows
		// to 2. The distort ring trails it by 0.15 and the inner ring by 0.25, each clamped at 0.
		for(float f = 0 ; f < 1 ; f += Time.deltaTime * BG.timeScale / dur) {
			radiusOuter = f * 2;
			radiusDistort = Mathf.Max(0, radiusOuter - 0.15f);
			radiusInner = Mathf.Max(0, radiusOuter-0.25f);
			yield return null;
		}

		if(inverted) {
			// The wait covers the rest of invertDuration after the expansion. For example, a
			// duration of 2 at timeScale 1 waits 1.5 seconds, then the hole grows over another 0.5
			// seconds.
			yield return new WaitForSeconds ((invertDuration - dur) / BG.timeScale);

			for(float f = 0 ; f < 1 ; f += Time.deltaTime * BG.timeScale / dur) {
				radiusHole = f * 2;
				yield return null;
			}
		}

		enabled = false;
		curRoutine = null;
	}
}
