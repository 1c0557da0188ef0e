/*
 * Sets up one portrait slot on the character select grid: it loads the portrait, which is the
 * locked version when _unlocked is false, and turns clicks and hovers into character selection
 * messages. A NONE slot gets no handlers, and its hover image is destroyed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PlayersCharacterButton : MonoBehaviour
{
	public LLButton btCharacter;

	public Image imCharacter;

	public Image imCheckmark;

	[NonSerialized]
	public Character character;

	public void Init(Character _character, bool _unlocked = true)
	{
		Sprite characterSelectionPortrait = GameStates.instance.assetLinks.GetCharacterSelectionPortrait(_character, !_unlocked);
		character = _character;
		imCharacter.sprite = characterSelectionPortrait;
		if (character != Character.NONE)
		{
			// The handlers read the character field when they run, and they pass along whichever
			// player clicked or hovered.
			btCharacter.onClick = delegate(int pNr)
			{
				GameStates.Send(Msg.SEL_CHAR, pNr, (int)character);
			};
			btCharacter.onHover = delegate(int pNr)
			{
				AudioHandler.PlayMenuSfx(Sfx.LOBBY_CHAR_SELECT);
				GameStates.Send(Msg.HOVER_CHAR, pNr, (int)character);
			};
		}
		else
		{
			UnityEngine.Object.Destroy(btCharacter.hoverImage.gameObject);
			btCharacter.hoverImage = null;
		}
	}
}
