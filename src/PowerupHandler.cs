/*
 * Runs the powerup slot machine as a timer-driven state machine whose state lives in
 * PowerupHandlerData. Init decides whether powerups play at all, and UpdatePowerupHandler lowers
 * the shared timer by World.FDELTA_TIME each update, moving through hiding, coming in, idling,
 * rolling, showing a result and a powerup being live in the match. IsInPowerupSlot lets callers
 * test a box against the slot, and StartPowerupSlot starts the roll; DeterminePowerup then picks
 * from a weighted pool, and ActivatePowerup hands the ball to the last hitter.
 * OnReleasePowerupBall moves the powerup from its start phase to its active phase when that player
 * throws. Every state change and update ends by syncing the collision box and the slot entity to
 * powerupData.slotPosition.
 */
using UnityEngine;
using System.Collections.Generic;

public class PowerupHandler : Handler {

    private Box slotBox;
    private Renderer slotMachineRenderer;
    public PowerupHandlerData powerupData;
    public static PowerupHandler instance;
    private Vector2f startPos;
    private SlotMachineEntity slotMachineEntity;
    private GameObject _powerupGlowEffect;
    /// <summary>
    /// Index arguments for ControlledRandom, one per random decision; DecideToComeInThisBurst and
    /// ResetSlotMachine pass 6 and 2 as literals, which equal randomIndexComeThisBurst and
    /// randomIndexSlotMachineX.
    /// </summary>
    public const int randomIndexAngle = 0;
    public const int randomIndexSlotMachineWait = 1;
    public const int randomIndexSlotMachineX = 2;
    public const int randomIndexSlotMachineStartDirection = 3;
    public const int randomIndexPowerupChoice = 4;
    public const int randomIndexUltra = 5;
    public const int randomIndexComeThisBurst = 6;
    
    /// <summary>
    /// Texture scroll position of the rolling reel; it is kept on the handler and not in
    /// powerupData, so it is neither packed nor loaded and only affects the visual.
    /// </summary>
    private float rollingX;
    private float rollingY;
    /// <summary>
    /// Seconds the reel rolls before RESULT is entered.
    /// </summary>
    private floatf rollingDuration = 1.5f;
    /// <summary>
    /// Seconds the result symbol shows before the powerup is activated.
    /// </summary>
    private floatf resultDuration = 1.0f;
    /// <summary>
    /// Ball fly speed in pixels at or above which the hidden slot's countdown is paused.
    /// </summary>
    private int appearBelowSpeed = 80;
    /// <summary>
    /// Horizontal slot speed in world units per second while IDLE.
    /// </summary>
    private floatf moveSpeed = 2;
    /// <summary>
    /// Distance in pixels from each stage edge, converted with World.FPIXEL_SIZE, at which the
    /// moving slot turns back.
    /// </summary>
    private floatf margin = 100;

    public void Awake() {
        
        GameStates.CheckSingleton(this, ref instance);
    }

    public override void Init(object data) {
        
        holderTypeName = "Powerups";
        base.Init(data);
        powerupData = data as PowerupHandlerData;
        // Only startPos.y is used later: the slot always appears half a unit below the stage top,
        // while x is rerolled in ResetSlotMachine.
        startPos = new Vector2f(world.GetStageCenter().x, world.stageMax.y - 0.5f);
        slotBox = new Box(powerupData.slotPosition, Vector2f.zero, Vector2f.one, BoxType.OTHER);
        // The entity is created, and startPos computed, before ResetSlotMachine runs, because it
        // reads startPos.y and AlignSlotMachine moves slotMachineEntity.
        slotMachineEntity = new GameObject().AddComponent<SlotMachineEntity>();
        slotMachineEntity.Init(powerupData.slotMachineData);
        slotMachineRenderer = slotMachineEntity.GetVisual("main").mainRenderer;
        ResetSlotMachine();

        // Powerups are kept out by the debug NONE setting, the game settings, volleyball,
        // strikers, training and tutorial modes, and boss or shadow fights; UpdatePowerupHandler
        // never leaves NOT_IN_GAME.
        if (DebugSettings.instance.powerups == Powerup.NONE || !GameSettings.current.havePowerups || GameSettings.current.gameMode == GameMode.VOLLEYBALL ||
            GameSettings.current.gameMode == GameMode.STRIKERS || GameSettings.current.gameMode == GameMode.TRAINING || 
            GameSettings.current.gameMode == GameMode.TUTORIAL || GameStatesGame.isBossFight || GameStatesGame.isShadowFight) {
            
            SetPowerupState(PowerupState.NOT_IN_GAME);
        }
        else {
            // Otherwise the first burst's come-in roll is made and the slot hides with a random 10
            // to 20 second countdown.
            DecideToComeInThisBurst();
            SetPowerupState(PowerupState.HIDE_AND_WAIT);
        }
    }

