using TMPro;

/// <summary>
/// A message with a title and one button; the button, Back and Esc dismiss it (BACK to the
/// state). AutoClose dismisses it after some seconds.
/// </summary>
public class ScreenDialog : ScreenBase
{
	public TMP_Text lbTitle;
	public TMP_Text lbText;
	public LLButton btOk;

	private int titleSizeDefault;

	public override void OnOpen(ScreenType screenTypePrev)
	{
		titleSizeDefault = (int)lbTitle.fontSize;
		msgEsc = msgCancel = Msg.BACK;
		btOk.onClick = delegate(int playerNr) {
			GameStates.Send(Msg.BACK, playerNr);
		};
		btOk.visible = false;
		base.OnOpen(screenTypePrev);
	}

	/// <summary>A title size of -1 keeps the screen's own size.</summary>
	public void SetText(string title, string text, int titleSize = -1)
	{
		TextHandler.SetText(lbTitle, title);
		TextHandler.SetText(lbText, text);
		lbTitle.fontSize = titleSize > 0 ? titleSize : titleSizeDefault;
	}

	/// <summary>Shows the button, labelled text, or OK when text is empty.</summary>
	public void ShowButton(string text)
	{
		btOk.visible = true;
		btOk.SetText(string.IsNullOrEmpty(text) ? TextHandler.Get("BT_OK") : text);
	}

	public void AutoClose(float seconds)
	{
		GameStates.SendAfter(seconds, new Message(Msg.BACK));
	}

	public override void GetControls(ref System.Collections.Generic.List<LLClickable> list, bool vert, LLClickable curFocus, LLCursor cursor)
	{
		if (btOk.visible) {
			list.Add(btOk);
		}
	}

	public override LLClickable GetDefaultFocus(LLCursor cursor)
	{
		return btOk.visible ? btOk : null;
	}
}
