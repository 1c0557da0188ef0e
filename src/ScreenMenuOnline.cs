/*
 * Online submenu: quick match, host and ranked each send a selection message, and the leaderboard
 * button opens the leaderboard directly.
 */
using System.Collections.Generic;

public class ScreenMenuOnline : ScreenBase
{
	public override void OnOpen(ScreenType screenTypePrev)
	{
		base.OnOpen(screenTypePrev);
		this.btQuickMatch.onClick = delegate(int playerNr)
		{
			GameStates.Send(Msg.SEL_QUICKMATCH, playerNr, -1);
		};
		this.btHostGame.onClick = delegate(int playerNr)
		{
			GameStates.Send(Msg.SEL_HOSTGAME, playerNr, -1);
		};
		this.btRanked.onClick = delegate(int playerNr)
		{
			GameStates.Send(Msg.SEL_RANKED, playerNr, -1);
		};
		this.btShowLeaderboard.onClick = delegate(int playerNr)
		{
			// This calls the leaderboard directly instead of sending a message through
			// GameStates.Send.
			GameStates.instance.Leaderboards.ShowLeaderboard();
		};
	}

	public override void UpdateText()
	{
		base.UpdateText();
		int fontSize = TextHandler.GetFontSize("MENU_BTS_ONLINE");
		this.btQuickMatch.SetFontSize(fontSize);
		this.btHostGame.SetFontSize(fontSize);
		this.btQuickMatch.SetTextCode("ONLINE_BT_QUICKMATCH");
		this.btHostGame.SetTextCode("ONLINE_BT_HOST");
		this.btRanked.SetTextCode("ONLINE_BT_RANKED");
		this.btRanked.SetFontSize(fontSize);
		// The leaderboard button takes its font size from its own key, separate from the other
		// three buttons.
		fontSize = TextHandler.GetFontSize("ONLINE_BT_LEADERBOARDS");
		this.btShowLeaderboard.SetTextCode("ONLINE_BT_LEADERBOARDS");
		this.btShowLeaderboard.SetFontSize(fontSize);
	}

	public override void GetControls(ref List<LLClickable> list, bool vert, LLClickable curFocus, LLCursor cursor)
	{
		list.Add(this.btQuickMatch);
		list.Add(this.btHostGame);
		list.Add(this.btRanked);
		list.Add(this.btShowLeaderboard);
	}

	public override LLClickable GetDefaultFocus(LLCursor cursor)
	{
		return this.btQuickMatch;
	}

	public LLButton btQuickMatch;

	public LLButton btHostGame;

	public LLButton btRanked;

	public LLButton btShowLeaderboard;
}
