/*
 * A settings-menu row tied to one ConfigVar and shown as a button, toggle, image toggle, enum,
 * language picker or slider. Init loads the current value from SaveData and hooks the row's
 * buttons to ButtonClick. Clicks, EnumChange, Toggle, DirectMove and ResetToDefault each change
 * curValue, write it back to SaveData, call onChange, then redraw through UpdateLooks. Resolution
 * is special: it is shown as an index into the available resolutions but saved as separate width,
 * height and refresh values.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class OptionsBar : LLControl {
    public delegate void BarDelegate(int val);

    public OptionsBarType barType;
    public TMP_Text lbText;
    public LLButton btButton;
    public Image imBar;

    [Header("Image Toggle")]
    public LLButton btImage;
    public Image imToggle;

    [Header("Slider")]
    public TMP_Text lbValue;
    public RawImage rawSlider;
    public Transform tfSlider;

    public int enumSize;
    public List<string> enumTextCodes;
    [System.NonSerialized]
    public BarDelegate onChange;

    protected string curText;
    protected int curValue;
    protected ConfigVar linkedConfigVar;
    protected Msg msgAction;
    protected bool isEnabled;
    /// <summary>
    /// Fractional slider position, so small per-frame DirectMove steps add up before curValue is
    /// rounded.
    /// </summary>
    protected float curValueSlider;

    Sprite spriteToggle0;
    Sprite spriteToggle1;

    const float SLIDER_SPEED = 125f;
    float directMoveLast;


    public virtual void Init(string text, ConfigVar configVar, Msg msg) {
        msgAction = msg;
        linkedConfigVar = configVar;
        isEnabled = true;
        // Resolution is stored as three config values, so it is converted to the list index the
        // enum display uses.
        if (linkedConfigVar == ConfigVar.RESOLUTION_WIDTH) {
            var w = SaveData.GetConfig(ConfigVar.RESOLUTION_WIDTH);
            var h = SaveData.GetConfig(ConfigVar.RESOLUTION_HEIGHT);
            var rr = SaveData.GetConfig(ConfigVar.RESOLUTION_RR);
            curValue = Utility.ResolutionToIndex(w, h, rr);
        } else {
            curValue = SaveData.GetConfig(linkedConfigVar);
        }
        curValueSlider = (float)curValue;
        SetText(text);

        if (this.btButton != null) {
            this.btButton.onClick = new LLClickable.ControlDelegate(this.ButtonClick);
        }

        if (this.btImage != null) {
            this.btImage.onClick = new LLClickable.ControlDelegate(this.ButtonClick);
        }
    }

    public void SetText(string text) {
        curText = text;
        if (lbText != null) lbText.fontSize = TextHandler.GetFontSize("MENU_SETTING");
        if (btButton != null) btButton.SetFontSize(TextHandler.GetFontSize("MENU_SETTING"));
        if (lbValue != null) lbValue.fontSize = TextHandler.GetFontSize("MENU_SETTING_VALUE");
        UpdateLooks();
    }

    public void SetImages(Sprite sprite0, Sprite sprite1) {
        spriteToggle0 = sprite0;
        spriteToggle1 = sprite1;
        UpdateLooks();
    }

    public void SetEnabled(bool enabled) {
        isEnabled = enabled;
        UpdateLooks();
    }

    /// <summary>
    /// The button's active state is changed only when catchHover disagrees with isEnabled.
    /// Disabling also greys the label.
    /// </summary>
    void UpdateLooks() {
        if (btButton.catchHover != isEnabled) {
            btButton.SetActive(isEnabled);
            if (isEnabled) {
                btButton.OnHoverOut(-1);
            } else {
                lbText.color = Color.grey;
            }
        }

        switch (barType) {
        case OptionsBarType.BUTTON:
            TextHandler.SetText(lbText, curText);
            break;
        case OptionsBarType.TOGGLE:
            TextHandler.SetText(lbText, curText + ": " + ((curValue != 0) ?
                                TextHandler.Get("TXT_ENABLED", new string[] {}) :
                                TextHandler.Get("TXT_DISABLED", new string[] {})));
            break;
        case OptionsBarType.ENUM_LANGUAGE:
            TextHandler.SetText(lbText, curText + ": " + TextHandler.Get("TXT_LANGUAGE", new string[] {}));
            break;
        case OptionsBarType.ENUM:
            // curValue is used directly as an index into enumTextCodes.
            TextHandler.SetText(lbText, curText + ": " + enumTextCodes[curValue]);
            break;
        case OptionsBarType.IMAGE_TOGGLE:
            TextHandler.SetText(lbText, curText + ":");
            imToggle.sprite = (curValue != 0) ? spriteToggle1 : spriteToggle0;
            imToggle.SetNativeSize();
            break;
        case OptionsBarType.SLIDER:
            TextHandler.SetText(lbText, curText + ":");

            // The fill is curValueSlider/100 of a 208-unit track; moving its centre by x*104 keeps
            // the left end in place. The uvRect width is cut to the same fraction, so the texture
            // is cropped, not stretched. Value 50 gives width 104.
            float x = Mathf.Clamp01(curValueSlider / 100.0f);
            var trans = rawSlider.rectTransform;

            trans.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, x * 208);
            trans.localPosition = new Vector2(-104 + (x * 104), trans.localPosition.y);

            Rect rect = rawSlider.uvRect;
            rect.width = x;
            rawSlider.uvRect = rect;
            TextHandler.SetText(lbValue, curValue.ToString());
            break;
        }
    }

    void ButtonClick(int playerNr) {
        if (!isEnabled)
            return;

        switch (barType) {
        case OptionsBarType.BUTTON:
            GameStates.Send(msgAction);
            break;
        case OptionsBarType.TOGGLE:
        case OptionsBarType.IMAGE_TOGGLE:
            Toggle();
            break;
        case OptionsBarType.ENUM_LANGUAGE:
        case OptionsBarType.ENUM:
            EnumChange(1);
            break;
        case OptionsBarType.SLIDER:
            // A slider click is handled only with a mouse-and-keyboard platform while the left
            // button is held.
            if (!Platform.current.hasMouseKeyboard || !Input.GetMouseButton((int)MouseButton.LEFT))
                break;

            float cursorX = UIScreen.activeCamera.ScreenToViewportPoint(UIInput.mainCursor.GetPosition()).x;

            float trackX = UIScreen.activeCamera.WorldToViewportPoint(tfSlider.position).x;
            float barLengthX = (tfSlider as RectTransform).rect.width / 1280.0f;
            float barLeftX = trackX - (barLengthX / 2.0f);
            // 0 means the cursor is at the track's left end and 1 at its right. Clicks up to 10%
            // past either end still count and clamp to 0 or 100.
            float cursorPosOnTrack = ((cursorX - barLeftX) / barLengthX);

            if (cursorPosOnTrack > -0.1f && cursorPosOnTrack < 1.1f) {
                curValueSlider = curValue = Mathf.RoundToInt(Mathf.Clamp01(cursorPosOnTrack) * 100.0f);
                SaveData.SetConfig(linkedConfigVar, curValue);

                if (onChange != null)
                    onChange(curValue);
                
                UpdateLooks();
            }
            break;
        }
    }

    /// <summary>
    /// d is the step direction; zero does nothing.
    /// </summary>
    public void EnumChange(int d) {
        if (d == 0){
			return;
		}
        switch (barType) {
        case OptionsBarType.ENUM_LANGUAGE:
            // Languages wrap within 1..8: stepping past 8 gives 1 and below 1 gives 8, so value 0
            // is never reached by stepping.
            curValue += d;
            if (curValue == 9)
                curValue = 1;
            if (curValue == 0)
                curValue = 8;
            SaveData.SetConfig(linkedConfigVar, curValue);
            if (onChange != null)
                onChange(curValue);
            UpdateLooks();
            break;
        case OptionsBarType.ENUM:
            // Wraps by adding or subtracting enumSize once, so for example -1 with enumSize 4
            // becomes 3.
            curValue += d;
            if (curValue >= enumSize)
                curValue -= enumSize;
            if (curValue < 0)
                curValue += enumSize;

            if (linkedConfigVar == ConfigVar.RESOLUTION_WIDTH) {
                // The chosen index is turned back into a resolution, and its width, height and
                // refresh rate are saved.
                var res = Utility.GetAvailableResolutions()[curValue];
                SaveData.SetConfig(ConfigVar.RESOLUTION_WIDTH, res.width);
                SaveData.SetConfig(ConfigVar.RESOLUTION_HEIGHT, res.height);
                SaveData.SetConfig(ConfigVar.RESOLUTION_RR, res.refreshRate);
            } else {
                SaveData.SetConfig(linkedConfigVar, curValue);
            }

            if (onChange != null)
                onChange(curValue);
            UpdateLooks();
            break;
        }
    }

    void Toggle() {
        // Flips between 0 and 1. The message sent afterwards carries the value before the flip.
        curValue = 1 - curValue;
        SaveData.SetConfig(linkedConfigVar, curValue);
        if (onChange != null)
            onChange(curValue);
        UpdateLooks();
        GameStates.Send(msgAction, (int)linkedConfigVar, 1 - curValue);
    }

    /// <summary>
    /// Rows linked to NONE, such as plain buttons, have no default to restore.
    /// </summary>
    public void ResetToDefault() {
        if (linkedConfigVar == ConfigVar.NONE)
            return;

        if (linkedConfigVar == ConfigVar.RESOLUTION_WIDTH) {
            var w = SaveData.ResetConfig(ConfigVar.RESOLUTION_WIDTH);
            var h = SaveData.ResetConfig(ConfigVar.RESOLUTION_HEIGHT);
            var rr = SaveData.ResetConfig(ConfigVar.RESOLUTION_RR);
            curValue = Utility.ResolutionToIndex(w, h, rr);
        } else {
            curValue = SaveData.ResetConfig(linkedConfigVar);
        }
        curValueSlider = (float)curValue;

        if (onChange != null)
            onChange(curValue);
        UpdateLooks();
    }

    public virtual void GetControls(ref List<LLClickable> list, LLClickable curFocus, LLCursor cursor) {
        if (btButton != null) {
            list.Add(btButton);
        }
    }

    public virtual LLClickable GetDefaultFocus(LLCursor cursor) {
        if (btButton != null && isEnabled)
            return btButton;
        return null;
    }

    /// <summary>
    /// Returns true when this row handled the horizontal input, which requires its button to be
    /// focused and the row enabled.
    /// </summary>
    public bool DirectMove(float dx, LLClickable curFocus) {
        if (btButton == null || curFocus != btButton || !isEnabled)
            return false;

        switch (barType) {
        case OptionsBarType.SLIDER: {
            // Full deflection moves the slider 125 units per second; dx 1 held for 0.2 s adds 25.
            curValueSlider += dx * SLIDER_SPEED * Time.deltaTime;
            curValueSlider = Mathf.Clamp(curValueSlider, 0, 100);
            curValue = Mathf.RoundToInt(curValueSlider);
            SaveData.SetConfig(linkedConfigVar, curValue);
            if (onChange != null)
                onChange(curValue);
            UpdateLooks(); }
            break;
        case OptionsBarType.ENUM_LANGUAGE:
        case OptionsBarType.ENUM:
            // directMoveLast is updated on every call. So while calls come less than 0.03 s apart,
            // only the first one steps; the next step needs a gap in input.
            if (Time.realtimeSinceStartup > directMoveLast + 0.03f) {
                EnumChange((int)Mathf.Sign(dx));
            }
            break;
        case OptionsBarType.TOGGLE:
        case OptionsBarType.IMAGE_TOGGLE:
            if (Time.realtimeSinceStartup > directMoveLast + 0.03f) {
                Toggle();
            }
            break;
        }

        directMoveLast = Time.realtimeSinceStartup;
        return true;
    }
}
