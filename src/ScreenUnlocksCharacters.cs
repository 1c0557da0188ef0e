/*
 * Builds a grid of character buttons when the screen opens and shows the highlighted character's
 * name, skin count, preview model and cost. After a purchase it marks that character's button as
 * unlocked. The characters array sets both the grid layout in OnOpen and the navigation order in
 * GetControls and DirectMove. ShowCharacterInfo stores the shown character in a static index, and
 * GetDefaultFocus reads it back.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;
public class ScreenUnlocksCharacters : ScreenBase
{
	[Header("Character Grid Settings")]
	public int columns = 3;
	public float columnOffset = 85f;
	public float rowYOffset = -104f;
	public float rowXOffset = -24f;
	private PlayersCharacterButton[] characterButtons;
	public GameObject pfCharacterButton;
	public GameObject characterBackdrop;
	public Transform pnCharacterButtons;
	public CharacterModel previewModel;
	public ModelPreviewUI characterRenderer;
	public TextMeshProUGUI lbName;
	public TextMeshProUGUI lbInfo;
	public TextMeshProUGUI lbCurrency;
	public TextMeshProUGUI lbCost;
	public Character[] characters;
	/// <summary>
	/// Static, so it outlives each opening. It holds the shown character's enum value, which is
	/// used directly as an index into characterButtons.
	/// </summary>
	private static int lastBtnHighlited = 0;

    public override void OnOpen(ScreenType screenTypePrev)
    {
        base.OnOpen(screenTypePrev);
		// Moves the backdrop under the menu's background overlay, keeping its world position.
		// Making it the first sibling draws it behind the overlay's other children.
		characterBackdrop.transform.SetParent(GameStatesUnlocks.screenMenu.tfBackgroundOverlay, true);
		characterBackdrop.transform.SetAsFirstSibling();
		int nCharacters = this.characters.Length;
		this.characterButtons = new PlayersCharacterButton[nCharacters];
		for (int i = 0; i < nCharacters; i++)
		{
			GameObject buttonObject = Object.Instantiate(pfCharacterButton);
			Transform buttonTransform = buttonObject.transform;
			buttonTransform.SetParent(this.pnCharacterButtons);
			{
                // The column is i % columns and the row is i / columns (integer division), and
                // each row shifts by rowXOffset. With the defaults, i = 4 gives column 1, row 1: x
                // = -85 + 85 - 24 = -24, y = -104.
                buttonTransform.localPosition = new Vector3((float)(-(float)this.columnOffset + i % this.columns * this.columnOffset + i / this.columns * this.rowXOffset), (float)(i / this.columns * this.rowYOffset));
			}
			buttonTransform.localScale = Vector3.one;
			buttonTransform.localRotation = Quaternion.identity;
			PlayersCharacterButton characterButton = buttonObject.GetComponent<PlayersCharacterButton>();
			this.characterButtons[i] = characterButton;
			characterButton.Init(this.characters[i], Progress.IsUnlocked(this.characters[i], -1));
		}
    }

    public override void OnClose(ScreenType screenTypeNext)
    {
		Object.Destroy(characterBackdrop);
		CharacterModel.ClearInstancePool();
        base.OnClose(screenTypeNext);
    }

    public override void UpdateText()
    {
        base.UpdateText();
		SetCurrencyText(lbCurrency);
    }

    public override void GetControls(ref List<LLClickable>list, bool vert, LLClickable curFocus, LLCursor cursor)
	{
		for (int i = 0; i < characterButtons.Length; i++)
		{
			list.Add(characterButtons[i].btCharacter);
		}
    }

    public override bool DirectMove(Vector2 move, LLClickable curFocus, bool shouldMove)
    {
        // Returning false reports a zero move as not handled.
        if (move.x == 0 && move.y == 0)
        {
            return(false);
        }
        // Only mostly vertical moves (|y| > |x|) are handled here, and only while the main cursor
        // is in FOCUS state; everything else goes to the base class.
        if (UIInput.mainCursor.GetState() == CursorState.FOCUS && Mathf.Abs(move.y) > Mathf.Abs(move.x) && shouldMove)
        {
            List<LLClickable> focuables = new List<LLClickable>(20);
            UIScreen.AllActiveScreens(screen =>
            {
                screen.GetControls(ref focuables, false, curFocus, UIInput.mainCursor);
            });

            // Reversing the list for upward moves lets the same forward walk below serve both
            // directions.
            if(move.y > 0)
            {
                focuables.Reverse();
            }

            int focusIndex = focuables.IndexOf(curFocus);
            int firstBtnIndex = focuables.IndexOf(characterButtons[0].btCharacter);
            int lastBtnIndex = focuables.IndexOf(characterButtons[characterButtons.Length-1].btCharacter);
            // Falls back to the base class whenever the focus lies after the last character button
            // in the unreversed list, whichever way the move goes.
            if(move.y <= 0 && focusIndex > lastBtnIndex || move.y > 0 && focusIndex < lastBtnIndex)
            {
                return(base.DirectMove(move, curFocus, shouldMove));
            }


            // Steps one row (columns entries) ahead, but no further than the first entry past the
            // grid's end. With columns = 3, buttons at indices 0 to 6 and a downward move from 2:
            // min(3, 1 + 6 - 2) = 3, landing on 5. From 5: min(3, 2) = 2, landing on 7.
            int startIndex = Mathf.Min(this.columns, 1+(move.y > 0 ? firstBtnIndex : lastBtnIndex)-focusIndex);
            // Tries successive entries, wrapping with the modulo, until SetFocus accepts one. The
            // move counts as handled even if none does.
            for(int i = startIndex; i < focuables.Count+1; i++)
            {
                LLClickable focus = focuables[(focusIndex + i) % focuables.Count];
                if(UIInput.mainCursor.SetFocus(focus))
                {
                    var btn = focus as LLButton;
                    if(btn != null && btn.soundHover) AudioHandler.PlayMenuSfx(Sfx.MENU_SCROLL);
                    break;
                }
            }
            return true; // Handled
        }
        else
        {
            return(base.DirectMove(move, curFocus, shouldMove));
        }
    }
    public override LLClickable GetDefaultFocus(LLCursor cursor)
	{
		return characterButtons[lastBtnHighlited].btCharacter;
    }

	public void ShowCharacterInfo(Character pCharacter)
	{
		// This stores the enum value, not the array position. GetDefaultFocus therefore finds the
		// right button only when the characters array lists characters in enum order from zero.
		lastBtnHighlited = (int)pCharacter;
        TextHandler.SetText(lbName, Assets.GetCharacterName(pCharacter));
		TextHandler.SetText(lbInfo, Progress.GetNrSkinsUnlocked(pCharacter) + "/" + Progress.MaxSkinToShowForUnlocking(pCharacter));
		previewModel.SetVisible(true);
		previewModel.characterRenderer = characterRenderer;
		previewModel.SetCharacterUnlockScreen(pCharacter, CharacterVariant.DEFAULT, null);
		bool isUnlocked = Progress.IsUnlocked(pCharacter, -1);
		lbInfo.gameObject.SetActive(isUnlocked);
        // The cost panel (lbCost's parent) shows only for locked characters, and the skin count
        // only for unlocked ones.
        lbCost.transform.parent.gameObject.SetActive(!isUnlocked);
		lbCost.SetText(Progress.GetCost(pCharacter).ToString());
	}

	public void UnlockCharacter(Character pCharacter)
	{
		previewModel.SetSilhouette(false);
		for(int i = 0; i < characterButtons.Length; i++)
		{
			// Only the first button holding this character is re-initialised.
			if(characterButtons[i].character == pCharacter)
			{
				characterButtons[i].Init(pCharacter, true);
				break;
			}
		}
		lbCost.transform.parent.gameObject.SetActive(false);
	}
}
