/*
 * Runs the story-mode grid state: it builds a static table of story events, decodes saved
 * completion bits into their statuses, unlocks events whose prerequisites are met and shows them
 * on the grid screen. On entering the state, CNewState loads bundles, rebuilds the table when the
 * saved string differs from the last one decoded, then either starts the intro directly or opens
 * the grid and reacts to the last event's result. ProcessMsg starts a chosen event through
 * StartEvent, which stores it in eventActive and eventPlayerIndex. SetEventResult later reads both
 * to mark completion and re-encode progress. FillEvents must run before any lookup, because every
 * static helper reads the shared events dictionary.
 */
using System;
using System.Collections;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
public class GameStatesStoryGrid : GameStatesBase {

    /*
    ////////////////////////////////// Events //////////////////////////////////
    */
    static Dictionary<EventCode, StoryEvent> events;
    /// <summary>
    /// Largest grid coordinate once FillEvents has shifted every position so the smallest x and y
    /// become zero. CNewState passes it to the screen's Init.
    /// </summary>
    static Vector2i maxGridPos;

    /*
    ////////////////////////////////// State //////////////////////////////////
    */
    ScreenStoryGrid screenStoryGrid;
    /// <summary>
    /// Records the outcome of the event started last. Only WON changes data, and it needs
    /// eventActive to be set. Completion counts only the slots in players, not all four
    /// completedCharacters entries. Example: RENEGADES has two playable slots, so a win in slot 0
    /// alone gives 1 &lt; 2 and COMPLETED, and a later win in slot 1 gives FULLY_COMPLETED. An
    /// event with no players, such as INTRO, gives 0 &gt;= 0 and is fully completed at once.
    /// </summary>
    public static void SetEventResult(EventResult _result = EventResult.NONE) {
        eventResult = _result;
        if (_result == EventResult.WON) {
            // A negative index skips the per-slot flag, but the status is still recalculated
            // below.
            if (eventPlayerIndex >= 0)    eventActive.completedCharacters[eventPlayerIndex] = true;

            int     playingPlayerNr = 0;
            int     completedPlayers = 0;
            for (int i = 0; i < eventActive.players.Length; ++i) {
                if (eventActive.players[i].playable) ++playingPlayerNr;
                if (eventActive.completedCharacters[i]) ++completedPlayers;
            }
            if (completedPlayers >= playingPlayerNr) eventActive.status = EventStatus.FULLY_COMPLETED;
            else eventActive.status = EventStatus.COMPLETED;

            // The check runs after the status update above, so the event just won already counts.
            if (AreAllEventsFullyCompleted()) {
                Achievements.StoryCompletedFully();
            }

            // Re-encodes every event's flags into SaveData, which also refreshes
            // cachedEventsCompleted.
            SaveEventsCompleted();
        }
    }

    /// <summary>
    /// The event last started through StartEvent. It is cleared when the grid is entered from NONE
    /// or MENU, so null means no event is in progress.
    /// </summary>
    static StoryEvent eventActive;
    public static EventCode GetActiveEventCode() {
        return eventActive == null ? EventCode.NONE : eventActive.eventCode;
    }

    /// <summary>
    /// Result of the last event. UnlockEventsIfNeeded reads it to decide whether a fresh unlock is
    /// flagged as new.
    /// </summary>
    static EventResult eventResult;
    /// <summary>
    /// Slot index of the human player in the active event, as passed to StartEvent and used by
    /// SetEventResult.
    /// </summary>
    static int eventPlayerIndex;
    /// <summary>
    /// The progress string last decoded or encoded. CNewState and LoadEventsCompleted compare it
    /// with SaveData.eventsCompleted to skip rebuilding when nothing changed.
    /// </summary>
    static string   cachedEventsCompleted;

