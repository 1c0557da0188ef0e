/*
 * Lays out one row per unlockable mode beneath a row already placed in the scene. Each row's hover
 * and click send game-state messages and update the detail panel, and each locked mode gets a
 * price tag. The buy button sends SEL_MODE with -1 instead of a mode index. Clicking an already
 * selected row runs that same buy handler. UpdatePriceButtons hides a tag once its mode unlocks.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using TMPro;
public class ScreenUnlocksModes : ScreenBase
{
	[Header("List Settings")]
	public float RowYOffset;
	public float RowXOffset;
	public LLButton btFirstButton;
	public GameObject pfModeButton;
	public GameObject pfPriceButton;
	public GameObject pfBuyButton;
	public GameObject characterBackdrop;
	public TextMeshProUGUI lbCurrency;
	public TextMeshProUGUI lbDescription;
	public TextMeshProUGUI lbName;
	public Image imPreview;
	private Dictionary<UnlockableMode, GameObject> priceButtons = new Dictionary<UnlockableMode, GameObject>();
	/// <summary>
	/// Indexed by mode enum value; OnOpen fills it from BATTLE_ROYALE up to 9.
	/// </summary>
	private LLButton[] btModeButtons = new LLButton[10];

    public override void OnOpen(ScreenType screenTypePrev)
    {
		characterBackdrop.transform.SetParent(GameStatesUnlocks.screenMenu.tfBackgroundOverlay, true);
        characterBackdrop.transform.SetAsFirstSibling();
		btModeButtons[(int)UnlockableMode.BATTLE_ROYALE] = btFirstButton;
		var btBuyButton = pfBuyButton.GetComponentInChildren<LLButton>();
		btBuyButton.SetTextCode("UNLOCKS_BT_BUY");
		btBuyButton.onClick = playerNr => GameStates.Send(Msg.SEL_MODE, playerNr, -1);
		for(UnlockableMode mode = UnlockableMode.BATTLE_ROYALE; (int)mode < 10; mode += 1)
		{
			// A per-iteration copy, so each lambda keeps its own mode rather than sharing the for
			// loop's variable.
			var modeIndex = (int)mode;
			GameObject mode_GameObject;
			if(mode != UnlockableMode.BATTLE_ROYALE)
			{
            	mode_GameObject = Instantiate(pfModeButton, this.transform, false);
				// The offset scales with the enum value and is measured from the first row's
				// parent.
				mode_GameObject.transform.localPosition = this.btFirstButton.transform.parent.localPosition +  new Vector3(modeIndex * RowXOffset, modeIndex * RowYOffset, 0);
			}
			else
			{
				mode_GameObject = this.btFirstButton.transform.parent.gameObject;
			}
			btModeButtons[modeIndex] = mode_GameObject.GetComponentInChildren<LLButton>();
			btModeButtons[modeIndex].SetTextCode("UNLOCKMODE_" + mode.ToString());
			btModeButtons[modeIndex].onHover = playerNr => 
			{
				GameStates.Send(Msg.HOVER_MODE, playerNr, modeIndex);
				// In FOCUS state, hovering also shows the mode's details and hides the buy button.
				if(UIInput.mainCursor.GetState() == CursorState.FOCUS)
				{
					this.SetSelectedButton((UnlockableMode)modeIndex);
					this.ShowBuyButton(false);
				}
			};
			btModeButtons[modeIndex].onClick = playerNr => 
			{
				GameStates.Send(Msg.SEL_MODE, playerNr, modeIndex);
				this.SetSelectedButton((UnlockableMode)modeIndex);
				// The buy button appears only outside FOCUS state, and only for a locked mode that
				// CanUnlock allows.
				this.ShowBuyButton(UIInput.mainCursor.GetState() != CursorState.FOCUS && !Progress.IsUnlocked((UnlockableMode)modeIndex) && Progress.CanUnlock((UnlockableMode)modeIndex));
			};

			(btModeButtons[modeIndex] as LLSelectionButton).onClickWhenAlreadySelected = playerNr => btBuyButton.onClick(playerNr);

			if(!Progress.IsUnlocked((UnlockableMode)mode))
			{
            	var priceButton = Instantiate(pfPriceButton, mode_GameObject.transform, false);
				priceButton.transform.localPosition = new Vector3(235, 0, 0);
				// This local shadows the priceButtons field, which is reached through this.
				var priceButtons = priceButton.GetComponentInChildren<LLButton>();
				// Hovering the row also highlights its price tag.
				btModeButtons[modeIndex].onHover += playerNr => priceButtons.OnHover(playerNr);
				btModeButtons[modeIndex].onHoverOut += playerNr => priceButtons.OnHoverOut(playerNr);
				priceButtons.SetText(Progress.GetCost(mode).ToString(), -1);
				this.priceButtons.Add(mode, priceButton);
			}
		}

		SetCurrencyText(lbCurrency);
		// Hover, click without effects and hover out on the first row as player 0, so the screen
		// opens with that row selected and not hovered.
		btFirstButton.OnHover(0);
		btFirstButton.OnClickNoEffects(0);
		((LLSelectionButton)btFirstButton).SetSelected(-1);
		btFirstButton.OnHoverOut(0);
        base.OnOpen(screenTypePrev);
    }

    public override void UpdateText()
    {
        base.UpdateText();
		SetCurrencyText(lbCurrency);
    }

    public override void GetControls(ref List<LLClickable>list, bool vert, LLClickable curFocus, LLCursor cursor)
	{
		for (int i = 0; i < btModeButtons.Length; i++)
		{
			list.Add(btModeButtons[i]);
		}
    }
    public override LLClickable GetDefaultFocus(LLCursor cursor)
	{
		return btFirstButton;
    }

	public void ShowBuyButton(bool pShow)
	{
		pfBuyButton.SetActive(pShow);
	}

	public void UpdatePriceButtons()
	{
		SetCurrencyText(lbCurrency);
		foreach(KeyValuePair<UnlockableMode, GameObject> entry in priceButtons)
		{
			if(Progress.IsUnlocked(entry.Key))
			{
				// Unlocked entries are hidden but stay in the dictionary.
				entry.Value.SetActive(false);
			}
		}
	}

	public void SetSelectedButton(UnlockableMode pMode)
	{
		// Keys come from the enum name. For a mode named X, they are UNLOCKMODE_X, X_DESCRIPTION
		// and _spritePreviewX.
		TextHandler.SetTextCode(lbName, "UNLOCKMODE_" + pMode.ToString());
		TextHandler.SetTextCode(lbDescription, pMode.ToString() + "_DESCRIPTION");
		imPreview.sprite = Assets.GetMenuSprite("_spritePreview" + pMode.ToString());
		imPreview.enabled = true;
	}

    public override void OnClose(ScreenType screenTypeNext)
    {
        // Returns the backdrop under this screen, keeping its world position, ready for the next
        // OnOpen.
        characterBackdrop.transform.SetParent(this.transform, true);
		base.OnClose(screenTypeNext);
    }
}
