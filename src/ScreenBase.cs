/*
 * Base class for UI screens. It holds the screen's type, layer and active flag. DoUpdate turns
 * ESC, MENU and BACK input into the messages a screen configures, sent through GameStates. A
 * static timestamp lets only one such message go out per Time.time value across all screens. The
 * class also provides scale and slide animation koroutines, a countdown display and currency
 * formatting. Its virtual hooks for focus and navigation return nothing by default.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class ScreenBase : KoroutineBehaviour
{
	[NonSerialized]
	public ScreenType screenType;
	[NonSerialized]
	public int layer;
	[NonSerialized]
	public bool isActive;

	protected Msg msgEsc;
	protected Msg msgMenu;
	protected Msg msgCancel;
	/// <summary>
	/// Shared by every screen, so a press handled on one screen cannot send a second message from
	/// another screen in the same frame.
	/// </summary>
	static float lastGlobalSent;

	/// <summary>
	/// Switching enabled along with isActive also starts or stops Unity's per-frame callbacks for
	/// the screen.
	/// </summary>
	public virtual void SetActive(bool active)
	{
		isActive = active;
		enabled = active;
	}

	public bool GetActive ()
	{
		return isActive;
	}

	public virtual void OnOpen (ScreenType screenTypePrev)
	{
		UpdateText ();
	}

	public virtual void UpdateText ()
	{
	}

	public virtual void OnClose (ScreenType screenTypeNext)
	{
		// Closing destroys the whole screen GameObject by default.
		Destroy (gameObject);
	}

	public virtual void DoUpdate ()
	{
		// Process input commands
		if (UIScreen.blockGlobalInput)
			return;

		// When UIScreen.blockGlobalInput is false, ESC is always checked on the combined
		// controller and sends msgEsc with no player (-1).
		Controller controller = Controller.all;

		if (controller.GetButtonDown (InputAction.ESC)) {
			SendGlobal (msgEsc, -1);
		}

		// MENU and BACK are checked only when the screen has configured at least one of the two
		// messages.
		if (msgMenu != Msg.NONE || msgCancel != Msg.NONE) {
			if (UIInput.uiControl == UIControl.PLAYER_POINTERS) {
				// We're on a multi-player menu so just check all player inputs for both messages
				for (int playerNr = 0; playerNr < 4; ++playerNr) {
					Player player = Player.Get (playerNr);

					// On pointer-driven menus, a player whose cursor is missing or hidden is
					// ignored.
					if (UIInput.uiControl == UIControl.PLAYER_POINTERS && (player.cursor == null || player.cursor.state == CursorState.HIDDEN))
						continue;

					if (player.controller.GetButtonDown (InputAction.MENU))
						SendGlobal (msgMenu, playerNr);
					// A right mouse click counts as BACK only when that player's controller
					// includes the mouse.
					if (player.controller.GetButtonDown (InputAction.BACK) || (player.controller.IncludesMouse() && Input.GetMouseButtonDown (1)))
						SendGlobal (msgCancel, playerNr);
				}
			}
			else {
				Controller c = Controller.all;
				// We're on a shared single-player menu so just check all player inputs for both messages
				if(c.GetButtonDown (InputAction.MENU)) {
					SendGlobal (msgMenu, -1);
				}
				if (Controller.all.GetButtonDown (InputAction.BACK) || (Platform.current.hasMouseKeyboard && Input.GetMouseButtonDown (1))) {
					SendGlobal (msgCancel, -1);
				}
			}
		}
	}

	protected virtual void SendGlobal (Msg msg, int playerNr)
	{
		// Sends at most once per Time.time value. A second call in the same frame finds
		// lastGlobalSent equal to Time.time and is dropped, and Msg.NONE is never sent.
		if (msg != Msg.NONE && ScreenBase.lastGlobalSent < Time.time) {
			ScreenBase.lastGlobalSent = Time.time;
			GameStates.Send (msg, playerNr, -1);
		}
	}

    protected IEnumerator KAnimScale(float dur, Transform tf, float scale1, float scale2)
    {
		// The finally block passes this id to StopKoroutine, so that call runs whether the loop
		// ends, breaks early or the koroutine is stopped.
		KoroutineId kId = SetFinalizer();
		try {
			for (float f = 0.0f; f < 1.0f; f += Time.deltaTime / dur)
			{
				tf.localScale = Mathf.Lerp(scale1, scale2, f) * Vector3.one;
				yield return null;
				// The transform can be destroyed between frames. The check runs after each yield,
				// so the loop stops before touching a destroyed object.
				if (tf == null) {
					yield break;
				}
			}
			// Snaps to the exact end scale, since the last lerp step usually stops short of f = 1.
			tf.localScale = scale2 * Vector3.one;
		}
		finally {
			StopKoroutine(kId, true);
		}
    }

    protected IEnumerator KAnimHor(float dur, Transform tf, float x1, float x2)
    {
		KoroutineId kId = SetFinalizer();
		try {
	        Vector3 pos1 = tf.localPosition;
	        pos1.x = x1;
	        // The target is truncated to whole units, while the start is not. For example, x2 =
	        // 12.7 ends at x 12.
	        Vector3 pos2 = new Vector3((int)x2, (int)pos1.y, (int)pos1.z);
	        for (float f = 0.0f; f < 1.0f; f += Time.deltaTime / dur)
			{
				tf.localPosition = Vector3.Lerp(pos1, pos2, f);
				yield return null;
				if (tf == null) {
					yield break;
				}
			}
	        tf.localPosition = pos2;
		}
		finally {
			StopKoroutine(kId, true);
		}
    }

    protected IEnumerator KAnimVert(float dur, Transform tf, float y1, float y2)
    {
		KoroutineId kId = SetFinalizer();
		try {
	        Vector3 pos1 = tf.localPosition;
	        pos1.y = y1;
	        Vector3 pos2 = new Vector3((int)pos1.x, (int)y2, (int)pos1.z);
	        for (float f = 0.0f; f < 1.0f; f += Time.deltaTime / dur)
			{
				tf.localPosition = Vector3.Lerp(pos1, pos2, f);
				yield return null;
				if (tf == null) {
					yield break;
				}
			}
	        tf.localPosition = pos2;
		}
		finally {
			StopKoroutine(kId, true);
		}
    }

	/// <summary>
	/// The voice announcement plays only for 1 to 10. Values 1 to 9 show one digit at x 0. Larger
	/// values show two digits at x -32 and +32; for example, 25 shows 2 and 5.
	/// </summary>
	public void ShowCountDown (int secs, bool withVoice = true)
	{
		if (secs > 0 && secs < 11) {
			if (withVoice) {
				AudioHandler.PlayAnnounce (secs);
			}
		}

		if(secs <= 0) {
		} else if (secs < 10) {
			StartKoroutine(KShowCountDown (secs, 0));
		} else {
			StartKoroutine(KShowCountDown (secs/10, -32));
			StartKoroutine(KShowCountDown (secs%10, 32));
		}
	}

	IEnumerator KShowCountDown (int secs, float x)
	{
		float y = 125;
		RectTransform tfNumber = LLControl.CreateImage(UIScreen.tfUIRoot, 
			Assets.GetGameSprite("_spriteBurstNumbers", secs),
			x, y).rectTransform;
		// The finalizer destroys the number image when the koroutine is stopped.
		KoroutineId kId = SetFinalizer(() => {
            Destroy(tfNumber.gameObject);
        });

		// The digit shrinks from triple size to normal over 0.15 seconds and is then held for 0.8
		// seconds.
		yield return StartKoroutine(kId, KAnimScale (0.15f, tfNumber, 3, 1));
		yield return new WaitForSeconds (0.8f);
		StopKoroutine(kId, true);
	}

	public virtual void BringToFront()
	{
		transform.SetAsLastSibling ();
	}

	public void SetCurrencyText (TMPro.TextMeshProUGUI ui)
	{
		int currency = Progress.GetCurrency ();

		string s = currency.ToString();

		// Pads to three digits: 7 becomes "007" and 42 becomes "042". Values of 100 and above are
		// left unpadded.
		if (currency < 10) {
            s = "00" + s;
		}
		else if (currency < 100) {
            s = "0" + s;
		}
		ui.SetText (s);
	}

	/// <summary>
	/// Navigation hooks for subclasses. By default they add no controls, report no direct move and
	/// give no default focus.
	/// </summary>
	public virtual void GetControls (ref List<LLClickable> list, bool vert, LLClickable curFocus, LLCursor cursor)
	{
	}

	public virtual bool DirectMove (Vector2 move, LLClickable curFocus, bool shouldMove)
	{
		return false;
	}

	public virtual LLClickable GetDefaultFocus (LLCursor cursor)
	{
		return null;
	}
}
