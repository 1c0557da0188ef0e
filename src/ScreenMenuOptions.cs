/*
 * Options submenu: five buttons each send their own selection message and share one font size key,
 * with focus starting on the game button.
 */
using System.Collections.Generic;

public class ScreenMenuOptions : ScreenBase
{
	public override void OnOpen(ScreenType screenTypePrev)
	{
		base.OnOpen(screenTypePrev);
		this.btGame.onClick = delegate(int playerNr)
		{
			GameStates.Send(Msg.SEL_GAME, playerNr, -1);
		};
		this.btInput.onClick = delegate(int playerNr)
		{
			GameStates.Send(Msg.SEL_INPUT, playerNr, -1);
		};
		this.btAudio.onClick = delegate(int playerNr)
		{
			GameStates.Send(Msg.SEL_AUDIO, playerNr, -1);
		};
		this.btVideo.onClick = delegate(int playerNr)
		{
			GameStates.Send(Msg.SEL_VIDEO, playerNr, -1);
		};
		this.btCredits.onClick = delegate(int playerNr)
		{
			GameStates.Send(Msg.SEL_CREDITS, playerNr, -1);
		};
	}

	public override void UpdateText()
	{
		base.UpdateText();
		// All five buttons share the size from MENU_BTS_OPTIONS, so their text stays uniform after
		// a language change.
		int fontSize = TextHandler.GetFontSize("MENU_BTS_OPTIONS");
		this.btGame.SetFontSize(fontSize);
		this.btInput.SetFontSize(fontSize);
		this.btAudio.SetFontSize(fontSize);
		this.btVideo.SetFontSize(fontSize);
		this.btCredits.SetFontSize(fontSize);
		this.btGame.SetTextCode("OPTIONS_BT_GAME");
		this.btInput.SetTextCode("OPTIONS_BT_INPUT");
		this.btAudio.SetTextCode("OPTIONS_BT_AUDIO");
		this.btVideo.SetTextCode("OPTIONS_BT_VIDEO");
		this.btCredits.SetTextCode("OPTIONS_BT_CREDITS");
	}

	public override void GetControls(ref List<LLClickable> list, bool vert, LLClickable curFocus, LLCursor cursor)
	{
		list.Add(this.btGame);
		list.Add(this.btInput);
		list.Add(this.btAudio);
		list.Add(this.btVideo);
		list.Add(this.btCredits);
	}

	public override LLClickable GetDefaultFocus(LLCursor cursor)
	{
		// Focus starts on the game button, the first entry in the control list.
		return this.btGame;
	}

	public LLButton btGame;

	public LLButton btInput;

	public LLButton btAudio;

	public LLButton btVideo;

	public LLButton btCredits;
}
