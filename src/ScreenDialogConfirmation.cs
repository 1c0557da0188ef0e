using System.Collections.Generic;
using TMPro;

/// <summary>
/// A question with OK and Cancel: each sends BACK, which closes it, and the caller adds what OK
/// does to btOk.onClick; Back and Esc send BACK too.
/// </summary>
public class ScreenDialogConfirmation : ScreenBase
{
	public TMP_Text lbTitle;
	public TMP_Text lbText;
	public LLButton btOk;
	public LLButton btCancel;

	private int titleSizeDefault;

	public override void OnOpen(ScreenType screenTypePrev)
	{
		titleSizeDefault = (int)lbTitle.fontSize;
		msgEsc = msgCancel = Msg.BACK;
		btOk.onClick = btCancel.onClick = delegate(int playerNr) {
			GameStates.Send(Msg.BACK, playerNr);
		};
		base.OnOpen(screenTypePrev);
	}

	public override void UpdateText()
	{
		btOk.SetTextCode("BT_OK");
		btCancel.SetTextCode("BT_CANCEL");
	}

	/// <summary>A title size of -1 keeps the screen's own size.</summary>
	public void SetText(string title, string text, int titleSize = -1)
	{
		TextHandler.SetText(lbTitle, title);
		TextHandler.SetText(lbText, text);
		lbTitle.fontSize = titleSize > 0 ? titleSize : titleSizeDefault;
	}

	public override void GetControls(ref List<LLClickable> list, bool vert, LLClickable curFocus, LLCursor cursor)
	{
		list.Add(btOk);
		list.Add(btCancel);
	}

	public override LLClickable GetDefaultFocus(LLCursor cursor)
	{
		return btOk;
	}
}
