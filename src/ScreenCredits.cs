using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The credits roll up over the background with the credits music, then DONE goes to the state;
/// Back, Esc or Menu send QUIT.
/// </summary>
public class ScreenCredits : ScreenBase
{
	public Image imBackground;
	public TMP_Text lbCredits;
	public RectTransform tfRoll;
	public float rollDuration = 30f;
	public float rollFrom = -720f;
	public float rollTo = 1600f;

	private Coroutine coRoll;

	public override void OnOpen(ScreenType screenTypePrev)
	{
		base.OnOpen(screenTypePrev);
		msgEsc = msgMenu = msgCancel = Msg.QUIT;
		AudioHandler.PlayMusicCredits();
		coRoll = StartCoroutine(CRoll());
	}

	public override void UpdateText()
	{
		TextHandler.SetTextCode(lbCredits, "CREDITS_TXT");
	}

	private IEnumerator CRoll()
	{
		for (float f = 0f; f < 1f; f += Time.deltaTime / rollDuration) {
			tfRoll.anchoredPosition = new Vector2(tfRoll.anchoredPosition.x, Mathf.Lerp(rollFrom, rollTo, f));
			yield return null;
		}
		coRoll = null;
		GameStates.Send(Msg.DONE);
	}

	public void Abort()
	{
		if (coRoll != null) {
			StopCoroutine(coRoll);
			coRoll = null;
		}
	}
}
