/*
 * Builds a settings row made of a center button, which forwards clicks to the row's onClick, and
 * optional arrow buttons that report -1 or +1 through onChange. A shared isEnabled flag gates all
 * three buttons and also sets the center button's colors. DirectMove turns a horizontal stick move
 * on the focused center button into an arrow press, so the value can be changed without moving
 * focus.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayersSettingsBar : LLClickable
{
	[NonSerialized]
	public ControlIntDelegate onChange;

	public LLButton btCenter;

	private LLButton btLeft;

	private LLButton btRight;

	public bool hasArrows = true;

	public bool canClickCenter = true;

	public string text = "???";

	private bool isEnabled = true;

	protected override void InitNeeded()
	{
		base.InitNeeded();
		Transform transform = GetComponent<Transform>();
		btCenter.SetText(text, TextHandler.GetFontSize("SETTINGS_BTS"));
		btCenter.name = "btCenter";
		// Both the enabled flag and onChange or onClick are checked when a press happens, so
		// disabling the row later also blocks buttons that were wired earlier.
		btCenter.onClick = delegate(int playerNr)
		{
			if (onClick != null && isEnabled)
			{
				onClick(playerNr);
			}
		};
		if (hasArrows)
		{
			Rect rect = GetComponent<RectTransform>().rect;
			Sprite menuSprite = Assets.GetMenuSprite("_spriteSettingsArrow");
			btLeft = LLButton.CreateImageButton(transform, menuSprite, Color.white * 0.9f, Color.white);
			btLeft.name = "btLeft";
			// The arrows sit at 42% of the bar's width on each side. The left one reuses the right
			// arrow sprite and is mirrored by a negative x scale.
			btLeft.transform.localPosition = new Vector3((0f - rect.width) * 0.42f, 0f);
			btLeft.transform.localScale = new Vector3(-1f, 1f, 1f);
			btRight = LLButton.CreateImageButton(transform, menuSprite, Color.white * 0.9f, Color.white);
			btRight.name = "btRight";
			btRight.transform.localPosition = new Vector3(rect.width * 0.42f, 0f);
			btLeft.onClick = delegate(int playerNr)
			{
				if (onChange != null && isEnabled)
				{
					onChange(playerNr, -1);
				}
			};
			btRight.onClick = delegate(int playerNr)
			{
				if (onChange != null && isEnabled)
				{
					onChange(playerNr, 1);
				}
			};
		}
		// Hover goes to the child buttons rather than to the bar itself.
		catchHover = false;
	}

	public void SetText(string str)
	{
		// Init is called before btCenter is touched, so these setters can be used before the bar
		// has been shown.
		Init();
		btCenter.SetText(str);
	}

	public void SetTextCode(string str)
	{
		Init();
		btCenter.SetTextCode(str);
	}

	public void SetEnabled(bool enabled)
	{
		Init();
		isEnabled = enabled;
		btCenter.SetActive(enabled);
		if (enabled)
		{
			btCenter.SetColorDefault(Color.yellow);
			btCenter.SetColorHover(Color.white);
			btCenter.SetColorOutline(Color.black);
		}
		else
		{
			btCenter.SetColorDefault(Color.gray);
			btCenter.SetColorHover(Color.gray);
			btCenter.SetColorOutline(Color.gray);
		}
		// The arrows exist only when hasArrows is set, so that check guards against them being
		// null.
		if (hasArrows)
		{
			btLeft.visible = enabled;
			btRight.visible = enabled;
		}
	}

	public bool IsEnabled()
	{
		return isEnabled;
	}

	public void GetControls(ref List<LLClickable> list, LLClickable curFocus)
	{
		list.Add(btCenter);
	}

	public LLClickable GetDefaultFocus()
	{
		if (isEnabled)
		{
			return btCenter;
		}
		return null;
	}

	public bool DirectMove(float dx, LLClickable curFocus)
	{
		// The move is consumed only when focus is on the center button. A dx of zero counts as a
		// move to the right. A bar without arrows still returns true, which swallows the move.
		if (curFocus != btCenter)
		{
			return false;
		}
		if (hasArrows)
		{
			if (dx < 0f)
			{
				// Arrow presses from direct moves are sent as player 0, not as the player who
				// moved.
				btLeft.OnClick(0);
			}
			else
			{
				btRight.OnClick(0);
			}
		}
		return true;
	}
}
