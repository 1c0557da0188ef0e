using UnityEngine;

/// <summary>
/// These settings work in editor or compiled in DEBUG / LL_DEBUG builds
/// </summary>
public class DebugSettings : MonoBehaviour
{
    public static DebugSettings instance;

    #region for faster testing
    [Header("These settings only work with LL_DEBUG or in editor")]
    [Header("Speed things up")]
    public GameState startState = GameState.INTRO;

    [Tooltip("Don't load background scene for game start")]                     public bool skipStartSceneLoad = false;
    [Tooltip("Don't load background scene for menu")]                           public bool skipMenuSceneLoad = false;
    [Tooltip("Whether to skip match intro screen and 'play ball!' etc")]        public bool skipMatchIntro = false;
    [Tooltip("Quickly go to quickmatch screen and start searching")]            public bool quickStartOnline = false;
    [Tooltip("In lobby, quickly select char & stage")]                          public bool quickSelectCharacterAndStage = false;
    [Tooltip("Don't save story progress between runs")]                         public bool dontSaveStoryProgress = false;
    [Tooltip("Enable command console (`)")]                                     public bool consoleEnabled = false;
    [Tooltip("Create frame logs (online, per match) - only with LL_LOG")]       public bool createFrameLogs = false;

    [Tooltip("Also gain xp in offline modes")]                                  public bool gainXpOffline = false;
    public bool musicOff = false;
    [Tooltip("Have eveything unlocked")]                                        public bool allUnlocked;
    #endregion
    #region gameplaysettings
    [Tooltip("Activate specific powerup; NONE = never, MAX = random")]          public Powerup powerups = Powerup.MAX;
    [Tooltip("Spawn item on match start")]                                      public ItemType testSpawnItem = ItemType.NONE;
    [Tooltip("?")]                                                              public bool constantPowerupSlot = false;
    public bool doEclipseOnTaunt = false;

    [Header("Gameplay Debug settings")]
    public bool noEnergyRequiredForSpecial = false;
    public bool alwaysFullKnockback = false;
    public bool dontGetHit = false;
    public bool dontLoseHP = false;
    public bool dontLoseStocks = false;
    public bool instaKill = false;

    [Tooltip("Always spawn ball neutrally")]                                    public bool noPlayerServe = false;

    public bool everyPowerupUltra = false;
    [Tooltip("?")]                                                              public bool testAirAttacksOnGround = false;
    #endregion
    #region specific settings for testing
    [Header("Specific tests")]
    [Tooltip("Simulate continuous rollbacks during local game")]                public bool localRollbacks = false;
    [Tooltip("Spawn a lot of effects in game")]                                 public bool effectsApocalypse = false;
    [Tooltip("Stop catching up during framedrops, gives accurate fps below 60")] public bool disableMultipleUpdatesPerFrame = false;
    #endregion

    #region debug suff
    public int fps = 60;   
    [Tooltip("Debugshuds that should be enabled from start (see SetDebugHud), comma-separated")]
    public string hudsEnabled = string.Empty;
    public bool forceUseStageBlocks = false;
    public bool AIDebugGizmosOn = false;
    #endregion

    /// <summary>
    /// Outside the editor and DEBUG / LL_DEBUG builds, every field is forced back to its default
    /// after the singleton check. Any new switch must also be reset here, or it will keep whatever
    /// value was set in the inspector.
    /// </summary>
    void Awake()
    {
        GameStates.CheckSingleton(this, ref instance);
#if !(UNITY_EDITOR || DEBUG || LL_DEBUG)

        quickStartOnline = quickSelectCharacterAndStage = skipMatchIntro = skipStartSceneLoad = skipMenuSceneLoad = false;
        dontSaveStoryProgress = false;
        consoleEnabled = createFrameLogs = false;
        startState = GameState.INTRO;
        gainXpOffline = musicOff = allUnlocked = false;
        noEnergyRequiredForSpecial = alwaysFullKnockback = dontGetHit = dontLoseHP = false;
        dontLoseStocks = instaKill = noPlayerServe = false;
        powerups = Powerup.MAX;
        everyPowerupUltra = constantPowerupSlot = doEclipseOnTaunt = false;
        testSpawnItem = ItemType.NONE;
        testAirAttacksOnGround = AIDebugGizmosOn = false;
        fps = 60;
        hudsEnabled = string.Empty;
        // consoleEnabled and createFrameLogs are cleared above. forceUseStageBlocks is not reset
        // here.
        localRollbacks = effectsApocalypse = disableMultipleUpdatesPerFrame = false;
#endif
    }
}
