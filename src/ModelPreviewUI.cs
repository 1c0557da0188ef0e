using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A character preview in the menus: the pose camera renders into renderTex, which the image
/// shows.
/// </summary>
public class ModelPreviewUI : MonoBehaviour
{
	public RawImage image;
	public RenderTexture renderTex;
	public int textureWidth = 512;
	public int textureHeight = 512;

	public void GrabCharacterPreview(Camera cam)
	{
		if (renderTex == null) {
			renderTex = new RenderTexture(new RenderTextureDescriptor { width = textureWidth, height = textureHeight });
		}
		cam.targetTexture = renderTex;
		image.texture = renderTex;
	}
}
