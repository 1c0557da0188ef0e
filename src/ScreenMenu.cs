/*
 * Shared frame of the menu screens: a back/quit button, an account button, and title, level,
 * version and logged-in labels. On open it records each text label's material, so that after a
 * language change UpdateText can restore those materials before redrawing the player info, title
 * and version. EnableQuit decides whether the back button sends BACK or QUIT and hides it where
 * the platform cannot quit. EnableSwitchUser turns the account button on or off. SetPlayer and
 * SetTitleCode store state that UpdateText applies again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ScreenMenu : ScreenBase
{
	public override void OnOpen(ScreenType screenTypePrev)
	{
		// Every text label, inactive ones included, is keyed to its shared material; reopening
		// overwrites the entries.
		foreach (TMPro.TMP_Text tmp_Text in base.GetComponentsInChildren<TMPro.TMP_Text>(true))
		{
			this.defaultLabelMaterials[tmp_Text] = tmp_Text.fontSharedMaterial;
		}
		base.OnOpen(screenTypePrev);
		// Both back-button images are looked up by child name on every open.
		this.backBtnBackground = base.transform.Find("exitButton").GetComponent<UnityEngine.UI.Image>();
		this.backBtnSelect = base.transform.Find("exitButtonSelect").GetComponent<UnityEngine.UI.Image>();
		TextHandler.SetText(this.lbLoggedIn, TextHandler.Get("MAIN_TXT_LOGGED_IN", new string[]
		{
			string.Empty
		}));
		this.btBack.onClick = new LLClickable.ControlDelegate(this.BackClick);
		// The font size is captured so that SetTitle and SetTitleCode can restore it.
		this.titleSize = this.lbTitle.fontSize;
		// EnableQuit uses the images found above, so it must come after those lookups.
		this.EnableSwitchUser(false);
		this.EnableQuit(false);
		ScreenMenu screenMenu = this;
		ScreenMenu screenMenu2 = this;
		Msg msgCancel = Msg.BACK;
		Msg msgCancel2 = msgCancel;
		screenMenu2.msgCancel = msgCancel;
		// The chained assignment sets both msgEsc and msgCancel to BACK.
		screenMenu.msgEsc = msgCancel2;
	}

	public override void UpdateText()
	{
		// Materials are restored only when the language has changed since the last call.
		if (this.languagePrev != TextHandler.Language)
		{
			this.languagePrev = TextHandler.Language;
			foreach (KeyValuePair<TMPro.TMP_Text, Material> keyValuePair in this.defaultLabelMaterials)
			{
				if (!(keyValuePair.Key == null) && !(keyValuePair.Value == null))
				{
					keyValuePair.Key.fontSharedMaterial = keyValuePair.Value;
				}
			}
		}
		base.UpdateText();
		this.UpdatePlayerInfo();
		// A title set by text code is applied again so it follows the language; a title set as
		// literal text is left alone.
		if (!string.IsNullOrEmpty(this.titleCode))
		{
			this.SetTitleCode(this.titleCode);
		}
		TextHandler.SetText(this.lbVersion, TextHandler.Get("MAIN_TXT_VERSION", new string[]
		{
			Assets.version
		}));
	}

	public override void GetControls(ref List<LLClickable> list, bool vert, LLClickable curFocus, LLCursor cursor)
	{
		list.Add(this.btBack);
		if (Platform.current.canSwitchUser)
		{
			list.Add(this.btAccount);
		}
	}

	public override LLClickable GetDefaultFocus(LLCursor cursor)
	{
		return null;
	}

	private void BackClick(int playerNr)
	{
		if (this.useQuit)
		{
			GameStates.Send(Msg.QUIT, playerNr, -1);
		}
		else
		{
			GameStates.Send(Msg.BACK, playerNr, -1);
		}
	}

	public void EnableQuit(bool quit)
	{
		this.useQuit = quit;
		this.btBack.visible = true;
		this.backBtnBackground.enabled = true;
		this.backBtnSelect.enabled = true;
		// On a platform that cannot quit, quit mode hides the button and both images; otherwise
		// the button shows with its select image off.
		if (quit && !Platform.current.canQuit)
		{
			this.btBack.visible = false;
			this.backBtnBackground.enabled = false;
			this.backBtnSelect.enabled = false;
		}
		else
		{
			this.backBtnSelect.enabled = false;
		}
	}

	public void EnableSwitchUser(bool enable)
	{
		if (enable)
		{
			this.btAccount.onClick = delegate(int playerNr)
			{
				GameStates.Send(Msg.SEL_USER, playerNr, -1);
			};
			// Enabled means a click handler, size 20 and white; disabled means no handler, size 14
			// and the disabled colour.
			this.btAccount.SetFontSize(20);
			this.btAccount.colDefault = Color.white;
		}
		else
		{
			this.btAccount.onClick = null;
			this.btAccount.SetFontSize(14);
			this.btAccount.colDefault = this.btAccount.colDisabled;
		}
		this.btAccount.SetActive(enable);
	}

	public void SetTitleCode(string textCode)
	{
		TextHandler.SetTextCode(this.lbTitle, textCode);
		this.titleCode = textCode;
		this.lbTitle.fontSize = this.titleSize;
	}

	public void SetTitle(string text)
	{
		TextHandler.SetText(this.lbTitle, text);
		this.titleCode = string.Empty;
		this.lbTitle.fontSize = this.titleSize;
	}

	public void SetPlayer(string name, int level)
	{
		this.playerName = name;
		// The level is shown 1-based, so level 0 displays as "1".
		this.playerLevel = (level + 1).ToString();
		this.UpdatePlayerInfo();
	}

	public void UpdatePlayerInfo()
	{
		string text = string.Empty;
		// With no player name, the not-logged-in text goes on the button and the level label is
		// cleared, unless that text comes back empty or starting with "[".
		if (string.IsNullOrEmpty(this.playerName))
		{
			text = TextHandler.Get("MAIN_TXT_NO_LOGGED_IN", true);
		}
		if (text != string.Empty && !text.StartsWith("["))
		{
			this.btAccount.SetText(text, -1);
			TextHandler.SetText(this.lbLevel, string.Empty);
		}
		else
		{
			// In that fallback, a nameless player shows "???" where users can be switched, and a
			// blank otherwise; the level label is always filled.
			if (string.IsNullOrEmpty(this.playerName))
			{
				if (Platform.current.canSwitchUser)
				{
					this.btAccount.SetText("???", -1);
					TextHandler.SetText(this.lbLoggedIn, TextHandler.Get("MAIN_TXT_LOGGED_IN", new string[]
					{
						string.Empty
					}));
				}
				else
				{
					this.btAccount.SetText(string.Empty, -1);
					TextHandler.SetText(this.lbLoggedIn, string.Empty);
				}
			}
			else
			{
				TextHandler.SetText(this.lbLoggedIn, TextHandler.Get("MAIN_TXT_LOGGED_IN", new string[]
				{
					string.Empty
				}));
				this.btAccount.SetText(this.playerName, -1);
			}
			TextHandler.SetText(this.lbLevel, TextHandler.Get("MAIN_TXT_LEVEL", new string[]
			{
				this.playerLevel
			}));
		}
	}

	private Dictionary<TMPro.TMP_Text, Material> defaultLabelMaterials = new Dictionary<TMPro.TMP_Text, Material>();

	public LLButton btBack;

	public LLButton btAccount;

	public TMPro.TMP_Text lbTitle;

	public TMPro.TMP_Text lbLevel;

	public TMPro.TMP_Text lbVersion;

	public TMPro.TMP_Text lbLoggedIn;

	public UnityEngine.UI.Image imBackground;

	public Transform tfBackgroundOverlay;

	private bool useQuit;

	private float lastResolutionScale;

	private string playerName;

	private string playerLevel;

	private string titleCode;

	private float titleSize;

	private Language languagePrev;

	private UnityEngine.UI.Image backBtnBackground;

	private UnityEngine.UI.Image backBtnSelect;
}
