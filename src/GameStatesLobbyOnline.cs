/*
 * Runs the online lobby: it checks whether the lobby may be entered, resets or restores lobby
 * state, sets up a hosted, invited or matchmade session, and then drives character, team, ready
 * and stage choices until a game starts. Entry runs KCheckMayEnterLobby, then KSetup, then
 * KAfterOpen; after that UpdateState runs each frame for auto-ready and the countdown, and
 * ProcessMsg routes incoming messages. Each peer broadcasts its own choices as PEER_LOBBY_STATE
 * with a rising order number, so receivers can drop stale states. Once stages are picked or the
 * stage countdown ends, the host packs stage, input delay, random seed, per-player choices and
 * settings into one decisions array and sends it to all. Receivers unpack that array in
 * StartGame(int[]) before entering the game intro. Shared state includes stageSelected, where -2
 * means no pick yet, the per-player orderNr table, and localPlayerNr, which stays -1 until the
 * local player joins.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Online variant of the lobby state; one instance registers itself in Awake and static code
/// reaches it through instance.
/// </summary>
public class GameStatesLobbyOnline : GameStatesLobby
{
    /// <summary>
    /// Set by CheckSingleton in Awake; SetLobbyActive is static and dereferences it, so it must not
    /// run before Awake.
    /// </summary>
    public static GameStatesLobbyOnline instance;

    /// <summary>
    /// Last value applied by SetLobbyActive, kept so the UI is rebuilt only when the value changes
    /// or when a caller forces it.
    /// </summary>
    private static bool lobbyActive;

    private const int COUNTDOWN_DURATION = 45;

    private const int COUNTDOWN_DURATION_STAGESELECT = 10;

    private const int COUNTDOWN_DURATION_HOSTED = 30;

    private const int COUNTDOWN_DURATION_STAGESELECT_HOSTED = 10;

    private const float AUTOREADY_DELAY = 2f;

    private const float AUTOSTART_DELAY = 2f;

    /// <summary>
    /// True on a fresh entry and false when returning from the results screen; only when it is true
    /// does KAfterOpen open the busy dialog and set up a session.
    /// </summary>
    private bool startOnline;

    /// <summary>
    /// Stays -1 until PlayerJoin sees the local player; UpdateReadyButton does nothing while it is
    /// -1.
    /// </summary>
    private int localPlayerNr;

    /// <summary>
    /// Koroutine that creates, joins or matchmakes the session; CExitState stops it if it is still
    /// running when the state is left.
    /// </summary>
    private KoroutineBehaviour.KoroutineId kMatch;

    /// <summary>
    /// Current platform find-or-create attempt; KQuickmatch starts a new one whenever this one is
    /// no longer running, and its finalizer stops it.
    /// </summary>
    private KoroutineBehaviour.KoroutineId kPlatformQuickmatch;

    /// <summary>
    /// Stage pick per player slot, where -2 means no pick yet; any larger value, -1 included,
    /// counts as a pick for AllHaveSelectedStage and StartGame.
    /// </summary>
    private int[] stageSelected;

    /// <summary>
    /// Order number of this peer's own state messages; it is raised before each send, so the first
    /// message after PlayerJoin carries 1.
    /// </summary>
    private int localOrderNr;

    /// <summary>
    /// Highest state order number received per player slot; a state with an equal or lower number
    /// is dropped, and PlayerJoin resets a slot to 0.
    /// </summary>
    private int[] orderNr;

    private ScreenDialogBusy screenBusy;

    /// <summary>
    /// When true, UpdateState marks the local player ready once timeAutoReady has passed; a
    /// SEL_READY press toggles it.
    /// </summary>
    private bool autoReady;

    private bool canceledQuickmatch;

    /// <summary>
    /// Time.time at which auto-ready fires; float.MaxValue means the timer is stopped.
    /// </summary>
    private float timeAutoReady;

    /// <summary>
    /// float.MaxValue means not everyone is ready, a realtimeSinceStartup stamp marks when all
    /// became ready, and 0 means the host has already sent SEL_STAGES.
    /// </summary>
    private float timeAllReady;

    private void Awake()
    {
        GameStates.CheckSingleton<GameStatesLobbyOnline>(this, ref instance);
    }

    /// <summary>
    /// The finalizer reports success on every exit, including the early yield break, so the caller
    /// gets false unless the end is reached. The platform check runs only when coming from the menu
    /// and not when joining through an invite.
    /// </summary>
    protected override IEnumerator KCheckMayEnterLobby(GameState oldState, GameState newState, Action<bool> resultSuccess)
    {
        bool success = false;
        KoroutineBehaviour.KoroutineId kId = SetFinalizer(delegate
        {
            resultSuccess(success);
        });
        try
        {
            if (oldState == GameState.MENU && startingReason != StartReason.JOIN_INVITE)
            {
                bool ok = false;
                yield return StartKoroutine(Platform.current.KExtraOnlineCheck(delegate(bool result)
                {
                    ok = result;
                }));
                // On failure the platform fills in message and header, the loading screen is
                // hidden, and the player goes back to the main menu with that text.
                if (!ok)
                {
                    string message = string.Empty;
                    string header = string.Empty;
                    int lineNr = -1;
                    UIScreen.SetLoadingScreen(false, false, Stage.NONE);
                    Platform.current.ShowPossibleError(false, false, false, ref message, ref header, ref lineNr);
                    GameStatesMenu.JumpTo(ScreenType.MENU_MAIN, ScreenTransition.MOVE_RIGHT, false, message, header, lineNr);
                    yield break;
                }
            }
            success = true;
        }
        finally
        {
            // Stops the finalizer koroutine registered above, whichever way this koroutine ends.
            StopKoroutine(kId);
        }
    }

    /// <summary>
    /// Has two paths. Returning from the results screen keeps the connected players and re-syncs
    /// their UI; any other entry wipes settings and players for a fresh session. Both paths clear
    /// the stage picks.
    /// </summary>
    protected override IEnumerator KSetup(GameState oldState, GameState newState, Action<bool> resultSuccess)
    {
        bool success = false;
        KoroutineBehaviour.KoroutineId kId = SetFinalizer(delegate
        {
            resultSuccess(success);
        });
        try
        {
            // Only invite joins restart the menu music at this point.
            if (startingReason == StartReason.JOIN_INVITE)
            {
                AudioHandler.PlayMusicMenu();
            }
            // The results path keeps peers, selections and teams so the same group can play again.
            if (oldState == GameState.GAME_RESULT && startingReason != StartReason.JOIN_INVITE)
            {
                screenPlayers.SetGameMode(curGameSettings.gameMode);
                screenPlayers.ShowEjectButtons(false);
                Player.ForAll(delegate(Player player)
                {
                    int nr = player.nr;
                    screenPlayers.SetPlayerReady(nr, player.ready);
                    // Slots with no peer, or whose player is no longer in the match, are cleared
                    // so only still-connected players remain.
                    if (player.peer == null || !player.inMatch)
                    {
                        player.Reset();
                    }
                    if (player.inMatch && !player.isLocal)
                    {
                        // Eject buttons appear only for the host in hosted mode, and only on
                        // remote players' slots.
                        if (P2P.isHost && GameSettings.onlineMode == OnlineMode.HOSTED)
                        {
                            screenPlayers.ShowEjectButton(nr, true);
                        }
                        if (Platform.current.canOpenUserInfo)
                        {
                            screenPlayers.SetPlayerNameClickable(nr, true);
                        }
                    }
                    player.ClearDetermine();
                    UpdatePlayer(player);
                    screenPlayers.SetTeam(nr, player.team);
                });
                // After a match the local player must ready up by hand: auto-ready is off and its
                // timer is stopped.
                autoReady = false;
                AutoReadyStop();
                Platform.current.Notify(PlatformNotification.LOBBY_REENTERED);
                // The host reopens the session to joiners; it was closed when stage select opened
                // on SEL_STAGES.
                if (P2P.isHost)
                {
                    P2P.SetHostOpen(true);
                }
                startOnline = false;
                // Asks the others for their countdown with an offset of -2, which receivers add to
                // their remaining time. For example, a peer at 20 replies 18, and the reply is
                // used only if it is positive and shorter than the local countdown.
                P2P.SendOthers(new Message(Msg.COUNTDOWN_ASK, P2P.localPeer.playerNr, -2));
            }
            else
            {
                // The online mode is saved before GameSettings.Reset and written back afterwards;
                // NONE is logged and replaced by HOSTED.
                OnlineMode onlineMode = GameSettings.onlineMode;
                if (onlineMode == OnlineMode.NONE)
                {
                    Debug.LogError("Online lobby opened in " + onlineMode + " mode <- huh");
                    onlineMode = OnlineMode.HOSTED;
                }
                else
                {
                    UnityEngine.Debug.Log("Online lobby opened in " + onlineMode + " mode");
                }
                GameSettings.Reset();
                GameSettings.onlineMode = onlineMode;
                orderNr = new int[4];
                // Ranked sets the GAME_MODE setting to 1 and every other mode sets it to 0, before
                // the mode-dependent settings are reset.
                GameStatesLobby.curGameSettings.Set(GameSetting.GAME_MODE, (GameSettings.onlineMode != OnlineMode.RANKED) ? 0 : 1);
                GameSettings.current.ResetGameModeSettings();
                startOnline = true;
                canceledQuickmatch = false;
                Player.ResetAll();
                Player.ForAll(delegate(Player player)
                {
                    player.ResetTeam(GameStatesLobby.curGameSettings.gameMode, false);
                });
                // The local player number is unknown until its MP_PLAYER_CREATED arrives, and
                // fresh entries start with auto-ready enabled.
                localPlayerNr = -1;
                autoReady = true;
                AutoReadyStop();
                Platform.current.Notify(PlatformNotification.LOBBY_ENTERED);
            }
            // Forced so the invite button and slot visibility are refreshed even if the static
            // flag is already false.
            SetLobbyActive(false, forced: true);
            // Every slot starts with no stage pick (-2).
            stageSelected = new int[4];
            for (int i = 0; i < 4; i++)
            {
                stageSelected[i] = -2;
            }
            success = true;
            yield break;
        }
        finally
        {
            StopKoroutine(kId);
        }
    }

    /// <summary>
    /// Schedules auto-ready two seconds from now; at Time.time 10 it fires once Time.time passes
    /// 12.
    /// </summary>
    private void AutoReadyReset()
    {
        timeAutoReady = Time.time + 2f;
        UpdateReadyButton();
    }

    /// <summary>
    /// float.MaxValue keeps the Time.time &gt; timeAutoReady test in UpdateState false, which
    /// disables auto-ready.
    /// </summary>
    private void AutoReadyStop()
    {
        timeAutoReady = float.MaxValue;
        UpdateReadyButton();
    }

    /// <summary>
    /// Does nothing while UI control is NONE, as it is during CLeaveLobby. The player state is sent
    /// only when ready really changes; resetTimer restarts the two-second auto-ready delay, and
    /// otherwise the timer is stopped.
    /// </summary>
    private void MakeSureReadyIs(bool ready, bool resetTimer = false)
    {
        if (UIInput.uiControl != UIControl.NONE)
        {
            Player player = Player.Get(localPlayerNr);
            if (player.ready != ready)
            {
                SetReady(player.nr, ready);
                SendPlayerState();
            }
            if (resetTimer)
            {
                AutoReadyReset();
            }
            else
            {
                AutoReadyStop();
            }
        }
    }

    /// <summary>
    /// When startOnline is set, opens the busy dialog and starts the session koroutine for the
    /// current mode. It then polls once per frame until that koroutine reports or the dialog is
    /// aborted. Afterwards ping tracking is reset and enabled on every path that reaches the end.
    /// </summary>
    protected override IEnumerator KAfterOpen(GameState oldState, GameState newState, Action<bool> resultSuccess)
    {
        bool success = false;
        KoroutineBehaviour.KoroutineId kId = SetFinalizer(delegate
        {
            resultSuccess(success);
        });
        try
        {
            if (startOnline)
            {
                screenBusy = UIScreen.Open(ScreenType.DIALOG_BUSY, 2) as ScreenDialogBusy;
                UIInput.SetControl(UIControl.ALL_CONTROL);
                screenPlayers.SetActive(false);
                bool hostingGame = false;
                // Stays BUSY until a session callback sets DONE or FAILED.
                BusyState busyMatch = BusyState.BUSY;
                JoinResult joinResult = JoinResult.FAILED;
                switch (GameSettings.onlineMode)
                {
                    case OnlineMode.HOSTED:
                        if (P2P.isHost)
                        {
                            UnityEngine.Debug.Log("Lobby: Create local host, start new session");
                            hostingGame = true;
                            screenBusy.SetText(TextHandler.Get("MSG_CREATINGLOBBY"));
                            StartKoroutine(Platform.current.KNewHostedSession(GameSettings.onlineMode, delegate(bool suc)
                            {
                                busyMatch = ((!suc) ? BusyState.FAILED : BusyState.DONE);
                            }), out kMatch);
                        }
                        else if (startingReason == StartReason.JOIN_INVITE)
                        {
                            UnityEngine.Debug.Log("Lobby: Create local peer, join invited session");
                            screenBusy.SetText(TextHandler.Get("MSG_JOININGLOBBY"));
                            StartKoroutine(Platform.current.KJoinInvitedSession(GameSettings.onlineMode, delegate(JoinResult res)
                            {
                                joinResult = res;
                                // Any join result other than the enum's zero value counts as a
                                // failure; joinResult is kept for the error text below.
                                busyMatch = ((res != 0) ? BusyState.FAILED : BusyState.DONE);
                            }), out kMatch);
                        }
                        else
                        {
                            Debug.LogError("Starting hosted online but not host and not joining? -> fail");
                            // Marking the dialog aborted ends the wait loop at once with busyMatch
                            // still BUSY, which sends the player to the main menu.
                            screenBusy.aborted = true;
                        }
                        break;
                    case OnlineMode.QUICKMATCH:
                    case OnlineMode.RANKED:
                        // An optional command-line delay postpones matchmaking.
                        if (CommandLine.quickMatchDelay.HasValue)
                        {
                            yield return new WaitForSeconds(CommandLine.quickMatchDelay.Value);
                        }
                        // Disconnect messages are suppressed while matchmaking runs; both the code
                        // after the wait loop and CExitState turn this back off.
                        P2P.dontSendMpDisconnected = true;
                        StartKoroutine(KQuickmatch(delegate(bool suc)
                        {
                            busyMatch = ((!suc) ? BusyState.FAILED : BusyState.DONE);
                        }), out kMatch);
                        break;
                    default:
                        Debug.LogError("GameStatesLobbyOnline.KAfterOpen: Don't know " + GameSettings.onlineMode);
                        break;
                }
                // The loop also ends if the busy dialog object has been destroyed.
                while ((!screenBusy || !screenBusy.aborted) && busyMatch == BusyState.BUSY)
                {
                    yield return null;
                }
                P2P.dontSendMpDisconnected = false;
                // Still BUSY here means the wait was aborted. canceledQuickmatch makes later
                // MP_DISCONNECTED messages be ignored.
                if (busyMatch == BusyState.BUSY)
                {
                    canceledQuickmatch = true;
                    GameStatesMenu.JumpTo(ScreenType.MENU_MAIN, ScreenTransition.MOVE_RIGHT, false);
                    yield break;
                }
                // If the players screen no longer exists, stop without touching it.
                if (!screenPlayers)
                {
                    yield break;
                }
                // Failure text: after an abort the header is blank; when creating or matchmaking,
                // the message is "session failed"; when joining, it is "couldn't join", with extra
                // detail for a full game. A missing user sets the cached flag, and another user
                // blanks the header.
                if (busyMatch == BusyState.FAILED)
                {
                    string text = TextHandler.Get("MSG_HEADER_ONLINE");
                    string message = string.Empty;
                    bool cached = false;
                    if (screenBusy.aborted)
                    {
                        text = string.Empty;
                    }
                    else if (GameSettings.onlineMode != OnlineMode.HOSTED || hostingGame)
                    {
                        message = TextHandler.Get("MSG_SESSIONFAILED");
                    }
                    else
                    {
                        message = TextHandler.Get("MSG_COULDNTJOIN");
                        switch (joinResult)
                        {
                            case JoinResult.FAILED_GAME_FULL:
                                message = message + "\n" + TextHandler.Get("MSG_GAMEFULL");
                                break;
                            case JoinResult.FAILED_NO_USER:
                                cached = true;
                                break;
                            case JoinResult.OTHER_USER:
                                text = string.Empty;
                                break;
                        }
                    }
                    GameStatesMenu.JumpTo(ScreenType.MENU_MAIN, ScreenTransition.MOVE_RIGHT, false, text, message, -1, null, cached);
                }
                else
                {
                    // On success the busy dialog is replaced by the players screen, with pointer
                    // control and cursors.
                    UIScreen.Close(screenBusy);
                    screenPlayers.SetActive(true);
                    UIInput.SetControl(UIControl.MAIN_POINTER);
                    ShowActiveCursors();
                }
                // Play-together invites are sent only after the session exists.
                if (startingReason == StartReason.PLAY_TOGETHER)
                {
                    Platform.current.PlayTogetherInvites();
                }
            }
            Player.ForAll(delegate(Player player)
            {
                if (player.peer != null)
                {
                    player.peer.ResetPing();
                }
            });
            P2P.SetPinging(mp: true);
            success = true;
        }
        finally
        {
            StopKoroutine(kId);
        }
    }

    /// <summary>
    /// Retries the platform find-or-create call, checking every 0.1 seconds, until one attempt
    /// reports success or the busy dialog is aborted. A new attempt starts only after the previous
    /// one has stopped running without success. The finalizer stops any attempt still running and
    /// then reports.
    /// </summary>
    private IEnumerator KQuickmatch(Action<bool> resultSuccess)
    {
        bool success = false;
        KoroutineBehaviour.KoroutineId kId = SetFinalizer(delegate
        {
            StopKoroutine(kPlatformQuickmatch, false);
            resultSuccess(success);
        });
        try
        {
            // A default id is not running, so the first pass of the loop starts an attempt right
            // away.
            kPlatformQuickmatch = default(KoroutineBehaviour.KoroutineId);
            UIInput.SetControl(UIControl.MAIN_POINTER);
            while (!success)
            {
                if (!kPlatformQuickmatch.IsRunning())
                {
                    UnityEngine.Debug.Log("Start KFindOrCreateSession");
                    // The second callback shows the platform's status text code, translated, in
                    // the busy dialog.
                    StartKoroutine(kId, Platform.current.KFindOrCreateSession(GameSettings.onlineMode, delegate(bool _success)
                    {
                        success = _success;
                    }, delegate(string statusTextCode)
                    {
                        screenBusy.SetText(TextHandler.Get(statusTextCode));
                    }), out kPlatformQuickmatch);
                }
                if (screenBusy.aborted)
                {
                    break;
                }
                // The wait is skipped once success is set, so the loop ends on its next check.
                if (!success)
                {
                    yield return new WaitForSeconds(0.1f);
                }
            }
        }
        finally
        {
            StopKoroutine(kId);
        }
    }

    /// <summary>
    /// Ranked uses the two-player layout. Options, settings and the game-mode button are shown only
    /// to a host in hosted mode, and the eject button is never shown on slot 0.
    /// </summary>
    protected override void SetLooks(GameState oldState, GameState newState)
    {
        screenPlayers.SetPlayerLayout((GameSettings.onlineMode != OnlineMode.RANKED) ? LobbyPlayerLayout.FOUR : LobbyPlayerLayout.TWO_RANKED);
        bool hosting = GameSettings.onlineMode == OnlineMode.HOSTED && P2P.isHost;
        screenPlayers.ShowBackButton(true);
        screenPlayers.ShowBackButton(true);
        screenPlayers.SetGameMode(GameStatesLobby.curGameSettings.gameMode);
        screenPlayers.ShowOptionsButton(hosting);
        screenPlayers.ShowSettings(hosting);
        screenPlayers.SetGameModeButtonActive(hosting);
        for (int i = 0; i < 4; i++)
        {
            screenPlayers.ShowEjectButton(i, hosting && i != 0);
        }
        screenPlayers.DontQuitWithB();
        screenPlayers.ShowCpuButtons(false);
        screenPlayers.SetTextUnselected(TextHandler.Get("PLAYER_UNSEL_ONLINE"));
    }

    /// <summary>
    /// After the base refresh, the ready button is redrawn when the updated player is the local
    /// one.
    /// </summary>
    protected override void UpdatePlayer(Player p, bool play_selection_anim = false)
    {
        base.UpdatePlayer(p, play_selection_anim);
        if (p.nr == localPlayerNr)
        {
            UpdateReadyButton();
        }
    }

    /// <summary>
    /// The button is shown only after the local player has selected a character, and only while
    /// auto-ready is off or the player is already ready. With auto-ready on and the player not yet
    /// ready it stays hidden; once auto-ready fires, it appears as a cancel button.
    /// </summary>
    private void UpdateReadyButton()
    {
        if (localPlayerNr != -1)
        {
            Player player = Player.Get(localPlayerNr);
            bool bt_ready_visible = player.selected && player.isLocal && (!autoReady || player.ready);
            screenPlayers.ShowReadyButton(player.nr, bt_ready_visible, (!autoReady) ? "PLAYER_SET_READY" : "BT_CANCEL");
        }
    }

    /// <summary>
    /// The invite button needs all of these: host, hosted mode, a platform that can invite, and an
    /// active lobby. A slot's selection panel is shown if that player is in the match or the lobby
    /// is active.
    /// </summary>
    public static void SetLobbyActive(bool _lobbyActive, bool forced)
    {
        if (lobbyActive != _lobbyActive || forced)
        {
            UnityEngine.Debug.Log("set lobby active " + _lobbyActive);
            lobbyActive = _lobbyActive;
            instance.screenPlayers.ShowInviteFriends(P2P.isHost && GameSettings.onlineMode == OnlineMode.HOSTED && Platform.current.canInvite && lobbyActive);
            for (int i = 0; i < 4; i++)
            {
                instance.screenPlayers.SetPlayerSelectionVisible(i, Player.Get(i).inMatch || lobbyActive);
            }
        }
    }

    /// <summary>
    /// Stops any pending session setup, ping tracking and the platform lobby notice before the base
    /// exit. The connection is dropped only when going back to the menu, so moving on to the game
    /// keeps peers connected.
    /// </summary>
    public override IEnumerator CExitState(GameState oldState, GameState newState)
    {
        P2P.dontSendMpDisconnected = false;
        if (kMatch.IsRunning())
        {
            StopKoroutine(kMatch);
        }
        P2P.SetPinging(mp: false, 0f);
        Platform.current.Notify(PlatformNotification.LOBBY_LEFT, -1f);
        if (newState == GameState.MENU)
        {
            P2P.Disconnect(DisconnectReason.UNKNOWN_STATE_EXIT);
        }
        yield return StartCoroutine(base.CExitState(oldState, newState));
    }

    /// <summary>
    /// Aborting the state always disconnects before the base abort runs.
    /// </summary>
    public override IEnumerator CAbortState(GameState state)
    {
        P2P.Disconnect(DisconnectReason.STATE_ABORTED);
        yield return StartCoroutine(base.CAbortState(state));
    }

    /// <summary>
    /// Runs every frame while in the online lobby: it polls the platform's lobby-active flag, shows
    /// remote pings, fires auto-ready and advances the countdown.
    /// </summary>
    public override void UpdateState(GameState state)
    {
        base.UpdateState(state);
        if (state == GameState.LOBBY_ONLINE)
        {
            SetLobbyActive(Platform.current.GetLobbyActive(), false);
            Player.ForAllInMatch(delegate(Player player)
            {
                if (player.peer != null && !player.isLocal)
                {
                    screenPlayers.SetPing(player.nr, player.peer.ping);
                }
                if (player.peer == null)
                {
                    Debug.LogWarning("Mismatch: P" + player.nr + " inMatch but peer is null");
                }
            });
            // Auto-ready fires only after the delay has passed and only for a local player who has
            // selected a character and is not yet ready. Calling MakeSureReadyIs without
            // resetTimer then stops the timer.
            if (autoReady && Time.time > timeAutoReady && !Player.Get(localPlayerNr).ready && Player.Get(localPlayerNr).selected)
            {
                MakeSureReadyIs(true);
            }
            UpdateCountdownOrStart();
        }
    }

    /// <summary>
    /// The dice/skin unlock message is checked first; other messages are processed only in
    /// LOBBY_ONLINE. It returns true in every case.
    /// </summary>
    public override bool ProcessMsg(GameState state, Message message)
    {
        if (HandleDiceSecretSkinUnlockMessage(message))
        {
            return true;
        }
        if (state == GameState.LOBBY_ONLINE)
        {
            ProcessMsgOnlyLobby(state, message);
            ProcessMsgAlsoResults(state, message, false);
        }
        return true;
    }

    /// <summary>
    /// In a message, playerNr -1 stands for local input and is mapped to localPlayerNr as selector;
    /// index carries the message's value.
    /// </summary>
    public void ProcessMsgOnlyLobby(GameState state, Message message)
    {
        Msg msg = message.msg;
        int playerNr = message.playerNr;
        int selector = ((playerNr == -1) ? localPlayerNr : playerNr);
        int index = message.index;
        Player player;
        switch (msg)
        {
            case Msg.SEL_CHAR:
            {
                // For SEL_CHAR, index is a character; locked characters are ignored.
                Character character = (Character)index;
                if (!Progress.IsUnlocked(character))
                {
                    break;
                }
                player = Player.Get(selector);
                // Picking a new character, or picking for the first time, takes its first variant
                // and plays its announcement. Picking the already selected character again cycles
                // to the next variant.
                if (player.characterSelected != character || !player.selected)
                {
                    player.variant = player.GetVariantFirst(character);
                    player.characterSelected = character;
                    AudioHandler.PlayAnnounce(character);
                    player.selected = true;
                }
                else
                {
                    player.variant = player.GetVariantNext(1);
                    AudioHandler.PlaySfx(Sfx.MENU_SCROLL);
                }
                // Any character change clears ready and restarts the two-second auto-ready delay.
                MakeSureReadyIs(ready: false, resetTimer: true);
                UpdatePlayer(player, play_selection_anim: true);
                SendPlayerState();
                break;
            }
            case Msg.SEL_READY:
            {
                // Accepted only if index is -1 or names the selecting player.
                if (selector != index && index != -1)
                {
                    break;
                }
                // The press counts only while that slot's ready button is visible and UI input is
                // enabled.
                if ((bool)screenPlayers && screenPlayers.playerSelections[selector].btReady.visible)
                {
                    if (UIInput.uiControl == UIControl.NONE)
                    {
                        break;
                    }
                    player = Player.Get(selector);
                    if (player.nr != localPlayerNr)
                    {
                        Debug.LogError("SEL_READY: should be local player nr (" + localPlayerNr + ") but is " + selector);
                    }
                    // Toggles auto-ready and sets ready to match. Pressing "set ready" turns both
                    // on; pressing cancel turns both off and stops the timer.
                    autoReady = !autoReady;
                    MakeSureReadyIs(autoReady);
                }
                break;
            }
            case Msg.SEL_EJECT:
            {
                DisconnectReason reason;
                // Ejecting a different player is treated as a host action, and the platform is
                // told to avoid this lobby. Naming oneself means leaving.
                if (selector != index)
                {
                    ShouldBeHost(selector);
                    reason = DisconnectReason.EJECTED_BY_HOST;
                    Platform.current.AvoidCurrentLobby();
                }
                else
                {
                    reason = DisconnectReason.PLAYER_LEFT;
                }
                StartCoroutine(CEject(index, reason));
                break;
            }
            case Msg.SEL_SKIN:
            case Msg.SEL_TEAM:
            {
                // Index may carry +100 to mean the backward direction, so the selector must equal
                // index or index - 100. Player 2 sending 102 steps backward for slot 2.
                if (selector != index && selector != index - 100)
                {
                    break;
                }
                player = Player.Get(selector);
                // Skin and team changes need a selected character first.
                if (!player.selected)
                {
                    break;
                }
                int direction = 1;
                if (index >= 100)
                {
                    index -= 100;
                    direction = -1;
                }
                if (msg == Msg.SEL_SKIN)
                {
                    player.variant = player.GetVariantNext(direction);
                    AudioHandler.PlaySfx(Sfx.MENU_SCROLL);
                    UpdatePlayer(player, play_selection_anim: true);
                    SendPlayerState();
                }
                else if (Rules.IsTeamMode(GameStatesLobby.curGameSettings.gameMode))
                {
                    // Before moving, in-match players are counted, with the mover counted as on
                    // the target team. If every one of them would end up on that team, the team is
                    // skipped once more. Example: three in the match, two already on team A, mover
                    // heading for A gives 3 >= 3, so A is skipped.
                    Team nextTeam = player.GetNextTeam(GameStatesLobby.curGameSettings.gameMode, direction);
                    int nSameTeam = 0;
                    int nInMatch = 0;
                    Player.ForAllInMatch(delegate(Player p)
                    {
                        nInMatch++;
                        if (p.team == nextTeam || p.nr == selector)
                        {
                            nSameTeam++;
                        }
                    });
                    if (nInMatch > 1 && nSameTeam >= nInMatch)
                    {
                        player.team = nextTeam;
                        nextTeam = player.GetNextTeam(GameStatesLobby.curGameSettings.gameMode, direction);
                    }
                    player.team = nextTeam;
                    // A team change clears ready, and the new team is sent to the others.
                    SetReady(player.nr, ready: false);
                    screenPlayers.SetTeam(player.nr, player.team);
                    SendPlayerState();
                }
                MakeSureReadyIs(ready: false, resetTimer: true);
                break;
            }
            case Msg.SEL_MODE:
                // Only slot 0 may change the mode. It steps forward, wraps from _SELECTION_MAX to
                // FREE_FOR_ALL, and skips locked modes and _1v1; the result goes to everyone as
                // setting number 0.
                if (selector == 0)
                {
                    GameMode nextMode = GameStatesLobby.curGameSettings.gameMode + 1;
                    if (nextMode == GameMode._SELECTION_MAX)
                    {
                        nextMode = GameMode.FREE_FOR_ALL;
                    }
                    while (!Progress.IsUnlocked(nextMode) || nextMode == GameMode._1v1)
                    {
                        nextMode++;
                        if (nextMode == GameMode._SELECTION_MAX)
                        {
                            nextMode = GameMode.FREE_FOR_ALL;
                        }
                    }
                    P2P.SendAll(new Message(Msg.PEER_CHANGE_SETTING, 0, (int)nextMode));
                }
                break;
            case Msg.SEL_SETTING:
            {
                // SEL_SETTING reuses the playerNr field as the setting id and index as the new
                // value, and sends the change to all peers.
                GameSetting gameSetting = (GameSetting)playerNr;
                int value = index;
                P2P.SendAll(new Message(Msg.PEER_CHANGE_SETTING, (int)gameSetting, value));
                break;
            }
            case Msg.SEL_RESET:
                P2P.SendAll(new Message(Msg.PEER_SEL_RESET));
                break;
            case Msg.SEL_INVITE:
                Platform.current.Invite();
                break;
            case Msg.SEL_USER:
                Platform.current.OpenUserInfo(Player.Get(index));
                break;
            case Msg.SEL_STAGE:
                // Any stage pick turns off stage blocks. A local pick also closes the local stage
                // selection and forwards the pick to the others; a remote pick is only recorded.
                GameStatesLobby.curGameSettings.useStageBlocks = false;
                if (selector == localPlayerNr)
                {
                    screenStage.SelectionDone();
                    StageSelected(selector, index);
                    P2P.SendOthers(new Message(Msg.SEL_STAGE, selector, index));
                }
                else
                {
                    StageSelected(selector, index);
                }
                break;
            case Msg.COUNTDOWN_ASK:
                if ((bool)screenPlayers)
                {
                    // Replies to the asker with the local countdown plus the asker's offset in
                    // index.
                    int countDown = screenPlayers.GetCurCountDown() + message.index;
                    P2P.SendToPlayerNr(message.playerNr, new Message(Msg.COUNTDOWN_REPLY, -1, countDown));
                }
                break;
            case Msg.COUNTDOWN_REPLY:
                // Only positive replies count. A reply is adopted when no countdown is running
                // (negative) or when it is shorter, so peers move toward the earliest end.
                if ((bool)screenPlayers && message.index > 0)
                {
                    int newCountDown = message.index;
                    int curCountDown = screenPlayers.GetCurCountDown();
                    if (curCountDown < 0 || curCountDown > newCountDown)
                    {
                        screenPlayers.StartCountDown(newCountDown);
                    }
                }
                break;
            case Msg.COUNTDOWN_DONE:
                // Only the host acts on the countdown ending: on the stage screen it starts the
                // game with the current picks, and otherwise it moves everyone to stage select.
                if (!P2P.isHost)
                {
                    break;
                }
                if ((bool)screenStage)
                {
                    StartGame();
                }
                else
                {
                    P2P.SendAll(new Message(Msg.SEL_STAGES));
                }
                break;
            default:
            {
                // QUIT and BACK skip the nested switch and fall through to the leave handling
                // after it; every other message goes into the nested switch.
                if (msg != Msg.QUIT && msg != Msg.BACK)
                {
                    switch (msg)
                    {
                        case Msg.MP_DISCONNECTED:
                        {
                            DisconnectReason disconnectReason = (DisconnectReason)index;
                            // A PLAYER_LEFT disconnect carrying player -1 is ignored, and so is
                            // any disconnect after matchmaking was canceled.
                            if (playerNr == -1 && disconnectReason == DisconnectReason.PLAYER_LEFT)
                            {
                                break;
                            }
                            if (canceledQuickmatch)
                            {
                                break;
                            }
                            // A remote player other than slot 0 disconnecting just frees that
                            // slot. A disconnect of slot 0, the local player or an unnamed player
                            // ends the lobby with a disconnect message.
                            if (playerNr != -1 && playerNr != 0 && (P2P.localPeer != null && playerNr != P2P.localPeer.playerNr))
                            {
                                PlayerLeft(playerNr);
                                break;
                            }
                            string disconnectMessage = P2P.GetDisconnectMessage(disconnectReason, playerNr);
                            GameStatesMenu.JumpTo(ScreenType.MENU_ONLINE, ScreenTransition.MOVE_RIGHT, false, TextHandler.Get("MSG_HEADER_ONLINE"), disconnectMessage);
                            break;
                        }
                        case Msg.MP_PLATFORM_DISCONNECTED:
                            // Only an index of 1 ends the lobby with the platform disconnect
                            // message.
                            if (message.index == 1)
                            {
                                string platformMessage = P2P.GetDisconnectMessage(DisconnectReason.PLATFORM_DISCONNECTED);
                                GameStatesMenu.JumpTo(ScreenType.MENU_MAIN, ScreenTransition.MOVE_RIGHT, false, TextHandler.Get("MSG_HEADER_ONLINE"), platformMessage);
                            }
                            break;
                        case Msg.HOVER_CHAR:
                        {
                            player = Player.Get(selector);
                            // Hovering previews a character with its default variant, but only
                            // until the player has selected one.
                            if (!player.selected)
                            {
                                player.characterSelected = (Character)index;
                                player.variant = CharacterVariant.DEFAULT;
                                UpdatePlayer(player);
                            }
                            break;
                        }
                        default:
                        {
                            switch (msg)
                            {
                                case Msg.MP_PLAYER_CREATED:
                                    Debug.Log("Player connected to lobby!");
                                    // In ranked, the opponent is whichever of slots 0 and 1 is not
                                    // the local peer; their stats and leaderboard rank are
                                    // downloaded.
                                    if (GameSettings.onlineMode == OnlineMode.RANKED)
                                    {
                                        Player opponent = null;
                                        if (P2P.localPeer.playerNr == 0)
                                        {
                                            opponent = Player.Get(1);
                                        }
                                        else
                                        {
                                            opponent = Player.Get(0);
                                        }
                                        if (opponent != null && !opponent.isLocal)
                                        {
                                            string userID = Platform.current.PeerToUserID(opponent.peer);
                                            GameStates.instance.Stats.DownloadStatsForOpponent(userID);
                                            GameStates.instance.Ranking.DownloadRankFromLeaderboard(userID);
                                        }
                                    }
                                    break;
                                case Msg.PEER_SEL_EJECT:
                                    // Every peer handles the eject: the named player removes
                                    // itself, the others remove that player, and then the slot is
                                    // cleared.
                                    if (P2P.localPeer != null)
                                    {
                                        DisconnectReason ejectReason = (DisconnectReason)index;
                                        if (playerNr == localPlayerNr)
                                        {
                                            P2P.RemoveSelf(ejectReason);
                                        }
                                        else
                                        {
                                            P2P.RemoveOther(playerNr, ejectReason);
                                        }
                                        PlayerLeft(playerNr);
                                    }
                                    break;
                                default:
                                    if (msg == Msg.SEL_OPTIONS)
                                    {
                                        // Opening the options screen also clears ready and stops
                                        // the auto-ready timer.
                                        MakeSureReadyIs(ready: false);
                                        OpenOptions();
                                    }
                                    else if (msg == Msg.SEL_STAGES)
                                    {
                                        // The host closes the session to joiners once stage select
                                        // begins. In ranked mode stats polling stops,
                                        // lastMatchCompleted is set to 0, and cached stats are
                                        // uploaded.
                                        if (P2P.isHost)
                                        {
                                            P2P.SetHostOpen(open: false);
                                        }
                                        AudioHandler.PlaySfx(Sfx.LOBBY_START_GAME);
                                        OpenStageSelect(canGoBack: false, (GameSettings.onlineMode != OnlineMode.RANKED) ? ScreenType.PLAYERS_STAGE : ScreenType.PLAYERS_STAGE_RANKED);
                                        screenPlayers.StopCountDown();
                                        if (GameSettings.onlineMode == OnlineMode.RANKED)
                                        {
                                            (screenStage as ScreenPlayersStageRanked).StopPoolingStats();
                                            GameStates.instance.Stats.SetStatValue(StatID.lastMatchCompleted, 0L);
                                            GameStates.instance.Stats.UploadCachedStatsToServer(false, false);
                                        }
                                    }
                                    else if (msg == Msg.PEER_SEL_STAGE)
                                    {
                                        // A null payload returns to the players screen; otherwise
                                        // the payload is the host's decisions array, and the game
                                        // starts from it.
                                        if (message.ob == null)
                                        {
                                            screenPlayers.btBack.screen = screenPlayers;
                                            screenPlayers.SetActive(true);
                                            UpdateAllPlayers();
                                        }
                                        else
                                        {
                                            StartGame((int[])message.ob);
                                        }
                                    }
                                    break;
                            }
                            break;
                        }
                    }
                    break;
                }
                // QUIT/BACK first closes the options screen if open, which restarts auto-ready. It
                // is ignored on the stage screen; otherwise it leaves the lobby.
                if ((bool)screenSettings)
                {
                    CloseOptions();
                    UpdateAllPlayers();
                    AutoReadyReset();
                    break;
                }
                if ((bool)screenStage)
                {
                    break;
                }
                StartCoroutine(CLeaveLobby());
                break;
            }
        }
    }

    /// <summary>
    /// Tells the other peers first and waits 0.2 seconds before sending the same eject message
    /// through GameStates.Send; the PEER_SEL_EJECT handler then performs the removal.
    /// </summary>
    private IEnumerator CEject(int playerNr, DisconnectReason reason)
    {
        P2P.SendOthers(new Message(Msg.PEER_SEL_EJECT, playerNr, (int)reason));
        yield return new WaitForSeconds(0.2f);
        GameStates.Send(Msg.PEER_SEL_EJECT, playerNr, (int)reason);
    }

    /// <summary>
    /// Disables UI input so further selection messages are ignored, tells the others this player is
    /// leaving, then removes itself and returns to the online menu.
    /// </summary>
    private IEnumerator CLeaveLobby()
    {
        UIInput.SetControl(UIControl.NONE);
        P2P.SendOthers(new Message(Msg.PEER_SEL_EJECT, localPlayerNr, 41));
        yield return new WaitForSeconds(0.2f);
        P2P.RemoveSelf(DisconnectReason.PLAYER_LEFT);
        GameStatesMenu.JumpTo(ScreenType.MENU_ONLINE, ScreenTransition.MOVE_RIGHT, false);
    }

    /// <summary>
    /// Out-of-range slots are logged and dropped. On the host, the game starts as soon as every
    /// in-match player has picked.
    /// </summary>
    private void StageSelected(int playerNr, int stageIndex)
    {
        if (playerNr < 0 || playerNr >= stageSelected.Length)
        {
            UnityEngine.Debug.LogWarning("StageSelected: invalid player nr " + playerNr);
            return;
        }
        stageSelected[playerNr] = stageIndex;
        if (P2P.isHost && AllHaveSelectedStage())
        {
            StartGame();
        }
    }

    /// <summary>
    /// True when no in-match player still holds -2, which includes the case of no players in the
    /// match.
    /// </summary>
    private bool AllHaveSelectedStage()
    {
        for (int i = 0; i < 4; i++)
        {
            Player player = Player.Get(i);
            if (player.inMatch && stageSelected[player.nr] == -2)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Handles messages needed both in the lobby and on the results screen; inResults skips every
    /// screen update.
    /// </summary>
    public void ProcessMsgAlsoResults(GameState state, Message message, bool inResults)
    {
        Msg msg = message.msg;
        int playerNr = message.playerNr;
        int index = message.index;
        Player player;
        switch (msg)
        {
            case Msg.MP_PLAYER_CREATED:
                player = Player.Get(playerNr);
                // A newly created player starts on the random character.
                player.characterSelected = Character.RANDOM;
                PlayerJoin(player);
                if (!inResults)
                {
                    if (player.isLocal)
                    {
                        player.UpdateLight();
                        // A player who has just joined locally asks the others for their
                        // countdown, sending no offset.
                        P2P.SendOthers(new Message(Msg.COUNTDOWN_ASK, playerNr));
                    }
                    else
                    {
                        if (P2P.isHost && GameSettings.onlineMode == OnlineMode.HOSTED)
                        {
                            screenPlayers.ShowEjectButton(playerNr, playerNr != 0);
                        }
                        // A remote player joining while a countdown runs restarts it at full
                        // length: 30 seconds in hosted mode and 45 otherwise.
                        if (screenPlayers.GetCurCountDown() > 0)
                        {
                            screenPlayers.StartCountDown((GameSettings.onlineMode != OnlineMode.HOSTED) ? 45 : 30);
                        }
                    }
                    UpdatePlayer(player);
                    AudioHandler.PlaySfx(Sfx.LOBBY_PLAYER_IN);
                }
                RecheckHostStatus();
                break;
            case Msg.MP_PLAYER_CATCH_UP:
            {
                // Catch-up for a newcomer whose number is in index: the host also sends all
                // settings, and every receiver sends its own state.
                int toPlayer = index;
                player = Player.Get(playerNr);
                if (P2P.isHost)
                {
                    int[] settings = GameStatesLobby.curGameSettings.GetSettings();
                    P2P.SendToPlayerNr(toPlayer, new Message(Msg.PEER_SET_SETTINGS, -1, -1, settings));
                }
                SendPlayerStateAsCatchupTo(toPlayer);
                break;
            }
            case Msg.PEER_LOBBY_STATE:
            {
                bool playerJoined = false;
                // A negative playerNr marks a catch-up state and encodes the slot as -n - 1; -3
                // decodes to slot 2. It also allows the sender to be joined if not yet in the
                // match.
                if (playerNr < 0)
                {
                    playerNr = -playerNr - 1;
                    playerJoined = true;
                }
                ReceivedPlayerState(playerNr, index, playerJoined, (PlayerLobbyState)message.ob, inResults);
                break;
            }
            case Msg.PEER_CHANGE_SETTING:
            {
                // The setting id travels in playerNr and its value in index.
                GameSetting gameSetting = (GameSetting)playerNr;
                int value = index;
                curGameSettings.Set(gameSetting, value);
                // A mode change resets the mode-dependent settings and everyone's team.
                if (gameSetting == GameSetting.GAME_MODE)
                {
                    curGameSettings.ResetGameModeSettings();
                    if (!inResults)
                    {
                        screenPlayers.SetGameMode(curGameSettings.gameMode);
                    }
                    ResetTeams(inResults);
                }
                if (!inResults)
                {
                    UpdateSettingTexts();
                }
                break;
            }
            case Msg.PEER_SET_SETTINGS:
            {
                // A full settings array replaces all settings, and teams are reset to fit the
                // mode.
                int[] settings = (int[])message.ob;
                GameStatesLobby.curGameSettings.SetSettings(settings);
                if (!inResults)
                {
                    screenPlayers.SetGameMode(curGameSettings.gameMode);
                    UpdateSettingTexts();
                }
                ResetTeams(inResults);
                break;
            }
            case Msg.PEER_SEL_RESET:
                curGameSettings.ResetGameModeSettings();
                if (!inResults)
                {
                    UpdateSettingTexts();
                }
                break;
        }
    }

    /// <summary>
    /// Defaults to the local player. Without a local peer the lobby cannot sync, so it returns to
    /// the online menu instead of sending.
    /// </summary>
    private void SendPlayerState(Player player = null)
    {
        if (player == null)
        {
            player = Player.Get(localPlayerNr);
        }
        if (P2P.localPeer == null)
        {
            GameStatesMenu.JumpTo(ScreenType.MENU_ONLINE, ScreenTransition.MOVE_RIGHT, false);
            return;
        }
        PlayerLobbyState pls = new PlayerLobbyState(player);
        Message message = new Message(Msg.PEER_LOBBY_STATE, player.nr, ++localOrderNr, pls);
        P2P.SendOthers(message);
    }

    /// <summary>
    /// The sender's slot is sent as -localPlayerNr - 1, so slot 1 goes out as -2, which receivers
    /// decode and may use to join the sender.
    /// </summary>
    private void SendPlayerStateAsCatchupTo(int toPlayer)
    {
        PlayerLobbyState pls = new PlayerLobbyState(Player.Get(localPlayerNr));
        Message message = new Message(Msg.PEER_LOBBY_STATE, -localPlayerNr - 1, ++localOrderNr, pls);
        P2P.SendToPlayerNr(toPlayer, message);
    }

    /// <summary>
    /// Drops bad slots, null states and states whose order number is not newer than the last one
    /// received. A player not yet in the match is joined only for a catch-up state. The host
    /// corrects a variant that differs from GetVariantFixed and resends that player's state.
    /// </summary>
    private void ReceivedPlayerState(int playerNr, int receivedOrderNr, bool playerJoined, PlayerLobbyState playerLobbyState, bool inResults)
    {
        if (playerNr < 0 || playerNr >= orderNr.Length || playerLobbyState == null)
        {
            UnityEngine.Debug.LogWarning("ReceivedPlayerState: invalid player nr " + playerNr);
            return;
        }
        if (receivedOrderNr <= orderNr[playerNr])
        {
            UnityEngine.Debug.Log("Ignoring ordernr " + receivedOrderNr + ", already got " + orderNr[playerNr]);
            return;
        }
        orderNr[playerNr] = receivedOrderNr;
        Player player = Player.Get(playerNr);
        if (!player.inMatch)
        {
            if (!playerJoined)
            {
                UnityEngine.Debug.Log("ReceivedPlayerState from P" + playerNr + ", but is not in lobby");
                return;
            }
            PlayerJoin(player);
        }
        playerLobbyState.CopyTo(player);
        if (P2P.isHost)
        {
            CharacterVariant variantFixed = player.GetVariantFixed();
            if (variantFixed != player.variant)
            {
                UnityEngine.Debug.Log("Host: skin clash for " + player + ", changing to " + variantFixed);
                player.variant = variantFixed;
                SendPlayerState(player);
            }
        }
        bool changed = player.selected != playerLobbyState.selected || player.character != playerLobbyState.character || player.variant != playerLobbyState.variant;
        // Outside the results screen, the slot, its ready mark and its team are redrawn.
        if (!inResults)
        {
            UpdatePlayer(player, changed);
            screenPlayers.SetPlayerReady(playerNr, player.ready);
            screenPlayers.SetTeam(playerNr, player.team);
        }
    }

    /// <summary>
    /// Host side. Decisions layout: stage, input delay, seed, then character selected, character,
    /// variant and team for each of 4 slots, then all settings, then one AI level per slot. That
    /// makes 3 + 16 + N + 4 = 23 + N entries; with N = 10 settings that is 33.
    /// </summary>
    private void StartGame()
    {
        screenPlayers.StopCountDown();
        List<int> possibleStages = new List<int>(4);
        Player.ForAllInMatch(delegate(Player p)
        {
            // Picks above -2, including -1, are candidates. One is chosen at random, and -1 or no
            // candidates yields a random stage; with picks {3, -1}, half the time the stage is
            // random.
            if (stageSelected[p.nr] > -2)
            {
                possibleStages.Add(stageSelected[p.nr]);
            }
        });
        int chosenStage = ((possibleStages.Count != 0) ? possibleStages[UnityEngine.Random.Range(0, possibleStages.Count)] : (-1));
        int stage = chosenStage;
        if (stage == -1)
        {
            stage = (int)StageHandler.GetRandomStage();
        }
        int nDecisions = 23 + curGameSettings.GetNSettings();
        int[] decisions = new int[nDecisions];
        int pos = 0;
        decisions[pos++] = stage;
        decisions[pos++] = Sync.inputDelay;
        // The seed is stored in decisions so every peer seeds ControlledRandom with the same
        // value.
        int seed = UnityEngine.Random.Range(0, int.MaxValue);
        ControlledRandom.SetSeed((uint)seed);
        decisions[pos++] = seed;
        for (int i = 0; i < 4; i++)
        {
            Player player = Player.Get(i);
            // Slots not in the match get Character.NONE, so receivers do not join them to the
            // match.
            if (!player.inMatch)
            {
                player.character = (player.characterSelected = Character.NONE);
            }
            DetermineCharacter(player);
        }
        Player.ForAll(delegate(Player p)
        {
            decisions[pos++] = (int)p.characterSelected;
            decisions[pos++] = (int)p.character;
            // Players who chose random get a random variant; the others get their fixed variant.
            if (p.characterSelectedRandom)
            {
                p.variant = p.GetVariantRandom(any: false);
            }
            else
            {
                p.variant = p.GetVariantFixed();
            }
            decisions[pos++] = (int)p.variant;
            decisions[pos++] = (int)p.team;
        });
        int[] settings = GameStatesLobby.curGameSettings.GetSettings();
        for (int j = 0; j < settings.Length; j++)
        {
            decisions[pos++] = settings[j];
        }
        for (int k = 0; k < 4; k++)
        {
            // -1 in each AI slot marks the player as not AI on receipt.
            decisions[pos++] = -1;
        }
        P2P.localHost.InitGame();
        P2P.SendAll(new Message(Msg.PEER_SEL_STAGE, -1, -1, decisions));
    }

    /// <summary>
    /// Reads decisions in the order StartGame() writes them. It needs at least 19 + N entries, and
    /// the trailing four AI levels are read only if present. HEAD_SIZE is forced to 0 after the
    /// settings are applied, order numbers are reset, and the game intro starts.
    /// </summary>
    private void StartGame(int[] decisions)
    {
        if (decisions == null || decisions.Length < 19 + GameStatesLobby.curGameSettings.GetNSettings())
        {
            UnityEngine.Debug.LogWarning("StartGame: decisions too short");
            return;
        }
        screenPlayers.StopCountDown();
        int pos = 0;
        GameStatesLobby.curGameSettings.stage = (Stage)decisions[pos++];
        UnityEngine.Debug.Log("Decided stage: " + GameStatesLobby.curGameSettings.stage);
        Sync.inputDelay = decisions[pos++];
        int seed = decisions[pos++];
        ControlledRandom.SetSeed((uint)seed);
        Player.ForAll(delegate(Player p)
        {
            p.characterSelected = (Character)decisions[pos++];
            p.character = (Character)decisions[pos++];
            p.variant = (CharacterVariant)decisions[pos++];
            p.ready = false;
            p.selected = true;
            // A slot joins the match only if its character is not NONE.
            p.JoinMatch(p.character != Character.NONE, "decisions");
            p.team = (Team)decisions[pos++];
        });
        int[] settings = new int[GameStatesLobby.curGameSettings.GetNSettings()];
        for (int i = 0; i < settings.Length; i++)
        {
            settings[i] = decisions[pos++];
        }
        GameStatesLobby.curGameSettings.SetSettings(settings);
        GameStatesLobby.curGameSettings.Set(GameSetting.HEAD_SIZE, 0);
        if (decisions.Length - pos >= 4)
        {
            Player.ForAll(delegate(Player p)
            {
                int aiLevel = decisions[pos++];
                if (aiLevel == -1)
                {
                    p.isAI = false;
                }
                else
                {
                    p.isAI = true;
                    p.aiLevel = aiLevel;
                }
            });
        }
        orderNr = new int[4];
        GameStates.Set(GameState.GAME_INTRO, continuous: false);
    }

    /// <summary>
    /// The local player gets every controller and remote players get none. Joining resets the
    /// received order number for the slot and, for the local player, its own send counter.
    /// </summary>
    private void PlayerJoin(Player p)
    {
        p.controller = ((!p.isLocal) ? Controller.none : Controller.all);
        if (p.isLocal)
        {
            localPlayerNr = p.nr;
            localOrderNr = 0;
        }
        orderNr[p.nr] = 0;
        p.JoinMatch(join: true, "playerjoin");
    }

    private void SetReady(int playerNr, bool ready)
    {
        Player.Get(playerNr).ready = ready;
        screenPlayers.SetPlayerReady(playerNr, ready);
    }

    /// <summary>
    /// Always false, so the game starts only through the countdown or the all-ready path.
    /// </summary>
    protected override bool IsStartEnabled()
    {
        return false;
    }

    /// <summary>
    /// On the players screen, works out whether all in-match players are ready and on enough teams,
    /// then starts, pauses, stops or resolves the countdown. On the stage screen, it only starts
    /// the stage countdown.
    /// </summary>
    private void UpdateCountdownOrStart()
    {
        bool started = screenPlayers.GetCurCountDownState() == ActivityState.ACTIVE;
        if (!screenStage)
        {
            bool enough = true;
            int teamMask = 0;
            for (int i = 0; i < 4; i++)
            {
                Player player = Player.Get(i);
                if (!player.inMatch)
                {
                    continue;
                }
                if (!player.ready)
                {
                    enough = false;
                }
                // Each team sets one bit; teams 0 and 2 give mask 0b101 and nTeams 2. Only bits 0
                // to 3 are counted.
                teamMask |= 1 << (int)player.team;
            }
            int nTeams = 0;
            if ((teamMask & 1) > 0)
            {
                nTeams++;
            }
            if ((teamMask & 2) > 0)
            {
                nTeams++;
            }
            if ((teamMask & 4) > 0)
            {
                nTeams++;
            }
            if ((teamMask & 8) > 0)
            {
                nTeams++;
            }
            // At least two teams are needed, and in TEAM mode fewer than four; four players on
            // four teams pass in free-for-all but not in TEAM.
            bool enoughTeams = nTeams > 1 && (curGameSettings.gameMode != GameMode.TEAM || nTeams < 4);
            enough = enough && enoughTeams;
            if (enough)
            {
                // 0 means the host has already sent SEL_STAGES, so nothing is repeated.
                if (timeAllReady <= 0f)
                {
                    return;
                }
                if (timeAllReady == float.MaxValue)
                {
                    timeAllReady = Time.realtimeSinceStartup;
                }
                // Everyone must stay ready for two seconds of real time; only the host then sends
                // SEL_STAGES, and clients wait for it.
                if (!(Time.realtimeSinceStartup > timeAllReady + 2f))
                {
                    return;
                }
                if (started)
                {
                    screenPlayers.StopCountDown();
                }
                if (P2P.isHost)
                {
                    P2P.SendAll(new Message(Msg.SEL_STAGES));
                    timeAllReady = 0f;
                }
            }
            else
            {
                // Not all ready: the all-ready timer is reset.
                timeAllReady = float.MaxValue;
                // In hosted mode, slot 0 not ready stops the countdown; enough readiness but too
                // few teams pauses it; otherwise it starts at 30 or resumes a paused one with 5
                // seconds.
                if (GameSettings.onlineMode == OnlineMode.HOSTED)
                {
                    if (!Player.Get(0).ready)
                    {
                        if (started)
                        {
                            screenPlayers.StopCountDown();
                        }
                    }
                    else if (!enoughTeams)
                    {
                        if (started)
                        {
                            screenPlayers.PauseCountDown();
                        }
                    }
                    else if (!started)
                    {
                        if (screenPlayers.GetCurCountDownState() == ActivityState.PAUSED)
                        {
                            screenPlayers.UnpauseCountDown(5);
                        }
                        else
                        {
                            screenPlayers.StartCountDown(30);
                        }
                    }
                }
                else if (enoughTeams)
                {
                    if (!started)
                    {
                        screenPlayers.StartCountDown(45);
                    }
                }
                else if (started)
                {
                    screenPlayers.StopCountDown();
                }
            }
        }
        else if (!started && (GameSettings.onlineMode != OnlineMode.HOSTED || stageSelected[0] > -2) && !AllHaveSelectedStage())
        {
            screenPlayers.StartCountDown((GameSettings.onlineMode != OnlineMode.HOSTED) ? 10 : 10);
        }
    }

    /// <summary>
    /// Enters the lobby as a non-host in hosted mode, so KAfterOpen joins the invited session.
    /// </summary>
    public void JoinInvite()
    {
        toStartReason = StartReason.JOIN_INVITE;
        P2P.isHost = false;
        GameSettings.onlineMode = OnlineMode.HOSTED;
        GameStates.Set(GameState.LOBBY_ONLINE, continuous: false);
    }

    /// <summary>
    /// Enters the lobby as host in hosted mode; KAfterOpen creates the session and then sends
    /// play-together invites.
    /// </summary>
    public void HostPlayTogether()
    {
        toStartReason = StartReason.PLAY_TOGETHER;
        P2P.isHost = true;
        GameSettings.onlineMode = OnlineMode.HOSTED;
        GameStates.Set(GameState.LOBBY_ONLINE, continuous: false);
    }

    /// <summary>
    /// Called when a player joins or leaves; only the host reopens its session to joiners.
    /// </summary>
    private void RecheckHostStatus()
    {
        if (P2P.isHost)
        {
            P2P.SetHostOpen(open: true);
        }
    }

    /// <summary>
    /// If the stage screen is open, a BACK message is sent with player -1. The leave sound plays
    /// only if the player had joined the match and the players screen is active. The slot is then
    /// reset and redrawn if visible.
    /// </summary>
    private void PlayerLeft(int playerNr)
    {
        RecheckHostStatus();
        if ((bool)screenStage)
        {
            GameStates.Send(Msg.BACK, -1, -1);
        }
        Player player = Player.Get(playerNr);
        if (screenPlayers.isActive && player.joinedMatch)
        {
            AudioHandler.PlaySfx(Sfx.LOBBY_PLAYER_OUT);
        }
        player.Reset();
        if (screenPlayers.isActive)
        {
            UpdatePlayer(player);
        }
    }

    /// <summary>
    /// Only logs a warning when a slot other than 0 takes a host-only action; the action still goes
    /// ahead.
    /// </summary>
    private void ShouldBeHost(int playerNr)
    {
        if (playerNr != 0)
        {
            UnityEngine.Debug.LogWarning("Non-host player " + playerNr + " taking a host-only action");
        }
    }

    /// <summary>
    /// Resets every player's team for the current mode, redraws teams outside the results screen,
    /// then refreshes all players.
    /// </summary>
    private void ResetTeams(bool inResults)
    {
        Player.ForAll(delegate(Player p)
        {
            p.ResetTeam(curGameSettings.gameMode, false);
            if (!inResults)
            {
                screenPlayers.SetTeam(p.nr, p.team);
            }
        });
        UpdateAllPlayers();
    }
}
