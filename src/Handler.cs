using UnityEngine;

/// <summary>
/// Base of the world's handlers (players, balls, effects, items, powerups, AI): Init makes the
/// holder object, named by holderTypeName, under which the handler's entities are placed.
/// </summary>
public class Handler : MonoBehaviour
{
	protected string holderTypeName = "Handler";

	public Transform holder;

	protected World world;

	public virtual void Init(object data)
	{
		world = World.instance;
		if (holder == null) {
			holder = new GameObject(holderTypeName).transform;
			holder.SetParent(transform, false);
		}
	}
}
