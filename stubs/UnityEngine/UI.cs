// Stand-in for UnityEngine.UI and the engine's Canvas: the UI components the game uses, keeping their state; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

	public sealed class Canvas : Behaviour
	{
		public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
		public Camera worldCamera;
		public float planeDistance = 100f;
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
		public float fillAmount = 1f;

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
