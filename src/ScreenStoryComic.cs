/*
 * Comic screen that shows the current story event's title, a speaker portrait and a line of
 * dialogue that is revealed character by character, plus help and status labels for edit mode.
 * OnOpen starts the screen outside edit mode and maps Esc, Cancel and Menu to quit. SetEditMode
 * swaps the title for the two edit labels. SetLine is called again and again with a growing time
 * value, and UpdateEditStatus fills the status label while editing.
 */
using System.Collections.Generic;
using System.Linq;
using MelenitasDev.SoundsGood;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScreenStoryComic : ScreenBase
{
    public Image imCharacterIcon;
    public TextMeshProUGUI lbTitle;
    public TextMeshProUGUI lbLines;
    public TextMeshProUGUI lbEditHelp;
    public TextMeshProUGUI lbEditStatus;

    // backgrounds and panels
    public RawImage rawBackground0;
    public RawImage rawBackground1;
    public RawImage rawObjects0;
    public RawImage rawObjects1;


    public override void OnOpen(ScreenType screenTypePrev)
    {
        base.OnOpen(screenTypePrev);
        // Starts hidden, so only the title shows until edit mode is turned on.
        SetEditMode(false);
        lbEditHelp.text =
            "<color=yellow>EDIT MODE</color>\n<size=20>C: select cam^^^arrows/home/end: move selection^^<color=#ffe0e0>Esc: leave edit mode</color>\nNum +-: add/del panel^PgUp/Dn: select pnl^Num /*: reorder pnl^V: duplicate pnl^Num Enter: preview\n[ ]: select actor^^[ ]+shift: select prop^^-: del element^^^, .: select anim^^; ': anim time\n`: Open console, type 'help' for comic commands</size>".Replace("^", "\t"); // <- convert to tab

        msgEsc = msgCancel = msgMenu = Msg.QUIT;
    }

    public override void OnClose(ScreenType screenTypeNext)
    {
        base.OnClose(screenTypeNext);
    }

    public void SetEvent(StoryEvent storyEvent)
    {
        TextHandler.SetTextCode(lbTitle, storyEvent.nameCode);
    }

    public void SetTitle(string text)
    {
        TextHandler.SetText(lbTitle, text);
    }

    public void SetLine(List<ComicLine> lines, string[] lineTexts, int curLine, float t)
    {
        // Text is revealed at 60 characters per unit of t: at t = 0.5 the index is 30, so a
        // 45-character line shows its first 30 characters, and once the index reaches the length
        // the whole line stays.
        int index = (int)(t * 60);
        var str = new System.Text.StringBuilder(50);
        // A curLine at or past the end of lines clears the portrait and text instead of indexing
        // out of range.
        if (lines.Count > curLine)
        {
            var line = lines[curLine];

            if (line.speaker != Speaker.NONE)
            {
                str.Append("<color=yellow>").Append(TextHandler.GetDialogueSpeaker(line.speaker)).Append(":</color> \n");

                imCharacterIcon.sprite = GameStates.instance.assetLinks.GetStoryCharacterPortrait(line.speaker);
                // The portrait is hidden when no sprite is linked for the speaker.
                imCharacterIcon.enabled = imCharacterIcon.sprite != null;
            }
            else
            {
                imCharacterIcon.enabled = false;
                lbLines.SetText("");
            }

            // The text is picked from lineTexts by the line's dialogue link index, not by curLine.
            string text = lineTexts[line.dialogueLink.lineIndex];
            if (index < text.Length)
                text = text.Remove(index);

            str.Append(text).Append('\n');
            TextHandler.SetText(lbLines, str.ToString());
        }
        else
        {
            imCharacterIcon.enabled = false;
            lbLines.SetText("");
        }
    }

    public void SetEditMode(bool _editing)
    {
        lbEditHelp.gameObject.SetActive(_editing);
        lbEditStatus.gameObject.SetActive(_editing);
        lbTitle.gameObject.SetActive(!_editing);
    }

    public void UpdateEditStatus(string str)
    {
        lbEditStatus.text = str;
    }
}
