/*
 * Reads a player's input from Sync while it is active, keyed by playerIndex, and from InputHandler
 * otherwise; GetInputNew differs only by passing true where GetInput passes false.
 */
using UnityEngine;
using Rewired;

public class ControllableEntity : HitableEntity
{
	public ControllableEntity()
	{
	}

	public override void Init(object data)
	{
		base.Init(data);
	}

	public bool GetInput(int action)
	{
		// The cast requires this to be a PlayerEntity, else it throws InvalidCastException.
		if (Sync.isActive)
			return Sync.GetInput(((PlayerEntity)this).playerIndex, action, false);
		return InputHandler.GetInput(((PlayerEntity)this).player, action, false);
	}

	public bool GetInputNew(int action)
	{
		if (Sync.isActive)
			return Sync.GetInput(((PlayerEntity)this).playerIndex, action, true);
		return InputHandler.GetInput(((PlayerEntity)this).player, action, true);
	}

	public bool GetInput(int action, int minAxis)
	{
		// minAxis is ignored; both overloads forward to the one-argument form.
		return GetInput(action);
	}

	public bool GetInputNew(int action, int minAxis)
	{
		return GetInputNew(action);
	}

	public virtual bool IsAiming()
	{
		if (GetInput(InputAction.DOWN))
			return true;
		if (GetInput(InputAction.UP))
			return true;
		if (GetInput(InputAction.LEFT))
			return true;
		if (GetInput(InputAction.RIGHT))
			return true;
		return false;
	}
}
