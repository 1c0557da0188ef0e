using System;
using UnityEngine;

/// <summary>
/// A control that a cursor can hover and click; the events carry the player's number (-1 for the
/// shared cursor). SetActive(false) greys it out and stops it taking hover and clicks. InitNeeded runs once, at Awake or at the first Init, whichever comes first.
/// </summary>
public class LLClickable : LLControl
{
	public delegate void ControlDelegate(int playerNr);

	[NonSerialized]
	public ControlDelegate onClick;
	[NonSerialized]
	public ControlDelegate onHover;
	[NonSerialized]
	public ControlDelegate onHoverOut;

	/// <summary>Takes hover and clicks (active); SetActive sets it.</summary>
	public bool catchHover = true;
	/// <summary>A held click clicks every frame.</summary>
	public bool continuousClick;
	/// <summary>A pointer moves slower over it.</summary>
	public bool slowCursor;
	/// <summary>The system mouse does not hover it.</summary>
	public bool ignoreMouseHover;

	/// <summary>When set, the control is clickable while this screen is active, instead of the one it is on.</summary>
	[NonSerialized]
	public ScreenBase screen;

	protected bool hovered;
	private bool initDone;

	protected virtual void Awake()
	{
		Init();
	}

	public void Init()
	{
		if (initDone) {
			return;
		}
		initDone = true;
		InitNeeded();
	}

	protected virtual void InitNeeded()
	{
	}

	public virtual void SetActive(bool active)
	{
		catchHover = active;
		if (!active) {
			hovered = false;
		}
		UpdateLooks();
	}

	public bool GetActive()
	{
		return catchHover;
	}

	/// <summary>Active, shown, and on an active screen (its own, unless screen names another).</summary>
	public bool CanClick()
	{
		if (this == null || !catchHover || !gameObject.activeInHierarchy) {
			return false;
		}
		ScreenBase onScreen = screen != null ? screen : GetComponentInParent<ScreenBase>();
		return onScreen == null || onScreen.GetActive();
	}

	public virtual void OnHover(int playerNr)
	{
		hovered = true;
		UpdateLooks();
		if (onHover != null) {
			onHover(playerNr);
		}
	}

	public virtual void OnHoverOut(int playerNr = -1)
	{
		hovered = false;
		UpdateLooks();
		if (onHoverOut != null) {
			onHoverOut(playerNr);
		}
	}

	public virtual void OnClick(int playerNr)
	{
		OnClickNoEffects(playerNr);
	}

	/// <summary>The click's handler without its sound.</summary>
	public void OnClickNoEffects(int playerNr)
	{
		if (onClick != null) {
			onClick(playerNr);
		}
	}

	protected virtual void UpdateLooks()
	{
	}
}
