/*
 * Unlock notice: SetGeneric fills in the description and the unlocked item's text, then makes the
 * OK button visible. Pressing it sends BACK for no particular player.
 */
using System.Collections.Generic;
using MelenitasDev.SoundsGood;
using TMPro;
using UnityEngine;

public class ScreenUnlock : ScreenBase {
    
    public TMP_Text lbDesc;
    public TMP_Text lbUnlock;

    public LLButton btOk;

    public override void OnOpen(ScreenType screenTypePrev)
    {
        base.OnOpen(screenTypePrev);
        btOk.onClick = (playerNr) =>
        {
            GameStates.Send(Msg.BACK, -1);
        };

        // Esc, Menu and Cancel send BACK the same way the button does.
        msgEsc = msgMenu = msgCancel = Msg.BACK;
    }
    
    public override void UpdateText()
    {
        base.UpdateText();
        // Font sizes are looked up by key alongside the texts, so they update together.
        lbDesc.fontSize = TextHandler.GetFontSize("UNLOCK_TEXT");
        lbUnlock.fontSize = TextHandler.GetFontSize("UNLOCK_ITEM");
        
        btOk.SetFontSize(TextHandler.GetFontSize("UNLOCK_BT"));
        btOk.SetTextCode("BT_OK");
    }

    public override void GetControls(ref List<LLClickable> list, bool vert, LLClickable curFocus, LLCursor cursor)
    {
        list.Add(btOk);
    }

    public override LLClickable GetDefaultFocus(LLCursor cursor)
    {
        // There is no default focus until SetGeneric has made the OK button visible.
        return btOk.visible ? btOk : null;
    }

    public void SetGeneric(string desc, string unlock)
    {
        TextHandler.SetText(lbDesc, desc);
        TextHandler.SetText(lbUnlock, unlock);

        Done();
    }

    void Done()
    {
        btOk.visible = true;
    }
}
