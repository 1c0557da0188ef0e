using System.Collections.Generic;

/// <summary>
/// Versus submenu: one button per mode of a local match; each sends its mode's message and focus
/// starts on the first. Locked modes are not offered.
/// </summary>
public class ScreenMenuVersus : ScreenBase
{
	public LLButton btRoyale;
	public LLButton bt1v1;
	public LLButton btTeams;
	public LLButton btStrikers;
	public LLButton btVolley;

	public override void OnOpen(ScreenType screenTypePrev)
	{
		base.OnOpen(screenTypePrev);
		// Assigning rather than adding replaces the handlers on each open, so reopening the menu
		// never sends a mode twice.
		btRoyale.onClick = delegate(int playerNr) {
			GameStates.Send(Msg.SEL_ROYALE, playerNr);
		};
		bt1v1.onClick = delegate(int playerNr) {
			GameStates.Send(Msg.SEL_1V1, playerNr);
		};
		btTeams.onClick = delegate(int playerNr) {
			GameStates.Send(Msg.SEL_TEAMS, playerNr);
		};
		btStrikers.onClick = delegate(int playerNr) {
			GameStates.Send(Msg.SEL_STRIKERS, playerNr);
		};
		btVolley.onClick = delegate(int playerNr) {
			GameStates.Send(Msg.SEL_VOLLEY, playerNr);
		};
		// Checked on every open, so a mode unlocked since the last visit shows up.
		btStrikers.SetActive(Progress.IsUnlocked(UnlockableMode.STRIKERS));
		btVolley.SetActive(Progress.IsUnlocked(UnlockableMode.VOLLEYBALL));
	}

	public override void UpdateText()
	{
		base.UpdateText();
		// One size for all five buttons, so they match.
		int size = TextHandler.GetFontSize("MENU_BTS_VERSUS");
		btRoyale.SetTextCode("VERSUS_BT_ROYALE");
		bt1v1.SetTextCode("VERSUS_BT_1V1");
		btTeams.SetTextCode("VERSUS_BT_TEAMS");
		btStrikers.SetTextCode("VERSUS_BT_STRIKERS");
		btVolley.SetTextCode("VERSUS_BT_VOLLEY");
		foreach (LLButton bt in new[] { btRoyale, bt1v1, btTeams, btStrikers, btVolley }) {
			bt.SetFontSize(size);
		}
	}

	public override void GetControls(ref List<LLClickable> list, bool vert, LLClickable curFocus, LLCursor cursor)
	{
		list.Add(btRoyale);
		list.Add(bt1v1);
		list.Add(btTeams);
		list.Add(btStrikers);
		list.Add(btVolley);
	}

	public override LLClickable GetDefaultFocus(LLCursor cursor)
	{
		// Always Royale, whichever screen came before.
		return btRoyale;
	}
}
