// Stand-in for UnityEngine.EventSystems: the current event system and its selected object; pointer raycasts find nothing (there is no pointer).
using System.Collections.Generic;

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

		public GameObject currentSelectedGameObject { get { return selected; } }
		public void SetSelectedGameObject(GameObject selected) { this.selected = selected; }
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) { raycastResults.Clear(); }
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