    /// <summary>
    /// Coroutine that sets up the grid in a fixed order: loading screen, bundles, stage init, event
    /// table, then either an intro jump or the screen with its boxes, then focus or the post-event
    /// reaction, and finally music and input control.
    /// </summary>
    public override IEnumerator CNewState(GameState oldState, GameState newState) {
        // Only the STORY_GRID state is handled here. Any other target state exits at once.
        if (newState != GameState.STORY_GRID) yield break;

        UIScreen.SetLoadingScreen(true);

        yield return StartCoroutine(BundleHandler.CLoadBundle(BundleType.STORY));
        yield return StartCoroutine(BundleHandler.CLoadBundle(BundleType.MODELS));

        // Coming from NONE means nothing has been initialised yet, so the quick stage init runs
        // before anything uses stages.
        if (oldState == GameState.NONE) yield return StartCoroutine(StageHandler.CQuickInit());

        // Entering fresh from the menu discards any stale active event, which later selects the
        // default-focus branch.
        if (oldState == GameState.NONE || oldState == GameState.MENU) eventActive = null;
        // Coming back from the comic assumes eventActive is still set by StartEvent. When the
        // event is the boss, the story achievements are granted here.
        if (oldState == GameState.STORY_COMIC) {
            if (eventActive.eventCode == EventCode.BOSS) {
                Achievements.StoryCompleted();

                if (AreAllEventsFullyCompleted()) {
                    Achievements.StoryCompletedFully();
                }
            }

            // The TITLE stage is loaded again if the comic left another stage loaded.
            if (StageHandler.gameStageLoaded != Stage.TITLE) {
                yield return StartCoroutine(StageHandler.CLoadStage(Stage.TITLE, false));
                StageHandler.gameStageLoaded = Stage.TITLE;
            }
        }

        // The table is rebuilt when it does not exist yet, or when saving is enabled and the saved
        // string differs from the cached one. FillEvents resets every status, so
        // LoadEventsCompleted must follow to reapply the saved flags.
        if (events == null || (!DebugSettings.instance.dontSaveStoryProgress && SaveData.eventsCompleted != cachedEventsCompleted)) {
            FillEvents();
            LoadEventsCompleted(SaveData.eventsCompleted);
        }

        // An intro that is UNLOCKED but not yet completed, with no active event, is started
        // straight away. The coroutine then ends without opening the grid screen.
        if (eventActive == null && GetEvent(EventCode.INTRO).status == EventStatus.UNLOCKED) {
            //MATCH START for Story, where Menu and Comic are skipped!
            GameStates.Send(Msg.START, 0, (int)EventCode.INTRO);
            yield break;
        }

        screenStoryGrid = UIScreen.Open(ScreenType.STORY_GRID, ScreenTransition.NONE) as ScreenStoryGrid;
        BG.SetVisible(false);

        // In 3D mode, every camera whose culling mask includes bit 9 (value 512) is switched to
        // perspective.
        if (screenStoryGrid.use3d) {
            foreach (UnityEngine.Camera c in UIScreen.activeCamera.GetComponentsInChildren<UnityEngine.Camera>()) {
                if ((c.cullingMask & 512) != 0) {
                    c.orthographic = false;
                }
            }
        }

        // Init takes the normalised grid size and must run before any AddEvent call.
        screenStoryGrid.Init(maxGridPos);

        // One event box is added per frame, because yield null spreads the work across frames.
        foreach (StoryEvent storyEvent in events.Values) {
            screenStoryGrid.AddEvent(storyEvent);
            yield return null;
        }

        // Fresh entry from the menu or boot only sets the default cursor focus, with no result
        // handling.
        if (oldState == GameState.NONE || oldState == GameState.MENU) {
            screenStoryGrid.GetDefaultFocus(UIInput.mainCursor);
        }
        else if (eventActive == null) { //Something went wrong.
            Debug.LogWarning("STORY_GRID: Oldstate " + oldState + " and EventResult " + eventResult + " but no eventActive");
        }
        else {
            // A win unlocks any events whose needs are now met and refreshes the boxes. A boss win
            // then sends QUIT, which leads to the credits.
            if (eventResult == EventResult.WON) {
                UpdateEvents(); //Updates the Display of the just completed Event. Also: Unlock new Events!

                if (eventActive.eventCode == EventCode.BOSS) {
                    GameStates.Send(Msg.QUIT);
                }
            }
            else {
                // After a loss or no result, the view zooms to the event that was played. Players
                // on the shared controller are selected again.
                screenStoryGrid.ZoomToEvent(eventActive.eventCode);
                Player.ForAllJoinedMatch((Player player) => {
                    if (player.controller.IsAll()) screenStoryGrid.SelectPlayer(player.nr);
                });
            }
        }



        UIScreen.SetLoadingScreen(false);

        AudioHandler.PlayMusicMenu();
        UIInput.SetControl(UIControl.ALL_CONTROL);
    }

    /// <summary>
    /// Returns true only if every event in the table is FULLY_COMPLETED, so any locked, unlocked or
    /// merely completed event returns false. An empty table returns true, and a null table throws.
    /// </summary>
    public static bool AreAllEventsFullyCompleted() {
        foreach (KeyValuePair<EventCode, StoryEvent> kvp in events) {
            if (kvp.Value.status != EventStatus.FULLY_COMPLETED)
                return false;
        }
        return true;
    }