    /// <summary>
    /// Enters a state and sets up its timer and animation; UpdatePowerupHandler then counts the
    /// timer down and moves on when it reaches zero.
    /// </summary>
    public void SetPowerupState(PowerupState state) {
        var oldState = powerupData.state;
        powerupData.state = state;

        switch (powerupData.state) {
            case PowerupState.COMING_IN:

                ResetSlotMachine();
                // COMING_IN lasts 3 seconds; ActivateBox enables the slot box only for the last
                // second of it.
                powerupData.timer = 3;
                PlayAnim("in");
                break;

            case PowerupState.IDLE:

                PlayAnim("idle");
                // The slot stays up and moves for 12 seconds unless it is hit or hidden earlier.
                powerupData.timer = 12;
                break;

            case PowerupState.ROLLING:
                
                // Zeroing the velocity stops the slot where the ball entered it, because
                // ApplyVelocitySlotMachine applies the velocity every update.
                powerupData.slotVelocity = 0;
                PlayAnim("getBall");
                powerupData.timer = rollingDuration;
                AudioHandler.PlaySfx(Sfx.POWERUP_INSERT);
                break;

            case PowerupState.RESULT:

                // DeterminePowerup runs on entry, so the symbol shown during RESULT and the
                // powerup activated when its timer ends are the same choice.
                DeterminePowerup();
                PlayAnim("result");
                powerupData.timer = resultDuration;
                AudioHandler.PlaySfx(Sfx.POWERUP_RESULT);
                break;

            case PowerupState.POWERUP_IN_MATCH:

                PlayAnim("out");
                // ActivatePowerup has already set phase START and the timer in the RESULT update;
                // this sets the match duration to 8 seconds again.
                powerupData.timer = 8;

                // Bombs spawn at the slot: a single bomb, or for TRIPLE_BOMB three bombs at x
                // offsets 0, +4 and -4.
                if (powerupData.powerup == Powerup.BOMB) {
                    ItemHandler.instance.SpawnItem(ItemType.BOMB, powerupData.slotPosition);
                } else if (powerupData.powerup == Powerup.TRIPLE_BOMB) {
                    ItemHandler.instance.SpawnItem(ItemType.BOMB, powerupData.slotPosition - new Vector2f(0, 0));
                    ItemHandler.instance.SpawnItem(ItemType.BOMB, powerupData.slotPosition + new Vector2f(4, 0));
                    ItemHandler.instance.SpawnItem(ItemType.BOMB, powerupData.slotPosition + new Vector2f(-4, 0));
                }

                break;

            case PowerupState.POWERUP_TIME_OVER:
            case PowerupState.POWERUP_BURST_OVER:
                // Both endings wait 3 seconds before hiding, strip the powerup from players and
                // restore ball 0's regular material, undoing the super materials set in
                // ActivatePowerup.
                powerupData.timer = 3;
                
                PlayerHandler.instance.RemovePowerups();
                
                if (powerupData.powerup == Powerup.BOMB || powerupData.powerup == Powerup.TRIPLE_BOMB) {
                    // Bomb powerups put ball 0 away in ActivatePowerup, so Rules is told through
                    // PowerupIsOverWithoutBall.
                    Rules.current.PowerupIsOverWithoutBall();
                }
                
                BallHandler.instance.GetBall(0).transform.Find("main/ballMesh_MainRenderer").GetComponent<Renderer>().material = Assets.LoadFromBundle<Material>(BundleType.GAME, "ballMat");
                break;

            case PowerupState.HIDE_AND_WAIT:

                powerupData.slotVelocity = 0;
                // Coming from IDLE the slot is visible and plays its exit; from any other state it
                // just switches off.
                if (oldState == PowerupState.IDLE)
                    PlayAnim("out");
                else
                    PlayAnim("off");

                // Random wait between 10 and 20 seconds, which UpdatePowerupHandler may pause.
                powerupData.timer = ControlledRandom.GetF(randomIndexSlotMachineWait, 10f, 20f);
                break;

            case PowerupState.STANDBY:
            case PowerupState.NOT_IN_GAME:

                PlayAnim("off");
                break;
        }

            // The box flag and position are refreshed here so a state change takes effect without
            // waiting for the next update.
            ActivateBox();

        AlignSlotMachine();
    }

