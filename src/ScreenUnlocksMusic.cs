/*
 * Lays out a button for each track in a fixed list, marks the saved track as selected, and wires
 * hover and click to game-state messages. Clicking an unlocked track reveals a play button, and
 * clicking a purchasable one reveals a buy button. Clicking an already selected row runs whichever
 * of those applies. Tracks not yet available show "???" instead of a name, and only available but
 * locked tracks get price tags. UpdatePriceButtons and SetCurrentPlayingTrack later refresh the
 * currency, the price tags and the name label.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using TMPro;
public class ScreenUnlocksMusic : ScreenBase
{
	[Header("List Settings")]
	public float RowYOffset;
	public float RowXOffset;
	public LLButton btFirstButton;
	public GameObject pfTrackButton;
	public GameObject pfPriceButton;
	public GameObject characterBackdrop;
	public GameObject btBuyButton;
	public GameObject btPlayButton;
	public TextMeshProUGUI lbCurrency;
	public TextMeshProUGUI lbName;
	public Image imPreview;
	private Dictionary<AudioTrack, GameObject> priceButtons = new Dictionary<AudioTrack, GameObject>();
	private LLButton[] btTrackButtons;
	private List<MusicAssetLinks.MusicAsset> tracks;

    public override void OnOpen(ScreenType screenTypePrev)
    {
		// This list fixes the row order; btTrackButtons[i] always matches tracks[i].
		tracks = new List<MusicAssetLinks.MusicAsset>
		{
			GameStates.instance.musicAssetLinks.GetAudioTrackLinks(AudioTrack.BEVERLY_CHILLS),
			GameStates.instance.musicAssetLinks.GetAudioTrackLinks(AudioTrack.DIAL_HOP),
			GameStates.instance.musicAssetLinks.GetAudioTrackLinks(AudioTrack.KILLA_SWING),
			GameStates.instance.musicAssetLinks.GetAudioTrackLinks(AudioTrack.DOMINATOR),
			GameStates.instance.musicAssetLinks.GetAudioTrackLinks(AudioTrack.NASTY_LOVERS),
			GameStates.instance.musicAssetLinks.GetAudioTrackLinks(AudioTrack.WHIPZ),
			GameStates.instance.musicAssetLinks.GetAudioTrackLinks(AudioTrack.JUNGAAA),
			GameStates.instance.musicAssetLinks.GetAudioTrackLinks(AudioTrack.ORDINARY_DAYS_V2),
			GameStates.instance.musicAssetLinks.GetAudioTrackLinks(AudioTrack.SNIBBIT),
			GameStates.instance.musicAssetLinks.GetAudioTrackLinks(AudioTrack.AINT_NOTHIN_LIKE_A_FUNKY_BEAT),
			GameStates.instance.musicAssetLinks.GetAudioTrackLinks(AudioTrack.THUGGIN),
			GameStates.instance.musicAssetLinks.GetAudioTrackLinks(AudioTrack.SHRED),
			GameStates.instance.musicAssetLinks.GetAudioTrackLinks(AudioTrack.RUINER),
			GameStates.instance.musicAssetLinks.GetAudioTrackLinks(AudioTrack.X),
			GameStates.instance.musicAssetLinks.GetAudioTrackLinks(AudioTrack.HEADBANGEREN),
			GameStates.instance.musicAssetLinks.GetAudioTrackLinks(AudioTrack.URABON),
			GameStates.instance.musicAssetLinks.GetAudioTrackLinks(AudioTrack.SCREAM),
			GameStates.instance.musicAssetLinks.GetAudioTrackLinks(AudioTrack.ORDINARY_DAYS)
		};
		btTrackButtons = new LLButton[tracks.Count];
		var trackSelected = SaveData.musicSelected;
		// A saved value of 0 is replaced so that the name lookup and the initial selection use a
		// listed track.
		if(trackSelected == 0) trackSelected = AudioTrack.BEVERLY_CHILLS;
		lbName.text = GameStates.instance.musicAssetLinks.GetAudioTrackLinks(trackSelected).audioClipName;

		// Stays on the first row unless the loop finds the saved track's row.
		var btToSelect = this.btFirstButton;

		characterBackdrop.transform.SetParent(GameStatesUnlocks.screenMenu.tfBackgroundOverlay, true);
        characterBackdrop.transform.SetAsFirstSibling();
		btTrackButtons[0] = btFirstButton;
		// These locals are the LLButton components inside the buy and play objects. They shadow
		// the GameObject fields of the same names, and the lambdas below use the locals.
		var btBuyButton = this.btBuyButton.GetComponentInChildren<LLButton>();
		btBuyButton.onClick = playerNr => GameStates.Send(Msg.SEL_MUSIC, playerNr, -1);
		btBuyButton.SetTextCode("UNLOCKS_BT_BUY");
		
		var btPlayButton = this.btPlayButton.GetComponentInChildren<LLButton>();
		btPlayButton.onClick = playerNr => GameStates.Send(Msg.PLAY_MUSIC, playerNr, -1);
		TextHandler.SetTextCode(this.btPlayButton.GetComponentInChildren<TextMeshProUGUI>(), "UNLOCK_MUSIC_PLAY");

		for(int i = 0; i < btTrackButtons.Length; i++)
		{
			// Declared inside the loop, so each lambda captures its own track.
			var track = tracks[i].audioTrack;
			GameObject track_GameObject;
			if(i != 0)
			{
            	track_GameObject = Instantiate(pfTrackButton, this.transform, false);
				// Row i sits i offsets from the first row's parent. For example, with RowYOffset =
				// -40 the third row (i = 2) is at y = -80 relative to it.
				track_GameObject.transform.localPosition = this.btFirstButton.transform.parent.localPosition +  new Vector3(i * RowXOffset, i * RowYOffset, 0);
			}
			else
			{
				track_GameObject = this.btFirstButton.transform.parent.gameObject;
			}
			btTrackButtons[i] = track_GameObject.GetComponentInChildren<LLButton>();
			btTrackButtons[i].SetText(tracks[i].audioClipName, -1);
			if(track == trackSelected) btToSelect = btTrackButtons[i];
			// Overwrites the name set above for tracks not yet available for unlocking.
			if(!Progress.IsAvaliableForUnlocking(track)) btTrackButtons[i].SetText("???", -1);
			btTrackButtons[i].SetFontSize(18);
			
			btTrackButtons[i].onHover = playerNr => 
			{
				GameStates.Send(Msg.HOVER_MUSIC, playerNr, (int)track);
				if(UIInput.mainCursor.GetState() == CursorState.FOCUS)
				{
					this.ShowBuyButton(false);
					this.ShowPlayButton(false);
				}
			};
			btTrackButtons[i].onClick = playerNr => 
			{
				GameStates.Send(Msg.SEL_MUSIC, playerNr, (int)track);
				// Buy needs a locked track and play needs an unlocked one, so at most one is
				// shown, and neither appears in FOCUS state.
				this.ShowBuyButton(UIInput.mainCursor.GetState() != CursorState.FOCUS && Progress.IsAvaliableForUnlocking(track) && !Progress.IsUnlocked(track));
				this.ShowPlayButton(UIInput.mainCursor.GetState() != CursorState.FOCUS && Progress.IsUnlocked(track));
			};

			(btTrackButtons[i] as LLSelectionButton).onClickWhenAlreadySelected = playerNr => 
			{
				// A locked track that is not available does nothing on a second click.
				if(Progress.IsAvaliableForUnlocking(track) && !Progress.IsUnlocked(track))
				{
					btBuyButton.onClick(playerNr);
				}
				else if(Progress.IsUnlocked(track))
				{
					btPlayButton.onClick(playerNr);
				}
			};
			

			// Only buyable tracks get a price tag, placed at local x = 400 inside the row.
			if(!Progress.IsUnlocked(track) && Progress.IsAvaliableForUnlocking(track))
			{
            	var priceButton = Instantiate(pfPriceButton, track_GameObject.transform, false);
				priceButton.transform.localPosition = new Vector3(400, 0, 0);
				var btPrice = priceButton.GetComponentInChildren<LLButton>();
				btTrackButtons[i].onHover += playerNr => btPrice.OnHover(playerNr);
				btTrackButtons[i].onHoverOut += playerNr => btPrice.OnHoverOut(playerNr);
				btPrice.SetText(Progress.GetCost(track).ToString(), -1);
				this.priceButtons.Add(track, priceButton);
			}
		}

		SetCurrencyText(lbCurrency);
		// Hovers as player 0, selects, then hovers out, with no click, so the saved track's row
		// starts selected and not hovered.
		btToSelect.OnHover(0);
		((LLSelectionButton)btToSelect).SetSelected(-1);
		btToSelect.OnHoverOut(0);
        base.OnOpen(screenTypePrev);
    }

    public override void UpdateText()
    {
        base.UpdateText();
		SetCurrencyText(lbCurrency);
    }

    public override void GetControls(ref List<LLClickable>list, bool vert, LLClickable curFocus, LLCursor cursor)
	{
		for (int i = 0; i < btTrackButtons.Length; i++)
		{
			list.Add(btTrackButtons[i]);
		}
    }
    public override LLClickable GetDefaultFocus(LLCursor cursor)
	{
		// Returns the first row even when the saved track selected another one.
		return btFirstButton;
    }

	public void ShowBuyButton(bool pShow)
	{
		btBuyButton.SetActive(pShow);
	}
	public void ShowPlayButton(bool pShow)
	{
		btPlayButton.SetActive(pShow);
	}

	public void UpdatePriceButtons()
	{
		SetCurrencyText(lbCurrency);
		foreach(KeyValuePair<AudioTrack, GameObject> entry in priceButtons)
		{
			// Tags of tracks bought since opening are hidden, not removed.
			if(Progress.IsUnlocked(entry.Key))
			{
				entry.Value.SetActive(false);
			}
		}
	}

	public void SetCurrentPlayingTrack(AudioTrack trackPlaying)
	{
		TextHandler.SetText(lbName, GameStates.instance.musicAssetLinks.GetAudioTrackLinks(trackPlaying).audioClipName);
	}

    public override void OnClose(ScreenType screenTypeNext)
    {
        // Returns the backdrop under this screen with its world position kept, ready for the next
        // OnOpen to move it again.
        characterBackdrop.transform.SetParent(this.transform, true);
		base.OnClose(screenTypeNext);
    }
}