    public override IEnumerator CExitState(GameState oldState, GameState newState) {
        yield break;
    }
    public override IEnumerator CAbortState(GameState state) {
        yield break;
    }


    public override void UpdateState(GameState state) { }

    /// <summary>
    /// Handles grid messages only while in STORY_GRID and returns true on every path. Unknown
    /// message types fall through without effect.
    /// </summary>
    public override bool ProcessMsg(GameState state, Message message) {
        if (state != GameState.STORY_GRID) return true;

        switch (message.msg) {
            case Msg.START:
            // For START, the message index carries the EventCode and playerNr carries the player
            // slot that chose it.
            int playerNr = message.playerNr;
            EventCode eCode = (EventCode)message.index;
            StoryEvent story = GetEvent(eCode);
            // An unknown code is logged and ignored, so no state change happens.
            if (story == null) {
                Debug.LogError("Grid.START: Story Event null?? eventCode " + eCode);
                break;
            }
        
            StartEvent(story, playerNr);
            break;
            case Msg.BACK:
            // BACK returns to the single-player menu screen with a move-right transition.
            GameStatesMenu.JumpTo(ScreenType.MENU_SINGLE, ScreenTransition.MOVE_RIGHT, true, string.Empty, string.Empty, -1, "btStory", false);
            break;
            case Msg.QUIT:
            // QUIT marks the game as finished before switching to credits.
            GameStatesCredits.gameFinish = true;
            GameStates.Set(GameState.CREDITS);
            break;
        }

        return true;
    }

    //NEW Story Mode will reset ALL events!
    public static void ResetEvents() {
        // Rebuilds every event with default statuses and then decodes the saved string. The decode
        // is skipped when that string equals cachedEventsCompleted or saving is disabled, and in
        // that case the fresh defaults remain.
        FillEvents();
        LoadEventsCompleted(SaveData.eventsCompleted);
    }