    public void BurstEnds() {

        DecideToComeInThisBurst();
        
        // Re-entering HIDE_AND_WAIT draws a fresh 10 to 20 second wait, so a countdown that ran
        // out while dontComeInThisBurst was set does not bring the slot in at once.
        if (powerupData.state == PowerupState.HIDE_AND_WAIT)
            SetPowerupState(PowerupState.HIDE_AND_WAIT);

        // PowerupIs(Powerup.NONE) is true outside POWERUP_IN_MATCH, so only a live powerup is
        // ended here.
        if (!PowerupIs(Powerup.NONE))
            SetPowerupState(PowerupState.POWERUP_BURST_OVER);
    }
    
    public void DecideToComeInThisBurst() {
        
        // True when the draw exceeds .65; while it is set, HIDE_AND_WAIT never brings the slot in.
        powerupData.dontComeInThisBurst = ControlledRandom.GetF(6) > .65f;
    }

    /// <summary>
    /// Ends the powerup on its timer and lets BallHandler react; the early-ending paths in
    /// UpdatePowerupInMatch enter POWERUP_TIME_OVER without this BallHandler call.
    /// </summary>
    public void PowerupTimeUp() {

        SetPowerupState(PowerupState.POWERUP_TIME_OVER);
        BallHandler.instance.PowerupTimeUp();
    }

    public void ActivateBox() {

        // Example: COMING_IN starts with timer 3, so the box turns on after 2 seconds and stays on
        // through IDLE.
        powerupData.slotBoxActive = powerupData.state == PowerupState.IDLE || (powerupData.state == PowerupState.COMING_IN && powerupData.timer <= 1);
    }

