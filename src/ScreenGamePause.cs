/*
 * Pause menu with Resume, Restart and Quit. exitProgress is a small state machine so the press
 * that opened the menu cannot close it. At 0 it waits until pause and back are released; at 1 it
 * waits for a pause press or a Resume click; at 2 it sends BACK once pause, back, OK and the mouse
 * are all released. justOpened blocks button clicks for 0.3 seconds after opening.
 */
using UnityEngine;

public class ScreenGamePause : ScreenBase {
    
    public LLButton btResume;
    public LLButton btRestart;
    public LLButton btQuit;
    public GameObject obRestart;
    public GameObject obQuit;

    private int exitProgress;
    private bool justOpened;

    public override void OnOpen(ScreenType screenTypePrev) {
        base.OnOpen(screenTypePrev);

        btResume.onClick = (int playerNr) => {
            // Resume only counts after the opening press has been released; it then waits for all
            // input to be let go, just like a pause press.
            if (!justOpened && exitProgress == 1) {
                exitProgress = 2;
            }
        };
        btRestart.onClick = (int playerNr) => {
            if (!justOpened) {
                GameStates.Send(Msg.START, playerNr);
            }
        };
        btQuit.onClick = (int playerNr) => {
            if (!justOpened) {
                GameStates.Send(Msg.QUIT, playerNr);
            }
        };

        exitProgress = 0;

        justOpened = true;
        StartCoroutine(CWaitWithInput());

        msgEsc = Msg.BACK;
        msgMenu = msgCancel = Msg.NONE;
    }

    private System.Collections.IEnumerator CWaitWithInput() {
        yield return new WaitForSeconds(0.3f);
        justOpened = false;
    }

    public override void UpdateText() {
        base.UpdateText();
        this.btResume.SetTextCode("PAUSE_BT_RESUME");
        this.btRestart.SetTextCode("PAUSE_BT_RESTART");
        this.btQuit.SetTextCode("PAUSE_BT_QUIT");
    }

    public override void GetControls(ref System.Collections.Generic.List<LLClickable> list, bool vert, LLClickable curFocus, LLCursor cursor) {
        list.Add(this.btResume);
        list.Add(this.btRestart);
        list.Add(this.btQuit);
    }

    public override LLClickable GetDefaultFocus(LLCursor cursor) {
        return this.btResume;
    }

    public void SetRestartHidden() {
        // Quit takes Restart's place so no gap is left.
        obQuit.transform.localPosition = obRestart.transform.localPosition;
        obRestart.SetActive(false);
    }

    public void SetRestartDisabled() {
        btRestart.SetActive(false);
    }

    public override void DoUpdate() {
        base.DoUpdate();

        bool heldPause = false;
        bool heldOther = false;
        // Input from every player is merged, so any player holding a button delays the exit.
        Player.ForAll((p) => {
            if (p.controller.GetButton(InputAction.PAUSE) || p.controller.GetButton(InputAction.BACK)) {
                heldPause = true;
            }
            if (p.controller.GetButton(InputAction.OK) || p.controller.GetMouse()) {
                heldOther = true;
            }
        });

        if (exitProgress == 0) {
            if (!heldPause) {
                exitProgress = 1;
            }
        } else if (exitProgress == 1) {
            if (heldPause) {
                exitProgress = 2;
            }

        } else if (exitProgress == 2) {
            if (!heldPause && !heldOther) {
                GameStates.Send(Msg.BACK);
            }
        }
    }
}
