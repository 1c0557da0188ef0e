/*
 * Holds the rules for one match in an instance, with GameSettings.current as the shared one, plus
 * static flags for online mode, story, challenge and the player's effect options. usePoints and
 * ballTagging always read true in STRIKERS and VOLLEYBALL, and minSpeed reads 35 for a BEACH ball.
 * Their setters ignore writes in those cases, so the stored value returns once the mode or ball
 * changes. Get and Set map each GameSetting to an int, and GetSettings and SetSettings turn them
 * all into an array indexed by the enum's numeric value.
 */
using UnityEngine;

public class GameSettings {
	
	public static GameSettings current = new GameSettings();


    /* INSTANCE */
    public Stage stage;
	public bool stageRandom;
	public bool useStageBlocks = false;
    public GameMode gameMode;
    
    public int stocks;
    
	public int points;
	public bool pointsInfinite;
    bool mUsePoints;

    public int time;
    public bool timeInfinite;

    bool mBallTagging;

    int mMinSpeed;

    public int energy;

    public bool useHP;
    
    public bool havePowerups;
    
    public BallType ballType;

    public int headSize;

	public static bool isChallenge;
	public static bool isStory;
    
    // Static
    static OnlineMode mOnlineMode;
    public static bool isOnline
    {
        get { return GameSettings.mOnlineMode != OnlineMode.NONE; }
    }
    public static OnlineMode onlineMode
    {
        get { return GameSettings.mOnlineMode; }
        // Every assignment refreshes the player lights, even when the value is unchanged.
        set {
            GameSettings.mOnlineMode = value;
            Player.UpdateLights();
        }
    }

    public bool usePoints
    {
        get {
            if (gameMode == GameMode.STRIKERS || gameMode == GameMode.VOLLEYBALL)
                return true;
            return mUsePoints;
        }
        set {
            if (gameMode != GameMode.STRIKERS && gameMode != GameMode.VOLLEYBALL)
                mUsePoints = value;
        }
    }
	
    public bool ballTagging
    {
        get {
            if (gameMode == GameMode.STRIKERS || gameMode == GameMode.VOLLEYBALL)
                return true;
            return mBallTagging;
        }
        set {
            if (gameMode != GameMode.STRIKERS && gameMode != GameMode.VOLLEYBALL)
                mBallTagging = value;
        }
    }

    public int minSpeed
    {
        get
        {
            if (ballType == BallType.BEACH) {
                return 35;
            }
            return mMinSpeed;
        }
        set {
            if (ballType != BallType.BEACH)
                mMinSpeed = value;
        }
    }

	/// <summary>
	/// Player options refreshed from saved config by UpdateToConfig; StartShake and StartWave check
	/// the first two.
	/// </summary>
	public static bool mayScreenShake = true;
	public static bool mayFlicker = true;
	public static bool mayRumble = true;

    public GameSettings()
    {
        FillDefault();
    }

    /// <summary>
    /// Sets onlineMode through its property so the lights refresh, then restores the current
    /// settings to free-for-all defaults.
    /// </summary>
    public static void Reset()
    {
        GameSettings.onlineMode = OnlineMode.NONE;

        GameSettings.isChallenge = false;
        GameSettings.isStory = false;

        GameSettings.current.FillDefault();
    }

    public void FillDefault()
    {
        stage = Stage.OUTSKIRTS;
        stageRandom = false;

        gameMode = GameMode.FREE_FOR_ALL;

        ResetGameModeSettings();
    }

    /// <summary>
    /// Rebuilds the rules for gameMode. usePoints is cleared first, but STRIKERS and VOLLEYBALL
    /// ignore that write. Training and tutorial keep the earlier stocks and points, _1v1 keeps
    /// points, and headSize is never touched here.
    /// </summary>
    public void ResetGameModeSettings()
    {
        usePoints = false;
        timeInfinite = false;
        ballTagging = true;
        useHP = true;
        havePowerups = true;
		pointsInfinite = false;

        ballType = BallType.REGULAR;

        switch (gameMode)
        {
        case GameMode._1v1:
            stocks = 5;
            havePowerups = false;
            break;

        case GameMode.STRIKERS:
            ballType = BallType.BEACH;
            useHP = false;
            usePoints = true;
            points = 10;
            break;

        case GameMode.VOLLEYBALL:
            ballType = BallType.BEACH;
            useHP = false;
            usePoints = true;
            points = 10;
            break;

        case GameMode.TRAINING:
            timeInfinite = true;
            break;

        case GameMode.TUTORIAL:
            timeInfinite = true;
            break;

        default:
            stocks = 4;
            points = 8;
            break;
        }

        time = 600;

        // With the BEACH ball set above, this write is ignored and minSpeed reads 35.
        minSpeed = 8;

        energy = 4;
    }
	
