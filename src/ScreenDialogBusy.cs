using System.Collections.Generic;
using TMPro;

/// <summary>
/// Shown while something online is going on: a status text and a Cancel button; Cancel, Back or
/// Esc set aborted, which the waiting code checks.
/// </summary>
public class ScreenDialogBusy : ScreenBase
{
	public TMP_Text lbText;
	public LLButton btCancel;

	[System.NonSerialized]
	public bool aborted;

	public override void OnOpen(ScreenType screenTypePrev)
	{
		btCancel.onClick = delegate(int playerNr) {
			aborted = true;
		};
		base.OnOpen(screenTypePrev);
	}

	public override void UpdateText()
	{
		btCancel.SetTextCode("BT_CANCEL");
	}

	public void SetText(string text)
	{
		TextHandler.SetText(lbText, text);
	}

	public override void DoUpdate()
	{
		base.DoUpdate();
		if (Controller.all.GetButtonDown(InputAction.BACK) || Controller.all.GetButtonDown(InputAction.ESC)) {
			aborted = true;
		}
	}

	public override void GetControls(ref List<LLClickable> list, bool vert, LLClickable curFocus, LLCursor cursor)
	{
		list.Add(btCancel);
	}

	public override LLClickable GetDefaultFocus(LLCursor cursor)
	{
		return btCancel;
	}
}
