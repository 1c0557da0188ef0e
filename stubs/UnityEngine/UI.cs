// Stand-in for UnityEngine.UI and the engine's Canvas: the UI components the game uses, keeping their state; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

	/// <summary>A canvas drawn by a camera lies planeDistance in front of it, scaled so that its height fills the camera's view, as in the engine.</summary>
	public sealed class Canvas : Behaviour
	{
		private RenderMode mode = RenderMode.ScreenSpaceOverlay;
		private Camera cam;
		private float distance = 100f;

		public RenderMode renderMode { get { return mode; } set { mode = value; Place(); } }
		public Camera worldCamera { get { return cam; } set { cam = value; Place(); } }
		public float planeDistance { get { return distance; } set { distance = value; Place(); } }

		internal void Place()
		{
			RectTransform rt = transform as RectTransform;
			if (mode != RenderMode.ScreenSpaceCamera || cam == null || rt == null || rt.rect.height <= 0f) return;
			transform.position = cam.transform.position + new Vector3(0f, 0f, distance);
			transform.localScale = Vector3.one * (2f * cam.HalfHeight(distance) / rt.rect.height);
		}
	}
}

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		public Color color = Color.white;
		public bool raycastTarget = true;
		public RectTransform rectTransform { get { return (RectTransform)transform; } }

		public virtual void SetNativeSize() { }
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Image : MaskableGraphic
	{
		public Sprite sprite;

		/// <summary>Sizes the rectangle to the sprite's pixels.</summary>
		public override void SetNativeSize()
		{
			if (sprite != null) rectTransform.sizeDelta = sprite.rect.size;
		}
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture;
		public Rect uvRect = new Rect(0f, 0f, 1f, 1f);
	}

	public class Selectable : UIBehaviour
	{
		/// <summary>Makes this the event system's selected object.</summary>
		public virtual void Select()
		{
			EventSystem es = EventSystem.current;
			if (es != null) es.SetSelectedGameObject(gameObject);
		}
	}

	public class GraphicRaycaster : UIBehaviour { }

	public abstract class LayoutGroup : UIBehaviour { }

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		public bool childForceExpandHeight = true;
	}

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
}