	/// <summary>
	/// Flags treat any nonzero value as true; an unknown setting is logged and nothing changes.
	/// </summary>
	public void Set(GameSetting setting, int val) {
		switch (setting) {
		case GameSetting.GAME_MODE:
			gameMode = (GameMode)val;
			break;
		case GameSetting.STOCKS:
			stocks = val;
			break;
		case GameSetting.POINTS:
			points = val;
			break;
		case GameSetting.POINTS_INFINITE:
			pointsInfinite = val == 0 ? false : true;
            break;

        case GameSetting.USE_POINTS:
            usePoints = val == 0 ? false : true;
            break;

        case GameSetting.TIME:
            time = val;
            break;

        case GameSetting.TIME_INFINITE:
            timeInfinite = val == 0 ? false : true;
            break;

        case GameSetting.BALL_TAGGING:
            ballTagging = val == 0 ? false : true;
            break;

        case GameSetting.MIN_SPEED:
            minSpeed = val;
            break;

        case GameSetting.ENERGY:
            energy = val;
            break;

        case GameSetting.USE_HP:
            useHP = val == 0 ? false : true;
            break;

        case GameSetting.HAVE_POWERUPS:
            havePowerups = val == 0 ? false : true;
            break;

        case GameSetting.BALL_TYPE:
            ballType = (BallType)val;
            break;

        case GameSetting.HEAD_SIZE:
            headSize = val;
            break;

        default:
            Debug.LogError("Unknown setting " + setting);
            break;
        }
    }

    /// <summary>
    /// Flags come back as 1 or 0; an unknown setting logs an error and returns -1.
    /// </summary>
    public int Get(GameSetting setting)
    {
        switch (setting)
        {
        case GameSetting.GAME_MODE:
            return (int)gameMode;
        case GameSetting.STOCKS:
            return stocks;
        case GameSetting.POINTS:
            return points;
		case GameSetting.POINTS_INFINITE:
			return pointsInfinite ? 1 : 0 ;
		case GameSetting.USE_POINTS:
            return usePoints ? 1 : 0;
        case GameSetting.TIME:
            return time;
        case GameSetting.TIME_INFINITE:
            return timeInfinite ? 1 : 0;
        case GameSetting.BALL_TAGGING:
            return ballTagging ? 1 : 0;
        case GameSetting.MIN_SPEED:
            return minSpeed;
        case GameSetting.ENERGY:
            return energy;
        case GameSetting.USE_HP:
            return useHP ? 1 : 0;
        case GameSetting.HAVE_POWERUPS:
            return havePowerups ? 1 : 0;
        case GameSetting.BALL_TYPE:
            return (int)ballType;
        case GameSetting.HEAD_SIZE:
            return headSize;
        default:
            Debug.LogError("Unknown setting " + setting);
            return -1;
        }
    }

    public int[] GetSettings()
    {
        int nSettings = GetNSettings();
        int[] settings = new int[nSettings];

        for (int i = 0; i < nSettings; i++)
        {
            settings[i] = Get((GameSetting)i);
        }

        return settings;
    }
    
    /// <summary>
    /// Matches the 14 cases that Get and Set handle.
    /// </summary>
    public int GetNSettings()
    {
        return 14;
    }

    /// <summary>
    /// Entries are applied in index order, and the usePoints, ballTagging and minSpeed setters read
    /// gameMode and ballType as they stand at that moment. Which writes are kept therefore depends
    /// on where GAME_MODE and BALL_TYPE fall in the enum. A wrong array length is logged and
    /// changes nothing.
    /// </summary>
    public void SetSettings(int[] settings)
    {
        int nSettings = GetNSettings();

        if (settings.Length != nSettings)
        {
            Debug.LogError("SetSettings: Settings length doesn't match (expect " + nSettings + ", got " + settings.Length);
            return;
        }

        for (int i = 0; i < nSettings; i++)
        {
            Set((GameSetting)i, settings[i]);
        }
    }

    /// <summary>
    /// Any nonzero config value enables an option; text codes refresh only when SelectLanguage
    /// reports a change.
    /// </summary>
    public static void UpdateToConfig()
    {
        mayScreenShake = SaveData.GetConfig(ConfigVar.SCREEN_SHAKE) == 0 ? false : true;
        mayFlicker = SaveData.GetConfig(ConfigVar.SCREEN_FLICKER) == 0 ? false : true;
		mayRumble = SaveData.GetConfig(ConfigVar.RUMBLE) == 0 ? false : true;

		Language lang = (Language) SaveData.GetConfig(ConfigVar.LANGUAGE);
		bool changed = TextHandler.SelectLanguage(lang, false);
		if (changed) {
			UIScreen.RefreshTextCodes();
		}
	}


	/// <summary>
	/// Copies backing fields directly, so stored values come across even where the mode or ball
	/// type would mask or refuse them through the properties.
	/// </summary>
	public void CopyFrom(GameSettings other) {
		stage = other.stage;
		stageRandom = other.stageRandom;
		gameMode = other.gameMode;
		stocks = other.stocks;
		points = other.points;
		pointsInfinite = other.pointsInfinite;
		mUsePoints = other.mUsePoints;
		time = other.time;
		timeInfinite = other.timeInfinite;
		mBallTagging = other.mBallTagging;
		mMinSpeed = other.mMinSpeed;
		energy = other.energy;
		useHP = other.useHP;
		havePowerups = other.havePowerups;
		ballType = other.ballType;
	}

}
