/*
 * Runs the two scripted tutorials as coroutines. Start picks the basic or advanced script from the
 * static tutorialType. Each script shows a HUD prompt, resets a counter, then polls every frame
 * until gameplay has raised it far enough, and shows an OK mark before the next step. Gameplay
 * reports actions through the static methods, which bump counters on the singleton instance.
 * Script waits use RulesWait, which stops counting while the world is paused. Abort stops the
 * running script early, and a finished script ends the game through Rules.current.GameDone.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Tutorial : MonoBehaviour
{
    public static Tutorial instance;
    public static TutorialType tutorialType;
    public static bool firstTimeTutorial;
    bool breakWait = false;
    int nBallHits = 0;
    int nTargetsHit = 0;
    int nSmashes = 0;
    int nBunts = 0;
    int nDownBunts = 0;
    int nBuntHits = 0;
    int nGrabs = 0;
    int nSpecials = 0;
    int nRallies = 0;
    int nParries = 0;
    int nCountered = 0;
    int nGetParried = 0;
    int nExpressions = 0;
    /// <summary>
    /// Set by LastBallRallyByPlayerIndex. The rally step in the advanced script needs it to be 0,
    /// the main player, when the rally count is met.
    /// </summary>
    int lastPlayerToRally = World.NO_PLAYER_INDEX;

    /// <summary>
    /// Handle to the running script, kept so Abort can stop it. Each script clears it as its last
    /// step.
    /// </summary>
    Coroutine coroutine;
    ScreenGameHud hud;
    public List<TargetEntity> targets;

    void Awake()
    {
        // Fills the static instance that every static report method writes to. While it is null,
        // those reports do nothing.
        GameStates.CheckSingleton(this, ref instance);
    }

    void Start()
    {
        // Fetched before a script starts, since every prompt in both scripts goes through it.
        hud = UIScreen.GetScreen(ScreenType.GAME_HUD) as ScreenGameHud;

        // Any other tutorialType starts no script, and the tutorial never finishes by itself.
        switch (tutorialType)
        {
            case TutorialType.BASIC: coroutine = StartCoroutine(CTutorialBasic()); break;
            case TutorialType.ADVANCED: coroutine = StartCoroutine(CTutorialAdvanced()); break;
        }
    }

    public void CleanUpAndDeSpawnBall()
    {
        GameStatesGame.instance.DespawnBall();
        BG.SetState(BGState.NORMAL);
    }
    public void CleanUpAndSpawnBall()
    {
        // The current ball is despawned first, so the step starts with a freshly spawned one.
        GameStatesGame.instance.DespawnBall();
        BallHandler.instance.SpawnBall();
        BG.SetState(BGState.NORMAL);
    }
    public bool SkipThis()
    {
        bool skip = false;
        return skip;
    }

    IEnumerator CTutorialBasic()
    {
        float msgDur = 5;
        float preOkDur = 0.5f;
        float postOkDur = 0.5f;

        yield return new RulesWait(1);

        // Prompts name the buttons bound on this player's controller.
        Player mainPlayer = Player.Get(0);

        hud.ShowMessageCode("TUT1_TITLE");
        yield return new RulesWait(msgDur);
        hud.ShowMessage("");
        yield return new RulesWait(0.5f);

        BallHandler.instance.SpawnBall();
        yield return new RulesWait(1);

        hud.ShowMessageCode("TUT1_HITBALL", InputHandler.GetControlName(mainPlayer.controller, InputAction.SWING));
        // Reset right before waiting, so hits made during earlier steps do not count toward the
        // three needed.
        nBallHits = 0;
        while (nBallHits < 3 && !SkipThis()) yield return null;
        yield return new RulesWait(preOkDur);
        hud.ShowMessage("");
        yield return StartCoroutine(CShowOK());
        yield return new RulesWait(postOkDur);

        hud.ShowMessageCode("TUT1_AIM");

        // Targets appear only after the aim prompt. Each hit reaches nTargetsHit through
        // BallHitTarget, and five are needed.
        SpawnTargets();
        while (nTargetsHit < 5 && !SkipThis()) yield return null;
        yield return new RulesWait(preOkDur);
        hud.ShowMessage("");
        yield return StartCoroutine(CShowOK());
        yield return new RulesWait(postOkDur);

        CleanUpAndDeSpawnBall();

        hud.ShowMessageCode("TUT1_JUMP", InputHandler.GetControlName(mainPlayer.controller, InputAction.JUMP));
        yield return new RulesWait(msgDur);

        yield return new RulesWait(0.5f);
        hud.ShowMessageCode("TUT1_SMASH");

        nSmashes = 0;
        yield return new RulesWait(0.5f);
        CleanUpAndSpawnBall();
        while (nSmashes == 0 && !SkipThis()) yield return null;
        yield return new RulesWait(preOkDur);
        hud.ShowMessage("");
        yield return StartCoroutine(CShowOK());
        yield return new RulesWait(postOkDur);

        hud.ShowMessageCode("TUT1_GRAB", InputHandler.GetControlName(mainPlayer.controller, InputAction.GRAB));

        nGrabs = 0;

        while (nGrabs < 3 && !SkipThis()) yield return null;
        yield return new RulesWait(preOkDur);
        hud.ShowMessage("");
        yield return StartCoroutine(CShowOK());
        yield return new RulesWait(postOkDur);

        hud.ShowMessageCode("TUT1_BUNT", InputHandler.GetControlName(mainPlayer.controller, InputAction.BUNT));
        nBunts = 0;
        while (nBunts < 3 && !SkipThis()) yield return null;
        yield return new RulesWait(preOkDur);
        hud.ShowMessage("");
        yield return StartCoroutine(CShowOK());
        yield return new RulesWait(postOkDur);

        hud.ShowMessageCode("TUT1_BUNTHIT");
        yield return new RulesWait(1);
        nBuntHits = 0;
        while (nBuntHits == 0 && !SkipThis()) yield return null;
        yield return new RulesWait(preOkDur);
        hud.ShowMessage("");
        yield return StartCoroutine(CShowOK());
        yield return new RulesWait(postOkDur);
        CleanUpAndSpawnBall();
        PlayerHandler.instance.CreateDummyPlayerEntity(1);

        yield return new RulesWait(2);

        hud.ShowMessageCode("TUT1_GOAL");
        yield return new RulesWait(msgDur);
        hud.ShowMessage("");
        yield return new RulesWait(0.5f);

        hud.ShowMessageCode("TUT1_SPEEDUP");
        yield return new RulesWait(msgDur);
        hud.ShowMessage("");

        // Loops until player entity 2 leaves the match. Whenever the main player (entity 0) drops
        // out first, players respawn after one second with a new ball, so the step can be retried.
        while (PlayerHandler.instance.GetPlayerEntity(2).IsActivelyInMatch() && !SkipThis())
        {
            if (!PlayerHandler.instance.GetPlayerEntity(0).IsActivelyInMatch())
            {
                yield return new RulesWait(1);
                GameStatesGame.instance.SpawnPlayers();
                CleanUpAndSpawnBall();
            }
            yield return null;
        }
        yield return new RulesWait(preOkDur);
        hud.ShowMessage("");
        yield return StartCoroutine(CShowOK());
        yield return new RulesWait(postOkDur);

        // Energy and the burst's first loser are cleared, so the special steps start from empty
        // energy.
        PlayerHandler.instance.ResetAllPlayersEnergy();
        PlayerHandler.instance.playerHandlerData.firstLosingPlayerOfBurst = World.NO_PLAYER_INDEX;
        CleanUpAndSpawnBall();

        hud.ShowMessageCode("TUT1_SPECIAL1");
        yield return new RulesWait(msgDur);
        hud.ShowMessage("");
        yield return new RulesWait(0.5f);

        hud.ShowMessageCode("TUT1_SPECIAL2");
        yield return new RulesWait(msgDur);
        while (!mainPlayer.playerEntity.HasFullEnergy() && !SkipThis()) yield return null;
        yield return new RulesWait(preOkDur);
        hud.ShowMessage("");
        yield return StartCoroutine(CShowOK());
        yield return new RulesWait(postOkDur);

        nSpecials = 0;
        hud.ShowMessageCode("TUT1_SPECIAL3");
        yield return new RulesWait(msgDur);

        hud.ShowMessageCode("TUT1_SPECIAL4", InputHandler.GetControlName(mainPlayer.controller, InputAction.SWING));
        yield return new WaitForSeconds(msgDur);
        while (nSpecials == 0 && !SkipThis()) yield return null;
        // The CROC character gets an extra half second before the OK mark.
        if (mainPlayer.character == Character.CROC) yield return new RulesWait(0.5f);
        yield return new RulesWait(preOkDur);
        hud.ShowMessage("");
        yield return StartCoroutine(CShowOK());
        yield return new RulesWait(postOkDur);
        yield return new RulesWait(1.5f);

        // Clearing the handle after GameDone makes a later Abort a no-op.
        Rules.current.GameDone();
        coroutine = null;
    }
    IEnumerator CTutorialAdvanced()
    {
        float msgDur = 5;
        float preOkDur = 0.5f;
        float postOkDur = 0.5f;
        Player mainPlayer = Player.Get(0);

        yield return new RulesWait(1);

        hud.ShowMessageCode("TUT2_TITLE");
        yield return new RulesWait(msgDur);
        hud.ShowMessage("");
        yield return new RulesWait(0.5f);
        BallHandler.instance.SpawnBall();
        yield return new RulesWait(1);

        hud.ShowMessageCode("TUT2_AIMBUNT");
        yield return new RulesWait(msgDur);
        hud.ShowMessage("");
        yield return new RulesWait(0.5f);

        hud.ShowMessageCode("TUT2_AIMBUNTDOWN1");
        yield return new RulesWait(msgDur);
        hud.ShowMessage("");
        yield return new RulesWait(0.5f);

        hud.ShowMessageCode("TUT2_AIMBUNTDOWN2", InputHandler.GetControlName(mainPlayer.controller, InputAction.BUNT));
        yield return new RulesWait(1.5f);
        while (nDownBunts == 0 && !SkipThis()) yield return null;
        yield return new RulesWait(preOkDur);
        hud.ShowMessage("");
        yield return StartCoroutine(CShowOK());
        yield return new RulesWait(postOkDur);

        CleanUpAndDeSpawnBall();
        yield return new RulesWait(1);

        PlayerHandler.instance.CreateDummyPlayerEntity(10);
        yield return new RulesWait(1);

        hud.ShowMessageCode("TUT2_SPEED");
        yield return new RulesWait(msgDur);
        // The ball spawned for this step gets a minimum fly speed of 200 units of
        // World.FPIXEL60_SIZE.
        BallHandler.instance.SpawnBall().minFlySpeed = 200 * World.FPIXEL60_SIZE;
        BG.SetState(BGState.NORMAL);

        hud.ShowMessageCode("TUT2_BOOMBOX");
        hud.ShowTutorialPointers(true);
        nRallies = 0;
        // Keeps waiting while there are fewer than four rallies, or while the last rally came from
        // anyone but player 0. Example: four rallies ending on the dummy's return keep the loop
        // going until the main player rallies again. Losing the main player resets the count to
        // zero and respawns everything.
        while ((nRallies < 4 || lastPlayerToRally != 0) && !SkipThis())
        {
            if (!PlayerHandler.instance.GetPlayerEntity(0).IsActivelyInMatch())
            {
                nRallies = 0;
                yield return new RulesWait(1);
                GameStatesGame.instance.SpawnPlayers();
                CleanUpAndSpawnBall();
            }
            yield return null;
        }
        // Sets canGetHitAtSpeed to 0 on entity 2's DummyPlayer, then waits until that entity is
        // out of the match.
        PlayerHandler.instance.GetPlayerEntity(2).GetComponent<DummyPlayer>().canGetHitAtSpeed = 0;
        while (PlayerHandler.instance.GetPlayerEntity(2).IsActivelyInMatch() && !SkipThis()) yield return null;
        hud.ShowTutorialPointers(false);

        yield return new RulesWait(preOkDur);
        hud.ShowMessage("");
        yield return StartCoroutine(CShowOK());
        yield return new RulesWait(postOkDur);

        hud.ShowMessageCode("TUT2_PARRY1");
        yield return new RulesWait(msgDur);
        hud.ShowMessage("");
        yield return new RulesWait(0.5f);

        hud.ShowMessageCode("TUT2_PARRY2", InputHandler.GetControlName(mainPlayer.controller, InputAction.BUNT));
        PlayerHandler.instance.playerHandlerData.firstLosingPlayerOfBurst = World.NO_PLAYER_INDEX;
        CleanUpAndSpawnBall();
        nParries = 0;
        while (nParries == 0 && !SkipThis()) yield return null;
        yield return new RulesWait(preOkDur);
        hud.ShowMessage("");
        yield return StartCoroutine(CShowOK());
        yield return new RulesWait(postOkDur);

        CleanUpAndDeSpawnBall();

        hud.ShowMessageCode("TUT2_PARRY3");
        yield return new RulesWait(msgDur);
        hud.ShowMessage("");
        yield return new RulesWait(1);

        hud.ShowMessageCode("TUT2_PARRY4", InputHandler.GetControlName(mainPlayer.controller, InputAction.BUNT));
        CleanUpAndSpawnBall();
        GameStatesGame.instance.SpawnPlayers(true, 1);
        nGetParried = 0;
        // Respawns whichever side dropped out, checking entity 0 before entity 1. Each respawn
        // also clears firstLosingPlayerOfBurst and replaces the ball. The loop ends once
        // PlayerGetsParried has been reported.
        while (nGetParried == 0 && !SkipThis())
        {
            if (!PlayerHandler.instance.GetPlayerEntity(0).IsActivelyInMatch())
            {
                yield return new RulesWait(1);
                GameStatesGame.instance.SpawnPlayers();
                PlayerHandler.instance.playerHandlerData.firstLosingPlayerOfBurst = World.NO_PLAYER_INDEX;
                CleanUpAndSpawnBall();
            }
            else if (!PlayerHandler.instance.GetPlayerEntity(1).IsActivelyInMatch())
            {
                yield return new RulesWait(1);
                GameStatesGame.instance.SpawnPlayers(true, 1);
                PlayerHandler.instance.playerHandlerData.firstLosingPlayerOfBurst = World.NO_PLAYER_INDEX;
                CleanUpAndSpawnBall();
            }
            yield return null;
        }
        // After success, the rally runs on for 2.5 seconds. Then the ball is removed and entity 1
        // is put in STANDBY before the OK mark.
        yield return new RulesWait(2.5f);
        CleanUpAndDeSpawnBall();
        PlayerHandler.instance.GetPlayerEntity(1).SetPlayerState(PlayerState.STANDBY);

        yield return new RulesWait(preOkDur);
        hud.ShowMessage("");
        yield return StartCoroutine(CShowOK());
        yield return new RulesWait(postOkDur);
        yield return new RulesWait(1);

        hud.ShowMessageCode("TUT2_SERVEPARRY");
        yield return new RulesWait(msgDur);
        hud.ShowMessage("");
        yield return new RulesWait(1.5f);

        hud.ShowMessageCode("TUT2_COUNTER", InputHandler.GetControlName(mainPlayer.controller, InputAction.GRAB));
        CleanUpAndSpawnBall();
        GameStatesGame.instance.SpawnPlayers(true, 1);
        nCountered = 0;
        // Same respawn pattern as the parry step, ending on the first PlayerGetsCountered report.
        while (nCountered == 0 && !SkipThis())
        {
            if (!PlayerHandler.instance.GetPlayerEntity(0).IsActivelyInMatch())
            {
                yield return new RulesWait(1);
                GameStatesGame.instance.SpawnPlayers();
                PlayerHandler.instance.playerHandlerData.firstLosingPlayerOfBurst = World.NO_PLAYER_INDEX;
                CleanUpAndSpawnBall();
            }
            else if (!PlayerHandler.instance.GetPlayerEntity(1).IsActivelyInMatch())
            {
                yield return new RulesWait(1);
                GameStatesGame.instance.SpawnPlayers(true, 1);
                PlayerHandler.instance.playerHandlerData.firstLosingPlayerOfBurst = World.NO_PLAYER_INDEX;
                CleanUpAndSpawnBall();
            }
            yield return null;
        }
        yield return new RulesWait(2.5f);
        CleanUpAndDeSpawnBall();
        PlayerHandler.instance.GetPlayerEntity(1).SetPlayerState(PlayerState.STANDBY);

        yield return new RulesWait(preOkDur);
        hud.ShowMessage("");
        yield return StartCoroutine(CShowOK());
        yield return new RulesWait(postOkDur);
        yield return new RulesWait(1);

        string expressControl = InputHandler.GetExpressControlName(mainPlayer.controller);
        // The emote step runs only when the controller has an express control name. Otherwise the
        // script goes straight to GameDone.
        if (!string.IsNullOrEmpty(expressControl))
        {
            hud.ShowMessageCode("TUT2_EMOTE", expressControl);
            nExpressions = 0;
            while (nExpressions < 3 && !SkipThis()) yield return null;
            yield return new RulesWait(preOkDur);
            hud.ShowMessage("");
            yield return StartCoroutine(CShowOK());
            yield return new RulesWait(postOkDur);
        }

        Rules.current.GameDone();
        coroutine = null;
    }

    /// <summary>
    /// Plays the OK sound and shows the HUD OK object for dur seconds of RulesWait time, 1.5 by
    /// default, then destroys it. Callers yield on this coroutine, so their script waits until the
    /// mark is gone.
    /// </summary>
    IEnumerator CShowOK(float dur = 1.5f)
    {
        AudioHandler.PlaySfx(Sfx.TUTORIAL_OK);
        GameObject ob = hud.SpawnOk();
        yield return new RulesWait(dur);
        Destroy(ob);
    }

    void SpawnTargets()
    {
        // Replaces the list with five new targets, each also added to the world's entities.
        targets = new List<TargetEntity>(5);
        for (int i = 0; i < 5; ++i)
        {
            TargetEntity tg = new GameObject().AddComponent<TargetEntity>();
            tg.Init(new AnimatableData(1));
            // x values are measured from the stage centre. Example: for a stage 12 wide, c is 6,
            // so target 0 sits at x 3 and target 1 at x -5.
            floatf c = World.instance.stageSize.x / (floatf)2;
            Vector2f pos = Vector2f.zero;
            if (i == 0) { pos = new Vector2f(9 - c, (floatf)4.8m); }
            if (i == 1) { pos = new Vector2f(1 - c, (floatf)3.2m); }
            if (i == 2) { pos = new Vector2f((floatf)3.5m - c, (floatf)4.8m); }
            if (i == 3) { pos = new Vector2f(6 - c, (floatf)4.2m); }
            if (i == 4) { pos = new Vector2f(10 - c, (floatf)3.2m); }
            tg.SetPosition(pos);
            // Syncs the Unity transform to the newly set position at once.
            tg.UpdateUnityTransform();
            targets.Add(tg);
            World.instance.AddEntity(tg);
        }
    }

    /// <summary>
    /// Waits up to dur seconds of scaled frame time and ends early once breakWait is set. The flag
    /// is cleared on entry, so an earlier break does not cut this wait short.
    /// </summary>
    IEnumerator CBreakableWait(float dur)
    {
        breakWait = false;
        for (float t = 0; t < dur && !breakWait; t += Time.deltaTime)
        {
            yield return null;
        }
    }
    public bool PlayerHasBeenParried()
    {
        // True once at least one PlayerGetsParried report has arrived since the counter was last
        // reset.
        return nGetParried > 0;
    }
    public static void PlayerGetsParried()
    {
        if (instance != null) instance.nGetParried++;
    }
    public static void PlayerGetsCountered()
    {
        if (instance != null) instance.nCountered++;
    }
    public static void PlayerParriesBall()
    {
        if (instance != null) instance.nParries++;
    }
    public static void PlayerRalliesBall()
    {
        if (instance != null) instance.nRallies++;

    }
    public static void ResetPlayerRalliesBall()
    {
        // Sets the count to zero instead of counting a rally.
        if (instance != null) instance.nRallies = 0;

    }
    public static void LastBallRallyByPlayerIndex(int playerIndex)
    {
        if (instance != null) instance.lastPlayerToRally = playerIndex;
    }
    public static void PlayerGrabBall()
    {
        if (instance != null) instance.nGrabs++;
    }
    public static void PlayerHitBall()
    {
        if (instance != null) instance.nBallHits++;
    }
    public static void BallHitTarget()
    {
        if (instance != null) instance.nTargetsHit++;
    }
    public static void PlayerSmashedBall()
    {
        if (instance != null) instance.nSmashes++;
    }
    public static void PlayerBuntedBall()
    {
        if (instance != null) instance.nBunts++;
    }
    public static void PlayerBuntedDownBall()
    {
        if (instance != null) instance.nDownBunts++;
    }
    public static void PlayerExpressed()
    {
        if (instance != null) instance.nExpressions++;
    }
    public static void PlayerHitBuntedBall()
    {
        if (instance != null) instance.nBuntHits++;
    }
    public static void PlayerActivatedSpecial()
    {
        if (instance != null) instance.nSpecials++;
    }
    public static void Abort()
    {
        // Does nothing when no script is running. Clearing the handle makes repeated calls
        // harmless.
        if (instance != null && instance.coroutine != null)
        {
            instance.StopCoroutine(instance.coroutine);
            instance.coroutine = null;
        }
    }

}

#region RulesWait
/// <summary>
/// Yield instruction that counts real time, not Time.timeScale time, and stops counting while
/// World.state is PAUSED.
/// </summary>
public class RulesWait : CustomYieldInstruction
{
    // the amount of time this wait operation will last
    private float waitTime;

    // the time at which the wait was last updated
    private float timePrev;

    public RulesWait(float _waitTime)
    {
        waitTime = _waitTime;
        // The clock starts at construction, so time between creating the wait and its first poll
        // counts toward it.
        timePrev = Time.realtimeSinceStartup;
    }

    // this is queried to determine how long to wait
    public override bool keepWaiting
    {
        get
        {
            if (World.state != ActivityState.PAUSED)
            {
                // Paused frames subtract nothing, but timePrev still advances, so paused time is
                // never charged later. Example: in a one-second wait, 0.4 s passes, then a 3 s
                // pause, and 0.6 s still remain on resume.
                waitTime -= Time.realtimeSinceStartup - timePrev;
            }
            timePrev = Time.realtimeSinceStartup;
            return waitTime > 0f;
        }
    }
}
#endregion