    /// <summary>
    /// The timer is decremented before the switch, so each state's checks see the time already
    /// spent this step.
    /// </summary>
    public void UpdatePowerupHandler() {

        powerupData.timer -= World.FDELTA_TIME;
        BallEntity ball = BallHandler.instance.GetBall(0);

        switch (powerupData.state) {

            case PowerupState.COMING_IN:
                
                // If the rally stops or only one team remains, the slot gives up coming in and
                // hides again.
                if (!ball.IsActivelyInMatch() || PlayerHandler.SingleTeamLeftAlive(true)) {
                    SetPowerupState(PowerupState.HIDE_AND_WAIT);
                    break;
                }

                if (powerupData.timer <= 0)
                    SetPowerupState(PowerupState.IDLE);

                break;

            case PowerupState.IDLE:

                MovePowerupSlot();
                bool hideAnyway = !ball.IsActivelyInMatch() || PlayerHandler.SingleTeamLeftAlive(true);
                
                // The debug constant-slot flag stops match conditions from hiding the slot, but
                // the 12 second timer still hides it.
                if (DebugSettings.instance.constantPowerupSlot)
                    hideAnyway = false;

				if (powerupData.timer <= 0 || hideAnyway)
                {

                    SetPowerupState(PowerupState.HIDE_AND_WAIT);
                }
                break;

            case PowerupState.ROLLING:
                
                // The reel scroll uses Unity frame time: rollingY climbs 1.85 per second and, past
                // 0.8, wraps to 0 while rollingX moves a third of the texture across, about every
                // 0.43 seconds.
                rollingY += Time.deltaTime * 1.85f;

                if (rollingY > 0.8f)
                {
                    rollingY = 0;
                    rollingX += 0.33333334f;
                }

                slotMachineRenderer.materials[1].SetTextureOffset("_MainTex", new Vector2(rollingX, rollingY));

                if (powerupData.timer <= 0)
                    SetPowerupState(PowerupState.RESULT);

                break;

            case PowerupState.RESULT:
                
                // Maps the chosen powerup's enum value to a texture cell a third wide and 0.2
                // high: values 0 to 3 use column 0, 4 to 7 column 1, 8 and up column 2, and the
                // row is the value within its group of four; value 5 gives column 1, row 1, offset
                // (0.333, -0.2).
                float ioffsetX = 0;
                
                if ((int)powerupData.powerup > 7) {
                    ioffsetX = 2;
                } else if ((int)powerupData.powerup > 3) {
                    ioffsetX = 1;
                }
                
                float ioffsetY = (int)powerupData.powerup;
                
                if (ioffsetY > 7) {
                    ioffsetY -= 8;
                } else if (ioffsetY > 3) {
                    ioffsetY -= 4;
                }
                
                ioffsetX *= 0.33333334f;
                ioffsetY *= 0.2f;

                slotMachineRenderer.materials[1].SetTextureOffset("_MainTex", new Vector2(ioffsetX, -ioffsetY));

                if (powerupData.timer <= 0) {
                    // The powerup goes, in phase START, to the player recorded by DeterminePowerup
                    // before the match state begins.
                    ActivatePowerup(powerupData.powerup, PowerupPhase.START, BallHandler.instance.GetBall(0), PlayerHandler.instance.GetPlayerEntity(powerupData.powerupPlayerIndex));
                    SetPowerupState(PowerupState.POWERUP_IN_MATCH);
                }
                break;

            case PowerupState.POWERUP_IN_MATCH:

                UpdatePowerupInMatch();
                break;

            case PowerupState.POWERUP_TIME_OVER:
                
                if (powerupData.timer <= 0)
                    SetPowerupState(PowerupState.HIDE_AND_WAIT);

                break;

            case PowerupState.POWERUP_BURST_OVER:
                
                if (powerupData.timer <= 0)
                    SetPowerupState(PowerupState.HIDE_AND_WAIT);
                
                break;

            case PowerupState.HIDE_AND_WAIT:

                // With the debug constant slot the slot is sent straight back in, and the rest of
                // this case then sees COMING_IN's 3 second timer.
                if (DebugSettings.instance.constantPowerupSlot)
                    SetPowerupState(PowerupState.COMING_IN);
                
                // While the slot sits out this burst the timer keeps falling but is never checked,
                // so nothing happens until BurstEnds rerolls.
                if (powerupData.dontComeInThisBurst)
                    break;
                
                // The else-if chain adds back this step's decrement at most once, pausing the
                // countdown while the ball is out of play, being served or ready, flying at 80
                // pixel speed or faster, only one team is alive, or someone could be knocked out
                // on HP.
                if (!ball.IsActivelyInMatch()) {
                    powerupData.timer += World.FDELTA_TIME;
                }
                else if (ball.GetIsServing()) {
                    powerupData.timer += World.FDELTA_TIME;
                }
                else if (ball.ballData.ballState == BallState.READY) {
                    powerupData.timer += World.FDELTA_TIME;
                }
                else if (ball.GetPixelFlySpeed(true) >= appearBelowSpeed) {
                    powerupData.timer += World.FDELTA_TIME;
                }
                else if (PlayerHandler.SingleTeamLeftAlive(true)) {
                    powerupData.timer += World.FDELTA_TIME;
                }
                else if (PlayerHandler.SomeoneCouldDieWithHP()) {
                    powerupData.timer += World.FDELTA_TIME;
                }

                if (powerupData.timer <= 0)
                    SetPowerupState(PowerupState.COMING_IN);

                break;
            
            case PowerupState.STANDBY:
                
                if (DebugSettings.instance.constantPowerupSlot)
                    SetPowerupState(PowerupState.COMING_IN);

                break;
            
            case PowerupState.NOT_IN_GAME:
                
                break;
        }

			ActivateBox ();
        
        // The box flag follows the state just reached, then the position moves by the velocity,
        // and both are pushed to the box and entity before the entity animates.
        ApplyVelocitySlotMachine ();
		AlignSlotMachine ();
        slotMachineEntity.UpdateEntity ();
    }

    void ApplyVelocitySlotMachine ()
    {
        // Velocity is zeroed on reset, ROLLING and HIDE_AND_WAIT, and set only by MovePowerupSlot.
        powerupData.slotPosition.x += powerupData.slotVelocity * World.FDELTA_TIME;    
    }

    void AlignSlotMachine ()
    {
        slotBox.active = powerupData.slotBoxActive;
        slotBox.SetPosition(powerupData.slotPosition);
        slotMachineEntity.SetPosition (powerupData.slotPosition);
    }

    private void UpdatePowerupInMatch() {
        // While any bomb item exists the timer is held at 2, so a bomb powerup ends 2 seconds
        // after the last bomb is gone.
        if (powerupData.powerup == Powerup.BOMB || powerupData.powerup == Powerup.TRIPLE_BOMB) {
            if (ItemHandler.instance.ActiveBombItems() == 0) {
                if (powerupData.timer <= 0)
                    SetPowerupState(PowerupState.POWERUP_TIME_OVER);
            }
            else {
                powerupData.timer = 2;
            }

            return;
        }

        // A start-phase powerup whose ball is in hitstun is held at 1 second so it cannot expire
        // meanwhile.
        if (InStartPhase() && BallHandler.instance.GetBall(0).ballData.ballState == BallState.HITSTUN) {
            powerupData.timer = 1;
        }

        if (powerupData.timer <= 0) {
            PowerupTimeUp();
        }
        else if (BallHandler.instance.NoBallsActivelyInMatch() || PlayerHandler.SingleTeamLeftAlive(false)) {
            SetPowerupState(PowerupState.POWERUP_TIME_OVER);
        }
    }

