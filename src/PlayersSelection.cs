/*
 * Drives one player's panel in the lobby. Init wires every button to a GameStates message that
 * carries both the acting player and this panel's playerNr, so the state machine decides what a
 * press does. Other code then pushes state in through setters for the character model, team color,
 * ready mark, CPU level and ping. A three-way PlayerSelectionState picks which panel is shown.
 * SetCharacter also counts how many times in a row PONG is picked again.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayersSelection : MonoBehaviour
{
	public Image imReady;

	public Image imPingBar;

	public GameObject lines;

	public GameObject linesUnselected;

	public GameObject obPing;

	public LLButton btEject;

	public LLButton btCpuLevel;

	public LLButton btReady;

	public LLButton btSkin;

	public LLButton btPlayerName;

	public LLButton btCpu;

	public LLButton btTeam;

	public LLButton btCharacter;

	public TextMeshProUGUI lbPing;

	public float outlineSpeed;

	public float outline1;

	public float outline2;

	public Transform tfPanelSelected;

	public Transform tfPanelUnselected;

	public CharacterModel characterModel;

	public ModelPreviewUI modelPreview;

	public TextMeshProUGUI lbUnselected;

	public Color unselectedRenderColor = new Color(1f, 1f, 1f, 0.5f);

	/// <summary>
	/// Counts how many times in a row PONG was set while the PONG MODEL_ALT variant is still
	/// locked.
	/// </summary>
	private int diceSecretCounter;

	public Character playerCharacter;

	private int playerNr;

	private PlayerSelectionState state;

	public void Init(int _playerNr)
	{
		playerNr = _playerNr;
		// The starting team is the player number cast to Team, until SEL_TEAM changes it.
		SetTeam((Team)playerNr);
		btCpu.onClick = delegate(int pNr)
		{
			GameStates.Send(Msg.SEL_CPU, pNr, playerNr);
		};
		btEject.onClick = delegate(int pNr)
		{
			GameStates.Send(Msg.SEL_EJECT, pNr, playerNr);
		};
		btReady.onClick = delegate(int pNr)
		{
			GameStates.Send(Msg.SEL_READY, pNr, playerNr);
		};
		btCpuLevel.onClick = delegate(int pNr)
		{
			GameStates.Send(Msg.SEL_CPU_LEVEL, pNr, playerNr);
		};
		btSkin.onClick = delegate(int pNr)
		{
			GameStates.Send(Msg.SEL_SKIN, pNr, playerNr);
		};
		btSkin.onHover = delegate(int pNr)
		{
			GameStates.Send(new Message(Msg.HOVER_SKIN, pNr, playerNr, true));
		};
		btSkin.onHoverOut = delegate(int pNr)
		{
			GameStates.Send(new Message(Msg.HOVER_SKIN, pNr, playerNr, false));
		};
		btTeam.onClick = delegate(int pNr)
		{
			GameStates.Send(Msg.SEL_TEAM, pNr, playerNr);
		};
		// The character button sends SEL_CPU, the same message as btCpu, and stays inactive until
		// ShowCpuSelect enables it.
		btCharacter.onClick = delegate(int pNr)
		{
			GameStates.Send(new Message(Msg.SEL_CPU, pNr, playerNr));
		};
		btCharacter.SetActive(false);
		btPlayerName.onClick = delegate(int pNr)
		{
			GameStates.Send(new Message(Msg.SEL_USER, pNr, playerNr));
		};
		btPlayerName.SetActive(false);
		int fontSize = TextHandler.GetFontSize("PLAYERS_BTS_SMALL");
		btCpuLevel.SetFontSize(fontSize);
		btCpu.SetFontSize(TextHandler.GetFontSize("PLAYERS_BT_CPU"));
		btReady.SetFontSize(TextHandler.GetFontSize("PLAYERS_BT_READY"));
		btCpu.SetTextCode("PLAYER_BT_CPU");
		btReady.SetTextCode("PLAYER_BT_READY");
		btCpuLevel.visible = false;
		btReady.visible = false;
		imReady.enabled = false;
		obPing.SetActive(value: false);
		SetState(PlayerSelectionState.INACTIVE);
	}

	public void SetTeam(Team team)
	{
		characterModel.SetTeamOutlineActive(Rules.IsTeamOutlineEnabled(GameSettings.current.gameMode));
		characterModel.SetTeamOutlineColor(Assets.GetTeamColor(team, true));
		((Component)btTeam).GetComponent<Image>().color = Assets.GetTeamColor(team, true);
	}

	public void SetCharacterNone()
	{
		characterModel.SetVisible(false);
		btCharacter.SetText(string.Empty);
	}

	public void SetCharacter(Character character, CharacterVariant variant, bool selected, int nPlayersShown)
	{
		if (!Progress.IsUnlocked(Character.PONG, CharacterVariant.MODEL_ALT))
		{
			// The count only grows when PONG replaces PONG. At the 36th such call it sends
			// SEL_UNLOCKS and sets this player's variant to MODEL_ALT, and the count keeps rising
			// after that until another character resets it.
			if (playerCharacter == Character.PONG && character == Character.PONG)
			{
				diceSecretCounter++;
				if (diceSecretCounter >= 36)
				{
					GameStates.Send(Msg.SEL_UNLOCKS, playerNr, -1);
					variant = CharacterVariant.MODEL_ALT;
					Player.Get(playerNr).variant = variant;
				}
			}
			else
			{
				diceSecretCounter = 0;
			}
		}
		playerCharacter = character;
		characterModel.SetVisible(true);
		characterModel.characterRenderer = modelPreview;
		// The last argument is true only for player 1 when exactly two panels are shown.
		characterModel.SetCharacterLobby(playerNr, character, variant, nPlayersShown == 2 && playerNr == 1);
		((Component)modelPreview).gameObject.GetComponent<RawImage>().color = (selected ? Color.white : unselectedRenderColor);
		btCharacter.SetText(Assets.GetCharacterName(character));
		// Online, this runs only for panels that belong to other peers and only when the character
		// and variant are not available for unlocking locally.
		if (GameSettings.isOnline && playerNr != P2P.localPeer.playerNr && !Progress.IsAvaliableForUnlocking(character, variant))
		{
			StartCoroutine(ForceSilhouette());
		}
	}

	private IEnumerator ForceSilhouette()
	{
		characterModel.SetSilhouette(false);
		// SetSilhouette(false) is applied again 0.15 seconds later as well as at once.
		yield return new WaitForSeconds(0.15f);
		characterModel.SetSilhouette(false);
	}

	public void SetReady(bool ready)
	{
		imReady.enabled = ready;
	}

	public void SetPlayerName(string name)
	{
		btPlayerName.SetText(name);
	}

	public void SetPlayerNameClickable(bool enabled)
	{
		btPlayerName.SetActive(enabled);
	}

	public void ShowReadyButton(bool visible, string txt)
	{
		btReady.visible = visible;
		btReady.SetTextCode(txt);
	}

	public void ShowEjectButton(bool visible)
	{
		btEject.visible = visible;
	}

	public void ShowCpuSelect(bool visible)
	{
		btCpuLevel.visible = visible;
		btCharacter.SetActive(visible);
	}

	public void SetCpuLevel(int level)
	{
		string text = level.ToString();
		// Level 0 is shown as "M" instead of a number.
		if (text == "0")
		{
			text = "M";
		}
		btCpuLevel.SetText(TextHandler.Get("PLAYER_BT_LVL", text));
	}

	public void SetPing(float ping)
	{
		obPing.SetActive(value: true);
		// The ping arrives in seconds and is floored to milliseconds. For example, 0.0759 becomes
		// 75, which falls in the 51-100 band and shows three bars.
		int pingMs = Mathf.FloorToInt(ping * 1000f);
		lbPing.text = pingMs.ToString();
		int pingBars;
		if (pingMs < 51)
		{
			pingBars = 4;
		}
		else if (pingMs < 101)
		{
			pingBars = 3;
		}
		else if (pingMs < 201)
		{
			pingBars = 2;
		}
		else
		{
			pingBars = 1;
		}
		imPingBar.sprite = Assets.GetMenuSprite("_spritePingBar" + pingBars);
	}

	/// <summary>
	/// ACTIVE shows the selected panel and INACTIVE the unselected one, while HIDDEN turns both
	/// off.
	/// </summary>
	public void SetState(PlayerSelectionState _state)
	{
		state = _state;
		((Component)tfPanelSelected).gameObject.SetActive(_state == PlayerSelectionState.ACTIVE);
		((Component)tfPanelUnselected).gameObject.SetActive(_state == PlayerSelectionState.INACTIVE);
	}

	public void SetLinesActive(bool set)
	{
		lines.SetActive(set);
		linesUnselected.SetActive(set);
	}

	public void SetStateNoPlayer()
	{
		// Only an active panel drops back to INACTIVE, and a hidden one stays hidden.
		if (state == PlayerSelectionState.ACTIVE)
		{
			SetState(PlayerSelectionState.INACTIVE);
		}
	}

	public void SetVisible(bool vis)
	{
		if (vis)
		{
			// Showing the panel only brings it out of HIDDEN, so an ACTIVE panel keeps its state.
			if (state == PlayerSelectionState.HIDDEN)
			{
				SetState(PlayerSelectionState.INACTIVE);
			}
		}
		else
		{
			SetState(PlayerSelectionState.HIDDEN);
		}
	}
}
