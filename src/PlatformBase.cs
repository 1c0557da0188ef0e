/*
 * Default platform layer: capability flags and settings, virtual hooks for sessions, users, saves,
 * input and rumble that return fixed defaults, and a per-achievement cache in front of
 * platform-specific achievement queries. Subclasses override the hooks, and the base answers so
 * the game can run with no platform services. Coroutine hooks call their result callback when
 * first stepped, before they yield. Platform.Init adds the concrete component, calls
 * CreateAchievementCache and then Init; that order matters because every achievement method
 * indexes the cache. DisableOnlineServices and ReinitializeOnlineServices switch the shared
 * GameStates online services off and on.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PlatformBase : KoroutineBehaviour {
    public string platformCode = string.Empty;
    public bool canQuit = true;
    public bool canInvite = false;
    public bool canQuickMatch = false;
    public bool canOpenUserInfo = false;
    public bool canSwitchUser = false;
    public bool hasMouseKeyboard = true;
    public bool hasOnline = false;
    public bool usePlayerPrefs = true;
    public bool usePlayerPrefsForProgress = true;
    public bool enforceVsync = false;
    public bool showUnityLogo = false;
    public bool delayMusicUntilLoaded = false;

    public RumbleCapabilities settingRumbleCapabilities = RumbleCapabilities.MAY_RUMBLE;

    public float settingCursorSpeed = 800f;
    public float volumeFactor = 0.3f;
    public float retryConnectEach = float.MaxValue;

    // No user is signed in until the platform says so; the first sign-in starts the online services.
    protected OnlineAvailability onlineAvailable = OnlineAvailability.NO_USER;
    /// <summary>
    /// Starts at a different value from onlineAvailable: NO_CONNECTION here, NO_USER there.
    /// </summary>
    protected OnlineAvailability prevOnlineAvailable = OnlineAvailability.NO_CONNECTION;
    /// <summary>
    /// The base Init moves this from NONE to DONE and leaves platformInitError empty.
    /// </summary>
    public BusyState platformInited = BusyState.NONE;
    public string platformInitError = string.Empty;

    /// <summary>
    /// One slot per achievement index: -1 means not yet queried, 0 not earned, 1 earned. It stays
    /// null until CreateAchievementCache runs.
    /// </summary>
    private int[] achievementCache;

    public OnlineAvailability OnlineAvailable()
    {
        return onlineAvailable;
    }

    /// <summary>
    /// The base always succeeds: it clears error, marks platformInited DONE and returns true.
    /// Platform.Init passes this result and error straight back to its own caller.
    /// </summary>
    public virtual bool Init(out string error)
    {
        error = string.Empty;
        platformInited = BusyState.DONE;
        return true;
    }

    public virtual string GetPlatformName()
    {
        return "Base";
    }

    public virtual void TryReconnect()
    {
    }

    public virtual bool Invite()
    {
        return false;
    }

    public virtual bool PlayTogetherInvites()
    {
        return false;
    }

    /// <summary>
    /// Iterator bodies run lazily, so the false result reaches the caller when the coroutine is
    /// first stepped, not when the method is called.
    /// </summary>
    public virtual IEnumerator KNewHostedSession(OnlineMode onlineMode, System.Action<bool> funcResultSuccess)
    {
        funcResultSuccess(false);
        StopKoroutine(SetFinalizer());
        yield break;
    }

    /// <summary>
    /// By default the join is reported as JoinResult.FAILED on the first step.
    /// </summary>
    public virtual IEnumerator KJoinInvitedSession(OnlineMode onlineMode, System.Action<JoinResult> funcResultSuccess)
    {
        funcResultSuccess(JoinResult.FAILED);
        StopKoroutine(SetFinalizer());
        yield break;
    }

    /// <summary>
    /// The default never calls onStatusChange; it only reports a false result.
    /// </summary>
    public virtual IEnumerator KFindOrCreateSession(OnlineMode onlineMode, System.Action<bool> funcResultSuccess, System.Action<string> onStatusChange)
    {
        funcResultSuccess(false);
        StopKoroutine(SetFinalizer());
        yield break;
    }

    /// <summary>
    /// The default allows auto-connect and leaves all the error refs untouched.
    /// </summary>
    public virtual bool MayAutoConnect(bool host, ref string errTitle, ref string errMessage, ref int errTitleSize)
    {
        return true;
    }

    /// <summary>
    /// Unlike the session hooks, the default reports success, so callers carry on as if the
    /// connection were set up.
    /// </summary>
    public virtual IEnumerator KInitConnection(string otherPeerId, System.Action<bool> funcResultSuccess)
    {
        funcResultSuccess(true);
        StopKoroutine(SetFinalizer());
        yield break;
    }

    public virtual void LeaveSession(string log)
    {
    }

    /// <summary>
    /// This fixed id is used when there is no platform account. GetUserName and
    /// ReinitializeOnlineServices read it through the virtual call, so an override changes both.
    /// </summary>
    public virtual string GetUserId()
    {
        return "PLAYER0";
    }

    public virtual string GetUserName()
    {
        return GetUserId();
    }

    /// <summary>
    /// With no platform user known, it outputs empty strings and joystick 0.
    /// </summary>
    public virtual void GetPlatformUser(out string userId, out string userName, out ulong joystickId)
    {
        userId = userName = string.Empty;
        joystickId = 0;
    }

    public virtual IEnumerator CSetPlatformUserId(int id)
    {
        yield break;
    }

    public virtual void OpenUserInfo(Player player)
    {
    }

    public virtual void OnlineUpdate()
    {
    }

    /// <summary>
    /// By default the extra online check passes.
    /// </summary>
    public virtual IEnumerator KExtraOnlineCheck(System.Action<bool> funcResultSuccess)
    {
        funcResultSuccess(true);
        StopKoroutine(SetFinalizer());
        yield break;
    }

    public virtual void ShowPossibleError(bool atStart, bool joinInvite, bool autostartHost, ref string errTitle, ref string errMessage, ref int errTitleSize)
    {
    }

    /// <summary>
    /// Here StopKoroutine(SetFinalizer()) runs before the callback, the reverse of the other K
    /// hooks. The result is always true, meaning go to the menu.
    /// </summary>
    public virtual IEnumerator KAfterPressKey(int joystickReId, System.Action<bool> funcGoToMenu)
    {
        StopKoroutine(SetFinalizer());
        funcGoToMenu(true);
        yield break;
    }

    public virtual IEnumerator CSwitchUser()
    {
        yield break;
    }

    /// <summary>
    /// The base only logs a warning and never calls funcResultBytes, so a caller waiting on that
    /// callback receives no bytes.
    /// </summary>
    public virtual IEnumerator CLoadData(int maxSize, SaveDataPart part, bool machineStorage, System.Action<byte[]> funcResultBytes)
    {
        Debug.LogWarning("CLoadData - not implemented for this platform");
        yield break;
    }

    public virtual IEnumerator CSaveData(byte[] data, SaveDataPart part, bool machineStorage)
    {
        Debug.LogWarning("CSaveData - not implemented for this platform");
        yield break;
    }

    /// <summary>
    /// By default the caller is told not to resume.
    /// </summary>
    public virtual IEnumerator CLoadResumeState(System.Action<ResumeResult> funcResultResume)
    {
        funcResultResume(ResumeResult.DONT_RESUME);
        yield break;
    }

    /// <summary>
    /// PlayerPrefs are written to disk only when usePlayerPrefs is set; otherwise the coroutine
    /// finishes without saving.
    /// </summary>
    public virtual IEnumerator CSavePlayerPrefs()
    {
        if (usePlayerPrefs)
            PlayerPrefs.Save();
        yield break;
    }

    public virtual void PlayerPrefsFlush()
    {
    }

    public virtual void Notify(PlatformNotification notification, float value = -1)
    {
    }

    /// <summary>
    /// Only local human players count; AI players and remote players are not important.
    /// </summary>
    public virtual bool IsImportant(Player p)
    {
        return (!p.isAI && p.isLocal);
    }

    public virtual bool GetLobbyActive()
    {
        return true;
    }

    public virtual string GetPlatformPeerInfo(Peer peer)
    {
        return string.Empty;
    }

    public virtual void HandlePlatformPeerInfo(string peerInfo)
    {
    }

    public virtual Controller GetPrimaryController()
    {
        return Controller.none;
    }

    public virtual void AvoidCurrentLobby()
    {
    }

    public virtual string PeerToUserID(Peer peer)
    {
        return string.Empty;
    }

    /// <summary>
    /// Maps Unity's system language to a game language. Portuguese becomes BRAZ_PORT, and any
    /// language not listed falls back to ENGLISH.
    /// </summary>
    public virtual Language GetDefaultLanguage()
    {
        switch (Application.systemLanguage)
        {
            case SystemLanguage.French:
                return Language.FRENCH;
            case SystemLanguage.German:
                return Language.GERMAN;
            case SystemLanguage.Italian:
                return Language.ITALIAN;
            case SystemLanguage.Japanese:
                return Language.JAPANESE;
            case SystemLanguage.Portuguese:
                return Language.BRAZ_PORT;
            case SystemLanguage.Russian:
                return Language.RUSSIAN;
            case SystemLanguage.Spanish:
                return Language.SPANISH;
            default:
                return Language.ENGLISH;
        }
    }

    /// <summary>
    /// The base passes both strengths to the controller unchanged.
    /// </summary>
    public virtual void Rumble(Controller controller, float fCoarse, float fFine)
    {
        controller.Rumble(fCoarse, fFine);
    }

    public virtual void SetLight(Controller controller, ControllerLight light)
    {
    }

    public virtual bool CheatButton1Down()
    {
        return Input.GetKeyDown(KeyCode.E);
    }

    public virtual bool CheatButton1Held()
    {
        return Input.GetKey(KeyCode.E);
    }

    public virtual bool CheatButton1Up()
    {
        return Input.GetKeyUp(KeyCode.E);
    }

    /// <summary>
    /// Down accepts R or LeftShift, but CheatButton2Held checks only R, so a LeftShift press gives
    /// a down with no held state.
    /// </summary>
    public virtual bool CheatButton2Down()
    {
        return Input.GetKeyDown(KeyCode.R) || Input.GetKeyDown(KeyCode.LeftShift);
    }

    public virtual bool CheatButton2Held()
    {
        return Input.GetKey(KeyCode.R);
    }

    /// <summary>
    /// Platform query hooks behind the cache: the base reports nothing earned, accepts every set,
    /// and resets nothing.
    /// </summary>
    protected virtual bool MGetAchievement(Achievement achievement)
    {
        return false; 
    }

    protected virtual bool MSetAchievement(Achievement achievement)
    {
        return true; 
    }

    protected virtual void MResetAchievements() { }
    
    /// <summary>
    /// Lazy read: a -1 slot is filled once from MGetAchievement, and later reads use the cached 0
    /// or 1. For example, the first call on a fresh cache asks the platform, gets false and stores
    /// 0; no later call asks again until the cache is recreated. The achievement value must be
    /// below the cache length of 16, or indexing throws.
    /// </summary>
    public bool GetAchievement(Achievement achievement)
    {
        int a = achievementCache[(int)achievement];
        if (a == -1)
            a = achievementCache[(int)achievement] = MGetAchievement(achievement) ? 1 : 0;
        return (a > 0);
    }

    /// <summary>
    /// The slot is marked earned only after the platform accepts the set. A failed set leaves the
    /// slot as it was, including -1, so the next GetAchievement still queries the platform.
    /// </summary>
    public bool SetAchievement(Achievement achievement)
    {
        bool setOk = MSetAchievement(achievement);
        if (setOk)
            achievementCache[(int)achievement] = 1;
        return setOk;
    }

    /// <summary>
    /// Slots become 0, not -1, so after a reset GetAchievement answers not earned from the cache
    /// without asking the platform, whatever MResetAchievements does.
    /// </summary>
    public void ResetAchievements()
    {
        for (int i = 0; i < achievementCache.Length; ++i)
            achievementCache[i] = 0;
        MResetAchievements();
    }

    /// <summary>
    /// This must run before any achievement call, and Platform.Init calls it right after adding the
    /// component. Calling it again discards every cached answer.
    /// </summary>
    public void CreateAchievementCache()
    {
        int n = 16;
        achievementCache = new int[n];
        for (int i = 0; i < n; ++i)
            achievementCache[i] = -1;
    }

    /// <summary>
    /// Returns early and disables nothing when either Leaderboards or Stats is null.
    /// </summary>
    protected void DisableOnlineServices()
    {
        if (GameStates.instance.Leaderboards == null || GameStates.instance.Stats == null) {
            return;
        }

        GameStates.instance.Leaderboards.Disable();
        GameStates.instance.Ranking.Disable();
        GameStates.instance.Stats.Disable();
    }

    /// <summary>
    /// Ranking starts only after the leaderboards report a successful init, using the user id read
    /// when the callback runs. Stats starts at once without waiting for the leaderboards. With the
    /// base Leaderboards, whose init reports false, Ranking is never initialized here.
    /// </summary>
    protected void ReinitializeOnlineServices()
    {
        if (GameStates.instance.Leaderboards == null || GameStates.instance.Stats == null) {
            return;
        }

        GameStates.instance.Leaderboards.InitLeaderboards((bool success) => {
            if (success) {
                GameStates.instance.Ranking.Init(GetUserId());
            }
        });

        GameStates.instance.Stats.Init(GetUserId());
    }

    /// <summary>
    /// Builds a Rumble from fixed curves scaled by str, and Mathf.Lerp clamps str to 0..1. For
    /// example, HIT with str 0.5 gives (0.425, 0.125, 0.315). DIE passes str through unclamped,
    /// PITCH and BUNT use mostly fixed values, and any effect not listed gets a default Rumble.
    /// </summary>
    public virtual Rumble GetRumble(Controller controller, RumbleEffect rumbleEffect, float str)
    {
        switch(rumbleEffect)
        {
            case RumbleEffect.HIT:
                return new Rumble(Mathf.Lerp(0.35f, 0.5f, str), Mathf.Lerp(0.0f, 0.25f, str), Mathf.Lerp(0.18f, 0.45f, str));

            case RumbleEffect.SMASH:
                return new Rumble(Mathf.Lerp(0.4f, 0.6f, str), Mathf.Lerp(0.1f, 0.45f, str), Mathf.Lerp(0.1f, 1f, str));

            case RumbleEffect.DAMAGED:
                return new Rumble(Mathf.Lerp(0.45f, 0.8f, str), 0.2f, Mathf.Lerp(0.2f, 0.8f, str));

            case RumbleEffect.DIE:
                return new Rumble(0.0f, 1.0f, str);

            case RumbleEffect.PITCH:
                return new Rumble(0.4f, Mathf.Lerp(0f, 0.5f, str), 0.15f);

            case RumbleEffect.BUNT:
                return new Rumble(0.35f, 0f, 0.1f);
        }

        return new Rumble();
    }
}