    public bool GetKeepPowerupSlotInView() {

        // While the slot is coming in or idle, the camera keeps it in view.
        return powerupData.state == PowerupState.COMING_IN || powerupData.state == PowerupState.IDLE;
    }
    
    public bool GetFocusIsOnPowerupSlot() {

        // While the slot is rolling or showing its result, the camera focuses on it.
        return powerupData.state == PowerupState.ROLLING || powerupData.state == PowerupState.RESULT;
    }
    
    public Boundsf GetBoundsForCameraShowingPowerup() {
        
        // Pads the slot box by 1.2 units on the low sides and 0.6 on the high sides, then
        // stretches the top to the stage top; a box from (0,10) to (1,11) with stage top 15 gives
        // center (0.2, 11.9) and size (2.8, 6.2).
        Vector2f min = slotBox.bounds.min - Vector2f.one * 1.2f;
        Vector2f max = slotBox.bounds.max + Vector2f.one * .6f;
        max.y = world.stageMax.y;
        Boundsf bounds = new Boundsf((max + min) / 2, max - min);
        return bounds;
    }

    public void ResetSlotMachine() {
        
        // Random x starting 2 units inside the left edge: stageMin.x 0, stageSize.x 20 and a draw
        // of 0.5 give 2 + 0.5 * 18 = 11.
        powerupData.slotPosition = new Vector2f(world.stageMin.x + 2 + ControlledRandom.GetF(2) * (world.stageSize.x - 2), startPos.y);
        powerupData.slotBoxActive = false;
        powerupData.slotVelocity = 0;
        AlignSlotMachine();
    }
    
    /// <summary>
    /// Only chooses the velocity; ApplyVelocitySlotMachine does the moving. From rest the direction
    /// is random, and it turns inward once x passes margin pixels from an edge while still heading
    /// out.
    /// </summary>
    public void MovePowerupSlot() {
        
        floatf velocity = powerupData.slotVelocity;
        floatf x = powerupData.slotPosition.x;

        if (velocity == 0)
            velocity = ControlledRandom.GetF(randomIndexSlotMachineStartDirection) > .5f ? moveSpeed : -moveSpeed;

        if (velocity > 0 && x > World.instance.stageMax.x - World.FPIXEL_SIZE * margin) {

            velocity = -moveSpeed;
        }
        else if (velocity < 0 && x < World.instance.stageMin.x + World.FPIXEL_SIZE * margin) {

            velocity = moveSpeed;
        }

        powerupData.slotVelocity = velocity;
    }
    
    public bool IsInPowerupSlot(Box box) {

        return slotBox.Intersects(box);
    }
    
    public void StartPowerupSlot(BallEntity ball) {

        // The ball is put away before rolling starts; DeterminePowerup later places ball 0 at the
        // slot center.
        ball.SafelyPutAway();
        SetPowerupState(PowerupState.ROLLING);
    }

