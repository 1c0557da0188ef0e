/*
 * Builds the stage-unlock screen when it opens: one list button per 3D stage, a price tag beside
 * each locked stage, a detail panel with name, description and preview image, and a shared buy
 * button. Hover and click send HOVER_STAGE and SEL_STAGE messages carrying the stage value, with
 * -1 for the buy button, and also update the detail panel here. UpdatePriceButtons and
 * ShowBuyButton let callers refresh the screen after unlock or selection state changes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ScreenUnlocksStages : ScreenBase
{
	public LLButton btFirstButton;
	public GameObject pfModeButton;
	public GameObject pfPriceButton;
	public GameObject pfBuyButton;
	public GameObject characterBackdrop;
	public TMPro.TextMeshProUGUI lbCurrency;
	public TMPro.TextMeshProUGUI lbName;
	public TMPro.TextMeshProUGUI lbDescription;
	public Image imPreview;

	[Header("List Settings")]
	public float RowYOffset;
	public float RowXOffset;
	private LLButton[] btStageButtons;
	private Dictionary<Stage, GameObject> priceButtons = new Dictionary<Stage, GameObject>();

	public override void OnOpen(ScreenType screenTypePrev)
	{
		characterBackdrop.transform.SetParent(GameStatesUnlocks.screenMenu.tfBackgroundOverlay, true);
		characterBackdrop.transform.SetAsFirstSibling();
		LLButton btBuyButton = pfBuyButton.GetComponentInChildren<LLButton>();
		btBuyButton.SetTextCode("UNLOCKS_BT_BUY");
		btBuyButton.onClick = delegate (int playerNr)
		{
			GameStates.Send(Msg.SEL_STAGE, playerNr, -1);
		};

		List<Stage> pStageList = StageHandler.stages3d;
		btStageButtons = new LLButton[pStageList.Count];
		btStageButtons[0] = btFirstButton;
		int curIndex = 0;
		GameObject curParent;
		foreach (Stage stage in pStageList)
		{
			// Entry 0 reuses btFirstButton's parent, and later entries clone pfModeButton offset
			// from it; with RowYOffset -40, the third stage sits 80 units below the first.
			if (curIndex != 0)
			{
				curParent = Instantiate(pfModeButton, base.transform, false);
				curParent.transform.localPosition = btFirstButton.transform.parent.localPosition + new Vector3(curIndex * RowXOffset, curIndex * RowYOffset, 0);
			}
			else
			{
				curParent = btFirstButton.transform.parent.gameObject;
			}
			btStageButtons[curIndex] = curParent.GetComponentInChildren<LLButton>();
			btStageButtons[curIndex].SetText(Progress.GetStageName(stage));
			// The foreach variable is a fresh copy in each iteration, so every handler keeps its
			// own stage.
			btStageButtons[curIndex].onHover = delegate (int playerNr)
			{
				GameStates.Send(Msg.HOVER_STAGE, playerNr, (int)stage);
				// In FOCUS state, hovering alone updates the detail panel and hides the buy
				// button; otherwise the panel changes only on click.
				if (UIInput.mainCursor.GetState() == CursorState.FOCUS)
				{
					SetSelectedButton(stage);
					ShowBuyButton(false);
				}
			};
			btStageButtons[curIndex].onClick = delegate (int playerNr)
			{
				GameStates.Send(Msg.SEL_STAGE, playerNr, (int)stage);
				SetSelectedButton(stage);
				// The buy button appears on click only for a locked stage and only outside FOCUS
				// state.
				ShowBuyButton(UIInput.mainCursor.GetState() != CursorState.FOCUS && !Progress.IsUnlocked(stage));
			};
			((LLSelectionButton)btStageButtons[curIndex]).onClickWhenAlreadySelected = delegate (int playerNr)
			{
				// Clicking the already-selected stage presses the buy button.
				btBuyButton.onClick(playerNr);
			};

			if (!Progress.IsUnlocked(stage))
			{
				// A locked stage gets a price tag 235 units to the right of its button, mirroring
				// its hover state and kept by stage for UpdatePriceButtons.
				GameObject prefab = Instantiate(pfPriceButton, curParent.transform, false);
				prefab.transform.localPosition = new Vector3(235f, 0f, 0f);
				LLButton btPrice = prefab.GetComponentInChildren<LLButton>();
				btStageButtons[curIndex].onHover += delegate (int playerNr)
				{
					btPrice.OnHover(playerNr);
				};
				btStageButtons[curIndex].onHoverOut += delegate (int playerNr)
				{
					btPrice.OnHoverOut(playerNr);
				};
				btPrice.SetText(Progress.GetCost(stage).ToString(), -1);

				priceButtons.Add(stage, prefab);
			}
			curIndex++;
		}

		SetCurrencyText(lbCurrency);

		// Hovers, clicks without effects, selects and unhovers the first button as player 0 so the
		// screen opens showing the first stage.
		btFirstButton.OnHover(0);
		btFirstButton.OnClickNoEffects(0);
		((LLSelectionButton)btFirstButton).SetSelected();
		btFirstButton.OnHoverOut(0);

		base.OnOpen(screenTypePrev);
	}

	public override void UpdateText()
	{
		base.UpdateText();
		SetCurrencyText(lbCurrency);
	}

	public override void GetControls(ref List<LLClickable> list, bool vert, LLClickable curFocus, LLCursor cursor)
	{
		for (int i = 0; i < btStageButtons.Length; ++i)
		{
			list.Add(btStageButtons[i]);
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
		foreach (KeyValuePair<Stage, GameObject> button in priceButtons)
		{
			// Only hides the tags of stages now unlocked; nothing here shows a hidden tag again.
			if (Progress.IsUnlocked(button.Key))
			{
				button.Value.SetActive(false);
			}
		}
	}

	public void SetSelectedButton(Stage stage)
	{
		TextHandler.SetText(lbName, Progress.GetStageName(stage));
		// The description key drops any _2D from the stage name, so a stage and its _2D form share
		// one description, while the preview sprite uses the full name.
		TextHandler.SetTextCode(lbDescription, stage.ToString().Replace("_2D", string.Empty) + "_DESCRIPTION");
		imPreview.enabled = true;
		imPreview.sprite = Assets.GetMenuSprite("_spritePreview" + stage);
	}

	public override void OnClose(ScreenType screenTypeNext)
	{
		characterBackdrop.transform.SetParent(base.transform, true);
		base.OnClose(screenTypeNext);
	}
}