    /*
    //////////////////////////////////////////////////////////////////////////////////////////////////////////////////
    ////////////////////////////////////////////// L O A D I N G /////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////////////////////////////////////////////////////////////
    */
    public static void FillEvents() {
        // A new dictionary is created on each call, so all earlier statuses, completion flags and
        // newUnlock marks are discarded.
        events = new Dictionary<EventCode, StoryEvent>(30);
        // The five settings objects below are shared templates. Each StoryEvent copies its
        // template in its constructor, so the per-event stage assignments never change these.
        GameSettings arcadeSettings = new GameSettings();
        arcadeSettings.gameMode = GameMode.FREE_FOR_ALL;
        arcadeSettings.useHP = true;
        arcadeSettings.usePoints = false;
        arcadeSettings.stocks = 5;

        GameSettings strikerSettings = new GameSettings();
        strikerSettings.gameMode = GameMode.STRIKERS;
        strikerSettings.useHP = false;
        strikerSettings.usePoints = true;
        strikerSettings.points = 5;

        GameSettings survivalSettings = new GameSettings();
        survivalSettings.gameMode = GameMode.FREE_FOR_ALL;
        survivalSettings.useHP = true;
        survivalSettings.usePoints = true;
        survivalSettings.points = 5;

        GameSettings paintballSettings = new GameSettings();
        paintballSettings.gameMode = GameMode.FREE_FOR_ALL;
        paintballSettings.ballTagging = false;
        paintballSettings.useHP = false;
        paintballSettings.usePoints = false;
        paintballSettings.stocks = 1;

        GameSettings stadiumSettings = new GameSettings();
        stadiumSettings.gameMode = GameMode.TEAM;
        stadiumSettings.useHP = true;
        stadiumSettings.usePoints = false;
        stadiumSettings.points = 5;

        
        // The constructor arguments run: code, grid x, grid y, link direction, needs, allNeeds
        // flag, player slots, settings. INTRO has no needs and no players and is not a match. It
        // is the only event set UNLOCKED here.
        StoryEvent storyEvent = EventAdd(new StoryEvent(EventCode.INTRO, 37, 20, LinkDir.UP, new EventCode[0] { }, false, new EventPlayerInfo[] { }, arcadeSettings,
            pIsMatchEvent: false));
        storyEvent.gameSettings.stage = Stage.CONSTRUCTION;
        storyEvent.status = EventStatus.UNLOCKED;

        storyEvent = EventAdd(new StoryEvent(EventCode.RENEGADES, 37, 21, LinkDir.UP, new EventCode[] { EventCode.INTRO },
            false, new EventPlayerInfo[] { new EventPlayerInfo(Character.KID, 1, true, 0), new EventPlayerInfo(Character.ROBOT, 1, true, 1) }, arcadeSettings));
        storyEvent.gameSettings.stage = Stage.POOL;

        storyEvent = EventAdd(new StoryEvent(EventCode.CHALLENGER, 37, 22, LinkDir.LEFT_RIGHT, new EventCode[] { EventCode.RENEGADES },
            false, new EventPlayerInfo[] { new EventPlayerInfo(Character.ROBOT, 1, true, 0),
                                          new EventPlayerInfo(Character.SKATE, 1, true, 1) }, arcadeSettings));
        storyEvent.gameSettings.stage = Stage.POOL;


        // This event is declared before its need STREET_SHOWDOWN. Order does not matter, because
        // UnlockEventsIfNeeded looks needs up by code after every event is added.
        storyEvent = EventAdd(new StoryEvent(EventCode.TRI_GOVERNMENT, 35, 23, LinkDir.NONE, new EventCode[] { EventCode.STREET_SHOWDOWN },
            false, new EventPlayerInfo[] { }, arcadeSettings,
            pIsMatchEvent: false));
        storyEvent.gameSettings.stage = Stage.STREETS;

        storyEvent = EventAdd(new StoryEvent(EventCode.STREET_SHOWDOWN, 35, 22, LinkDir.UP, new EventCode[] { EventCode.CHALLENGER },
            false, new EventPlayerInfo[] { new EventPlayerInfo(Character.KID, 2, true, 0), new EventPlayerInfo(Character.BOOM, 2, true, 1) }, arcadeSettings));
        storyEvent.gameSettings.stage = Stage.STREETS;


        // The reward is set unconditionally here, unlike OFFER and TESTS below.
        storyEvent = EventAdd(new StoryEvent(EventCode.CITYNETICS, 39, 22, LinkDir.UP, new EventCode[] { EventCode.CHALLENGER },
            false, new EventPlayerInfo[] { new EventPlayerInfo(Character.ROBOT, 2, true, 0), new EventPlayerInfo(Character.ROBOT, 2, false, 1, CharacterVariant.MODEL_ALT) }, arcadeSettings));
        storyEvent.gameSettings.stage = Stage.FACTORY;
        storyEvent.SetReward(Character.ROBOT, CharacterVariant.MODEL_ALT);

        storyEvent = EventAdd(new StoryEvent(EventCode.MISTAKEN, 39, 23, LinkDir.NONE, new EventCode[] { EventCode.CITYNETICS },
            false, new EventPlayerInfo[] { new EventPlayerInfo(Character.ROBOT, 2, true, 0), new EventPlayerInfo(Character.COP, 2, true, 1) }, arcadeSettings));
        storyEvent.gameSettings.stage = Stage.OUTSKIRTS;
        

        storyEvent = EventAdd(new StoryEvent(EventCode.OFFER, 42, 22, LinkDir.UP, new EventCode[] { EventCode.MISTAKEN },
            false, new EventPlayerInfo[] { new EventPlayerInfo(Character.CROC, 2, true, 0),
                                          new EventPlayerInfo(Character.CROC, 2, false, 1, CharacterVariant.MODEL_ALT) }, arcadeSettings));
        storyEvent.eventBoxColorIndex = 1;
        // The reward depends on arcade progress at the moment FillEvents runs, so it only changes
        // when the table is rebuilt.
        if (Progress.DidCharacterCompleteArcade(Character.CROC)) {
            storyEvent.SetReward(Character.CROC,CharacterVariant.MODEL_ALT);
        }
        storyEvent.gameSettings.stage = Stage.OUTSKIRTS;


        storyEvent = EventAdd(new StoryEvent(EventCode.MIXTAPE, 42, 23, LinkDir.UP, new EventCode[] { EventCode.OFFER },
            false, new EventPlayerInfo[] { new EventPlayerInfo(Character.CROC, 3, true, 0),
                                          new EventPlayerInfo(Character.BOSS, 3, false, 1) }, arcadeSettings));
        storyEvent.eventBoxColorIndex = 1;
        storyEvent.gameSettings.stage = Stage.JUNKTOWN;

        storyEvent = EventAdd(new StoryEvent(EventCode.PAYBACK, 42, 24, LinkDir.UP, new EventCode[] { EventCode.MIXTAPE },
            false, new EventPlayerInfo[] { new EventPlayerInfo(Character.SKATE, 3, true, 0),
                                          new EventPlayerInfo(Character.COP, 3, false, 1) }, arcadeSettings));
        storyEvent.eventBoxColorIndex = 1;
        storyEvent.gameSettings.stage = Stage.SUBWAY;

        storyEvent = EventAdd(new StoryEvent(EventCode.ENQUIRY, 42, 25, LinkDir.NONE, new EventCode[] { EventCode.PAYBACK },
            false, new EventPlayerInfo[] { new EventPlayerInfo(Character.COP, 3, true, 0),
                                          new EventPlayerInfo(Character.CROC, 3, true, 1) }, arcadeSettings));
        storyEvent.eventBoxColorIndex = 1;
        storyEvent.gameSettings.stage = Stage.SEWERS;

        storyEvent = EventAdd(new StoryEvent(EventCode.MEETING_OF_STYLES, 30, 24, LinkDir.RIGHT, new EventCode[] { EventCode.TERRITORY },
            false, new EventPlayerInfo[] { new EventPlayerInfo(Character.PONG, 3, true, 0),
                                          new EventPlayerInfo(Character.KID, 3, true, 1) }, arcadeSettings));
        storyEvent.eventBoxColorIndex = 2;
        storyEvent.gameSettings.stage = Stage.SUBWAY;

        storyEvent = EventAdd(new StoryEvent(EventCode.SQUAD, 34, 25, LinkDir.NONE, new EventCode[] { EventCode.GETTING_UP },
            false, new EventPlayerInfo[] { new EventPlayerInfo(Character.BOOM, 3, true, 0), 
                                           new EventPlayerInfo(Character.SKATE, 3, true, 1) }, arcadeSettings));
        storyEvent.eventBoxColorIndex = 2;
        storyEvent.gameSettings.stage = Stage.POOL;

        storyEvent = EventAdd(new StoryEvent(EventCode.TERRITORY, 32, 24, LinkDir.UP, new EventCode[] { EventCode.BUSTIN_OUT },
            false, new EventPlayerInfo[] { new EventPlayerInfo(Character.CANDY, 3, true, 0),
                                          new EventPlayerInfo(Character.ELECTRO, 3, false, 1) }, arcadeSettings));
        storyEvent.eventBoxColorIndex = 2;
        storyEvent.gameSettings.stage = Stage.CONSTRUCTION;

        storyEvent = EventAdd(new StoryEvent(EventCode.TESTS, 32, 22, LinkDir.UP, new EventCode[] { EventCode.STREET_SHOWDOWN },
            false, new EventPlayerInfo[] { new EventPlayerInfo(Character.CANDY, 2, true, 0),
                                            new EventPlayerInfo(Character.CANDY, 2, false, 1,CharacterVariant.STATIC_ALT)}, strikerSettings));
        if (Progress.DidCharacterCompleteArcade(Character.CANDY)) {
            storyEvent.SetReward(Character.CANDY, CharacterVariant.MODEL_ALT2);
        }
        storyEvent.eventBoxColorIndex = 2;
        storyEvent.gameSettings.stage = Stage.ROOM21;

        storyEvent = EventAdd(new StoryEvent(EventCode.BUSTIN_OUT, 32, 23, LinkDir.UP, new EventCode[] { EventCode.TESTS },
            false, new EventPlayerInfo[] { new EventPlayerInfo(Character.CANDY, 3, true, 0),
                                          new EventPlayerInfo(Character.PONG, 3, true, 1) }, arcadeSettings));
        storyEvent.eventBoxColorIndex = 2;
        storyEvent.gameSettings.stage = Stage.ROOM21;


        storyEvent = EventAdd(new StoryEvent(EventCode.GETTING_UP, 32, 25, LinkDir.RIGHT, new EventCode[] { EventCode.TERRITORY },
            false, new EventPlayerInfo[] { new EventPlayerInfo(Character.ELECTRO, 3, true, 0), 
                                          new EventPlayerInfo(Character.BOOM, 3, true, 1) }, arcadeSettings));
        storyEvent.eventBoxColorIndex = 2;
        storyEvent.SetReward(Character.BOOM, CharacterVariant.MODEL_ALT);
        storyEvent.gameSettings.stage = Stage.CONSTRUCTION;

        // allNeeds is true here, but with a single need this gives the same result as any-need.
        storyEvent = EventAdd(new StoryEvent(EventCode.RIVALS, 44, 23, LinkDir.LEFT, new EventCode[] { EventCode.MIXTAPE },
            true, new EventPlayerInfo[] { new EventPlayerInfo(Character.BOSS, 3, true, 0,CharacterVariant.ALT0),
                                           new EventPlayerInfo(Character.PONG, 3, false, 1) }, arcadeSettings));
        storyEvent.eventBoxColorIndex = 1;
        storyEvent.gameSettings.stage = Stage.JUNKTOWN;

        storyEvent = EventAdd(new StoryEvent(EventCode.SAFETY_LEAGUE, 40, 25, LinkDir.RIGHT, new EventCode[] { EventCode.ENQUIRY },
            false, new EventPlayerInfo[] { }, arcadeSettings, pIsMatchEvent: false));
        storyEvent.eventBoxColorIndex = 1;
        storyEvent.gameSettings.stage = Stage.STREETS;

        // Needs both SQUAD and SAFETY_LEAGUE, because allNeeds is true. The button indices 0, 2,
        // 1, 3 differ from the array order. The constructor still sets each slot's index to its
        // position, 0 to 3, so team colours come from the explicit Team values.
        storyEvent = EventAdd(new StoryEvent(EventCode.ROUND1_MATCH1, 37, 24, LinkDir.UP, new EventCode[] { EventCode.SQUAD, EventCode.SAFETY_LEAGUE },
            true, new EventPlayerInfo[] { new EventPlayerInfo(Character.CANDY, 3, true, 0, CharacterVariant.ALT2,Team.RED),
                                          new EventPlayerInfo(Character.PONG, 3, true, 2, CharacterVariant.ALT1, Team.RED),
                                          new EventPlayerInfo(Character.ELECTRO, 3, true, 1,Team.YELLOW),
                                          new EventPlayerInfo(Character.BOOM, 3, true, 3, CharacterVariant.MODEL_ALT,Team.YELLOW) }, stadiumSettings));
        storyEvent.eventBoxColorIndex = 3;
        storyEvent.gameSettings.stage = Stage.STADIUM;

        storyEvent = EventAdd(new StoryEvent(EventCode.ROUND1_MATCH2, 37, 25, LinkDir.UP, new EventCode[] { EventCode.ROUND1_MATCH1 },
            false, new EventPlayerInfo[] { new EventPlayerInfo(Character.KID, 3, true, 0, CharacterVariant.ALT4,Team.GREEN),
                                          new EventPlayerInfo(Character.ROBOT, 3, true, 2,CharacterVariant.ALT2, Team.GREEN),
                                          new EventPlayerInfo(Character.COP, 3, true, 1, CharacterVariant.ALT4,Team.BLUE),
                                          new EventPlayerInfo(Character.CROC, 3, true,3,CharacterVariant.ALT2, Team.BLUE)  }, stadiumSettings));
        storyEvent.eventBoxColorIndex = 3;
        storyEvent.gameSettings.stage = Stage.STADIUM;


        // Character.NONE in slot 0 marks a slot the human fills through the lobby that pShowLobby
        // enables. ApplyToPlayersAndSettings substitutes selectedCharacter for it, and the boss
        // character is disabled for selection.
        storyEvent = EventAdd(new StoryEvent(EventCode.ROUND2, 37, 26, LinkDir.UP, new EventCode[] { EventCode.ROUND1_MATCH1, EventCode.ROUND1_MATCH2 },
            true, new EventPlayerInfo[] { new EventPlayerInfo(Character.NONE, 3, true, 0),
                                          new EventPlayerInfo(Character.BOOM, 3, false, 2), new EventPlayerInfo(Character.KID, 3, false, 1),
                                          new EventPlayerInfo(Character.CROC, 3, false, 3)}, arcadeSettings, pShowLobby: true, pDisabledCharacters: new Character[]{ Character.BOSS }));
        storyEvent.eventBoxColorIndex = 3;
        storyEvent.gameSettings.stage = Stage.STADIUM;

        storyEvent = EventAdd(new StoryEvent(EventCode.BOSS, 37, 27, LinkDir.NONE, new EventCode[] { EventCode.ROUND2 }, 
            true, new EventPlayerInfo[] { new EventPlayerInfo(Character.NONE, 4, true, 0),
                                          new EventPlayerInfo(Character.BOSS, 4, false, 1,CharacterVariant.MODEL_ALT) }, arcadeSettings, pShowLobby: true, pDisabledCharacters: new Character[] { Character.BOSS }));
        storyEvent.eventBoxColorIndex = 3;
        storyEvent.gameSettings.stage = Stage.STADIUM;
        // LOCKED_EXTRA is treated like LOCKED by UnlockEventsIfNeeded, so the boss unlocks once
        // ROUND2 is completed.
        storyEvent.status = EventStatus.LOCKED_EXTRA;

        // Each position is shifted so the grid starts at zero. The x values here range over 30 to
        // 44 and the y values over 20 to 27. INTRO at (37,20) therefore becomes (7,0), and
        // maxGridPos becomes (14,7).
        Vector2i posMin = new Vector2i(10000, 10000);
        Vector2i posMax = new Vector2i(-10000, -10000);
        ForAllEvents((StoryEvent ev) => {
            Vector2i pos = ev.gridPos;
            if (pos.x < posMin.x) posMin.x = pos.x;
            if (pos.y < posMin.y) posMin.y = pos.y;
            if (pos.x > posMax.x) posMax.x = pos.x;
            if (pos.y > posMax.y) posMax.y = pos.y;
        });

        ForAllEvents((StoryEvent ev) => {
            ev.gridPos -= posMin;
        });

        maxGridPos = posMax - posMin;
    }

    
    /// <summary>
    /// Decodes a string in which each char holds 8 bits, filled from the lowest bit up. Each
    /// EventCode from INTRO to _MAX takes 5 bits: a completed bit, then one bit per slot 0 to 3.
    /// Example: INTRO uses bits 0 to 4 of char 0. RENEGADES uses bit 5 for completion, bits 6 and 7
    /// for slots 0 and 1, and bits 0 and 1 of char 1 for slots 2 and 3. Events beyond the string's
    /// end keep their defaults.
    /// </summary>
    static void LoadEventsCompleted(string completed) {
        if (!DebugSettings.instance.dontSaveStoryProgress && cachedEventsCompleted != completed) {
            cachedEventsCompleted = completed;

            int bit = 0;
            int indexByte = 0;
            for (EventCode i = EventCode.INTRO; i < EventCode._MAX && indexByte < completed.Length; ++i) {
                StoryEvent story = GetEvent(i);
                if (story != null) {
                    //Event Completd.
                    char nextSet = completed[indexByte];
                    // A set bit only raises the status to COMPLETED. A clear bit leaves the status
                    // from FillEvents as it is.
                    if ((nextSet & (1 << bit)) > 0) story.status = EventStatus.COMPLETED;

                    bool allPlayersCompleted = true;
                    for (int p = 0; p < 4; ++p) {
                        ++bit;
                        if (bit == 8) {
                            bit = 0;
                            ++indexByte;

                            if (indexByte >= completed.Length) break;
                        }
                        nextSet = completed[indexByte];
                        if ((nextSet & (1 << bit)) > 0) story.completedCharacters[p] = true;
                        else if (p < story.players.Length && story.players[p].playable) allPlayersCompleted = false;
                    }

                    if (allPlayersCompleted) {
                        // An event with players becomes FULLY_COMPLETED when every playable slot's
                        // bit is set, even if its completed bit is clear. An event without players
                        // needs its completed bit.
                        if (story.players.Length > 0 || story.status == EventStatus.COMPLETED) story.status = EventStatus.FULLY_COMPLETED;
                    }
                }
                else {
                    Debug.Log("LoadUnlocks: Event is null");
                    //4 BitIndex Error!
                    bit += 4;
                    if (bit >= 8) {
                        ++indexByte;
                        bit -= 8;
                    }
                }
                //Next Start from next Byte.
                ++bit;
                if (bit == 8) {
                    bit = 0;
                    ++indexByte;
                }
            }

            // Unlocks are derived from the decoded statuses rather than stored. newUnlock flags
            // depend on eventResult at this moment.
            UnlockEventsIfNeeded();
        }
    }

