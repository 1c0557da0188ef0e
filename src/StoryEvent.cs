/*
 * Holds one story grid node: its code, status, per-slot completion flags, prerequisites, reward,
 * grid layout data and a private copy of its match settings. ApplyToPlayersAndSettings turns the
 * node into the live match setup. It resets the global settings and players, then configures each
 * slot as either the human player or an AI. EventPlayerInfo is a struct describing one slot, so
 * writes through the players array change the stored element, while lambdas receive copies.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class StoryEvent {
    //General
    public EventCode eventCode;
    public EventStatus status;
    /// <summary>
    /// Always four entries regardless of how many players the event has, matching the four slot
    /// bits per event in the saved string.
    /// </summary>
    public bool[] completedCharacters;

    //Needs
    public EventCode[] needs;
    public bool allNeeds;

    //Reward
    public Character rewardCharacter;
    public CharacterVariant rewardCharacterVariant;

    //Menu
    public Vector2i gridPos;
    public LinkDir links;
    public int eventBoxColorIndex;
    public string nameCode;
    public bool newUnlock;

    //Match Settings
    public EventPlayerInfo[] players;
    public Character[] disabledCharacters;
    public GameSettings gameSettings;

    //Character Selection
    public EventPlayerInfo selectedCharacter = new EventPlayerInfo(Character.NONE, 0, false, 0, Team.NONE);

    //Others
    public bool isMatchEvent;
    public bool showLobby;
    /// <summary>
    /// The settings are copied into a new object, so changing this event's gameSettings never
    /// affects the shared template passed in.
    /// </summary>
    public StoryEvent(EventCode _eventCode, int _x, int _y, LinkDir _links,
        EventCode[] _needs, bool _allNeeds,
        EventPlayerInfo[] _players, GameSettings _gameSettings, bool pIsMatchEvent = true, bool pShowLobby = false,Character[] pDisabledCharacters = null) {
        isMatchEvent = pIsMatchEvent;
        this.eventCode = _eventCode;
        this.completedCharacters = new bool[4];

        this.gridPos = new Vector2i(_x, _y);
        this.links = _links;

        this.needs = _needs;
        this.allNeeds = _allNeeds;
        this.players = _players;
        this.disabledCharacters = pDisabledCharacters;
        rewardCharacter = Character.NONE;
        rewardCharacterVariant = CharacterVariant.DEFAULT;
        showLobby = pShowLobby;

        // Each slot's index is set to its array position. This overwrites the -1 that the
        // EventPlayerInfo constructor stores.
        for (int i = 0; i < players.Length; ++i) players[i].index = i;

        nameCode = "STORY_EVENT_" + eventCode;
        gameSettings = new GameSettings();
        gameSettings.CopyFrom(_gameSettings);
    }

    public void SetReward(Character character, CharacterVariant variant) {
        rewardCharacter = character;
        rewardCharacterVariant = variant;
    }

    public void ForAllPlayers(Action<EventPlayerInfo> funcAction) {
        for (int p = 0; p < players.Length; ++p) funcAction(players[p]);
    }

    /// <summary>
    /// Replaces the global settings with this event's copy and resets every player before
    /// configuring slots. The slot whose index equals playingPlayerIndex gets the shared
    /// controller, and every other slot becomes an AI at the slot's level.
    /// </summary>
    public void ApplyToPlayersAndSettings(int playingPlayerIndex) {
        GameSettings.Reset();
        GameSettings.current.CopyFrom(gameSettings);
        
        GameSettings.isStory = true;


        Player.ResetAll();

        //Special case for selection screen - remove all chars.
        bool playerSelectedCharacter = players.Length > 0 && players[0].character == Character.NONE;
        //Characters to skip when selecting random. We do this for random characters and to skip boss when selecting boss.
        List<Character> skipCharacters = new List<Character>();
        // In lobby events, the boss and every fixed slot character are excluded from random picks,
        // as is NONE itself.
        if (playerSelectedCharacter) {
            skipCharacters.Add(Character.BOSS);
            ForAllPlayers((EventPlayerInfo pi) => {
                skipCharacters.Add(pi.character);
            });
        }

        ForAllPlayers((EventPlayerInfo pi) => {
            Player player = Player.Get(pi.index);
            // A fixed opponent that matches the human's chosen character is replaced by a random
            // character outside the skip list.
            if (playerSelectedCharacter && pi.character != Character.NONE && pi.character == selectedCharacter.character) {
                player.characterSelected = player.GetRandomCharacter(skipCharacters.ToArray());
            } else if (pi.character == Character.NONE) {
                // After this assignment, variant, team, aiLevel and index all come from
                // selectedCharacter, not from the slot. The Player object was already fetched
                // using the slot's own index.
                pi = selectedCharacter;
                player.characterSelected = pi.character;
            } else {
                player.characterSelected = pi.character;
            }
            
            player.variant = pi.variant; //Backup variant in menu for character.
            // Without an explicit team, the team is the slot index cast to Team. Slot 0 gets
            // (Team)0, slot 1 gets (Team)1, and so on.
            if (pi.team == Team.NONE)    player.team = (Team)pi.index;
            else player.team = pi.team;

            if (pi.index == playingPlayerIndex) {
                player.controller = Controller.all;
            }
            else {
                player.isAI = true;
                player.aiLevel = pi.aiLevel;
            }
            player.JoinMatch(true); //Adds All Controls supported Character for Players.
        });
    }
}

public struct EventPlayerInfo {
    public Character character;
    public CharacterVariant variant;
    public Team team;
    public int aiLevel;
    public bool playable;
    public int buttonIndex;
    public int index;
    /// <summary>
    /// index starts at -1 and is only set to a real position by the StoryEvent constructor.
    /// </summary>
    public EventPlayerInfo(Character _character, int _aiLevel, bool _playable, int _buttonIndex, CharacterVariant _variant = CharacterVariant.DEFAULT, Team _team = Team.NONE) {
        character = _character;
        variant = _variant;
        team = _team;
        aiLevel = _aiLevel;
        playable = _playable;
        buttonIndex = _buttonIndex;

        index = -1;
    }
    /// <summary>
    /// Overload for giving a team without a variant. It forwards with CharacterVariant.DEFAULT.
    /// </summary>
    public EventPlayerInfo(Character _character, int _aiLevel, bool _playable, int _buttonIndex, Team _team) : this(_character, _aiLevel, _playable, _buttonIndex, CharacterVariant.DEFAULT, _team) { }
}