    /// <summary>
    /// The START phase hands the ball, stuck to the player, along with the powerup; an ACTIVE call
    /// only updates the phase and resets the timer. Every START case except the bombs needs a
    /// player.
    /// </summary>
    public void ActivatePowerup(Powerup powerup, PowerupPhase phase, BallEntity ball, PlayerEntity player = null) {

        powerupData.powerup = powerup;
        powerupData.powerupPhase = phase;

        if (phase == PowerupPhase.START) {

            powerupData.timer = 8;

            switch (powerup) {
                case Powerup.BOMB:
                case Powerup.TRIPLE_BOMB:
                    ball.SafelyPutAway();
                    break;

                case Powerup.MULTIBALL:

                    // Balls 0 and 1 both start at the slot center and stick to the player, ball 1
                    // at speed 30 and ball 0 at 20 in FPIXEL60_SIZE units.
                    for (int i = 0; i < 2; i++) {

                        var secondBall = BallHandler.instance.balls[i];
                        if (i == 1) {
                            secondBall.SetFlySpeed(30 * World.FPIXEL60_SIZE, true);
                        }
                        else {
                            secondBall.SetFlySpeed(20 * World.FPIXEL60_SIZE, true);
                        }

                        secondBall.SetPosition(slotBox.bounds.center);
                        player.GiveBall(BallState.STICK_TO_PLAYER_POWERUP, secondBall);
                    }

                    player.GivePowerup(powerup);
                    break;

                case Powerup.HEAL:
                    
                    // HEAL skips START, so InStartPhase is false and its release takes the plain
                    // path in OnReleasePowerupBall.
                    powerupData.powerupPhase = PowerupPhase.ACTIVE;
                    ball.SetFlySpeed(ball.minFlySpeed, true);
                    player.GiveBall(BallState.STICK_TO_PLAYER_POWERUP, ball);
                    player.GivePowerup(powerup);
                    break;
                
                case Powerup.SHOCK:
                case Powerup.RANDOM_ANGLE:
                case Powerup.SUPER_RANDOM_ANGLE:
                case Powerup.WARP:
                case Powerup.SUPER_WARP:

                    if (powerup == Powerup.SUPER_WARP || powerup == Powerup.SUPER_RANDOM_ANGLE) {
                        
                        // The super versions swap the ball material and fly at 250 instead of 30;
                        // entering POWERUP_TIME_OVER or POWERUP_BURST_OVER restores "ballMat" on
                        // ball 0.
                        ball.transform.Find("main/ballMesh_MainRenderer").GetComponent<Renderer>().material = Assets.LoadFromBundle<Material>(BundleType.GAME, powerup == Powerup.SUPER_WARP ? "ultraWarpBallMat" : "ultraRandomBallMat");
                        ball.SetFlySpeed(250 * World.FPIXEL60_SIZE, true);
                    }
                    else {
                        ball.SetFlySpeed(30 * World.FPIXEL60_SIZE, true);
                    }

                    player.GiveBall(BallState.STICK_TO_PLAYER_POWERUP, ball);
                    player.GivePowerup(powerup);
                    break;
                
                case Powerup.INVISIBLE:
                case Powerup.PHANTOM:
                    
                    ball.SetFlySpeed(30 * World.FPIXEL60_SIZE, true);
                    player.GiveBall(BallState.STICK_TO_PLAYER_POWERUP, ball);
                    player.GivePowerup(powerup);
                    break;
                    
                case Powerup.ULTRA_SHOT:
                    
                    ball.SetFlySpeed(500 * World.FPIXEL60_SIZE, true);
                    player.GiveBall(BallState.STICK_TO_PLAYER_POWERUP, ball);
                    player.GivePowerup(powerup);
                    break;
            }
        }
        else {
            
            // Active-phase durations: 13 seconds for multiball, 10 for the random-angle and warp
            // kinds, 8 otherwise.
            powerupData.timer = 8;
            if (powerupData.powerup == Powerup.MULTIBALL)
                powerupData.timer = 13;
            else if (powerupData.powerup == Powerup.RANDOM_ANGLE || powerupData.powerup == Powerup.SUPER_RANDOM_ANGLE || powerupData.powerup == Powerup.WARP || powerupData.powerup == Powerup.SUPER_WARP) {
                powerupData.timer = 10;
            }
        }
    }

