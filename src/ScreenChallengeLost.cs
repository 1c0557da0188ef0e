/*
 * Shows the lost-match screen in challenge mode with the player's model and the count of continues
 * left. SetInfo is called after opening: with continues left it enables input and focuses
 * Continue, otherwise it hides the buttons and sends QUIT after 5 seconds. Choosing Continue
 * spends one continue, sends SEL_READY, and sends START 3 seconds later. Abort stops whichever
 * timed coroutine is running.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;

public class ScreenChallengeLost : ScreenBase
{
	public TMP_Text lbContinues;
	public Image imTitle, imContinue, imGameOver;
	public LLButton btContinue;
	public LLButton btQuit;
	public CharacterModel characterModel;
	public ModelPreviewUI characterRenderer;

	int nContinues;

	Coroutine coroutine;

	/// <summary>
	/// The negative x scale mirrors the model horizontally.
	/// </summary>
	Vector3 characterRenderScale = new Vector3(-1.25f, 1.25f, 1.25f);

	public override void OnOpen(ScreenType screenTypePrev)
	{
		base.OnOpen(screenTypePrev);

		imTitle.sprite = Assets.GetMenuSprite("_spriteYoureOut");
		imContinue.sprite = Assets.GetMenuSprite("_spriteContinue");
		imGameOver.sprite = Assets.GetMenuSprite("_spriteGameOver");

		btContinue.onClick = OnContinueClick;
		btQuit.onClick = (int playerNr) =>
		{
			GameStates.Send(Msg.QUIT);
		};

		msgEsc = msgCancel = msgMenu = Msg.NONE;
	}

	public override void UpdateText()
	{
		base.UpdateText ();

		btContinue.SetTextCode("LOST_BT_YES");
		btQuit.SetTextCode("LOST_BT_NO");
	}

	public override void GetControls(ref List<LLClickable> list, bool vert, LLClickable curFocus, LLCursor cursor)
	{
		list.Add(btContinue);
		list.Add(btQuit);
	}

	public override LLClickable GetDefaultFocus(LLCursor cursor)
	{
		// No default focus, because SetInfo sets focus itself when continuing is possible.
		return null;
	}

	public void SetInfo(Character character, CharacterVariant variant, int _nContinues)
	{
		nContinues = _nContinues;
		ShowContinues();

		characterModel.characterRenderer = characterRenderer;
		characterModel.characterRenderer.transform.localScale = characterRenderScale;
		characterModel.SetCharacterChallenge(0, character, variant, false);

		if(nContinues > 0)
		{
			imGameOver.gameObject.SetActive(false);
			UIInput.SetControl(UIControl.ALL_CONTROL);
			UIScreen.SetFocus(btContinue);
		}
		else
		{
			imContinue.gameObject.SetActive(false);
			btContinue.visible = btQuit.visible = false;
			coroutine = StartCoroutine(CGameOver());
		}
	}

	void ShowContinues()
	{
		// Counts of 0 and 1 have their own text codes; larger counts are filled into the
		// LOST_TXT_CONTN text.
		if(nContinues == 0)
		{
			TextHandler.SetTextCode(lbContinues, "LOST_TXT_CONT0");
		}
		else if(nContinues == 1)
		{
			TextHandler.SetTextCode(lbContinues, "LOST_TXT_CONT1");
		}
		else
		{
				TextHandler.SetText(lbContinues, TextHandler.Get("LOST_TXT_CONTN", nContinues.ToString()));
		}
	}

	void OnContinueClick(int playerNr)
	{
		// Freezes Continue in its highlighted look and turns off hover feedback and input, so
		// nothing else can be chosen during the 3-second wait.
		btContinue.colDefault = btContinue.colHover;
		btContinue.hoverScale = 0;
		btContinue.catchHover = false;
		btQuit.visible = false;
		UIInput.SetControl(UIControl.NONE);
		coroutine = StartCoroutine(CContinue());
	}

	IEnumerator CContinue()
	{
		// The decrement only changes this screen's own count and label.
		nContinues--;
		ShowContinues();
		GameStates.Send(Msg.SEL_READY);
		yield return new WaitForSeconds(3);
		GameStates.Send(Msg.START);
		coroutine = null;
	}

	IEnumerator CGameOver()
	{
		yield return new WaitForSeconds(5);
		GameStates.Send(Msg.QUIT);
		coroutine = null;
	}

	public void Abort()
	{
		if(coroutine != null)
		{
			StopCoroutine(coroutine);
			coroutine = null;
		}
	}
}