    /// <summary>
    /// Returns null for a code that is not in the table. It throws if FillEvents has never run,
    /// because events is then null.
    /// </summary>
    public static StoryEvent GetEvent(EventCode code) {
        StoryEvent storyEvent = null;
        events.TryGetValue(code, out storyEvent);
        return storyEvent;
    }
    /// <summary>
    /// Dictionary.Add throws on a duplicate EventCode, so each code may be declared only once in
    /// FillEvents.
    /// </summary>
    static StoryEvent EventAdd(StoryEvent ev) {
        events.Add(ev.eventCode, ev);
        return ev;
    }

    static void ForAllEvents(Action<StoryEvent> funcAction) {
        foreach (var pair in events) {
            funcAction(pair.Value);
        }
    }

    /// <summary>
    /// Uses the screen instance, so it may only run after CNewState has opened the grid screen.
    /// </summary>
    void UpdateEvents() {
        UnlockEventsIfNeeded();
        //Updates all Boxes. Necessary if something was unlocked!
        screenStoryGrid.UpdateBoxes();
    }

    const bool NO_MATCH_EVENT = false;

    /// <summary>
    /// Checks each locked event. With allNeeds, the event unlocks only if every need is COMPLETED
    /// or FULLY_COMPLETED. Otherwise any one such need is enough. isUnlocked starts at allNeeds, so
    /// an empty needs list unlocks an allNeeds event at once and never unlocks the other kind.
    /// Example: ROUND2 stays locked while ROUND1_MATCH2 is only UNLOCKED. A need code missing from
    /// the table throws KeyNotFoundException.
    /// </summary>
    static void UnlockEventsIfNeeded() {
        ForAllEvents((StoryEvent storyEvent) => {
            if (storyEvent.status == EventStatus.LOCKED || storyEvent.status == EventStatus.LOCKED_EXTRA) {
                bool isUnlocked = storyEvent.allNeeds;
                for (int i = 0; i < storyEvent.needs.Length; ++i) {
                    EventStatus need = events[storyEvent.needs[i]].status;
                    if (storyEvent.allNeeds && need != EventStatus.COMPLETED && need != EventStatus.FULLY_COMPLETED) isUnlocked = false;
                    if (!storyEvent.allNeeds) {
                        if (need == EventStatus.COMPLETED || need == EventStatus.FULLY_COMPLETED) isUnlocked = true;
                    }
                }


                if (isUnlocked) {
                    storyEvent.status = EventStatus.UNLOCKED;
                    // Only unlocks caused by a win are flagged as new. Unlocks made while loading
                    // the saved string after another result are not.
                    if (eventResult == EventResult.WON)    storyEvent.newUnlock = true;
                }
            }
        });
    }

