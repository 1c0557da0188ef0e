/*
 * Unlocks menu with four buttons, each sending its own selection message (characters, modes,
 * stages or music) through GameStates along with the clicking player's number. UpdateText gives
 * all four one shared font size before setting their texts, and GetControls hands them to
 * navigation in that order. Focus starts on the characters button.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScreenUnlocks : ScreenBase {
    public LLButton btCharacters;
	public LLButton btModes;
	public LLButton btStages;
	public LLButton btMusic;

    public override void OnOpen(ScreenType screenTypePrev)
    {
        base.OnOpen(screenTypePrev);
        btCharacters.onClick = (playerNr) => { GameStates.Send(Msg.SEL_CHARACTERS, playerNr); };
        btModes.onClick = (playerNr) => { GameStates.Send(Msg.SEL_MODES, playerNr); };
        btStages.onClick = (playerNr) => { GameStates.Send(Msg.SEL_STAGES, playerNr); };
        btMusic.onClick = (playerNr) => { GameStates.Send(Msg.SEL_MUSICS, playerNr); };
    }

    public override void UpdateText()
    {
        base.UpdateText();
        // A single size lookup keeps all four labels the same size.
        int fontSize = TextHandler.GetFontSize("MENU_BTS_UNLOCKS");

        btCharacters.SetFontSize(fontSize);
        btModes.SetFontSize(fontSize);
        btStages.SetFontSize(fontSize);
        btMusic.SetFontSize(fontSize);

        btCharacters.SetTextCode("UNLOCKS_BT_CHARACTERS");
        btModes.SetTextCode("UNLOCKS_BT_MODES");
        btStages.SetTextCode("UNLOCKS_BT_STAGES");
        btMusic.SetTextCode("UNLOCKS_BT_MUSIC");
    }

    public override void GetControls(ref List<LLClickable> list, bool vert, LLClickable curFocus, LLCursor cursor)
    {
        list.Add(btCharacters);
        list.Add(btModes);
        list.Add(btStages);
        list.Add(btMusic);
    }

    public override LLClickable GetDefaultFocus(LLCursor cursor)
    {
        return btCharacters;
    }
}
