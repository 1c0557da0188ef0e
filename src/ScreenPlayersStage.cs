/*
 * Shows the stages as a horizontal carousel of image buttons. The centred button is full size and
 * the only one active; its neighbours are shown smaller. The arrows slide the row by one button
 * with a short coroutine animation. On open the list is built from the stages available online or
 * unlocked offline, plus a final random entry. curIndex names the centred button and may run past
 * either end, because GetButton wraps indices around nButtons. Choosing a stage sends SEL_STAGE
 * through GameStates, and SelectionDone freezes the carousel afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using LLGUI;
using LLHandlers;


public class ScreenPlayersStage : ScreenBase
{
    public LLButton btBack;
    public LLButton btLeft;
    public LLButton btRight;
    public TMP_Text lbTitle;

    /// <summary>
    /// One button per listed stage, plus the random button, which is always the last entry.
    /// </summary>
    LLButton[] btStages;

    /// <summary>
    /// Fixed slot positions and scales for the carousel, set up in OnOpen.
    /// </summary>
    Vector2 posMid, posLeft, posLeft2, posRight, posRight2;
    Vector3 scaleSmall, scaleBig;

    public bool mayGoBack { get; protected set; }
    int nButtons;
    /// <summary>
    /// The centred button. It starts at -1, which GetButton maps to the random button.
    /// </summary>
    int curIndex;
    bool isMoving;
    /// <summary>
    /// Holds at most one pending direction. A press during an animation replaces any earlier
    /// pending press.
    /// </summary>
    int queuedMove = 0;

    Transform stageButtonsContainer;

    public override void OnOpen(ScreenType screenTypePrev)
    {
        base.OnOpen(screenTypePrev);
        btBack.onClick = (int playerNr) => GameStates.Send(Msg.BACK, playerNr);
        btLeft.onClick = (int playerNr) => Move(-1);
        btRight.onClick = (int playerNr) => Move(+1);

        // Without the named child, the buttons are created directly under this screen's transform.
        stageButtonsContainer = transform.Find("stageButtonsContainer");
        if (stageButtonsContainer == null)
        {
            Debug.LogError("No container for stages button found, using ScreenPlayersStage instead");
            stageButtonsContainer = transform;
        }

        // Slots along y = 0: left2 -1000, left -500, mid 0, right 500, right2 1000. The centre
        // scale is 1 and the side scale is 0.75.
        posMid.y = posLeft.y = posLeft2.y = posRight.y = posRight2.y = 0;
        posMid.x = 0;
        posRight.x = 500;
        posRight2.x = posRight.x * 2;
        posLeft.x = -posRight.x;
        posLeft2.x = -posRight2.x;
        scaleBig = Vector3.one;
        scaleSmall = Vector3.one * 0.75f;

        {
            List<Stage> listStages = new List<Stage>();

            // Online play lists only the 3D stages. Offline play lists all stages but drops the 2D
            // ones that are still locked.
            if (GameSettings.isOnline)
            {
                listStages.AddRange(StageHandler.stages3d);
            }
            else
            {
                listStages.AddRange(StageHandler.stagesAll);
                foreach (var stage in StageHandler.stages2d)
                {
                    if (!Progress.IsUnlocked(stage))
                    {
                        listStages.Remove(stage);
                    }
                }
            }
            
            // One extra button for random; with 6 listed stages, nButtons is 7 and index 6 is
            // random.
            nButtons = listStages.Count + 1;
            btStages = new LLButton[nButtons];

            for (int i = 0; i < nButtons; i++)
            {
                Sprite spr;
                if (i == nButtons - 1)
                    spr = Assets.GetMenuSprite("_spritePreviewRandom");
                else
                    spr = Assets.GetMenuSprite("_spritePreview" + listStages[i]);

                // Every button starts inactive; SetActive later activates and focuses only the
                // centred one.
                LLButton bt = LLButton.CreateImageButton(stageButtonsContainer, spr, Color.white * .9f, Color.white);
                bt.SetActive(false);
                // Random is always selectable. A listed stage without an unlock gets a locked
                // overlay and no click handler.
                if (i == nButtons - 1 || Progress.IsUnlocked(listStages[i]))
                {
                    // Random uses default(Stage), whose integer value is 0; SelectStage sends that
                    // as -1.
                    Stage thisStage = (i == nButtons - 1) ? default(Stage) : listStages[i];

                    bt.name += "_" + thisStage.ToString();
                    bt.onClick = (int playerNr) => SelectStage(playerNr, thisStage);
                }
                else
                {
                    spr = Assets.GetMenuSprite("_spritePreviewLOCKED");
                    LLButton btLocked = LLButton.CreateImageButton(bt.transform, spr, Color.white * .9f, Color.white);
                    btLocked.SetActive(false);
                }
                this.btStages[i] = bt;
                // Each new button is parked in the far-left slot at small scale until ResetAll or
                // an animation places it.
                Place(i, posLeft2, scaleSmall);
            }
        }

        // Start on the random button (index -1 wraps to nButtons - 1), with its neighbours on
        // either side.
        curIndex = -1;
        ResetAll();

        // Moves both arrows to the end of their parent's children so they draw over earlier
        // siblings.
        btLeft.transform.SetAsLastSibling();
        btRight.transform.SetAsLastSibling();

        // The menu button is handled in DoUpdate instead of by a screen message.
        msgMenu = Msg.NONE;
    }

    public override void DoUpdate()
    {
        base.DoUpdate();

        if (!UIScreen.blockGlobalInput)
        {
            // Any controller's menu press clicks the centred button as player 0.
            if (Controller.all.GetButtonDown(InputAction.MENU))
            {
                LLButton button = GetButton(curIndex);
                //Prevents player from choosing random stage twice.
                if (button.GetActive())
                {
                    button.OnClick(0);
                }
            }
        }
    }

    public override void UpdateText()
    {
        base.UpdateText();
        btBack.SetFontSize(TextHandler.GetFontSize("STAGES_BT_BACK"));
        TextHandler.SetTextCode(lbTitle,      "STAGES_TITLE");
        btBack.SetTextCode("BT_BACK");
    }

    public override void GetControls(ref List<LLClickable> list, bool vert, LLClickable curFocus, LLCursor cursor)
    {
        LLButton lClick = GetButton(curIndex);

        // The vertical list keeps focus on an arrow or on the centred button if it is already
        // there, otherwise on the centred button, with back below. Horizontal lists stay empty.
        if (vert)
        {
            if (curFocus == btLeft || curFocus == btRight || curFocus == lClick)
                list.Add(curFocus);
            else
                list.Add(lClick);
            list.Add(btBack);
        }
    }

    public override LLClickable GetDefaultFocus(LLCursor cursor)
    {
        return GetButton(curIndex);
    }

    public override bool DirectMove(Vector2 move, LLClickable curFocus, bool shouldMove)
    {
        // No carousel move while back has focus. No move either once the left arrow is inactive or
        // hidden, which SelectionDone causes.
        if (!shouldMove || curFocus == btBack || move.x == 0 || !btLeft.GetActive() || !btLeft.visible)
            return false;

        if (move.x < 0)
            btLeft.OnClick(0);
        else
            btRight.OnClick(0);

        return true;
    }

    void Move(int d)
    {
        // A move requested during an animation is stored and started when the current one ends.
        if (isMoving)
            queuedMove = d;
        else
        {
            StartCoroutine(CMove(d));
            isMoving = true;
        }
    }

    IEnumerator CMove(int d)
    {
        // The centred button is inactive while sliding, so it can't be clicked or focused
        // mid-move.
        SetActive(curIndex, false);
        float dur = .2f;
        btBack.SetActive(false);
        // f runs from 0 toward 1 over about 0.2 seconds of frame time. The loop can stop short of
        // exactly 1, so ResetAll snaps the final positions afterwards.
        for (float f = 0; f < 1; f += Time.deltaTime / dur)
        {

            // Moving left slides the row right. The current button goes to the right slot, and the
            // one before it comes into the middle.
            if (d < 0)
            {
                Place(curIndex + 0, Vector2.Lerp(posMid, posRight, f), Vector3.Lerp(scaleBig, scaleSmall, f));
                Place(curIndex + 1, Vector2.Lerp(posRight, posRight2, f), scaleSmall);

                Place(curIndex - 1, Vector2.Lerp(posLeft, posMid, f), Vector3.Lerp(scaleSmall, scaleBig, f));
                Place(curIndex - 2, Vector2.Lerp(posLeft2, posLeft, f), scaleSmall);
            }
            else
            {
                Place(curIndex + 0, Vector2.Lerp(posMid, posLeft, f), Vector3.Lerp(scaleBig, scaleSmall, f));
                Place(curIndex - 1, Vector2.Lerp(posLeft, posLeft2, f), scaleSmall);

                Place(curIndex + 1, Vector2.Lerp(posRight, posMid, f), Vector3.Lerp(scaleSmall, scaleBig, f));
                Place(curIndex + 2, Vector2.Lerp(posRight2, posRight, f), scaleSmall);
            }
            yield return null;
        }
        btBack.SetActive(true);

        // Wraps by one lap. With 7 buttons, -1 becomes 6 and 7 becomes 0.
        curIndex += d;

        if (curIndex < 0)
            curIndex += nButtons;
        if (curIndex >= nButtons)
            curIndex -= nButtons;

        // Only the three visible slots are snapped. Buttons pushed out to the outer slots stay
        // there until reused.
        ResetAll();

        isMoving = false;

        // The pending move starts only after isMoving is cleared, so Move begins it at once
        // instead of queuing it again.
        if (queuedMove != 0)
        {
            Move(queuedMove);
            queuedMove = 0;
        }
    }

    void ResetAll()
    {
        Place(curIndex - 1, posLeft, scaleSmall);
        Place(curIndex + 0, posMid, scaleBig);
        Place(curIndex + 1, posRight, scaleSmall);

        SetActive(curIndex, true);
    }

    void Place(int iBt, Vector2 pos, Vector3 scale)
    {
        RectTransform rT = GetButton(iBt).GetComponent<RectTransform>();
        rT.anchoredPosition = pos;
        rT.localScale = scale;
    }

    void SetActive(int iBt, bool active)
    {
        LLButton bt = GetButton(iBt);
        bt.SetActive(active);
        if (active)
            UIScreen.SetFocus(bt);
    }

    LLButton GetButton(int buttonIndex)
    {
        // Wraps only once, so it accepts indices from -nButtons to 2 * nButtons - 1.
        if (buttonIndex < 0)
            buttonIndex += nButtons;
        if (buttonIndex >= nButtons)
            buttonIndex -= nButtons;

        return btStages[buttonIndex];
    }

    void SelectStage(int playerNr, Stage stage)
    {
        AudioHandler.PlaySfx(Sfx.LOBBY_START_GAME);
        // A stage value of 0, as used by the random button, is sent as -1.
        GameStates.Send(Msg.SEL_STAGE, playerNr, (int)stage == 0 ? -1 : (int)stage);
    }

    /// <summary>
    /// Locks the carousel after a vote: the arrows are hidden, and the chosen button stays visible
    /// but inactive while all others are hidden.
    /// </summary>
    public void SelectionDone()
    {
        btLeft.visible = btRight.visible = false;

        for (int iBt = 0; iBt < nButtons; iBt++)
        {
            // curIndex is normalised here into 0..nButtons-1 before comparing.
            if (iBt == (curIndex + nButtons) % nButtons)
                btStages[iBt].SetActive(false);
            else
                btStages[iBt].visible = false;
        }

        TextHandler.SetTextCode(lbTitle, "PLAYER_STAGE_VOTED");
    }

    public void SetBackEnabled(bool enabled)
    {
        this.mayGoBack  = enabled;
        btBack.visible = enabled;
        // When back is disabled, escape and cancel do nothing.
        msgEsc = msgCancel = enabled ? Msg.BACK : Msg.NONE;
    }
}
