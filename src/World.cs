/*
 * Runs the match simulation as a singleton Unity component. Awake disables it; Init1 then sizes
 * the stage and creates the world data, the game camera and the KO camera rig, plus the state
 * history and input timelines when local rollbacks are on; Init2 adds the gameplay handlers, goal
 * boxes, spawn points and AI. When the debug flag allows, each FixedUpdate reads input and
 * advances one fixed-length frame through FrameUpdate, which updates entities, AI, items,
 * powerups, the match clock and the camera before it increments the shared frame counter in
 * GameStatesGame. Simulation state lives in worldData, which the handlers are given slices of and
 * which can be copied out and restored, both by the simulated rollbacks and by the KO camera,
 * which rewinds to a snapshot and then plays a paused, multi-shot cinematic until it hands back to
 * the game camera. The remaining methods answer stage-geometry queries (bounds, blocks, goals,
 * edge positions) and map entity IDs to list slots.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Events;

using Random = UnityEngine.Random;
using Mathf = UnityEngine.Mathf;
using UnityEngine.UI;

public class World : MonoBehaviour {
    // Shared constants
    //currently just simply 60hz, later also 30hz game speed will be a thing
    public static float PIXEL_SIZE = 1*0.01f;
    /// <summary>
    /// Scale from stage pixels to world units: 100 pixels make one unit, so a 1600 pixel wide stage
    /// is 16 units. This copy is built from decimal literals, and it is the one the stage, spawn
    /// and block math below multiplies by.
    /// </summary>
    public static floatf FPIXEL_SIZE = floatf.one / (floatf)100.0m;
    /// <summary>
    /// World units covered in one second by something that moves one pixel per frame at 60 frames
    /// per second; it is fixed at 60 and SetFps does not change it.
    /// </summary>
    public static float PIXEL60_SIZE = 60*PIXEL_SIZE;
    public static floatf FPIXEL60_SIZE = (floatf)60.0m * FPIXEL_SIZE;
    public static int NO_PLAYER_INDEX = 99;
    /// <summary>
    /// 0 can never be a real entity ID, because AddEntity hands out IDs equal to the list count
    /// after adding, which starts at 1.
    /// </summary>
    public static int NO_ENTITY_ID = 0;
    public static int NO_PALETTE = -1;
    /// <summary>
    /// Init1 sizes playerSpawnPoints to this many slots.
    /// </summary>
    public static int MAX_PLAYERS = 4;
    public static int MAX_BALLS = 2;
    public static int MAX_VISUALS_PER_ENTITY = 11;
    /// <summary>
    /// Parking spot at (-100, -100), far outside the stage; DeactivateKOCamMode moves the KO camera
    /// here when the cinematic ends.
    /// </summary>
    public static Vector2f OFF_SCREEN_POSITION = -new Vector2f((floatf)100.0m, (floatf)100.0m);
    /// <summary>
    /// Simulation rate. DELTA_TIME and FDELTA_TIME are derived from it, so change it through SetFps
    /// and not by assigning FPS alone.
    /// </summary>
    public static int FPS = 60;
    public static float DELTA_TIME = 1f / FPS;
    /// <summary>
    /// Length of one frame in seconds, e.g. 1/60; the KO camera timer advances by this on each
    /// paused update.
    /// </summary>
    public static floatf FDELTA_TIME = (floatf) 1 / FPS;
    public static int INSTAKILL_VELOCITY = 150;

    //Stage
    [NonSerialized]
    public Vector2f stageMin;       //lowerleft
    [NonSerialized]
    public Vector2f stageMax;       //topright
    /// <summary>
    /// Filled by SetStageDimensions and overwritten there on every Init1.
    /// </summary>
    public Vector2f stageSize;      //topright - lowerleft

    /// <summary>
    /// One spawn per player slot, on the top edge of the stage (stageMax.y); Init2 fills the slots
    /// for the current player count.
    /// </summary>
    public Vector2f[] playerSpawnPoints;

    //Camera
    public GameCamera gameCamera;

    //Players
    [NonSerialized]
    public PlayerHandler playerHandler;

    //Balls
    [NonSerialized]
    public BallHandler ballHandler;

    //Effects
    [NonSerialized]
    public EffectHandler effectHandler;

    //Items
    [NonSerialized]
    public ItemHandler itemHandler;

    //Powerups
    [NonSerialized]
    public PowerupHandler powerupHandler;

    //AI
    [NonSerialized]
    public AIHandler aiHandler;

    /// <summary>
    /// Static and shared. WorldUpdate checks it for PAUSED, which stops the simulation while the KO
    /// camera keeps animating.
    /// </summary>
    [NonSerialized]
    public static ActivityState state;

    //Hitstun
    [NonSerialized]
    public floatf hitstunDurationFactor = (floatf)0.15m;
    /// <summary>
    /// Set to 120 in Init1: 1200 / 10 is evaluated as integer arithmetic before the conversion.
    /// </summary>
    [NonSerialized]
    public floatf maxHitstunDuration;

    //Rollback
    private StateHistory stateHistory;
    /// <summary>
    /// One input timeline per player number 0 to 3, created only when local rollbacks are on.
    /// RBAddInput writes to them, and SimulateRollback calls SaveToCache on them for each replayed
    /// frame.
    /// </summary>
    private InputTimeline[] inputTimelines;
    // rollback cannot happen until this frame:
    private int noRollbackBefore;

    //Goal
    private Box[] goalBoxes;

    //Goal
    public BGAnimationPauseScript[] goalAnim = new BGAnimationPauseScript[2];

    //Blocks
    public List<Boundsf> stageBlockList;
    /// <summary>
    /// OnDrawGizmos outlines this box in black when drawDebug is on.
    /// </summary>
    private Boundsf creatingBlock;
    private Vector2f creatingBlockStartPos;
    private Vector2f creatingBlockEndPos;

    //Volleyball
    public Boundsf volleybalNetBox;
    public BGAnimationPauseScript volleyballNetAnim;

    //Dev mode / watch
    public bool drawDebug = true;
    /// <summary>
    /// Lets WorldUpdate run exactly one frame while paused; the flag is cleared as soon as that
    /// frame is taken.
    /// </summary>
    private bool play1Frame = false;

    //KOCamera
    private bool KOCamActive = false;
    /// <summary>
    /// Scene plane that normally receives shadows. It is hidden during the KO camera and replaced
    /// by shadowPlaneKOCam. It can be null when the scene lacks it, so every use checks first.
    /// </summary>
    public GameObject shadowPlane;
    public GameObject shadowPlaneKOCam;
    public GameObject KOCam;
    public GameObject KOCamBG;
    public GameObject KOCamSpark;
    public GameObject KOCamBGCircle;
    /// <summary>
    /// Player number of the knocked-out player while the KO camera runs; it is -1 before any KO.
    /// </summary>
    private int KOVictim = -1;
    /// <summary>
    /// Distance in world units from the KO camera at which the background circle is kept, as placed
    /// at the end of UpdateKOCamera.
    /// </summary>
    public float KOCamBGCircleSize = 5f;
    /// <summary>
    /// Target height of each letterbox bar as a fraction of screen height; curLetterboxSize grows
    /// toward it by letterboxSpeed per KO camera update and is capped at it by Mathf.Min.
    /// </summary>
    public float letterboxSize = 0.07f;
    public float letterboxSpeed = 0.014f;
    public RectTransform tfLetterBoxTop;
    public RectTransform tfLetterBoxBottom;
    public GameObject KOCamBGBeams;

    //*need to save */
    private float randomTilt;
    /// <summary>
    /// Length in seconds of the current KO camera shot, set by SetKOCamState; the shot's progress
    /// is KOCameraTimer divided by this.
    /// </summary>
    private floatf stateDuration;
    /// <summary>
    /// Camera offset from the victim for the first close-up: half a unit up and 1.3 units toward
    /// negative z.
    /// </summary>
    private Vector3 victimOffset = new Vector3(0f, 0.5f, -1.3f);
    /// <summary>
    /// Base offset from the winner; WinnerKOCamOffset scales it for some characters.
    /// </summary>
    private Vector3 winnerOffset = new Vector3(0f, 0f, -1.1f);
    /// <summary>
    /// Camera position, rotation and field of view recorded at the end of every SetKOCamState call;
    /// the multi-shot states shake around lastPos.
    /// </summary>
    private Vector3 lastPos;
    /// <summary>
    /// Makes the KO_OUT sound and the winner's voice play once per KO; ActivateKOCamMode resets it.
    /// </summary>
    bool playedKOOutSound = false;
    Quaternion lastRot;
    float lastFov;
    /// <summary>
    /// Orbit angles in degrees of the first and the previous multi-shot, used to keep later shots
    /// at least 28 degrees away from them.
    /// </summary>
    float firstAngleX;
    float previousAngleX;
    /// <summary>
    /// Current letterbox bar height as a fraction of screen height.
    /// </summary>
    float curLetterboxSize;
    /// <summary>
    /// Frame number recorded by SaveState; LoadState sets the frame counter back to it.
    /// </summary>
    private int frameNrSaved;


    /// <summary>
    /// Concrete subclass of the generic UnityEvent, so Unity can serialize it and list its
    /// listeners in the inspector.
    /// </summary>
    [Serializable]
    public class BoolEvent : UnityEvent<bool> { }
    /// <summary>
    /// Invoked with true when the KO camera starts and with false when it ends.
    /// </summary>
    public BoolEvent OnKOCamToggle = new BoolEvent();

    //Serialization
    [NonSerialized]
    public WorldData worldData;

    //Between rounds saving
    private WorldData worldDataSave;

    /// <summary>
    /// Decides whether stage blocks are built into stageBlockList. Init1 sets it from the game or
    /// debug settings before SetStageDimensions reads it.
    /// </summary>
    public bool useStageBlocks;

    /// <summary>
    /// Every added entity in ID order: the entity with ID n sits at index n - 1. Removing or
    /// reordering entries would break GetEntity unless the IDs are renumbered.
    /// </summary>
    private List<Entity> entityList = new List<Entity>(20);

    /// <summary>
    /// Singleton, set in Awake through GameStates.CheckSingleton; the static time helpers at the
    /// end reach worldData through it.
    /// </summary>
    public static World instance;

    /// <summary>
    /// Integer shader property IDs, looked up once in Init1 so material calls can skip string
    /// lookups.
    /// </summary>
    public static int GAMEPLAY_SHADER_COLOR_ID;
    public static int GAMEPLAY_SHADER_SHADOW_COLOR_ID;

    /// <summary>
    /// Changes the simulation rate everywhere at once: the frame length as float and as floatf, and
    /// Unity's fixed timestep, so FixedUpdate fires at the new rate. For 30 the frame length
    /// becomes about 0.0333 s.
    /// </summary>
    public static void SetFps(int fps) {
        FPS = fps;
        DELTA_TIME = 1f / FPS;
        FDELTA_TIME = (floatf) 1 / FPS;
        Time.fixedDeltaTime = 1f / fps;
    }

    /// <summary>
    /// Registers this component as World.instance, spawns the GAME state machine if none exists
    /// yet, and turns debug drawing off.
    /// </summary>
    void Awake() {
        GameStates.CheckSingleton(this, ref World.instance);
        if (GameStates.instance == null) {
            GameStates.Spawn(GameState.GAME);
        }
        drawDebug = false;
        // A disabled MonoBehaviour receives no FixedUpdate calls, so no frame runs until something
        // enables this component again.
        enabled = false;
    }

    /// <summary>
    /// First setup step, and its order matters: useStageBlocks must be set before
    /// SetStageDimensions builds the block list, and worldData must exist before the game camera is
    /// given its camera data. The rollback structures are created only when local rollbacks are on,
    /// which is also the only case in which WorldUpdate touches them.
    /// </summary>
    public void Init1() {
        this.useStageBlocks = GameSettings.current.useStageBlocks || DebugSettings.instance.forceUseStageBlocks;
        GAMEPLAY_SHADER_COLOR_ID = Shader.PropertyToID("_EffectColor");
        GAMEPLAY_SHADER_SHADOW_COLOR_ID = Shader.PropertyToID("_EffectColor");
        playerSpawnPoints = new Vector2f[MAX_PLAYERS];
        maxHitstunDuration = 1200 / 10;
        SetStageDimensions();
        this.worldData = new WorldData();
        this.worldDataSave = null;
        // The game camera is built at runtime as a new GameObject with GameCamera and Camera
        // components, tagged MainCamera so Camera.main finds it.
        this.gameCamera = new GameObject("gameCamera").AddComponent<GameCamera>();
        this.gameCamera.gameObject.AddComponent<Camera>();
        this.gameCamera.tag = "MainCamera";
        this.gameCamera.Init(this, worldData.gameCameraData);
        this.gameCamera.GetComponent<Camera>().nearClipPlane = 0.05f;
        InitKOCam();

        if (DebugSettings.instance.localRollbacks) {
            this.stateHistory = new StateHistory();
            this.inputTimelines = new InputTimeline[4];
            for (int i = 0; i < 4; i++) {
                this.inputTimelines[i] = new InputTimeline(i);
            }
            // A rollback may return no earlier than frame 5. With the 4-frame window in
            // SimulateRollback, no rollback can happen before frame 9.
            this.noRollbackBefore = 5;
        }
    }

    //do this after GameStatesGame.instance has awoken, because its used.
    public void Init2() {
        // The handlers are created first and read their parts of worldData; the goal and spawn
        // math below relies on the stage dimensions Init1 set.
        InitHandlers();
        //create goals
        this.worldData.timeLeft = GameSettings.current.timeInfinite ? 0 : GameSettings.current.time * FPS;
        // The clock counts frames, so a 120 second match at 60 FPS starts at 7200. With infinite
        // time it starts at 0 and FrameUpdate counts up instead. Either way it stays stopped until
        // SetTimeRunning(true).
        this.worldData.isTimeRunning = false;
        // Goal boxes are indexed by (int)Team: index 0 sits at the left edge x, index 1 at the
        // right edge x, both at the stage's vertical center.
        this.goalBoxes = new Box[2] {
            new Box(new Vector2f((floatf)stageMin.x, (floatf)GetStageCenter().y), Vector2f.zero, new Vector2f((floatf)0, (floatf)0.23m), BoxType.MOVEBOX),
            new Box(new Vector2f((floatf)stageMax.x, (floatf)GetStageCenter().y), Vector2f.zero, new Vector2f((floatf)0, (floatf)0.23m), BoxType.MOVEBOX)
        };
        // Volleyball replaces them with two boxes on the floor line (stageMin.y), centered a
        // quarter of the stage width left and right of x = 0.
        if (GameSettings.current.gameMode == GameMode.VOLLEYBALL) {
            this.goalBoxes = new Box[2] {
                new Box(new Vector2f(-(stageSize.x / 4), stageMin.y), Vector2f.zero, new Vector2f(stageSize.x / 2, (floatf)0.1m), BoxType.MOVEBOX),
                new Box(new Vector2f(stageSize.x / 4, stageMin.y), Vector2f.zero, new Vector2f(stageSize.x / 2, (floatf)0.1m), BoxType.MOVEBOX)
            };
        }

        // Spawns sit on the top edge. On a 16 unit wide stage, four players get x = -6, -2, 2 and
        // 6; three players get -6, -2 and stageMin.x + 12 = 4; any other count gets -4 and 4 and
        // fills only the first two slots.
        switch (Player.nPlayersInMatch) {
            case 4:
                playerSpawnPoints[0] = new Vector2f(-(stageSize.x / 4) - (stageSize.x / 8), stageMax.y);
                playerSpawnPoints[1] = new Vector2f(-(stageSize.x / 4) + (stageSize.x / 8), stageMax.y);
                playerSpawnPoints[2] = new Vector2f((stageSize.x / 4) - (stageSize.x / 8), stageMax.y);
                playerSpawnPoints[3] = new Vector2f((stageSize.x / 4) + (stageSize.x / 8), stageMax.y);
                break;
            case 3:
                playerSpawnPoints[0] = new Vector2f(-(stageSize.x / 4) - (stageSize.x / 8), stageMax.y);
                playerSpawnPoints[1] = new Vector2f(-(stageSize.x / 4) + (stageSize.x / 8), stageMax.y);
                playerSpawnPoints[2] = new Vector2f(stageMin.x + (stageSize.x / 2) + (stageSize.x / 4), stageMax.y);
                break;
            default:
                playerSpawnPoints[0] = new Vector2f(-(stageSize.x / 4), stageMax.y);
                playerSpawnPoints[1] = new Vector2f((stageSize.x / 4), stageMax.y);
                break;
        }

        //Init AI
        this.aiHandler = gameObject.AddComponent<AIHandler>();
        // The AI handler is added last. WorldUpdate and FrameUpdate call into it every frame, so
        // Init2 must have run before any frame is stepped.
        this.aiHandler.Init(null);
    }

    /// <summary>
    /// Builds the KO camera rig from bundle prefabs. The letterbox bars are taken by child Image
    /// order (first bottom, second top), and KOCamBG is found by child name. Both cameras start at
    /// depth -50 with an empty culling mask, so they render nothing until ActivateKOCamMode raises
    /// them.
    /// </summary>
    public void InitKOCam() {
        KOCam = Instantiate(BundleHandler.LoadFromBundle<GameObject>(BundleType.GAME, "KOCam", false));
        tfLetterBoxBottom = KOCam.GetComponentsInChildren<Image>()[0].rectTransform;
        tfLetterBoxTop = KOCam.GetComponentsInChildren<Image>()[1].rectTransform;
        foreach (Transform child in KOCam.GetComponentsInChildren<Transform>()) {
            if (child.name == "KOCamBG") {
                KOCamBG = child.gameObject;
            }
        }

        KOCam.GetComponent<Camera>().depth = -50f;
        KOCam.GetComponent<Camera>().cullingMask = 0;
        KOCamBG.GetComponent<Camera>().depth = -50f;
        KOCamBG.GetComponent<Camera>().cullingMask = 0;

        KOCamSpark = Instantiate(BundleHandler.LoadFromBundle<GameObject>(BundleType.GAME, "KOCamSpark", false));
        // The spark goes on layer 8 and the circle and beams on layer 17. ActivateKOCamMode adds
        // these layers to the KO camera's and the background camera's culling masks respectively.
        foreach (Transform child in KOCamSpark.GetComponentsInChildren<Transform>()) {
            child.gameObject.layer = 8;
        }
        KOCamSpark.SetActive(false);

        KOCamBGCircle = Instantiate(BundleHandler.LoadFromBundle<GameObject>(BundleType.GAME, "KOCamBGCircle", false));
        foreach (Transform child in KOCamBGCircle.GetComponentsInChildren<Transform>()) {
            child.gameObject.layer = 17;
        }
        KOCamBGCircle.SetActive(false);

        KOCamBGBeams = Instantiate(BundleHandler.LoadFromBundle<GameObject>(BundleType.GAME, "KOCamBGBeams", false));
        foreach (Transform child in KOCamBGBeams.GetComponentsInChildren<Transform>()) {
            child.gameObject.layer = 17;
        }
        KOCamBGBeams.SetActive(false);

        // A separate shadow-receiving plane for the KO shots, loaded from Resources and kept
        // hidden until a KO.
        shadowPlaneKOCam = UnityEngine.Object.Instantiate(Resources.Load("ShadowAssets/receiveShadowsPlaneKOcam")) as GameObject;
        shadowPlaneKOCam.transform.position = Vector3.zero;
        shadowPlaneKOCam.SetActive(false);
        // Scene plane found by name. When it is missing, the KO camera cannot hide it and only
        // logs this.
        shadowPlane = GameObject.Find("receiveShadowsPlane");
        if (shadowPlane == null) {
            Debug.Log("Can't find receiveShadowsPlane in scene, can't turn it off for KOCam then");
        }
    }

    /// <summary>
    /// Random x within the middle 80% of the stage width around x = 0 (-6.4 to 6.4 for a 16 unit
    /// stage), at the top edge.
    /// </summary>
    public Vector2f GetRandomSpawnPoint() {
        return new Vector2f(stageSize.x * (floatf)Random.Range(-0.4f, 0.4f), (floatf)stageMax.y);
    }

    /// <summary>
    /// Converts the BG stage pixel data to world units and shifts the stage horizontally by half of
    /// max.x. Example: a size of 1600x900 px and an offset of (0, 100) px give stageSize (16, 9),
    /// min (0, 1) and max (16, 10); subtracting half of max.x (8) from both x values then yields
    /// min (-8, 1) and max (8, 10).
    /// </summary>
    public void SetStageDimensions() {
        Vector2f stageOffset = new Vector2f(BG.instance.stageOffsetInPixels[0], BG.instance.stageOffsetInPixels[1]);
        Vector2f stageSize = new Vector2f(BG.instance.stageSizeInPixels[0], BG.instance.stageSizeInPixels[1]);
        this.stageSize = stageSize * FPIXEL_SIZE;
        this.stageMin = Vector2f.zero;
        this.stageMax = this.stageSize;
        this.stageMin += stageOffset * FPIXEL_SIZE;
        this.stageMax += stageOffset * FPIXEL_SIZE;
        this.stageMin.x -= this.stageMax.x * ((floatf)0.5f);
        this.stageMax.x -= this.stageMax.x * ((floatf)0.5f);
        // The block list is rebuilt on every call. It stays empty unless stage blocks are enabled
        // and BG has at least one arrangement, and only the first arrangement is used.
        stageBlockList = new List<Boundsf>();
        if (this.useStageBlocks && (BG.instance.stageBlocksArrangements != null && BG.instance.stageBlocksArrangements.Length > 0)) {
            foreach (StageBlock stageBlock in BG.instance.stageBlocksArrangements[0].stageBlocks) {
                GameObject gameObject = stageBlock.gameObject;
                // A block without its own GameObject gets a plain cube primitive so that it still
                // shows.
                if (gameObject == null) {
                    gameObject = GameObject.CreatePrimitive(PrimitiveType.Cube);
                }

                gameObject.transform.rotation = Quaternion.identity;
                // Block positions come straight from the block's pixel center and size,
                // independent of the stage offset and the horizontal shift applied to stageMin and
                // stageMax.
                gameObject.transform.position = new Vector3((float)(stageBlock.centerX * FPIXEL_SIZE), (float)(stageBlock.centerY * FPIXEL_SIZE), 0);
                gameObject.transform.localScale = new Vector3((float)(stageBlock.sizeX * FPIXEL_SIZE), (float)(stageBlock.sizeY * FPIXEL_SIZE), 1f);

                stageBlockList.Add(new Boundsf(new Vector2f(stageBlock.centerX, stageBlock.centerY) * FPIXEL_SIZE, new Vector2f(stageBlock.sizeX, stageBlock.sizeY) * FPIXEL_SIZE));
            }
        }
    }

    /// <summary>
    /// Adds all five handlers as components and then initializes each one with its slice of
    /// worldData. Powerups are initialized before players, and players are added to the world only
    /// after every handler is initialized.
    /// </summary>
    private void InitHandlers() {
        this.playerHandler = this.gameObject.AddComponent<PlayerHandler>();
        this.ballHandler = this.gameObject.AddComponent<BallHandler>();
        this.effectHandler = this.gameObject.AddComponent<EffectHandler>();
        this.itemHandler = this.gameObject.AddComponent<ItemHandler>();
        this.powerupHandler = this.gameObject.AddComponent<PowerupHandler>();
        this.powerupHandler.Init(this.worldData.powerupHandlerData);
        this.playerHandler.Init(this.worldData.playerHandlerData);
        this.ballHandler.Init(this.worldData.ballHandlerData);
        this.effectHandler.Init(this.worldData.effectHandlerData);
        this.itemHandler.Init(this.worldData.itemHandlerData);
        this.playerHandler.AddPlayersToWorld();
    }

    void Update() {
	}

	/// <summary>
	/// Unity calls this at the fixed timestep set by SetFps. When disableMultipleUpdatesPerFrame is
	/// set, no world step runs from here.
	/// </summary>
	void FixedUpdate() {
        if (!DebugSettings.instance.disableMultipleUpdatesPerFrame) {
            WorldUpdate();
        }
    }

    // If DisableMultipleUpdatesPerFrame is true, then this is part of FixedUpdate again, 
    // otherwise this is part of a loop inside FixedUpdate
    void WorldUpdate() {
        // While paused, only the KO camera animates. The simulation is skipped unless play1Frame
        // asks for a single step, and taking that step consumes the flag.
        if (state == ActivityState.PAUSED) {
            UpdateKOCamera();

            if (play1Frame) {
                play1Frame = false;
            } else {
                return;
            }
        }

        // One step runs in this order: fresh input is read, exactly one simulation path runs
        // (online sync, local rollback test or plain frame), the current input then becomes the
        // previous input, and AI input is submitted last.
        InputHandler.UpdateInput();
        if (GameSettings.isOnline) {
            Sync.DoFrame();          
        } else if (DebugSettings.instance.localRollbacks) {
            // Local rollback test: each player's input is recorded for the current frame, the
            // frame is advanced, and the game sometimes rewinds and replays. The state is saved
            // only when no rollback happened, because SimulateRollback already saves every frame
            // it replays, including the one just reached.
            RBAddInput();
            FrameUpdate();
            bool rollbacked = SimulateRollback();
            if (!rollbacked) {
                stateHistory.SaveFrame(GameStatesGame.curFrame);
            }
        } else {
            FrameUpdate();
        }
        InputHandler.SetCurrentInputToPrevious();

        aiHandler.SubmitAIInput();
    }

    /// <summary>
    /// Advances the simulation by exactly one frame. Live play, the replays in SimulateRollback and
    /// LoadState all run it, and it ends by incrementing the frame counter.
    /// </summary>
    public void FrameUpdate() {
        GameStatesGame.FrameUpdate();

        playerHandler.ResetPlayersUpdated();
        // Entities are walked from last to first, and only active ones update. An entity added
        // during this loop lands beyond the starting index and is first updated on the next frame.
        for (int i = entityList.Count - 1; i >= 0; i--) {
			if (entityList[i].entityData.active) {
                entityList[i].UpdateEntity();
            }
        }

        aiHandler.UpdateAI();

        //handlers need to be last because they the destroyies entities (balls, items, etc)
        itemHandler.UpdateItemHandler();
        powerupHandler.UpdatePowerupHandler();

        // With infinite time the clock counts elapsed frames upward. Otherwise it counts down and
        // sends GAME_TIMEOUT on every frame in which it is at or below zero while still running.
        if (worldData.isTimeRunning) {
            if (GameSettings.current.timeInfinite) {
                worldData.timeLeft++;
            } else {
                worldData.timeLeft--;

                if (worldData.timeLeft <= 0) {
                    GameStates.Send(Msg.GAME_TIMEOUT);
                }
            }
        }

        gameCamera.UpdateGameCamera();

        // The frame counter is advanced last, so everything above ran under the old frame number.
        GameStatesGame.SetCurFrame(GameStatesGame.curFrame + 1);
    }

    /// <summary>
    /// Under the local rollbacks setting, rewinds four frames with a 5% chance per frame and
    /// resimulates them. Example: at frame 100 it loads the state saved for 96, replays 96 to 99
    /// while re-saving each resulting frame, and ends back at 100. It returns false without
    /// changing anything when the target frame is before noRollbackBefore.
    /// </summary>
    private bool SimulateRollback() {
        int numberOfFramesBack = 4;
        float chanceOfRollback = 0.05f;

        int frameBeforeRollback = GameStatesGame.curFrame;
        int frameToReturnTo = frameBeforeRollback - numberOfFramesBack;
        if (frameToReturnTo < this.noRollbackBefore 
            || Random.value > chanceOfRollback) {
            return false;
        }

        AudioHandler.RollbackStart();
        this.stateHistory.LoadFrame(frameToReturnTo);
        GameStatesGame.SetCurFrame(frameToReturnTo);
        for (int frame = frameToReturnTo; frame < frameBeforeRollback; frame++) {
            // Before FrameUpdate replays a frame, each player's timeline gets SaveToCache with
            // that frame number.
            Player.ForAllInMatch((Player player) => {
                this.inputTimelines[player.nr].SaveToCache(GameStatesGame.curFrame);
            });
            FrameUpdate();
            this.stateHistory.SaveFrame(GameStatesGame.curFrame);
        }
        AudioHandler.RollbackDone();
        return true;
    }

    // Disables savestate rollbacks before the current frame
    public void NoRollbacks() {
        // Moves the barrier forward only. At frame 50 with a barrier of 5 it becomes 51, so no
        // rollback can return to frame 50 or earlier; Max keeps a later barrier from moving back.
        noRollbackBefore = Mathf.Max(GameStatesGame.curFrame + 1, noRollbackBefore);
    }

    /// <summary>
    /// Reads each match player's input from the input handler and stores it in that player's
    /// timeline under the current frame, before FrameUpdate advances the frame.
    /// </summary>
    void RBAddInput() {
        Player.ForAllInMatch((Player player) => {
            int input = FrameInput.GetFromInputHandler(player);
            this.inputTimelines[player.nr].AddInput(GameStatesGame.curFrame, input);
        });
    }

    /// <summary>
    /// Midpoint of stageMin and stageMax.
    /// </summary>
    public Vector2f GetStageCenter() {
        return (stageMin + stageMax) * ((floatf) 0.5f);
    }

    //returns the goal that a certain team shoots into
    public Box GetGoalBox(Team team) {
        // Indexed by (int)team, so the Team values must match the order in which Init2 created the
        // goal boxes.
        return goalBoxes[(int)team];
    }

    public void SetGoalBox(Team pTeam, Box pGoalBox) {
        goalBoxes[(int)pTeam] = pGoalBox;
    }

    public void SetGoalBoxes(Box[] pGoalBoxes) {
        this.goalBoxes = pGoalBoxes;
    }

    //returns the goal that a certain team scores at
    public Vector2f GetGoalCenter(Team team) {
        return goalBoxes[(int)team].GetPosition();
    }

    public Vector2f GetOpposingGoalCenter(Team team) {
        // BLUE gets goal 0 and every other team gets goal 1, without using the (int)team mapping
        // that GetGoalCenter uses.
        return team == Team.BLUE ? goalBoxes[0].GetPosition() : goalBoxes[1].GetPosition();
    }

    public bool PosYIsInGoal(floatf posY) {
        // Strict check against the vertical bounds of goal 0 only; the two default goal boxes made
        // in Init2 share the same height.
        return posY > goalBoxes[0].bounds.min.y && posY < goalBoxes[0].bounds.max.y;
    }

    public void AddEntity(Entity entity) {
        this.entityList.Add(entity);
        // IDs equal the list count after adding, so the first entity gets 1 and every ID is its
        // index + 1; GetEntity depends on this.
        entity.entityID = this.entityList.Count;   //Ids should start from 1
    }

    public Entity GetEntity(int ID) {
        // ID 0 (NO_ENTITY_ID) or any ID above the count is out of range for the list indexer.
        return this.entityList[ID -1]; //ID's should start from 1
    }

    /// <summary>
    /// Animates the KO cinematic one paused step at a time; WorldUpdate calls it while the game is
    /// paused. It keeps the letterbox fitted and drives the current shot from progress = timer /
    /// stateDuration, which is 0 at the start of the shot and 1 at its end. When progress reaches 1
    /// it switches to the next shot. It also keeps the background circle placed and plays the
    /// closing sound near the end of the last shot. The winner is the ball's last hitter and the
    /// victim is KOVictim.
    /// </summary>
    public void UpdateKOCamera() {
        if (!this.KOCamActive || GameSettings.isOnline) {
            return;
        }

        #region aspect ratio letterbox shit
        // The viewport from UIScreen is normalized. The bars are pushed inward by half of the
        // unused screen height: a viewport height of 0.8 on a 1080 pixel screen gives 108 pixels
        // each, which is divided by the parent's scale to get canvas units.
        Rect cameraRect = UIScreen.CalcCamViewport();
        //workout extra letterboxing
        float desiredAR = 1.0f; // desired aspect ratio
        float extralLetterboxSpace = (Screen.height * (desiredAR - cameraRect.height)) * 0.5f; // compute how much vertical space is left.
        float extraLetterboxSpaceScaled = (extralLetterboxSpace / (float)tfLetterBoxTop.parent.localScale.y);
        tfLetterBoxTop.anchoredPosition = new Vector2(0f, -extraLetterboxSpaceScaled);
        tfLetterBoxBottom.anchoredPosition = new Vector2(0f, extraLetterboxSpaceScaled);
        #endregion End: aspect ratio letter box shit


        // ActivateKOCamMode sets curLetterboxSize to 1, so the first update already clamps it to
        // letterboxSize, and the bars then stay at that fraction of screen height.
        curLetterboxSize = Mathf.Min(letterboxSize, curLetterboxSize + letterboxSpeed);
        tfLetterBoxTop.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Screen.height * curLetterboxSize);
        tfLetterBoxBottom.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Screen.height * curLetterboxSize);

        float progress = (float)(this.worldData.KOCameraTimer / this.stateDuration);
        // Ease-out curve 1 - (1 - p)^3, fast at first and flattening toward the end; p = 0.5 gives
        // 0.875. The turnaround orbit uses it.
        float inverseQuadraticProgress = (1 - ((1 - progress) * (1 - progress) * (1 - progress)));
        KOCamBGBeams.transform.LookAt(ballHandler.GetBall(0).GetLastPlayerHitter().tf);
        PlayerEntity player1 = ballHandler.GetBall(0).GetLastPlayerHitter();
        PlayerEntity player2 = playerHandler.GetPlayerEntity(this.KOVictim);

        //show victim
        if (this.worldData.koCamState == KOCamState.SHOW_VICTIM) {
            // Close-up of the victim with a shake that shrinks as progress grows: up to 0.1 units
            // at the start and 0 when the shot ends.
            this.KOCam.transform.position = (Vector3)player2.GetPosition() + victimOffset;
            this.KOCam.transform.LookAt(player2.tf);
            float shakiness = 1 - progress;
            float maxShakeDelta = 0.1f * shakiness;
            this.KOCam.transform.position += new Vector3(Random.Range(-maxShakeDelta, maxShakeDelta),
                                                        Random.Range(-maxShakeDelta, maxShakeDelta));
            if (progress >= 1f) {
                this.SetKOCamState(KOCamState.MOVE_TO_WINNER);
            }
        }

        //move to winner
        else if (this.worldData.koCamState == KOCamState.MOVE_TO_WINNER) {
            // Flies from the victim viewpoint to a point 1.3 units past the winner viewpoint along
            // the travel direction. The position eases with p^2, while the look target slides from
            // the victim to the midpoint and the random roll builds with p^3, so the turn lags
            // behind the move.
            Vector3 winnerOldPos = (Vector3)player2.GetPosition() + victimOffset;
            Vector3 winnerNewPos = (Vector3)player1.GetPosition() + WinnerKOCamOffset(player1);
            Vector3 winnerDistance = winnerNewPos - winnerOldPos;
            winnerNewPos += winnerDistance.normalized * 1.3f;
            this.KOCam.transform.position = Vector3.Lerp(winnerOldPos, winnerNewPos, progress * progress);  //we jst like this, its cool
            Vector3 lookPos = Vector3.Lerp(player2.tf.position, ((Vector3)(player2.GetPosition()) + (Vector3)(player1.GetPosition())) / 2, progress * progress * progress);
            this.KOCam.transform.LookAt(lookPos);
            Vector3 euler = Vector3.Lerp(Vector3.zero, new Vector3(0, 0, this.randomTilt), progress * progress * progress);
            this.KOCam.transform.rotation = Quaternion.Euler(this.KOCam.transform.rotation.eulerAngles + euler);
            if (progress >= 1f) {
                this.SetKOCamState(KOCamState.STAY_AT_WINNER);
            }
        }

        //stay at winner
        else if (this.worldData.koCamState == KOCamState.STAY_AT_WINNER) {
            // Holds near the winner, creeping from 1.3 to 1.35 units past the winner viewpoint
            // over the shot, while looking at the midpoint with the full roll applied.
            Vector3 winnerPos = (Vector3)player1.GetPosition() + WinnerKOCamOffset(player1);
            Vector3 winnerPos2 = winnerPos;
            Vector3 winnerDistance = (winnerPos - ((Vector3)player2.GetPosition() + victimOffset));
            winnerPos += winnerDistance.normalized * 1.3f;
            winnerPos2 += winnerDistance.normalized * (1.3f + 0.05f);
            this.KOCam.transform.position = Vector3.Lerp(winnerPos, winnerPos2, progress);  //we jst like this, its cool
            this.KOCam.transform.LookAt(((Vector3)(player2.GetPosition()) + (Vector3)(player1.GetPosition())) / 2);
            this.KOCam.transform.rotation = Quaternion.Euler(this.KOCam.transform.rotation.eulerAngles + new Vector3(0, 0, this.randomTilt));
            if (progress >= 1f) {
                this.SetKOCamState(KOCamState.RETURN);
            }
        }

        //turnaround
        else if (this.worldData.koCamState == KOCamState.TURNAROUND) {
            // Orbits the midpoint of the two players. The angle runs from 90 to 90 + 720 ± 23
            // degrees (two full turns plus 23, with the sign chosen by which side of x = 0 the
            // victim is on). Meanwhile the radius grows from 1.7 to 3 and the camera sinks up to
            // 0.5 units, all on the ease-out curve. At an angle of 90 the offset is (0, 0,
            // -radius).
            Vector3 middle = ((Vector3)(player2.GetPosition()) + (Vector3)(player1.GetPosition())) / 2;
            float offset0360 = player2.GetPosition().x > 0 ? 23 : -23;
            float angle = Mathf.Lerp(0f, 720 + offset0360, inverseQuadraticProgress);
            angle += 90;
            float radius = Mathf.Lerp(1.7f, 3f, inverseQuadraticProgress);
            float angleRadians = angle * Mathf.Deg2Rad;
            float height = Mathf.Lerp(0f, 0.5f, inverseQuadraticProgress);
            Vector3 offset = Vector3.zero;
            offset.x = Mathf.Cos(angleRadians);
            offset.z = -Mathf.Sin(angleRadians);
            offset *= radius;
            this.KOCam.transform.position = middle + offset + (Vector3.down * height);
            this.KOCam.transform.LookAt(middle);
            this.KOCam.transform.rotation = Quaternion.Euler(this.KOCam.transform.rotation.eulerAngles + new Vector3(0, 0, this.randomTilt));
            if (progress >= 1f) {
                this.SetKOCamState(KOCamState.RETURN);
            }
        }

        //head flyover
        else if (this.worldData.koCamState == KOCamState.HEAD_PAN1) {
            // Two head pans, first the victim and then the winner; each slides 0.3 units sideways
            // at 1.6 units toward negative z from the head.
            Vector3 pos1 = player2.headTf.position + new Vector3(-0.15f, 0, -1.6f);
            Vector3 pos2 = player2.headTf.position + new Vector3(0.15f, 0, -1.6f);
            this.KOCam.transform.position = Vector3.Lerp(pos1, pos2, progress);
            if (progress >= 1f) {
                this.SetKOCamState(KOCamState.HEAD_PAN2);
            }
        }
        else if (this.worldData.koCamState == KOCamState.HEAD_PAN2) {
            Vector3 pos1 = player1.headTf.position + new Vector3(-0.15f, 0, -1.6f);
            Vector3 pos2 = player1.headTf.position + new Vector3(0.15f, 0, -1.6f);
            this.KOCam.transform.position = Vector3.Lerp(pos1, pos2, progress);
            if (progress >= 1f) {
                this.SetKOCamState(KOCamState.RETURN);
            }
        }

        //multishot
        else if (this.worldData.koCamState == KOCamState.MULTI_SHOT1 ||
            this.worldData.koCamState == KOCamState.MULTI_SHOT2 ||
            this.worldData.koCamState == KOCamState.MULTI_SHOT3) {
            // Three still shots set up in SetKOCamState. Each shakes around its start position
            // only during its first half and then rests there.
            if (progress < 0.5f) {
                float shakiness = 1 - progress;
                float maxShakeDelta = 0.1f * shakiness;
                this.KOCam.transform.position = lastPos + new Vector3(Random.Range(-maxShakeDelta, maxShakeDelta),
                                                                    Random.Range(-maxShakeDelta, maxShakeDelta));
            }
            else {
                this.KOCam.transform.position = lastPos;
            }
            if (progress >= 1f) {
                if (this.worldData.koCamState == KOCamState.MULTI_SHOT1) {
                    this.SetKOCamState(KOCamState.MULTI_SHOT2);
                }
                else if (this.worldData.koCamState == KOCamState.MULTI_SHOT2) {
                    this.SetKOCamState(KOCamState.MULTI_SHOT3);
                }
                else if (this.worldData.koCamState == KOCamState.MULTI_SHOT3) {
                    this.SetKOCamState(KOCamState.RETURN);
                }
            }
        }

        //return
        else if (this.worldData.koCamState == KOCamState.RETURN) {
            // Moves from a point 3 units toward negative z from the players' midpoint to the game
            // camera, copying its rotation and field of view so the views match when
            // DeactivateKOCamMode ends the cinematic at progress 1.
            Vector3 middle = ((Vector3)player1.GetPosition() + Vector3.back * 3f + (Vector3)player2.GetPosition() + Vector3.back * 3f) / 2;
            Vector3 cameraTarget = this.gameCamera.position;
            this.KOCam.transform.position = Vector3.Lerp(middle, cameraTarget, progress);
            this.KOCam.transform.rotation = this.gameCamera.transform.rotation;
            this.KOCam.GetComponent<Camera>().fieldOfView = this.gameCamera.GetComponent<Camera>().fieldOfView;
            this.KOCamBGCircle.SetActive(false);                                                        
            if (progress >= 1f) {
                this.DeactivateKOCamMode();
            }
        }

        // The background circle stays KOCamBGCircleSize units from the camera, toward the victim
        // or, during the orbit, toward the players' midpoint, and it turns to face the camera.
        if (this.worldData.koCamState == KOCamState.TURNAROUND) {
            this.KOCamBGCircle.transform.position = KOCam.transform.position + (((Vector3)player2.GetPosition() + (Vector3)player1.GetPosition()) / 2 - KOCam.transform.position).normalized * KOCamBGCircleSize;
        }
        else {                                                                                                                  
            this.KOCamBGCircle.transform.position = KOCam.transform.position + ((Vector3)player2.GetPosition() - KOCam.transform.position).normalized * KOCamBGCircleSize;
        }
        this.KOCamBGCircle.transform.LookAt(KOCam.transform);

        // The timer advances after this step's shot logic, so a shot entered above has its timer
        // reset to 0 and then already gets this step's increment.
        this.worldData.KOCameraTimer += FDELTA_TIME;


        //play out sound
        if (this.worldData.koCamState == KOCamState.MULTI_SHOT3 ||
            this.worldData.koCamState == KOCamState.HEAD_PAN2 ||
            this.worldData.koCamState == KOCamState.TURNAROUND ||
            this.worldData.koCamState == KOCamState.STAY_AT_WINNER) {
            // In the last shot of each sequence, the KO_OUT sound and the winner's score voice
            // fire once when fewer than 0.5 s remain.
            if (this.worldData.KOCameraTimer > this.stateDuration - (floatf)0.5f) {
                if (!playedKOOutSound) {
                    playedKOOutSound = true;
                    AudioHandler.PlaySfx(Sfx.KO_OUT);
                    player1.PlayVoice(Voice.SCORE);
                }
            }
        }
    }

    /// <summary>
    /// Enters a KO camera shot: resets the shot timer and sets the shot's duration, and for some
    /// shots its field of view and random roll. DONE puts the handler holders back at the origin,
    /// unpauses time and hides the KO rig; the multi-shot states also place the camera. The
    /// resulting camera position, rotation and field of view are stored in lastPos, lastRot and
    /// lastFov.
    /// </summary>
    public void SetKOCamState(KOCamState state) {
        if (GameSettings.isOnline) {
            return;
        }

        this.worldData.koCamState = state;
        this.worldData.KOCameraTimer = (floatf)0;
        switch (state) {
            case KOCamState.DONE:
                this.effectHandler.holder.transform.position = Vector3.zero;
                this.itemHandler.holder.transform.position = Vector3.zero;
                this.powerupHandler.holder.transform.position = Vector3.zero;
                GameStatesGame.SetTimePause(false);
                this.playerHandler.SetKOCamShadowColor(false);
                KOCam.GetComponent<Camera>().depth = -50f;
                KOCam.GetComponent<Camera>().cullingMask = 0;
                KOCamBG.GetComponent<Camera>().depth = -50f;
                KOCamBG.GetComponent<Camera>().cullingMask = 0;
                KOCamSpark.SetActive(false);
                KOCamBGBeams.SetActive(false);
                KOCamBGCircle.SetActive(false);
                tfLetterBoxTop.gameObject.SetActive(false);
                tfLetterBoxBottom.gameObject.SetActive(false);
                break;
            case KOCamState.SHOW_VICTIM:
                KOCam.GetComponent<Camera>().fieldOfView = 70f;
                // The integer overload of Random.Range excludes the maximum, so the roll is a
                // whole degree from -20 to 19.
                this.randomTilt = Random.Range(-20, 20);
                // Shot durations are in seconds; at 60 FPS, 0.7 s is about 42 paused steps.
                this.stateDuration = (floatf)0.7m;
                break;
            case KOCamState.MOVE_TO_WINNER:
                this.stateDuration = (floatf)0.42m;
                break;
            case KOCamState.STAY_AT_WINNER:
                this.stateDuration = (floatf)1.2m;
                break;
            case KOCamState.RETURN:
                this.stateDuration = (floatf)0.17m;
                break;
            case KOCamState.TURNAROUND:
                this.randomTilt = Random.Range(-12, 12);
                KOCam.GetComponent<Camera>().fieldOfView = 50f;
                this.stateDuration = (floatf)3m;
                break;
            case KOCamState.HEAD_PAN1:
                Quaternion rotation = KOCam.transform.rotation;
                rotation.SetLookRotation(Vector3.forward, Vector3.up);
                KOCam.GetComponent<Camera>().fieldOfView = 30f;
                this.stateDuration = (floatf)1.5m;
                break;
            case KOCamState.HEAD_PAN2:
                this.stateDuration = (floatf)1.5m;
                break;
            case KOCamState.MULTI_SHOT1:
            case KOCamState.MULTI_SHOT2:
            case KOCamState.MULTI_SHOT3:
                this.randomTilt = Random.Range(-30, 30);
                KOCam.GetComponent<Camera>().fieldOfView = 50f;
                this.stateDuration = (floatf)0.75m;

                // The multi-shot camera sits 1.9 units around the victim. angleX (0 to 359) picks
                // the direction around the vertical axis, and the cosine of angleY (70 to 109)
                // sets the height, about +0.65 to -0.62 units after scaling.
                Vector3 middle = (Vector3)playerHandler.GetPlayerEntity(this.KOVictim).GetPosition();
                float angleX = Random.Range(0, 360);
                if (state == KOCamState.MULTI_SHOT1) {
                    this.firstAngleX = angleX;
                }
                else if (state == KOCamState.MULTI_SHOT2) {
                    // The second shot rerolls until it is at least 28 degrees from the first, and
                    // the third must also keep that distance from the second. The gap is the plain
                    // difference of the two degree values.
                    while (Mathf.Abs(this.firstAngleX - angleX) < 28) {
                        angleX = Random.Range(0, 360);
                    }
                }
                else if (state == KOCamState.MULTI_SHOT3) {
                    while (Mathf.Abs(this.firstAngleX - angleX) < 28
                        || Mathf.Abs(this.previousAngleX - angleX) < 28) {
                        angleX = Random.Range(0, 360);
                    }
                }
                this.previousAngleX = angleX;
                float angleY = Random.Range(70, 110);
                Vector3 offset = Vector3.zero;
                offset.x = Mathf.Cos(angleX * Mathf.Deg2Rad);
                offset.z = -Mathf.Sin(angleX * Mathf.Deg2Rad);
                offset.y = Mathf.Cos(angleY * Mathf.Deg2Rad);
                offset *= 1.9f;
                this.KOCam.transform.position = middle + offset;
                this.KOCam.transform.LookAt(middle);
                this.KOCam.transform.rotation = Quaternion.Euler(KOCam.transform.rotation.eulerAngles + new Vector3(0, 0, this.randomTilt));
                break;
            case KOCamState.STANDBY:
                break;
        }
        lastPos = this.KOCam.transform.position;
        lastRot = this.KOCam.transform.rotation;
        lastFov = this.KOCam.GetComponent<Camera>().fieldOfView;
    }

    //we save the current gameplay so we can animate for slomo
    //great hack :nice:
    public void ReadyKOCam() {
        // Takes a snapshot of the world that a later ActivateKOCamMode rewinds to. It is skipped
        // online or when the ball flies slower than 40, the same speed threshold ActivateKOCamMode
        // checks.
        if (GameSettings.isOnline) {
            return;
        }

        if (BallHandler.instance.GetBall(0).GetPixelFlySpeed(true) < 40) {
            return;
        }

        this.SaveState();
    }

    /// <summary>
    /// Starts the KO cinematic for the knocked-out player. It returns early online, during the
    /// attract sequence, when the ball is slower than 40, when the last hitter is the DUMMY
    /// character, or while the MULTIBALL powerup is active. Otherwise it rewinds to the ReadyKOCam
    /// snapshot, pauses time, disallows pausing, raises the KO cameras, shows the effects rig,
    /// separates overlapping players and picks the first shot.
    /// </summary>
    public void ActivateKOCamMode(int playerNum) {
        if (GameSettings.isOnline || GameStatesGame.attractSequence) {
            return;
        }

        if (ballHandler.GetBall(0).GetPixelFlySpeed(true) < 40 ||
            ballHandler.GetBall(0).GetLastPlayerHitter().character == Character.DUMMY) {
            return;
        }

        if (this.powerupHandler.PowerupIs(Powerup.MULTIBALL)) {
            return;
        }

        // LoadState restores the snapshot and runs one FrameUpdate, so the cinematic shows the
        // world from just after the snapshot was taken.
        this.LoadState();
        this.playedKOOutSound = false;
        AudioHandler.PlaySfx(Sfx.KO_IN);
        GameStatesGame.instance.pauseAllowed = false;
        GameStatesGame.SetTimePause(true);

        this.KOCamActive = true;
        //move original gameplay away
        this.effectHandler.holder.transform.position = Vector3.one * -10000f;
        this.itemHandler.holder.transform.position = Vector3.back * -10000f;
        this.powerupHandler.holder.transform.position = Vector3.back * -10000f;
        KOVictim = playerNum;
        Rect viewport = UIScreen.CalcCamViewport();
        // Depth 10 and 9 draw the KO camera over its background camera. Layers 8 and 13 are added
        // to the KO camera's mask and layer 17 to the background camera's, and both cameras use
        // the same viewport as the game view.
        KOCam.GetComponent<Camera>().depth = 10f;
        KOCam.GetComponent<Camera>().cullingMask |= 1 << 8;
        KOCam.GetComponent<Camera>().cullingMask |= 1 << 13;
        KOCam.GetComponent<Camera>().rect = viewport;
        KOCamBG.GetComponent<Camera>().depth = 9f;
        KOCamBG.GetComponent<Camera>().cullingMask |= 1 << 17;
        KOCamBG.GetComponent<Camera>().rect = viewport;
        tfLetterBoxTop.gameObject.SetActive(true);
        tfLetterBoxBottom.gameObject.SetActive(true);

        this.KOCam.transform.position = this.gameCamera.position;
        KOCamBG.GetComponent<Camera>().fieldOfView = 80f;
        curLetterboxSize = 1f;

        //we first check if we are going to set up a close-up shot, otherwise we will set up a multishot
        PlayerEntity player1 = ballHandler.GetBall(0).GetLastPlayerHitter();
        PlayerEntity player2 = playerHandler.GetPlayerEntity(this.KOVictim);
        Vector2f player2Pos = player2.GetPosition();
        Vector2f player1Pos = player1.GetPosition();
        // The distance from the winner to the victim decides the first shot below.
        Vector2f distance = player2Pos - player1Pos;
        this.playerHandler.SetKOCamShadowColor(true);
        if (shadowPlane != null) 
            shadowPlane.SetActive(false);
        shadowPlaneKOCam.SetActive(true);

        this.playerHandler.SetPlayerOutlinesTight(true);

        //engage position of KOCam!
        this.KOCamSpark.SetActive(true);
        this.KOCamSpark.transform.rotation = Random.rotation;
        this.KOCamSpark.transform.position = (Vector2)ballHandler.GetBall(0).GetPosition();

        this.KOCamBGCircle.transform.position = (Vector2)player2.GetPosition();
        this.KOCamBGCircle.transform.LookAt(KOCam.transform);
        this.KOCamBGCircle.SetActive(true);

        this.KOCamBGBeams.transform.position = (Vector2)player2.GetPosition();
        this.KOCamBGBeams.transform.LookAt(player1.tf);
        this.KOCamBGBeams.SetActive(true);

        BallHandler.instance.GetBall(0).SizeToSpeed(40, "main"); 
        OnKOCamToggle.Invoke(true);
        // Overlapping move boxes are pushed apart before the first shot is chosen.
        SeperateCharacters(player1, player2);

        //do multishot sometimes
        if (floatf.Abs(distance.x) > (floatf)2.1m || floatf.Abs(distance.y) > (floatf)1.5m) {
            if (Random.value > 0.33f) {
                this.SetKOCamState(KOCamState.SHOW_VICTIM);
            }
            else {
                this.SetKOCamState(KOCamState.MULTI_SHOT1);
            }
        }
        else if (!player1.moveBox.IntersectsVertical(player2.moveBox, true, true) && player1.moveBox.IntersectsHorizontal(player2.moveBox, true, true)) {
            this.SetKOCamState(KOCamState.SHOW_VICTIM);
        }
        else {
            if (Random.value > 0.88f) {
                this.SetKOCamState(KOCamState.SHOW_VICTIM);
            }
            if (Random.value > 0.88f) {
                this.SetKOCamState(KOCamState.MULTI_SHOT1);
            }
            else {
                this.SetKOCamState(KOCamState.TURNAROUND);
            }
        }
    }

    /// <summary>
    /// Boss winners get the camera twice as far back (-2.2 in z) and Electro winners 1.5 times as
    /// far (-1.65); all others use the base -1.1.
    /// </summary>
    private Vector3 WinnerKOCamOffset(PlayerEntity winner) {
        switch (winner.character) {
            case Character.BOSS:
                return this.winnerOffset * 2f;
            case Character.ELECTRO:
                return this.winnerOffset * 1.5f;
            default:
                return this.winnerOffset;
        }
    }

    /// <summary>
    /// If the two move boxes overlap, pushes the attacker out to its own side of the victim, just
    /// clear of touching thanks to the 1.01 factor. Example: with the victim at x 0, both half
    /// widths 0.3 and the attacker at -0.1, dir is 1.01 and the attacker's new x is -0.606. If they
    /// still overlap after clamping to the stage, the victim is moved too, and the ball is shifted
    /// by the victim's displacement so it keeps its place relative to the victim.
    /// </summary>
    private void SeperateCharacters(PlayerEntity pPlayer1, PlayerEntity pPlayer2) {
        if (pPlayer1.moveBox.Intersects(pPlayer2.moveBox)) {
            Vector2f player1Pos = pPlayer1.GetPosition();
            Vector2f player2Pos = pPlayer2.GetPosition();
            print("intersecting players");
            floatf dir = 1.01f;
            if (player1Pos.x > player2Pos.x) {
                dir = -1.01f;
            }
            //shove attacker box only
            pPlayer1.SetPositionX(player2Pos.x + (pPlayer2.moveBox.bounds.extents.x * -dir) + (pPlayer1.moveBox.bounds.extents.x * -dir));
            // Clamping can push the attacker back into the victim near a wall, which is why the
            // overlap is tested again.
            pPlayer1.ClampWithinStage();
            pPlayer1.UpdateUnityTransform();
            player1Pos = pPlayer1.GetPosition();
            if (pPlayer2.moveBox.Intersects(pPlayer1.moveBox)) {
                print("victim shove");
                pPlayer2.SetPositionX(player1Pos.x + (pPlayer1.moveBox.bounds.extents.x * -dir) + (pPlayer2.moveBox.bounds.extents.x * dir));
                pPlayer2.ClampWithinStage();
                pPlayer2.UpdateUnityTransform();
                //move ball with player2
                ballHandler.GetBall(0).SetPosition(ballHandler.GetBall(0).GetPosition() + (pPlayer2.GetPosition() - player2Pos));
                ballHandler.GetBall(0).UpdateUnityTransform();
            }
        }
    }

    /// <summary>
    /// Ends the cinematic. It clears KOCamActive first so UpdateKOCamera stops, plays the kill
    /// sound and lets SetKOCamState(DONE) restore the holders, time and the rig. It then re-enables
    /// pausing, parks the KO camera off screen, restores the shadow planes and outlines, and drops
    /// both KO cameras back to depth -50 with an empty mask.
    /// </summary>
    public void DeactivateKOCamMode() {
        if (GameSettings.isOnline) {
            return;
        }

        this.KOCamActive = false;

        AudioHandler.PlaySfx(Sfx.KILL);
        //give original gameplay back
        this.effectHandler.holder.transform.position = Vector3.zero;
        this.SetKOCamState(KOCamState.DONE);
        GameStatesGame.SetTimePause(false);
        GameStatesGame.instance.pauseAllowed = true;
        this.KOCam.transform.position = (Vector2)OFF_SCREEN_POSITION;
        if (shadowPlane != null)
            shadowPlane.SetActive(true);
        shadowPlaneKOCam.SetActive(false);
        this.playerHandler.SetPlayerOutlinesTight(false);
        KOCam.GetComponent<Camera>().depth = -50f;
        KOCam.GetComponent<Camera>().cullingMask = 0;
        KOCamBG.GetComponent<Camera>().depth = -50f;
        KOCamBG.GetComponent<Camera>().cullingMask = 0;
        OnKOCamToggle.Invoke(false);
    }

    public bool PointInStageCollision(Vector2f pos) {
        // A point collides if it is inside a block or outside or on the stage edge; both checks
        // use inclusive bounds.
        return PointInStageBlock(pos) || PointOutsideOrOnEdgeStage(pos);
    }

    //super naive way, but basically this checks if the point is inside any of the stage blocks
    public bool PointInStageBlock(Vector2f pos) {
        // Linear scan over all blocks with inclusive edges; with an empty list, no point is in a
        // block.
        foreach (Boundsf stageBlock in stageBlockList) {
            if (pos.x <= stageBlock.max.x && pos.x >= stageBlock.min.x &&
                pos.y <= stageBlock.max.y && pos.y >= stageBlock.min.y) {
                return true;
            }
        }
        return false;
    }

    public bool PointOutsideOrOnEdgeStage(Vector2f pos) {
        // Points exactly on an edge count as outside, e.g. an x equal to stageMax.x returns true.
        if (pos.x >= stageMax.x || pos.x <= stageMin.x || pos.y >= stageMax.y || pos.y <= stageMin.y) {
            return true;
        }
        return false;
    }

    //super naive way, but basically this moves any pos that is withing a stageblock to the edge, this is pretty precise but with a epsilon, 
    //it seems to give inaccuracies is some extreme cases, like point dead center, but who really wants to move to the exact center.
    public Vector2f GetPosAtStageEdgeNoCollision(Vector2f pos, Side side) {
        // Sets one coordinate to the chosen stage edge, then moves it out of any block containing
        // it to that block's face on the stage-center side. Example: with a right edge at 8 and a
        // block from x 7 to 8 covering the point's y, the result is x 7. This is a single pass in
        // list order, so a block earlier in the list is not rechecked after a later one moves the
        // point.
        if (side == Side.RIGHT) {
            pos.x = stageMax.x;
            foreach (Boundsf stageBlock in stageBlockList) {
                if (pos.x <= stageBlock.max.x && pos.x >= stageBlock.min.x &&
                    pos.y <= stageBlock.max.y && pos.y >= stageBlock.min.y) {
                    pos.x = stageBlock.min.x;
                }
            }
        }
        else if (side == Side.LEFT) {
            pos.x = stageMin.x;
            foreach (Boundsf stageBlock in stageBlockList) {
                if (pos.x <= stageBlock.max.x && pos.x >= stageBlock.min.x &&
                    pos.y <= stageBlock.max.y && pos.y >= stageBlock.min.y) {
                    pos.x = stageBlock.max.x;
                }
            }
        }
        else if (side == Side.DOWN) {
            pos.y = stageMin.y;
            foreach (Boundsf stageBlock in stageBlockList) {
                if (pos.x <= stageBlock.max.x && pos.x >= stageBlock.min.x &&
                    pos.y <= stageBlock.max.y && pos.y >= stageBlock.min.y) {
                    pos.y = stageBlock.max.y;
                }
            }
        }
        else if (side == Side.UP) {
            pos.y = stageMax.y;
            foreach (Boundsf stageBlock in stageBlockList) {
                if (pos.x <= stageBlock.max.x && pos.x >= stageBlock.min.x &&
                    pos.y <= stageBlock.max.y && pos.y >= stageBlock.min.y) {
                    pos.y = stageBlock.min.y;
                }
            }
        }

        return pos;
    }

    void OnDrawGizmos() {
        // Editor gizmos are drawn only for the gameplay camera's view: the stage blocks always,
        // and with drawDebug also the volleyball net box, the stage outline in yellow and the
        // block being created in black.
        if (Camera.current != GameCamera.gameplayCam) return;

        foreach (Boundsf blockBounds in stageBlockList) {
            Gizmos.DrawCube((Vector2)blockBounds.center, (Vector2)blockBounds.size);
        }

        if (!drawDebug) 
            return;

        Gizmos.DrawCube((Vector2)volleybalNetBox.center, (Vector2)volleybalNetBox.size);

        Gizmos.color = Color.yellow;
        Gizmos.DrawWireCube((Vector2)GetStageCenter(), (Vector2)(stageMin - stageMax));

        Gizmos.color = Color.black;
        Gizmos.DrawWireCube((Vector2)creatingBlock.center, (Vector2)creatingBlock.size);
    }

    void SaveState() {
        // Copies the live worldData into a reusable snapshot object, created on first use, and
        // records the current frame number for LoadState.
        print("save " + GameStatesGame.curFrame);
        if (this.worldDataSave == null) {
            this.worldDataSave = new WorldData();
        }
        worldDataSave.Load(this.worldData, true);
        this.frameNrSaved = GameStatesGame.curFrame;
    }

    //load state and go back to that frame
    void LoadState() {
        // Copies the snapshot back into worldData when one exists, sets the frame counter back to
        // the saved frame and lets every handler rebuild from the restored data. It then runs one
        // FrameUpdate, which also moves the counter one past the saved frame.
        if (this.worldDataSave != null) {
            print("load frame " + GameStatesGame.curFrame + " ->  " + frameNrSaved);
            worldData.Load(this.worldDataSave, false);
        }

        GameStatesGame.SetCurFrame(this.frameNrSaved);
        LoadedState();
        FrameUpdate();
    }

    /// <summary>
    /// Tells each handler that its data was replaced; it runs after worldData is loaded, with
    /// players handled before the ball.
    /// </summary>
    public void LoadedState() {
        playerHandler.LoadedState();
        ballHandler.LoadedState();
        effectHandler.LoadedState();
        powerupHandler.LoadedState();
        itemHandler.LoadedState();
    }

    public static int GetTimeLeftSecs() {
        // Whole seconds by integer division of frames: 7199 frames left at 60 FPS reads as 119.
        return instance.worldData.timeLeft / FPS;
    }

    public static void SetTimeRunning(bool running) {
        // Starts or stops the match clock that FrameUpdate ticks; World.instance and its worldData
        // must already exist.
        instance.worldData.isTimeRunning = running;
    }
}