    private void DeterminePowerup() {

        // Ball 0 is placed at the slot center before its last hitter is read.
        var ball = world.ballHandler.GetBall(0);
        ball.SetPosition(slotBox.bounds.center);
        PlayerEntity player = ball.GetLastPlayerHitter();

        List<Powerup> possiblePowerups = new List<Powerup>();

        // With no last hitter the method returns early, leaving the previous powerup and player
        // index unchanged.
        if (player == null) {
            Debug.Log("no lasthitter of the ball in powerup slot");
            return;
        }

        powerupData.powerupPlayerIndex = player.playerIndex;

        // Any player out of play removes INVISIBLE and HEAL from the pool and, when no debug
        // powerup is set, makes the super upgrade certain.
        bool someoneKotedPowerups = PlayerHandler.instance.PlayersOutOfPlay() > 0;
        Powerup testPowerup = Powerup.NONE;

        // A debug powerup other than MAX is used as is.
        if (DebugSettings.instance.powerups != Powerup.MAX) {

            testPowerup = DebugSettings.instance.powerups;
        }
        else
        {
            if (!someoneKotedPowerups) {
                AddPowerup(possiblePowerups, Powerup.INVISIBLE);
                // HEAL is added twice when the hitter has under 0.75 HP in an HP game, giving it
                // double weight.
                if (player.playerData.hp < .75f && GameSettings.current.useHP) {
                    AddPowerup(possiblePowerups, Powerup.HEAL);
                    AddPowerup(possiblePowerups, Powerup.HEAL);
                }
            }

            // AddPowerup drops the powerup chosen last, so at least five entries always remain;
            // after SHOCK, with nobody out and full HP, the pool is INVISIBLE, WARP, PHANTOM,
            // ULTRA_SHOT, RANDOM_ANGLE, MULTIBALL.
            AddPowerup(possiblePowerups, Powerup.SHOCK);
            AddPowerup(possiblePowerups, Powerup.WARP);
            AddPowerup(possiblePowerups, Powerup.PHANTOM);
            AddPowerup(possiblePowerups, Powerup.ULTRA_SHOT);
            AddPowerup(possiblePowerups, Powerup.RANDOM_ANGLE);
            AddPowerup(possiblePowerups, Powerup.MULTIBALL);

            int testRandomIndex = ControlledRandom.Get(randomIndexPowerupChoice, 0, possiblePowerups.Count);
            testPowerup = possiblePowerups[testRandomIndex];
        }

        // The upgrade is certain with someone out of play; otherwise it needs a draw below
        // ChanceOnUltra.
        bool isSuperPowerup = DebugSettings.instance.powerups == Powerup.MAX &&  (someoneKotedPowerups || ControlledRandom.GetF(randomIndexUltra) < ChanceOnUltra());

        if (isSuperPowerup) {
            if (testPowerup == Powerup.WARP)
                testPowerup = Powerup.SUPER_WARP;

            if (testPowerup == Powerup.RANDOM_ANGLE)
                testPowerup = Powerup.SUPER_RANDOM_ANGLE;

            if (testPowerup == Powerup.BOMB)
                testPowerup = Powerup.TRIPLE_BOMB;
        }
    
        powerupData.powerup = testPowerup;
        print(powerupData.powerup + " super: " + (isSuperPowerup ? "yes" : "no"));
    }
    
    void AddPowerup(List<Powerup> list, Powerup powerup) {
        
        // GetLastPowerup returns powerupData.powerup, which may be a super variant, so after
        // SUPER_WARP plain WARP stays in the pool.
        if (powerup != GetLastPowerup())
            list.Add(powerup);
    }

    private floatf ChanceOnUltra() {

        // The debug flag makes every pick a super one; otherwise the chance is .125.
        if (DebugSettings.instance.everyPowerupUltra)
            return 1;

        return .125f;
    }

    public bool PowerupIsRandomAngle() {

        return powerupData.state == PowerupState.POWERUP_IN_MATCH && (powerupData.powerup == Powerup.RANDOM_ANGLE || powerupData.powerup == Powerup.SUPER_RANDOM_ANGLE);
    }
    
    public bool PowerupIsBomb() {

        return powerupData.state == PowerupState.POWERUP_IN_MATCH && (powerupData.powerup == Powerup.BOMB || powerupData.powerup == Powerup.TRIPLE_BOMB);
    }
    
    public bool PowerupIsWarp() {

        return powerupData.state == PowerupState.POWERUP_IN_MATCH && (powerupData.powerup == Powerup.WARP || powerupData.powerup == Powerup.SUPER_WARP);
    }

    public Powerup GetMatchPowerup() {
        
        if (powerupData.state == PowerupState.POWERUP_IN_MATCH)
            return powerupData.powerup;
        
        return Powerup.NONE;
    }

    public bool PowerupIs(Powerup powerup, PowerupPhase phase = PowerupPhase.ANY) {

        // Outside POWERUP_IN_MATCH only Powerup.NONE matches; phase ANY accepts either phase.
        if (powerupData.state == PowerupState.POWERUP_IN_MATCH)
            return powerupData.powerup == powerup && (powerupData.powerupPhase == phase || phase == PowerupPhase.ANY);
        
        return powerup == Powerup.NONE;
    }

    public bool InStartPhase() {

        // True for a live powerup still in START phase, that is, before its holder has released
        // the ball.
        return GetPowerup() != Powerup.NONE && powerupData.powerupPhase == PowerupPhase.START;
    }

