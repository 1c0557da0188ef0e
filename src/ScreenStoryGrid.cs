/*
 * Story map screen that lays out one box per story event on a grid, either as UI or as 3D objects.
 * The cursor moves between neighbouring boxes, and clicking a box zooms into it so its own
 * controls and start button can be used. Init must run before AddEvent: the 2D layout centres on
 * half the maximum grid position, and FindBox limits its search to that maximum. The boxZoomed
 * field switches every input path, so hover, GetControls, GetDefaultFocus, DirectMove and Back all
 * behave differently while a box is zoomed. Zoom-in and zoom-out run as coroutines held in co, and
 * each new one stops the previous one.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public class ScreenStoryGrid : ScreenBase
{
    public LLButton btBack;
    public TextMeshProUGUI lbTitle;
    public TextMeshProUGUI lbStart;

    public Transform pnStoryLinks;

    public bool use3d;
    // 2d version
    public GameObject pfStoryEventBox;
    public Vector2 spaceBetweenEventBoxes;
    public Transform pnGrid;
    public Transform tfStoryBoxes;
    /// <summary>
    /// Half of the maximum grid position, subtracted in the 2D layout so the grid is centred on the
    /// panel origin.
    /// </summary>
    private Vector2 midBoxPos;
    /// <summary>
    /// Inclusive upper bound for the grid coordinates that the directional FindBox searches.
    /// </summary>
    private Vector2i maxBoxPos;
    // 3d version
    public GameObject pfStoryEventBox3d;
    public Vector3 spaceBetweenEventBoxes3d;
    /// <summary>
    /// Created the first time the screen opens, in OnOpen.
    /// </summary>
    private Transform pnGrid3d;
    public float zoomDarken = 0.75f;
    public Transform letterBoxTop;
    public Transform letterBoxBottom;
    [Range(0, 150)]
    public float letterBoxAmount;
    /// <summary>
    /// Multiplies animation progress for the bars: with a value of 2 they are fully in at half of
    /// the zoom.
    /// </summary>
    public float letterBoxSpeed;

    List<StoryEventBox> boxes;
    /// <summary>
    /// Box under the cursor while nothing is zoomed; read by GetHoveredEvent.
    /// </summary>
    StoryEventBox boxSelected;
    /// <summary>
    /// Box currently zoomed into, or null on the overview.
    /// </summary>
    StoryEventBox boxZoomed;

    /// <summary>
    /// Running zoom coroutine, stopped before another one starts so two animations never move
    /// pnGrid at once.
    /// </summary>
    Coroutine co;
    /// <summary>
    /// Controller type the start prompt was last written for; a change forces the prompt text to be
    /// rebuilt.
    /// </summary>
    Rewired.ControllerType curControllerType;

    public override void OnOpen(ScreenType screenTypePrev)
    {
        base.OnOpen(screenTypePrev);

        btBack.onClick = BackClicked;
        // Esc, Cancel and Menu send nothing, because DoUpdate reads Esc and Back itself and routes
        // them through BackClicked, which unzooms first.
        msgCancel = msgEsc = msgMenu = Msg.NONE;
        // The list is rebuilt on every open, so boxes must be added again with AddEvent after each
        // open.
        boxes = new List<StoryEventBox>();

        if (pnGrid3d == null)
            pnGrid3d = new GameObject("pnStoryGrid3d").transform;
    }

    public override void UpdateText()
    {
        base.UpdateText();
        TextHandler.SetTextCode(lbTitle, "STORY_TITLE");
    }

    public override void GetControls(ref List<LLClickable> list, bool vert, LLClickable curFocus, LLCursor cursor)
    {
        // On the overview no controls are listed; DirectMove moves the cursor between boxes
        // instead.
        if (boxZoomed == null)
        {
            return;
        }

        boxZoomed.GetControls(ref list);
        list.Add(btBack);
    }

    public override LLClickable GetDefaultFocus(LLCursor cursor)
    {
        if (boxZoomed == null)
        {
            // Focus starts on the active event's box if there is one, otherwise on the first box,
            // so at least one box must have been added.
            var eventCode = GameStatesStoryGrid.GetActiveEventCode();
            if (eventCode != EventCode.NONE)
                return FindBox(GameStatesStoryGrid.GetActiveEventCode());
            
            return boxes[0];
        }

        // btBack is the fallback when the zoomed box offers no focusable control.
        return boxZoomed.GetDefaultFocus() ?? btBack;
    }

    public override void DoUpdate()
    {
        if (UIScreen.blockGlobalInput == false)
        {
            if (Controller.all.GetButtonDown(InputAction.ESC) || Controller.all.GetButtonDown(InputAction.BACK))
            {
                BackClicked(-1);
            }

            if (boxZoomed != null)
            {
                var c = InputHandler.GetLastActiveController();

                // The start prompt shows only while the cursor rests on one of the box's controls
                // rather than on btBack.
                bool isFocusingBox = UIInput.mainCursor.GetState() == CursorState.FOCUS && UIInput.mainCursor.focusedControl != btBack;
                // The text is rebuilt when the prompt's visibility changes or the player switches
                // controller type, because the binding it shows depends on that type.
                if (lbStart.gameObject.activeSelf != isFocusingBox || c.GetReControllerType() != curControllerType)
                {
                    if (isFocusingBox)
                    {
                        curControllerType = c.GetReControllerType();
                        // Keyboard players see the OK binding; other controllers see the Menu
                        // binding.
                        TextHandler.SetTextCode(lbStart, "STORY_LB_START", InputHandler.GetControlName(c,
                            curControllerType == Rewired.ControllerType.Keyboard ? InputAction.OK : InputAction.MENU));
                    }
                    lbStart.gameObject.SetActive(isFocusingBox);
                }

                // Menu starts the event from any controller; on keyboard, OK also starts it, but
                // only when the box has at least one playable character.
                if (boxZoomed.btStart.GetActive())
                {
                    if (Controller.all.GetButtonDown(InputAction.MENU))
                    {
                        boxZoomed.btStart.OnClick(0);
                    }
                    else
                    {
                        var controller = InputHandler.GetLastActiveController();
                        if (controller.GetReControllerType() == Rewired.ControllerType.Keyboard)
                        {
                            if (boxZoomed.numPlayableCharacters > 0)
                            {
                                if (Controller.all.GetButtonDown(InputAction.OK))
                                {
                                    boxZoomed.btStart.OnClick(0);
                                }
                            }
                        }
                    }
                }
            }
        }

        base.DoUpdate();
    }

    public void Init(Vector2i maxGridPos)
    {
        maxBoxPos = maxGridPos;
        // Example: a maximum of (6, 4) gives a middle of (3, 2).
        midBoxPos = (Vector2)maxGridPos * 0.5f;
    }

    public void AddEvent(StoryEvent storyEvent)
    {
        StoryEventBox box = null;
        if (use3d)
        {
            // 3d version
            var go = Instantiate(pfStoryEventBox3d);
            box = go.GetComponent<StoryEventBox>();
            var tf = go.GetComponent<Transform>();
            tf.SetParent(pnGrid3d);
            // 3D boxes are not centred: gridPos (2, 1) sits two box widths plus two gaps to the
            // right of pnGrid3d and one height plus one gap above it.
            tf.localPosition = new Vector3(storyEvent.gridPos.x * (box.tfSize.localScale.x + spaceBetweenEventBoxes3d.x), storyEvent.gridPos.y * (box.tfSize.localScale.y + spaceBetweenEventBoxes3d.y));
            tf.localScale = Vector3.one;
        }
        else
        {
            // 2d version
            var go = Instantiate(pfStoryEventBox);
            var tf = go.GetComponent<RectTransform>();
            tf.SetParent(tfStoryBoxes);
            // Made the first sibling, so each new box is drawn behind the boxes already added.
            tf.SetAsFirstSibling();

            Vector2 pos = storyEvent.gridPos - midBoxPos;
            // Columns step by half a box width plus the gap, rows by a full height plus the gap:
            // with a middle of (3, 2), gridPos (5, 2) lands at x = 2 × (width / 2 + spacing.x), y
            // = 0.
            tf.localPosition = new Vector3(pos.x * (tf.rect.width / 2 + spaceBetweenEventBoxes.x), pos.y * (tf.rect.height + spaceBetweenEventBoxes.y));
            tf.localScale = Vector3.one;
            tf.localRotation = Quaternion.identity;

            box = go.GetComponent<StoryEventBox> ();
        }


        // Hover only selects a box while nothing is zoomed, so passing over other boxes during a
        // zoom leaves them untouched.
        box.onHover += (pNr) =>
        {
            if (boxZoomed == null)
            {
                AudioHandler.PlayMenuSfx(Sfx.LOBBY_CHAR_SELECT);
                boxSelected = box;
                box.SetSelected(true);
            }
        };

        box.onHoverOut += (pNr) =>
        {
            if (boxZoomed == null)
            {
                boxSelected = null;
                box.SetSelected(false, _details: false);
            }
        };

        box.onClick += (playerNr) => { BoxClicked(box); };

        boxes.Add(box);
        box.SetEvent(storyEvent);
        // The link images move to the shared link panel but keep their world position.
        box.imLinkUp.transform.SetParent(pnStoryLinks, true);
        box.imLinkLeft.transform.SetParent(pnStoryLinks, true);
        box.imLinkRight.transform.SetParent(pnStoryLinks, true);
    }

    public void ZoomToEvent(EventCode eventCode)
    {
        if (IsInTransition()) // we can't focus while another screen is being switched to
            StartCoroutine(CZoomAfterTransition(eventCode));
        else
            BoxClicked(FindBox(eventCode));
    }

    /// <summary>
    /// True while UIScreen is sliding between screens.
    /// </summary>
    bool IsInTransition()
    {
        return UIScreen.IsInTransition();
    }

    /// <summary>
    /// Checks once per frame until the screen change ends, then zooms as ZoomToEvent would have.
    /// </summary>
    IEnumerator CZoomAfterTransition(EventCode eventCode)
    {
        while (IsInTransition())
            yield return null;
        BoxClicked(FindBox(eventCode));
        yield return null;
    }

    public void FocusEvent(EventCode eventCode)
    {
        UIScreen.SetFocus(FindBox(eventCode));
    }

    public void SelectPlayer(int playerIndex)
    {
        if (boxZoomed != null)
            boxZoomed.SelectPlayer(playerIndex);
    }

    /// <summary>
    /// Ignored while a box is already zoomed; every box, including the clicked one, is set inactive
    /// before the zoom to 3 times scale starts.
    /// </summary>
    void BoxClicked(StoryEventBox box)
    {
        if (boxZoomed == null)
        {
            AudioHandler.PlaySfx(Sfx.LOBBY_CHAR_SELECT);
            boxZoomed = box;
            box.SetSelected(true, _details: true);
            ForAllBoxes(_box => _box.SetActive(false));
            if (co != null)
                StopCoroutine(co);
            co = StartCoroutine(CenterBox(box, 3));
            UIScreen.SetFocus(box.GetDefaultFocus() ?? btBack);
        }
    }

    /// <summary>
    /// With nothing zoomed, Back leaves the screen; otherwise it only unzooms and returns focus to
    /// the box that was open.
    /// </summary>
    void BackClicked(int playerNr)
    {
        if (boxZoomed == null)
        {
            GameStates.Send(Msg.BACK, playerNr);
        }
        else
        {
            boxZoomed.SetSelected(false, false);
            boxZoomed.ShowStatus();
            UIScreen.SetFocus(boxZoomed);
            if (co != null)
                StopCoroutine(co);
            // StartCoroutine runs CenterBox() at once up to its first yield, so it reads boxZoomed
            // before the next line clears it.
            co = StartCoroutine(CenterBox());
            boxZoomed = null;
            btBack.OnHoverOut(0);
        }
    }

    public StoryEvent GetHoveredEvent()
    {
        // No hovered event is reported while zoomed, even if boxSelected is still set.
        if (boxSelected != null && boxZoomed == null)
            return boxSelected.storyEvent;
        return null;
    }

    public void UpdateBoxes()
    {
        // Newly unlocked events play their unlock animation; the rest only refresh their status.
        ForAllBoxes((box) => 
        {
            if (box.storyEvent.newUnlock)
                StartCoroutine(box.Unlock());
            else
                box.ShowStatus();
        }); 
    }

    public override bool DirectMove(Vector2 move, LLClickable curFocus, bool shouldMove)
    {
        // While zoomed, vertical moves with the cursor focused are stepped through a flat list of
        // controls here; other moves go to base.
        if (boxZoomed != null)
        {
            if (move.x == 0 && move.y == 0)
                return false;

            if (UIInput.mainCursor.GetState() == CursorState.FOCUS && Mathf.Abs(move.y) > Mathf.Abs(move.x))
            {
                if (shouldMove)
                {
                    // Controls from every active screen, in listed order, reversed when moving up
                    // so the walk below always advances by positive steps.
                    var allControls = new List<LLClickable>(20);
                    UIScreen.AllActiveScreens((screen) =>
                    {
                        screen.GetControls(ref allControls, false, curFocus, UIInput.mainCursor);
                    });

                    if (move.y > 0)
                        allControls.Reverse();
                    
                    int focusedControlIndex = allControls.IndexOf(curFocus);
                    var controls = new List<LLClickable>();
                    boxZoomed.GetControls(ref controls);
                    int firstIndexOfControl = allControls.IndexOf(controls[0]);
                    int lastIndexOfControl = allControls.IndexOf(controls[controls.Count-1]);
                    
                    // Focus past the box's last control when moving down, or before it in reversed
                    // order when moving up, is handed to base navigation.
                    if ((move.y <= 0 && focusedControlIndex > lastIndexOfControl) || (move.y > 0 && focusedControlIndex < lastIndexOfControl))
                        return base.DirectMove(move, curFocus, shouldMove);

                    // The step is 1 or 2: moving down with the box's first control at 3 and focus
                    // at 5 gives 1 + 3 − 5 = −1, raised to 1, while focus at 2 gives 2. The index
                    // wraps with modulo, and the first control that accepts focus wins.
                    for (int i = Mathf.Max(1, Mathf.Min(2, 1 + (move.y > 0 ? lastIndexOfControl : firstIndexOfControl) - focusedControlIndex)); i < allControls.Count + 1; i++)
                    {
                        var newfocus = allControls[(focusedControlIndex + i) % allControls.Count];
                        if (UIInput.mainCursor.SetFocus(newfocus))
                        {
                            var button = newfocus as LLButton;
                            if (button != null && button.soundHover)
                                AudioHandler.PlayMenuSfx(Sfx.MENU_SCROLL);
                            break;
                        }
                    }
                    return true;
                }
            }
            return base.DirectMove(move, curFocus, shouldMove);
        }

        // On the overview, a call that should not move still reports the move as handled.
        if (!shouldMove)
            return true;

        if (move.x == 0 && move.y == 0)
            return true;

        if (curFocus == null)
        {
            // With no focus yet, any direction lands on the first box.
            UIScreen.SetFocus(boxes[0]);
            return true;
        }

        // ignore diagonal movement
        if (Mathf.Abs(move.x) > Mathf.Abs(move.y))
            move.y = 0;
        else
            move.x = 0;

        if (curFocus == btBack)
        {
            // From btBack, a horizontal move or a move up goes to the first box, and a move down
            // goes to the last box.
            if (move.x != 0 || move.y > 0)
                UIScreen.SetFocus(boxes[0]);
            else
                UIScreen.SetFocus(boxes[boxes.Count - 1]);
        }
        else
        {
            var box = curFocus as StoryEventBox;
            if (box == null)
            {
                Debug.Log("Unexpected focus: " + curFocus.name, curFocus.gameObject);
                return true;
            }

            StoryEventBox eventBox = null;

            {
                if (move.x > 0)
                {
                    eventBox = FindBox(box, new Vector2i(1, 0));
                }
                if (move.x < 0)
                {
                    eventBox = FindBox(box, new Vector2i(-1, 0));
                }
            }
            {
                if (move.y > 0)
                    eventBox = FindBox(box, new Vector2i(0, 1));
                if (move.y < 0)
                    eventBox = FindBox(box, new Vector2i(0, -1));
            }

            // When no box lies in that direction, focus stays where it is.
            if (eventBox != null)
                UIScreen.SetFocus(eventBox);
        }

        return true;
    }

    StoryEventBox FindBox(StoryEventBox fromBox, Vector2i d)
    {
        if (d == Vector2i.zero)
            return null;

        StoryEventBox boxFound = null;
        StoryEventBox boxFoundAlt = null;

        var pos = fromBox.storyEvent.gridPos;
        int count = 0;

        // Walks outward one cell at a time, and an exact box on the line wins. Otherwise the first
        // box one cell off to either side, checking the minus side first, is kept and returned
        // from the second step on, or when the walk leaves the grid. Example: moving right from
        // (2, 3) with (3, 3) empty and a box at (3, 2), (4, 3) is still tried, and (3, 2) is
        // returned only if (4, 3) is empty too.
        while (true)
        {
            count++;
            pos += d;
            // Bounds are inclusive: 0 to maxBoxPos on each axis.
            if (pos.x < 0 || pos.y < 0 || pos.x > maxBoxPos.x || pos.y > maxBoxPos.y)
                return boxFoundAlt;

            boxFound = FindBox(pos);
            if (boxFound != null)
                return boxFound;

            if (boxFoundAlt == null)
            {
                Vector2i alt = d.y != 0 ? new Vector2i(1, 0) : new Vector2i(0, 1);
                boxFoundAlt = FindBox(pos - alt);
                if (boxFoundAlt == null)
                    boxFoundAlt = FindBox(pos + alt);
            }

            if (boxFoundAlt != null && count > 1)
                return boxFoundAlt;
        }
    }

    StoryEventBox FindBox(Vector2i pos)
    {
        StoryEventBox boxFound = null;

        // Linear scan; if several boxes share a position, the last one added wins, and null means
        // none matched.
        ForAllBoxes(box =>
        {
            if (box.storyEvent.gridPos == pos)
                boxFound = box;
        });

        return boxFound;
    }

    StoryEventBox FindBox(EventCode eventCode)
    {
        StoryEventBox boxFound = null;

        // Same rule as the position lookup: last match wins, null if none.
        ForAllBoxes(box =>
        {
            if (box.storyEvent.eventCode == eventCode)
                boxFound = box;
        });

        return boxFound;
    }

    void ForAllBoxes(System.Action<StoryEventBox> funcAction)
    {
        for (int i = 0; i < boxes.Count; i++)
            funcAction(boxes[i]);
    }

    /// <summary>
    /// Zoom-in where progress rises by 0.06 every 0.0167 s, about 17 steps, with the back and start
    /// buttons off until it ends.
    /// </summary>
    public IEnumerator CenterBox(StoryEventBox box, float zoom)
    {
        float startZoom = pnGrid.localScale.x;
        btBack.SetActive(false);
        box.btStart.SetActive(false);
        float val = 0;
        var namePos = box.lbName.rectTransform.localPosition;
        while (val < 1)
        {
            // The overlay darkens with eased progress up to an alpha of zoomDarken.
            box.imBackgroundOverlay.color = new Color(0f, 0f, 0f, Mathf.SmoothStep(0, 1, val) * zoomDarken);
            
            var _zoom = Mathf.SmoothStep(startZoom, zoom, val);
            pnGrid.localScale = Vector3.one * _zoom;

            var boxPos = box.GetComponent<RectTransform>().localPosition;
            // Each step lerps from the current position toward the box's scaled offset by a factor
            // of val, so the pan closes in faster as val grows.
            pnGrid.localPosition = Vector2.Lerp(pnGrid.localPosition, -boxPos * _zoom, val);

            // The bars move inward from ±434 by letterBoxAmount and stay fully in once val ×
            // letterBoxSpeed reaches 1.
            letterBoxTop.localPosition = new Vector3(0, 434 - letterBoxAmount * Mathf.Min(1, val * letterBoxSpeed), 0);
            letterBoxBottom.localPosition = new Vector3(0, -434 + letterBoxAmount * Mathf.Min(1, val * letterBoxSpeed), 0);

            if (box.storyEvent.eventCode == EventCode.MEETING_OF_STYLES)
            {
                // For this event the name slides from x 250 to 0 within the first fifth of the
                // progress; Lerp clamps after that.
                namePos.x = Mathf.Lerp(250, 0, val * 5);
                box.lbName.rectTransform.localPosition = namePos;
            }

            yield return new WaitForSeconds(0.0167f);
            val += 0.06f;
        }
        box.btStart.SetActive(true);
        btBack.SetActive(true);
    }

    /// <summary>
    /// Zoom-out: scale eases toward 1 and position toward zero, starting from wherever the zoom-in
    /// left them.
    /// </summary>
    public IEnumerator CenterBox()
    {
        btBack.SetActive(false);
        lbStart.gameObject.SetActive(false);
        var box = boxZoomed;
        var namePos = box.lbName.rectTransform.localPosition;
        for (float val = 0; val < 1; val += 0.06f)
        {
            box.imBackgroundOverlay.color = new Color(0f, 0f, 0f, zoomDarken - val * zoomDarken);
            
            var _zoom = Mathf.Lerp(pnGrid.localScale.x, 1, val);
            pnGrid.localScale = Vector3.one * _zoom;
            pnGrid.localPosition = Vector2.Lerp(pnGrid.localPosition, Vector2.zero, val);

            letterBoxTop.localPosition = new Vector3(0, 434 - letterBoxAmount + letterBoxAmount * Mathf.Min(1, val * letterBoxSpeed), 0);
            letterBoxBottom.localPosition = new Vector3(0, -434 + letterBoxAmount - letterBoxAmount * Mathf.Min(1, val * letterBoxSpeed), 0);
            
            if (box.storyEvent.eventCode == EventCode.MEETING_OF_STYLES)
            {
                // The name stays at 0 until val is 0.25, then slides to 250 by val 0.45.
                namePos.x = Mathf.Lerp(0, 250, (val-0.25f) * 5);
                box.lbName.rectTransform.localPosition = namePos;
            }

            yield return new WaitForSeconds(0.0167f);
        }

        btBack.SetActive(true);
        // The overlay is cleared fully at the end, since the loop exits before val reaches 1.
        box.imBackgroundOverlay.color = new Color(0f, 0f, 0f, 0);
        // Every box redraws its status once the grid is back at rest.
        ForAllBoxes(_box => _box.ShowStatus());
    }
}
