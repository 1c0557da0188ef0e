/*
 * A clickable box for one story event on the story map: it shows the event's art, link connectors,
 * lock and completion state, and in detail mode a row of character buttons and a Start button.
 * SetEvent must run first, since it stores the event, creates the four player buttons and selects
 * the first playable character; ShowStatus and SetSelected then read storyEvent for their display.
 * Start sends the selected player index and the event code with START. Unlock plays a short
 * spin-and-flash effect, then refreshes the status display.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using TMPro;

public class StoryEventBox : LLClickable
{
	[System.Serializable]
	public struct EventBoxColors
	{
		public Color boxColor;
		public Color borderColor;
	}

	public GameObject imLocked;
	public GameObject imLockedExtra;
	public GameObject imUnlocked;
	public GameObject imLinkLeft;
	public GameObject imLinkRight;
	public GameObject imLinkUp;
	public GameObject tfSelected;
	public Image imSelected;
	public Image imEventBox;
	public Image imEventOutline;
	public Image imFullyCompleted;
	public Image imBoxScreen;
	public Image imBoxBorder;
	public Image imBoxSmallScreen;
	public Image imBoxSmallBorder;
	public Image imBackgroundOverlay;
	public TMP_Text lbName;
	public LLButton btStart;
	public Color completionOutlineColor;
	public EventBoxColors[] eventBoxColors;

	public GameObject pfPlayer;
	public Transform[] btPlayerTransforms;

	public MenuAssetLinks assetLinks;
	public Transform tfSize;

	/// <summary>
	/// Set by SetEvent and not saved with the component.
	/// </summary>
	[System.NonSerialized]
	public StoryEvent storyEvent;

	/// <summary>
	/// Counts playable slots; SetEvent increments it for each one.
	/// </summary>
	public int numPlayableCharacters = 0;
	/// <summary>
	/// Index into storyEvent.players of the character to start with; -1 until SetEvent selects the
	/// first playable one.
	/// </summary>
	private int selectedPlayer;
	private PlayersCharacterButton[] btPlayers = new PlayersCharacterButton[4];

	protected override void InitNeeded ()
	{
		base.InitNeeded();

		btStart.SetTextCode("STORY_BT_START");
		btStart.onClick += (int playerNr) =>
		{
			// Sends the current selection and the event code, then takes the box out of detail
			// mode.
			GameStates.Send(Msg.START, selectedPlayer, (int)storyEvent.eventCode);

			SetSelected(false, false);
		};
	}

	public void SetEvent(StoryEvent ev)
	{
		storyEvent = ev;
		TextHandler.SetTextCode(lbName, storyEvent.nameCode);
		imEventBox.sprite = GameStates.instance.assetLinks.GetEventBox(storyEvent.eventCode);
		btStart.hoverImage.sprite = GameStates.instance.assetLinks.GetEventBoxHover(storyEvent.eventCode);
		// links is a set of flags, and each connector shows when its flag is present; LEFT_RIGHT
		// is handled on its own below, forcing left and right on and up off.
		imLinkLeft.SetActive((storyEvent.links & LinkDir.LEFT) != 0);
		imLinkRight.SetActive((storyEvent.links & LinkDir.RIGHT) != 0);
		imLinkUp.SetActive((storyEvent.links & LinkDir.UP) != 0);
		if(storyEvent.links == LinkDir.LEFT_RIGHT)
		{
			imLinkLeft.SetActive(true);
			imLinkRight.SetActive(true);
			imLinkUp.SetActive(false);
		}

		// An index past the configured palette keeps the prefab's colors.
		if(ev.eventBoxColorIndex < eventBoxColors.Length)
		{
			imBoxScreen.color = eventBoxColors[ev.eventBoxColorIndex].boxColor;
			imBoxBorder.color = eventBoxColors[ev.eventBoxColorIndex].borderColor;
			imBoxSmallScreen.color = eventBoxColors[ev.eventBoxColorIndex].boxColor;
			imBoxSmallBorder.color = eventBoxColors[ev.eventBoxColorIndex].borderColor;
		}

		selectedPlayer = -1;
		for(int i = 0; i < btPlayers.Length; i++)
		{
			// Each of the four slots gets a new button under its anchor transform, hidden until
			// detail mode.
			btPlayers[i] = Instantiate(pfPlayer, btPlayerTransforms[i], false).GetComponent<PlayersCharacterButton>();
			btPlayers[i].gameObject.SetActive(false);
		}

		storyEvent.ForAllPlayers(delegate(EventPlayerInfo pi)
		{
			if(pi.playable)
			{
				numPlayableCharacters++;
				// A playable slot with no fixed character shows the random portrait.
				Character c = (pi.character != Character.NONE? pi.character: Character.RANDOM);
				btPlayers[pi.buttonIndex].btCharacter.SetSprite(GameStates.instance.assetLinks.GetCharacterSelectionPortrait(c, false));
				// The first playable slot visited becomes the default selection.
				if(pi.playable && selectedPlayer == -1)
				{
					SelectPlayer(pi.index);
				}
				btPlayers[pi.buttonIndex].btCharacter.onClick = delegate(int playerNr)
				{
					SelectPlayer(pi.index);
				};
				// Moving focus onto a portrait with keyboard or gamepad selects that character,
				// while mouse hover does not.
				btPlayers[pi.buttonIndex].btCharacter.onHover = delegate(int playerNr)
				{
					Rewired.Controller lastActiveController = Rewired.ReInput.controllers.GetLastActiveController();
					if(lastActiveController.type == Rewired.ControllerType.Keyboard || lastActiveController.type == Rewired.ControllerType.Joystick)
					{
						btPlayers[pi.buttonIndex].btCharacter.OnClick(-1);
					}
				};
			}
		});

		ShowStatus();
		SetSelected(false, false);
	}

	public IEnumerator Unlock ()
	{
		yield return new WaitForSeconds(0.25f);

		storyEvent.newUnlock = false;
		AudioHandler.PlayMenuSfx(Sfx.REWARD);

		Transform tfEventBoxImage;
		// Boss events spin the unlocked image and keep its scale; other events spin and grow the
		// locked image.
		if(storyEvent.eventCode == EventCode.BOSS)
		{
			tfEventBoxImage =  imUnlocked.transform;
		}
		else
		{
			tfEventBoxImage =  imLocked.transform;
		}

		GameObject goEffect = new GameObject();
		goEffect.transform.SetParent(transform);
		goEffect.transform.SetAsLastSibling();
		goEffect.transform.localPosition = Vector3.zero;
		goEffect.transform.localScale = Vector3.one * 2;
		goEffect.layer = 5;
		RawImage imEffect = goEffect.AddComponent<RawImage>();
		imEffect.texture = BundleHandler.LoadFromBundle<Texture>(BundleType.MENU, "hitEffect2StoryUnlock");
		// The effect texture is a 3-column, 2-row sheet with each frame held for 4 of the 20
		// steps; frames 0-2 come from the row at v 0.5 and higher frames from v 0, e.g. step 13
		// gives frame 3 at u 0, v 0.
		Rect rect = new Rect(0, 1.0f/2, 0.33f, 1.0f/2);
		for(int i = 0; i < 20; i ++)
		{
			int frame = Mathf.Min(i/4, 5);
			rect.Set((frame%3) * 0.33f, (frame >= 3)? 0.0f / 2 : 1.0f / 2, 0.33f, 1.0f / 2);
			imEffect.uvRect = rect;
			// 25 degrees per frame over 20 frames turns the image 500 degrees; non-boss images
			// also grow by 1.025 each frame, about 1.64 times in all.
			tfEventBoxImage.Rotate(0, 0, 25);

			if(storyEvent.eventCode != EventCode.BOSS)
			{
				tfEventBoxImage.localScale *= 1.025f;
			}
			yield return null;
		}
		Destroy(goEffect);

		if(storyEvent.eventCode == EventCode.BOSS)
		{
			// Only the boss image is set upright again; ShowStatus then picks which image is
			// visible.
			imUnlocked.transform.localRotation = Quaternion.identity;
		}

		ShowStatus();
	}

	public void ShowStatus()
	{
		// LOCKED_EXTRA shows the unlocked image but is handled like LOCKED below.
		imLocked.SetActive(storyEvent.status == EventStatus.LOCKED);
		imUnlocked.SetActive(storyEvent.status != EventStatus.LOCKED);

		switch(storyEvent.status)
		{
			case EventStatus.LOCKED:
			case EventStatus.LOCKED_EXTRA:
				imEventOutline.enabled = false;
				imEventBox.enabled = false;
				lbName.enabled = false;
				SetActive(false);
				imFullyCompleted.enabled = false;
				imEventOutline.color = Color.white;
				break;

			case EventStatus.UNLOCKED:
				imEventOutline.enabled = true;
				imEventBox.enabled = true;
				lbName.enabled = true;
				SetActive(true);
				imFullyCompleted.enabled = false;
				imEventOutline.color = Color.white;
				btStart.visible = true;
				break;

			case EventStatus.COMPLETED:
				imEventOutline.enabled = true;
				imEventBox.enabled = true;
				lbName.enabled = true;
				SetActive(true);
				imFullyCompleted.enabled = false;
				imEventOutline.color = completionOutlineColor;
				btStart.visible = true;
				break;

			case EventStatus.FULLY_COMPLETED:
				imEventOutline.enabled = true;
				imEventBox.enabled = true;
				lbName.enabled = true;
				SetActive(true);
				imFullyCompleted.enabled = true;
				imEventOutline.color = completionOutlineColor;
				btStart.visible = true;
				break;
		}

		// Start is always left inactive here; SetSelected turns it on in detail mode.
		btStart.SetActive(false);
	}

	public void SetSelected(bool _selected, bool _details = false)
	{
		if(_selected)
		{
			transform.SetAsLastSibling();
		}
		tfSelected.SetActive(_selected);
		// The selection frame's image is hidden while details are shown.
		imSelected.enabled = !_details;

		// Locked events can be selected, but their Start and character buttons stay off.
		bool canPlay = storyEvent.status == EventStatus.UNLOCKED || storyEvent.status == EventStatus.COMPLETED || storyEvent.status == EventStatus.FULLY_COMPLETED;

		if(storyEvent.eventCode == EventCode.MEETING_OF_STYLES)
		{
			// The MEETING_OF_STYLES name moves 250 to the right while selected and back to 0
			// otherwise.
			Vector3 pos = lbName.rectTransform.localPosition;
			if(_selected)
			{
				pos.x = 250;
			}
			else
			{
				pos.x = 0;
			}
			lbName.rectTransform.localPosition = pos;
		}

		btStart.visible = canPlay;
		btStart.SetActive(_details);
		btStart.OnHoverOut();
		
		storyEvent.ForAllPlayers(delegate(EventPlayerInfo pi)
		{
			// Player buttons appear only for playable slots in detail mode, and a checkmark marks
			// each character that has completed this event.
			btPlayers[pi.buttonIndex].gameObject.SetActive(pi.playable && _details != false);
			btPlayers[pi.buttonIndex].btCharacter.SetActive(canPlay);
			btPlayers[pi.buttonIndex].imCheckmark.enabled = storyEvent.completedCharacters[pi.index];
		});

		if(_details)
		{
			// Entering detail mode clicks the first slot's button, which selects that character
			// only if the slot is playable.
			btPlayers[0].btCharacter.OnClick(-1);
		}
	}

	public override void SetActive (bool active)
	{
		btStart.SetActive(active);
		base.SetActive(active);
	}

	public void SelectPlayer(int playerIndex)
	{
		EventPlayerInfo pi = storyEvent.players[playerIndex];
		selectedPlayer = pi.index;
	}

	public void GetControls(ref List<LLClickable> list)
	{
		// Start joins the navigation list only while the player buttons are hidden; all four
		// character buttons are always added.
		if(!btPlayers[0].gameObject.activeSelf)
		{
			list.Add(btStart);
		}
		for(var i = 0; i < btPlayers.Length; i++)
		{
			list.Add(btPlayers[i].btCharacter);
		}
	}

	public LLClickable GetDefaultFocus()
	{
		if(!btPlayers[0].gameObject.activeSelf)
		{
			return btStart;
		}
		else
		{
			return btPlayers[0].btCharacter;
		}
	}
}