    /// <summary>
    /// In START phase this promotes the powerup to ACTIVE and sets the ball's flight; in ACTIVE
    /// phase it only sets the ball state per powerup. Bunts get BUNTED instead of ACTIVE.
    /// </summary>
    public void OnReleasePowerupBall(BallEntity ball, PlayerEntity player, bool isBunt, bool isWallStun) {

        var activePowerup = GetPowerup();

        if (InStartPhase()) {
            switch (activePowerup) {
                case Powerup.ULTRA_SHOT:
                case Powerup.INVISIBLE:
                case Powerup.WARP:
                case Powerup.SUPER_WARP:
                case Powerup.PHANTOM:

                    player.GivePowerup(activePowerup);
                    // Reapplying with ACTIVE restarts the timer at its active-phase length.
                    ActivatePowerup(activePowerup, PowerupPhase.ACTIVE, ball);
                    break;

                case Powerup.SHOCK:
                    player.GivePowerup(activePowerup);
                    ActivatePowerup(activePowerup, PowerupPhase.ACTIVE, ball);
                    ball.SetBallState(BallState.SHOCKBALL);
                    // Returns early so SHOCKBALL is not replaced by ACTIVE or BUNTED below.
                    return;

                case Powerup.RANDOM_ANGLE:
                case Powerup.SUPER_RANDOM_ANGLE:

                    if (!isBunt) {
                        ball.ballData.flyDirection = Math.AngleToDirection(ControlledRandom.GetF(randomIndexAngle, 0f, 360));
                    }

                    // Both variants are activated as RANDOM_ANGLE, so after release the stored
                    // powerup is the plain version.
                    ActivatePowerup(Powerup.RANDOM_ANGLE, PowerupPhase.ACTIVE, ball);
                    break;

                case Powerup.MULTIBALL:

                    if (!isBunt) {
                        // Heading 0 sends ball 0 at 45 degrees and ball 1 at -45, otherwise at 135
                        // and 225; only ball 0's release moves the powerup to ACTIVE.
                        ball.ballData.flyDirection = player.playerData.heading == 0 ? Math.AngleToDirection(45 - (ball.ballIndex * 90)) :
                            Math.AngleToDirection(135 + (ball.ballIndex * 90));
                    }

                    if (ball.ballIndex == 0) {
                        ActivatePowerup(Powerup.MULTIBALL, PowerupPhase.ACTIVE, ball);
                    }

                    break;

                default:
                    break;
            }

            if (!isBunt) ball.SetBallState(BallState.ACTIVE);
            else ball.SetBallState(BallState.BUNTED);
        }
        else {
            switch (activePowerup) {
                case Powerup.SHOCK:
                    ball.SetBallState(BallState.SHOCKBALL);
                    break;

                case Powerup.INVISIBLE:
                    if (!isBunt) ball.SetBallState(BallState.ACTIVE);
                    else ball.SetBallState(BallState.BUNTED);

                    break;

                case Powerup.RANDOM_ANGLE:
                case Powerup.SUPER_RANDOM_ANGLE:

                    // Later throws are re-aimed at random too, except bunts and wall stuns.
                    if (!isBunt && !isWallStun) {
                        ball.ballData.flyDirection = Math.AngleToDirection(ControlledRandom.GetF(randomIndexAngle, 0f, 360));
                    }

                    if (!isBunt) ball.SetBallState(BallState.ACTIVE);
                    else ball.SetBallState(BallState.BUNTED);

                    break;
                
                default:
                    if (!isBunt) ball.SetBallState(BallState.ACTIVE);
                    else ball.SetBallState(BallState.BUNTED);
                    break;
            }
        }
    }

    public Vector2f GetPowerupSlotPos() {

        return powerupData.slotPosition;
    }

    public Powerup GetLastPowerup() {

        return powerupData.powerup;
    }

    private Powerup GetPowerup()
    {
        if (powerupData.state == PowerupState.POWERUP_IN_MATCH)
            return powerupData.powerup;
        
        return Powerup.NONE;
    }

    private void PlayAnim(string anim) {
        
        slotMachineEntity.PlayAnim(anim, "main");
    }

    void OnDrawGizmos() {
        
        // Draws the active slot box as a wire cube only for the gameplay camera.
        if (Camera.current != GameCamera.gameplayCam) {
            return;        
        }

        if (slotMachineEntity != null && powerupData.slotBoxActive) {
            
            Gizmos.color = Color.white;
            Gizmos.DrawWireCube((Vector2)slotBox.bounds.center, (Vector2)slotBox.bounds.size);
        }
    }

    /// <summary>
    /// After a state load, brings the entity's animation, the box flag and the positions in line
    /// with the loaded powerupData.
    /// </summary>
    public void LoadedState() {

        slotMachineEntity.LoadedState();
        ActivateBox();
        AlignSlotMachine();
    }
}
