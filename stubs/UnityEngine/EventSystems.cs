// Stand-in for UnityEngine.EventSystems: the current event system and its selected object; a pointer raycast finds the graphics of the camera-drawn canvases whose rectangles hold the point.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		public virtual bool IsActive() { return isActiveAndEnabled; }
	}

	public class EventSystem : UIBehaviour
	{
		private GameObject selected;

		private static readonly List<EventSystem> enabledSystems = new List<EventSystem>();

		/// <summary>The last event system enabled that still is, as in the engine.</summary>
		public static EventSystem current { get { return enabledSystems.Count > 0 ? enabledSystems[enabledSystems.Count - 1] : null; } }

		private void OnEnable() { enabledSystems.Add(this); }
		private void OnDisable() { enabledSystems.Remove(this); }

		public void SetSelectedGameObject(GameObject selected) { this.selected = selected; }
		/// <summary>The active raycast-target graphics under the screen point; a later one in the hierarchy lies on top and has a greater depth.</summary>
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
			foreach (Canvas canvas in FindObjectsOfType<Canvas>()) {
				if (!canvas.isActiveAndEnabled || canvas.worldCamera == null || canvas.transform.parent != null) continue;
				canvas.Place();
				Graphic[] graphics = canvas.GetComponentsInChildren<Graphic>();
				for (int i = 0; i < graphics.Length; i++) {
					Graphic g = graphics[i];
					if (!g.enabled || !g.raycastTarget) continue;
					Rect r = g.rectTransform.rect;
					Vector3 a = canvas.worldCamera.WorldToScreenPoint(g.transform.TransformPoint(new Vector3(r.xMin, r.yMin)));
					Vector3 b = canvas.worldCamera.WorldToScreenPoint(g.transform.TransformPoint(new Vector3(r.xMax, r.yMax)));
					Vector2 p = eventData.position;
					if (p.x >= Mathf.Min(a.x, b.x) && p.x <= Mathf.Max(a.x, b.x) && p.y >= Mathf.Min(a.y, b.y) && p.y <= Mathf.Max(a.y, b.y)) {
						raycastResults.Add(new RaycastResult { gameObject = g.gameObject, depth = i });
					}
				}
			}
		}
	}

	public class PointerEventData
	{
		public Vector2 position;
		public PointerEventData(EventSystem eventSystem) { }
	}

	public struct RaycastResult
	{
		public GameObject gameObject;
		public int depth;
	}

	public abstract class BaseInputModule : UIBehaviour { }

	public class StandaloneInputModule : BaseInputModule { }
}
