/*
 * Runs the single-player lobby used for the training, tutorial, challenge and story states, where
 * one main player in slot 0 picks a character and skin before play starts. KSetup either rebuilds
 * the settings and players or, when coming back from a game result, keeps the main player's
 * choices. After setup, ProcessMsgPlayers turns UI messages into changes on that shared mainPlayer
 * and then moves to the next state that the current lobby calls for. PlayerLobbyState is a
 * separate snapshot of one player's lobby choices that can be copied back to a Player or stored as
 * five bytes.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds a copy of one player's lobby choices, independent of the live Player object.
/// </summary>
public class PlayerLobbyState {
	public Character character;
	public CharacterVariant variant;
	public Team team;
	public bool selected;
	public bool ready;

	public PlayerLobbyState() {}

	public PlayerLobbyState(Player p) {
		// An unselected player is stored as RANDOM rather than as the character being hovered, so
		// a round trip through CopyTo never locks in a hover.
		character = p.selected? p.characterSelected: Character.RANDOM;
		variant = p.variant;
		team = p.team;
		selected = p.selected;
		ready = p.ready;
	}

	public void CopyTo(Player p) {
		p.characterSelected = this.character;
		p.variant = this.variant;
		p.team = this.team;
		p.selected = this.selected;
		p.ready = this.ready;
	}

	public override string ToString() {
		return "<" + character + "-" + variant + " " + team + (selected? "": " unsel") + (ready? " ready": "") + ">";
	}

	/// <summary>
	/// Writes exactly five bytes, each enum cast to one byte, in the same order ReadBytes reads
	/// them back; changing either order breaks stored data.
	/// </summary>
	public void WriteBytes(BinaryWriter writer) {
		writer.Write((byte)character);
		writer.Write((byte)variant);
		writer.Write((byte)team);
		writer.Write((byte)(selected? 1:0));
		writer.Write((byte)(ready? 1:0));
	}

	public static PlayerLobbyState ReadBytes(BinaryReader reader) {
		var state = new PlayerLobbyState();
		state.character = (Character)reader.ReadByte();
		state.variant = (CharacterVariant)reader.ReadByte();
		state.team = (Team)reader.ReadByte();
		// Any nonzero byte reads as true, not just 1.
		state.selected = reader.ReadByte() != 0;
		state.ready = reader.ReadByte() != 0;
		return state;
	}
}

public class GameStatesLobbySingle : GameStatesLobby {
  /// <summary>
  /// Set in KSetup on every path except a return from GAME_RESULT, which keeps the previous main
  /// player; all message handlers depend on it.
  /// </summary>
  private Player mainPlayer;

  protected override IEnumerator KSetup(GameState oldState, GameState newState, Action<bool> resultSuccess) {
    bool success = false;
    // The finalizer reports success, which stays false if any step below throws before the end of
    // the try block.
    var id = SetFinalizer(() => resultSuccess(success));

    try {
      // Returning from a result keeps the main player's character and skin but resets everyone
      // else; the determined character is cleared for all players so it is chosen again.
      if (oldState == GameState.GAME_RESULT) {
        Player.ForAll((p) => {
              if (p != mainPlayer) {
                  p.Reset();
              }
              // Clear determine
              p.ClearDetermine();
          });
      } else {
        GameSettings.Reset();
        Player.ResetAll();
        // All controllers are the default; training binds one controller, the platform's primary
        // one or, if there is none, the last controller that was active.
        var controller = Controller.all;
        if (newState == GameState.LOBBY_TRAINING) {
          GameSettings.current.gameMode = GameMode.TRAINING;
          GameSettings.current.ResetGameModeSettings();
          controller = Platform.current.GetPrimaryController();
          if (controller.IsNone()) {
            controller = InputHandler.GetLastActiveController();
          }
        } else if (newState == GameState.LOBBY_TUTORIAL) {
          GameSettings.current.gameMode = GameMode.TUTORIAL;
          GameSettings.current.ResetGameModeSettings();
        } else if (newState == GameState.LOBBY_CHALLENGE) {
          GameSettings.isChallenge = true;
        } else if (newState == GameState.LOBBY_STORY) {
          GameSettings.isStory = true;
        }
        // Runs after the mode branches above so that teams match the game mode just chosen.
        Player.ForAll((player) => { player.ResetTeam(GameStatesLobby.curGameSettings.gameMode); });

        mainPlayer = Player.Get(0);
        mainPlayer.name = Platform.current.GetUserName();
        mainPlayer.controller = controller;
        AddPlayer(mainPlayer);

        // The tutorial adds an AI opponent in slot 1 that plays as KID.
        if (newState == GameState.LOBBY_TUTORIAL) {
          var ai = Player.Get(1);
          ai.isAI = true;
          ai.JoinMatch(true);
          Debug.Log("ai player controller: " + ai.controller);
          ai.ResetTeam(GameMode.TUTORIAL, true);
          ai.character = Character.KID;
        } else if (newState == GameState.LOBBY_STORY) {
          mainPlayer.name = string.Empty;
        }
      }
      success = true;
    }
    finally {
      StopKoroutine(id);
    }
    yield break;
  }

  /// <summary>
  /// Only the story lobby filters the roster, dropping RANDOM and every character the current story
  /// event disables; other states leave the list as given.
  /// </summary>
  protected override void AllowCharacters(GameState newState, ref List<Character> characters) {
    if (newState == GameState.LOBBY_STORY) {
      characters.Remove(Character.RANDOM);
      
      if (GameStatesStoryComic.storyEvent.disabledCharacters != null) {
        for (int i = 0; i < GameStatesStoryComic.storyEvent.disabledCharacters.Length; i++) {
          characters.Remove(GameStatesStoryComic.storyEvent.disabledCharacters[i]);
        }
      }
    }
  }

  /// <summary>
  /// All lobby states hide the same set of controls; they differ only in the options button and the
  /// mode title.
  /// </summary>
  protected override void SetLooks(GameState oldState, GameState newState) {
    screenPlayers.SetPlayerLayout(LobbyPlayerLayout.ONE_WITH_DESC_SPACE);
    screenPlayers.SetGameModeButtonActive(false);
    screenPlayers.ShowInviteFriends(false);
    screenPlayers.ShowSettings(false);
    screenPlayers.ShowEjectButtons(false);
    screenPlayers.ShowBackButton(true);
    screenPlayers.ShowCpuButtons(false);
    switch (newState) {
    case GameState.LOBBY_TRAINING:
    screenPlayers.ShowOptionsButton(true);
      break;

    case GameState.LOBBY_TUTORIAL:
    screenPlayers.ShowOptionsButton(false);
      break;

    case GameState.LOBBY_CHALLENGE:
      screenPlayers.ShowOptionsButton(false);
      screenPlayers.SetGameMode(TextHandler.Get("MODE_CHALLENGE"));
      break;

    case GameState.LOBBY_STORY:
      screenPlayers.ShowOptionsButton(false);
      screenPlayers.SetGameMode(TextHandler.Get("STORY_TITLE"));
      break;
    }
  }

  protected override void UpdatePlayer(Player p, bool play_selection_anim = false) {
    base.UpdatePlayer(p, play_selection_anim);
    if (p == mainPlayer) {
      // A hovered but unselected character sets characterSelected while selected stays false, so
      // the info panel shows NONE until a character is confirmed.
      screenPlayers.SetCharInfo(p.selected ? p.characterSelected : Character.NONE);
    }
  }

  /// <summary>
  /// Start is allowed only once the main player has confirmed a character.
  /// </summary>
  protected override bool IsStartEnabled() {
    return mainPlayer.selected;
  }

  protected override void ProcessMsgPlayers(Message message) {
    // The meaning of the index depends on the message: a character value, a skin direction, or
    // unused.
    int msgIndex = message.index;
    switch(message.msg) {
      case Msg.SEL_CHAR: {
        Character character = (Character)msgIndex;
        // Cheats are checked before the unlock test, so picking a locked character still reaches
        // CheckCheats.
        mainPlayer.CheckCheats(character);
        if (!Progress.IsUnlocked(character, -1)) break;
        // Choosing a new character, or confirming the hovered one, starts at its first variant;
        // choosing the already selected character again moves to the next skin.
        if (mainPlayer.characterSelected != character || !mainPlayer.selected) {
          mainPlayer.characterSelected = character;
          mainPlayer.selected = true;
          mainPlayer.variant = mainPlayer.GetVariantFirst();
          AudioHandler.PlayAnnounce(character);
          UpdatePlayer(mainPlayer, play_selection_anim : true);
        } else {
          // change skin
          mainPlayer.variant = mainPlayer.GetVariantNext(1);
          AudioHandler.PlaySfx(Sfx.MENU_SCROLL);
          UpdatePlayer(mainPlayer, play_selection_anim : true);
        }
        break;
      }
      case Msg.HOVER_CHAR: {
        if (!mainPlayer.selected) {
          mainPlayer.characterSelected = (Character)msgIndex;
          mainPlayer.variant = CharacterVariant.DEFAULT;
          UpdatePlayer(mainPlayer);
        }
        break;
      }
      case Msg.SEL_SKIN: {
        if (!mainPlayer.selected) break;
        // An index below 100 steps forward and any other steps back, e.g. 5 gives +1 and 105 gives
        // -1; RANDOM has no skin to cycle.
        int dir = msgIndex < 100? 1: -1;
        Character character = mainPlayer.characterSelected;
        if (character != Character.RANDOM) {
          mainPlayer.variant = mainPlayer.GetVariantNext(dir);        
          UpdatePlayer(mainPlayer, play_selection_anim : true);
        }
        break;
      }
      case Msg.HOVER_SKIN:
        break;
      case Msg.SEL_OPTIONS: {
        OpenOptions();
        break;
      }
      case Msg.SEL_STAGES: {
        AudioHandler.PlaySfx(Sfx.LOBBY_START_GAME);
        // The character is resolved before branching, so the story branch copies
        // mainPlayer.character, the resolved character, rather than the raw selection.
        DetermineCharacter(mainPlayer);
        if (GameStates.GetCurrent() == GameState.LOBBY_TUTORIAL) {
          GameStatesLobby.curGameSettings.stageRandom = false;
          // The tutorial skips stage select and always uses the OUTSKIRTS stage.
          GameStatesLobby.curGameSettings.stage = Stage.OUTSKIRTS;
          GameStates.Set(GameState.GAME_INTRO);        
        } else if (GameStates.GetCurrent() == GameState.LOBBY_STORY) {
          GameStatesStoryComic.storyEvent.selectedCharacter = GameStatesStoryComic.storyEvent.players[0];
          GameStatesStoryComic.storyEvent.selectedCharacter.character = mainPlayer.character;
          GameStatesStoryComic.storyEvent.selectedCharacter.variant = mainPlayer.variant;
          GameStatesStoryComic.storyEvent.ApplyToPlayersAndSettings(mainPlayer.nr);
          GameStates.Set(GameState.STORY_COMIC);        
        } else if (GameStates.GetCurrent() == GameState.LOBBY_CHALLENGE) {
          GameStatesChallenge.variantSelected = mainPlayer.variant;
          GameStates.Set(GameState.CHALLENGE_LADDER);
        } else {
          // Only states not named above, such as training, reach stage select.
          OpenStageSelect(canGoBack: true, screenType: ScreenType.PLAYERS_STAGE);
        }
        break;
      }
      case Msg.QUIT:
      case Msg.BACK:
        if (GameStates.GetCurrent() == GameState.LOBBY_STORY) {
          // Leaving a story lobby records the event as aborted before returning to the grid.
          GameStatesStoryGrid.SetEventResult(EventResult.ABORTED);
          GameStates.Set(GameState.STORY_GRID);
        } else {
          // Names the menu button to focus on return; it stays empty for any state not listed.
          string gridSelection = string.Empty;
          switch (GameStates.GetCurrent()) {
          case GameState.LOBBY_TRAINING:
            gridSelection = "btTraining";
            break;
          case GameState.LOBBY_TUTORIAL:
            gridSelection = Tutorial.tutorialType == TutorialType.BASIC ? "btHowToPlay" : "btHowToPlayAdvanced";
            break;
          case GameState.LOBBY_CHALLENGE:
            gridSelection = "btChallenge";
            break;
          }
          // The first tutorial exit goes to the main menu and clears the flag, so later exits go
          // to the single-player menu.
          if (GameStates.GetCurrent() == GameState.LOBBY_TUTORIAL && Tutorial.firstTimeTutorial) {
            Tutorial.firstTimeTutorial = false;
						GameStatesMenu.JumpTo(ScreenType.MENU_MAIN, ScreenTransition.MOVE_RIGHT, true);
          } else {
						GameStatesMenu.JumpTo(ScreenType.MENU_SINGLE, ScreenTransition.MOVE_RIGHT, true, "", "", -1, gridSelection);
          }
        }
        break;
    }
  }

  protected override void DetermineCharacter(Player p) {
    Character[] disabledChars = null;
    // Disabled characters apply only in the story lobby; elsewhere null is passed.
    if (GameStates.GetCurrent() == GameState.LOBBY_STORY) {
      disabledChars = GameStatesStoryComic.storyEvent.disabledCharacters;
    }
    p.DetermineCharacter(disabledChars); 
  }

	public void ApplyResumeState(GameState gameState, ResumeState resumeState) {
    // do nothing
	}
}
