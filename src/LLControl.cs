using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base of the UI controls (buttons, rows, bars, player infos): visible shows or hides one; and
/// helpers that make UI pieces in code: an image from a sprite, or an empty panel, at x, y.
/// </summary>
public class LLControl : MonoBehaviour
{
	public bool visible
	{
		get { return gameObject.activeSelf; }
		set { gameObject.SetActive(value); }
	}

	public static Image CreateImage(Transform parent, Sprite sprite, float x = 0f, float y = 0f)
	{
		RectTransform rt = CreatePanel(parent, sprite != null ? sprite.name : "Image", x, y);
		Image image = rt.gameObject.AddComponent<Image>();
		image.sprite = sprite;
		image.SetNativeSize();
		return image;
	}

	public static RectTransform CreatePanel(Transform parent, string name, float x, float y)
	{
		GameObject ob = new GameObject(name, typeof(RectTransform));
		RectTransform rt = (RectTransform)ob.transform;
		rt.SetParent(parent, false);
		rt.localPosition = new Vector3(x, y, 0f);
		ob.layer = parent != null ? parent.gameObject.layer : 0;
		return rt;
	}
}
