/*
 * Main menu with online, versus, single, unlocks and options buttons, each of which sends a
 * selection message. Where the platform has no online mode, Awake hides the online button and
 * moves the others up to close the gap. DoUpdate grays the online button whenever its availability
 * changes. The first time the game is ever played, opening this screen saves that fact and then
 * asks for the first-time prompt.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ScreenMenuMain : ScreenBase
{
	private void Awake()
	{
		// The colours are captured before any regraying, so both can be restored later.
		this.onlineColDefault = this.btOnline.colDefault;
		this.onlineColDisabled = this.btOnline.colDisabled;
		if (Platform.current == null || !Platform.current.hasOnline)
		{
			// Each button takes the slot of the one above it. This order reads every target's
			// position before that target is itself moved.
			this.Move(this.btOptions, this.btUnlocks);
			this.Move(this.btUnlocks, this.btSingle);
			this.Move(this.btSingle, this.btVersus);
			this.Move(this.btVersus, this.btOnline);
			this.btOnline.visible = false;
		}
	}

	private void Move(LLControl cFrom, LLControl cTo)
	{
		cFrom.GetComponent<RectTransform>().anchoredPosition = cTo.GetComponent<RectTransform>().anchoredPosition;
	}

	public override void OnOpen(ScreenType screenTypePrev)
	{
		base.OnOpen(screenTypePrev);
		// The online handler is attached only when the platform supports online play.
		if (Platform.current.hasOnline)
		{
			this.btOnline.onClick = delegate(int playerNr)
			{
				GameStates.Send(Msg.SEL_ONLINE, playerNr, -1);
			};
		}
		this.btVersus.onClick = delegate(int playerNr)
		{
			GameStates.Send(Msg.SEL_VERSUS, playerNr, -1);
		};
		this.btSingle.onClick = delegate(int playerNr)
		{
			GameStates.Send(Msg.SEL_SINGLE, playerNr, -1);
		};
		this.btOptions.onClick = delegate(int playerNr)
		{
			GameStates.Send(Msg.SEL_OPTIONS, playerNr, -1);
		};
		this.btUnlocks.onClick = delegate(int playerNr)
		{
			GameStates.Send(Msg.SEL_UNLOCKS, playerNr, -1);
		};
		// The flag is cleared and saved before the prompt is sent, so the prompt appears only
		// once.
		if (SaveData.firstTimePlaying)
		{
			SaveData.firstTimePlaying = false;
			SaveData.Save(SaveDataPart.PROGRESS, SaveDataTarget.SKIP_WHEN_OFFLINE);
			GameStates.Send(Msg.SHOW_FIRST_TIME_PROMPT, -1, -1);
		}
	}

	public override void UpdateText()
	{
		base.UpdateText();
		int fontSize = TextHandler.GetFontSize("MENU_BTS_MAIN");
		this.btOnline.SetFontSize(fontSize);
		this.btVersus.SetFontSize(fontSize);
		this.btSingle.SetFontSize(fontSize);
		this.btOptions.SetFontSize(fontSize);
		this.btUnlocks.SetFontSize(fontSize);
		this.btOnline.SetTextCode("MAIN_BT_ONLINE");
		this.btVersus.SetTextCode("MAIN_BT_VERSUS");
		this.btSingle.SetTextCode("MAIN_BT_SINGLE");
		this.btOptions.SetTextCode("MAIN_BT_OPTIONS");
		this.btUnlocks.SetTextCode("MAIN_BT_UNLOCKS");
	}

	public override void GetControls(ref List<LLClickable> list, bool vert, LLClickable curFocus, LLCursor cursor)
	{
		if (Platform.current.hasOnline)
		{
			list.Add(this.btOnline);
		}
		list.Add(this.btVersus);
		list.Add(this.btSingle);
		list.Add(this.btUnlocks);
		list.Add(this.btOptions);
	}

	public override LLClickable GetDefaultFocus(LLCursor cursor)
	{
		// Focus starts on online unless it is absent or grayed, and then falls back to versus.
		if (Platform.current.hasOnline && !this.onlineGray)
		{
			return this.btOnline;
		}
		return this.btVersus;
	}

	public override void DoUpdate()
	{
		if (Platform.current.hasOnline)
		{
			// Only the colour changes when online becomes unavailable; the click handler stays
			// attached.
			bool onlineUnavailable = Platform.current.OnlineAvailable() != OnlineAvailability.AVAILABLE;
			if (this.onlineGray != onlineUnavailable)
			{
				this.onlineGray = onlineUnavailable;
				this.btOnline.SetColorDefault((!this.onlineGray) ? this.onlineColDefault : this.onlineColDisabled);
			}
		}
	}

	public LLButton btOnline;

	public LLButton btVersus;

	public LLButton btSingle;

	public LLButton btOptions;

	public LLButton btUnlocks;

	private bool onlineGray;

	private Color onlineColDefault;

	private Color onlineColDisabled;
}