    /// <summary>
    /// Stores the event and player slot for SetEventResult, and hands the event to the comic state.
    /// Lobby events go to the story lobby without applying players. Other events configure players
    /// and settings at once, using the chosen slot as the human, then go to the comic.
    /// </summary>
    void StartEvent(StoryEvent storyEvent, int playerIndex) {
        eventActive = storyEvent;
        eventPlayerIndex = playerIndex;
        GameStatesStoryComic.SetEvent(storyEvent);

        if (storyEvent.showLobby) {
            GameStates.Set(GameState.LOBBY_STORY);
        }
        else {
            eventActive.ApplyToPlayersAndSettings(playerIndex);
            GameStates.Set(GameState.STORY_COMIC);
        }
        
    }

    /// <summary>
    /// Encodes the same 5-bits-per-code layout that LoadEventsCompleted reads, with the completed
    /// bit first and then slots 0 to 3. Each char is appended as soon as 8 bits are filled. When
    /// saving is disabled it returns before touching the cache.
    /// </summary>
    static void SaveEventsCompleted() {
        if (DebugSettings.instance.dontSaveStoryProgress) return;

        StringBuilder builder = new StringBuilder(60);
        int bit = 0;
        int save = 0;
        for (EventCode i = EventCode.INTRO; i < EventCode._MAX; ++i) {
            StoryEvent story = GetEvent(i);
            if (story != null) {
                //Event Completd.
                if (story.status == EventStatus.COMPLETED || story.status == EventStatus.FULLY_COMPLETED) save |= 1 << bit;

                for (int p = 0; p < 4; ++p) {
                    ++bit;
                    if (bit == 8) {
                        builder.Append((char)save);
                        save = 0;
                        bit = 0;
                    }

                    if (story.completedCharacters[p]) save |= 1 << bit;
                }
            }
            else {
                Debug.LogError("SaveEventsData: Event " + i + " is null");
                //4 BitIndex Error!
                bit += 4;
                if (bit >= 8) {
                    builder.Append((char)save);
                    save = 0;
                    bit -= 8;
                }
            }
            //Next Start from next Byte.
            ++bit;
            if (bit == 8) {
                builder.Append((char)save);
                save = 0;
                bit = 0;
            }
        }

        // A final partly filled char is still appended, with its unused high bits left zero.
        if (bit > 0) builder.Append((char)save);

        // Updating the cache first means the next CNewState sees no difference and skips
        // rebuilding. The save call runs only when the string actually changed.
        cachedEventsCompleted = builder.ToString();
        if (SaveData.eventsCompleted != cachedEventsCompleted) {
            SaveData.eventsCompleted = cachedEventsCompleted;
            SaveData.Save(SaveDataPart.PROGRESS, SaveDataTarget.SKIP_WHEN_OFFLINE);
        }
    }
}
