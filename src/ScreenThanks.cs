/*
 * Thank-you screen that shows its message, plays an announcement after 1.5 s and quits 4.5 s
 * later, six seconds in all; Esc, Menu and Cancel quit at once.
 */
using System.Collections;
using System.Collections.Generic;
using MelenitasDev.SoundsGood;
using TMPro;
using UnityEngine;

public class ScreenThanks : ScreenBase {

    public TextMeshProUGUI lbThanks;

    public override void OnOpen(ScreenType screenTypePrev)
    {
        base.OnOpen(screenTypePrev);
        msgEsc = msgMenu = Msg.QUIT;
        msgCancel = Msg.QUIT;
        StartCoroutine(CDone());
    }
    
    public override void UpdateText()
    {
        TextHandler.SetTextCode(lbThanks, "CREDITS_TXT_THANKS");
    }

    IEnumerator CDone()
    {
        yield return new WaitForSeconds(1.5f);
        AudioHandler.PlayAnnounce(Sfx.ANN_THANKS_FOR_PLAYING);
        yield return new WaitForSeconds(4.5f);

        GameStates.Send(Msg.QUIT);
    }
}
