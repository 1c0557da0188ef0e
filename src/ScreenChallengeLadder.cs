/*
 * Shows the challenge ladder screen between matches: the player's model on the left, the next
 * opponent on the right, and a row of diamonds for ladder progress with the current one pulsing.
 * ShowMatch builds the progress row and starts a coroutine chain, kept in coroutine1, that fills
 * both sides, slides the opponent panel in from off-screen and then waits in CDone. The two-match
 * overload first shows the old opponent, slides it out, swaps in the new one, scrolls the stripe
 * and slides back in. OnOpen must run before ShowMatch because it records the panel's on-screen x.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class ScreenChallengeLadder : ScreenBase
{
	public TMPro.TMP_Text lbOpponent;
	public Image[] imPlayers;
	public RawImage rawStripe;
	public Transform tfPanelOpponent;
	public Transform tfPanelProgress;
	public RectTransform rtfProgressLine;
	public CharacterModel[] characterModels;
	public ModelPreviewUI[] characterRenderers;

	/// <summary>
	/// On-screen x of the opponent panel, taken from its layout position in OnOpen; the slides move
	/// between this and panelOpponentXOut.
	/// </summary>
	private float panelOpponentXIn;
	private float panelOpponentXOut;

	/// <summary>
	/// Diamond of the current match in the progress row; DoUpdate pulses its scale whenever this is
	/// set.
	/// </summary>
	private Transform curDiamond;

	public float diamondSpacing = 42;

	Vector3 characterRenderScale = new Vector3(1.25f, 1.25f, 1.25f);

	/// <summary>
	/// coroutine1 holds the outer ShowMatch sequence and coroutine2 the inner step it is waiting
	/// on, so Abort can stop both levels.
	/// </summary>
	private Coroutine coroutine1, coroutine2;

	public override void OnOpen(ScreenType screenTypePrev)
	{
		base.OnOpen(screenTypePrev);

		panelOpponentXIn = tfPanelOpponent.localPosition.x;
		// Fixed local x the panel sits at while hidden, the end point of CSlideOut and the start
		// point of CSlideIn.
		panelOpponentXOut = 1150;

		// Escape, cancel and menu do nothing until CDone sets them to START.
		msgEsc = msgCancel = msgMenu = Msg.NONE;
	}

	public void ShowMatch(int challengeNr, Character playerCharacter, CharacterVariant playerVariant, ChallengeMatch match)
	{
		CreateProgressLine(challengeNr);

		// The panel is parked off-screen so this sequence can slide it in; the two-match overload
		// leaves it in place because it starts by sliding out.
		Vector3 pos = tfPanelOpponent.localPosition;
		pos.x = panelOpponentXOut;
		tfPanelOpponent.localPosition = pos;

		coroutine1 = StartCoroutine(CShowMatch(playerCharacter, playerVariant, match));
	}

	public void ShowMatch(int challengeNr, Character playerCharacter, CharacterVariant playerVariant, ChallengeMatch matchOld, ChallengeMatch matchNew)
	{
		CreateProgressLine(challengeNr);

		coroutine1 = StartCoroutine(CShowMatch(playerCharacter, playerVariant, matchOld, matchNew));
	}

	IEnumerator CShowMatch(Character playerCharacter, CharacterVariant playerVariant, ChallengeMatch matchOld, ChallengeMatch matchNew)
	{
		// The right side is filled from matchOld, so the previous opponent is on view before the
		// swap.
		yield return coroutine2 = StartCoroutine(CShowLeft(playerCharacter, playerVariant, matchNew));
		yield return coroutine2 = StartCoroutine(CShowRight(playerCharacter, playerVariant, matchOld));

		yield return new WaitForSeconds(0.3f);

		yield return StartCoroutine(CSlideOut());
		// The panel is off-screen at this point, so the new opponent is swapped in out of view.
		yield return coroutine2 = StartCoroutine(CShowRight(playerCharacter, playerVariant, matchNew));

		yield return new WaitForSeconds(0.2f);

		yield return coroutine2 = StartCoroutine(CScroll());

		yield return new WaitForSeconds(0.2f);

		yield return StartCoroutine(CSlideIn());

		yield return coroutine2 = StartCoroutine(CDone(matchNew.voiceCharacter, playerCharacter, matchNew.voice));
		// Cleared here only when the sequence runs to its end; Abort clears it otherwise.
		coroutine1 = null;
	}

	IEnumerator CShowLeft(Character playerCharacter, CharacterVariant playerVariant, ChallengeMatch match)
	{
		characterModels[0].SetVisible(true);
		characterModels[0].characterRenderer = characterRenderers[0];
		characterModels[0].characterRenderer.transform.localScale = characterRenderScale;
		characterModels[0].SetCharacterChallenge(0, playerCharacter, playerVariant, false);
		yield break;
	}

	IEnumerator CShowRight(Character playerCharacter, CharacterVariant playerVariant, ChallengeMatch match)
	{
		characterModels[1].characterRenderer = characterRenderers[1];
		characterModels[1].characterRenderer.transform.localScale = characterRenderScale;
		characterModels[1].characterRenderer.gameObject.SetActive(true);
		// In a SHADOW match the opponent is the player's own character with the first opponent's
		// variant, and the name label reads ???.
		Character opponent = (match.special == ChallengeSpecial.SHADOW)? playerCharacter: match.opponents[0].character;
		CharacterVariant opponentVariant = match.opponents[0].variant;
		// A non-shadow mirror match with the same variant takes the next variant value so the two
		// models differ, e.g. player variant 0 against the same character with variant 0 shows
		// variant 1.
		if(opponent == playerCharacter && opponentVariant == playerVariant && match.special != ChallengeSpecial.SHADOW)
		{
			opponentVariant = (CharacterVariant)((int)opponentVariant + 1);
		}
		characterModels[1].SetCharacterChallenge(2, opponent, opponentVariant, true);

		lbOpponent.text = GetOpponentName(match);
		yield break;
	}

	IEnumerator CShowMatch(Character playerCharacter, CharacterVariant playerVariant, ChallengeMatch match)
	{
		yield return coroutine2 = StartCoroutine(CShowLeft(playerCharacter, playerVariant, match));
		yield return coroutine2 = StartCoroutine(CShowRight(playerCharacter, playerVariant, match));

		yield return new WaitForSeconds(0.2f);

		yield return StartCoroutine(CSlideIn());

		yield return coroutine2 = StartCoroutine(CDone(match.voiceCharacter, playerCharacter, match.voice));
		coroutine1 = null;
	}

	IEnumerator CDone(Character voiceCharacter, Character voiceCharacterAlt, Voice voice)
	{
		if(voice != Voice.NONE)
			AudioHandler.PlayVoice(voiceCharacter != Character.NONE? voiceCharacter: voiceCharacterAlt, voice);
		msgEsc = msgMenu = msgCancel = Msg.START;
		// Waits 4 seconds; each frame with a button press sends START, and if the state is still
		// CHALLENGE_LADDER afterward, START is sent anyway.
		for(float t = 0; t < 4; t += Time.deltaTime)
		{
			if(InputHandler.GetAnyButtonDown())
			{
				GameStates.Send(Msg.START);
			}
			yield return null;
		}
		if(GameStates.GetCurrent() == GameState.CHALLENGE_LADDER)
		{
			GameStates.Send(Msg.START);
		}
		coroutine2 = null;
	}

	string GetOpponentName(ChallengeMatch match)
	{
		string opponentName;
		// Defaults to the first opponent's name; the special match types below replace it.
		opponentName = Assets.GetCharacterName(match.opponents[0].character);
		switch(match.special)
		{
		case ChallengeSpecial.TEAM:
			// TEAM names read opponents 2 and 1, so a TEAM match needs at least three opponent
			// entries.
			opponentName = Assets.GetCharacterName(match.opponents[2].character) + " & " + Assets.GetCharacterName(match.opponents[1].character);
			break;
		case ChallengeSpecial.POINTS:
			opponentName = TextHandler.Get("CHAL_TXT_POINTS");
			break;
		case ChallengeSpecial.STRIKERS:
			opponentName = TextHandler.Get("CHAL_TXT_STRIKERS");
			break;
		case ChallengeSpecial.SHADOW:
			opponentName = "???";
			break;
		}

		return opponentName;
	}

	IEnumerator CSlideOut()
	{
		yield return StartKoroutine(KAnimHor(0.2f, tfPanelOpponent, panelOpponentXIn, panelOpponentXOut));
	}

	IEnumerator CSlideIn()
	{
		yield return StartKoroutine(KAnimHor(0.2f, tfPanelOpponent, panelOpponentXOut, panelOpponentXIn));
	}

	IEnumerator CScroll()
	{
		float dur = 0.6f;
		// Moves the stripe texture's vertical UV offset from 0 towards 1 over 0.6 seconds, then
		// resets it to 0.
		for(float f = 0; f < 1; f += Time.deltaTime / dur)
		{
			SetScroll(f);
			yield return null;
		}
		SetScroll(0);
		coroutine2 = null;
	}

	void SetScroll(float f)
	{
		Rect rect = rawStripe.uvRect;
		rect.y = f;
		rawStripe.uvRect = rect;
	}

	void CreateProgressLine(int curMatch)
	{
		int nMatches = GameStatesChallenge.GetNMatches();

		// The line spans from the first diamond to the last: with 5 matches and spacing 42 it is
		// 168 wide, centred at x 84 so it begins at the first diamond at x 0.
		float width = (nMatches - 1) * diamondSpacing;
		rtfProgressLine.localPosition = new Vector3(width * 0.5f, 0);
		rtfProgressLine.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);

		for(int i = 0; i < nMatches; i++)
		{
			// Subtracting one from either index for the current match picks its completed sprite.
			int index = (i == nMatches - 1)? 1: 3;	//end of row or middle of row
			if(i == curMatch)
			{
				index--;	//completed
			}
			Sprite sp = Assets.GetMenuSprite("_spriteLadderDiamond", index);
			Image im = LLControl.CreateImage(tfPanelProgress, sp, i * diamondSpacing, 0);
			if(i == curMatch)
			{
				curDiamond = im.transform;
			}
		}

		//bring current diamond forward
		curDiamond.SetAsLastSibling();
	}

	public override void DoUpdate()
	{
		base.DoUpdate();

		if(curDiamond != null)
		{
			float period = 0.5f;
			// Over each 0.5-second period a rises from 0 to 2 and is folded into a 0-1-0 triangle,
			// so the scale pulses between 1 and 1.7; e.g. 0.125 s into a period a is 0.5 and the
			// scale 1.35.
			float a = (Time.time % period) / period * 2;	//0 to 2
			if(a > 1)
			{
				a = 2 - a;	//1 to 0
			}
			curDiamond.localScale = Vector3.one * (1 + a * 0.7f);
		}
	}

	public void Abort()
	{
		if(coroutine1 != null)
		{
			// The outer sequence is stopped before the step in progress, and the null checks let
			// Abort be called when nothing is running.
			StopCoroutine(coroutine1);
			coroutine1 = null;
		}
		if(coroutine2 != null)
		{
			StopCoroutine(coroutine2);
			coroutine2 = null;
		}
	}
}
