/*
 * Drives the in-match HUD: per-player info panels, the ball speed readout, the time readout, the
 * hit-stun bars, a sliding message, and scripted intro and end overlays. OnOpen builds the
 * widgets, and DoUpdate polls world time, player data and the pause button each frame and pushes
 * the values into them. Static entry points reach the open screen through the static instance
 * field, and the speed methods dereference it without a check, so a HUD must be open when they are
 * called. Koroutine sequences get an id from SetFinalizer, run child koroutines under it and end
 * with StopKoroutine on it. Their finalizer lambdas destroy the temporary images.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ScreenGameHud : ScreenBase {

    public RectTransform rtBoomBox;
    public Image imBoomBox;
    public Image imTutorialArrows;
    public LLImageText imtextTime;
    public LLImageText imtextSpeed;
    public RawImage imHitStunLeft;
    public RawImage imHitStunRight;
    public RawImage imHitStunLeftReduced;
    public RawImage imHitStunRightReduced;
    public TMP_Text lbTrack;
    public TextMeshProUGUI lbMessage;
    public GameObject obMessage;
    public GameObject pfPlayerInfo;
    public GameObject pfTrouble;

    /// <summary>
    /// Indexed by player.nr, not by spawn order. A null slot means that player has no panel, and
    /// every loop over the array skips it.
    /// </summary>
    private GameHudPlayerInfo[] playerInfos;
    /// <summary>
    /// Last whole-second value drawn. OnOpen sets it to int.MinValue so the first DoUpdate always
    /// redraws, and then tl&lt;timePrev is false, so no countdown fires on that frame.
    /// </summary>
    private int timePrev;
    private int boomboxLoopPrev;
    public static int shownSpeed;
    public static int shownSpeedTarget;
    private bool hitStunReducedPrev;
    /// <summary>
    /// 0 means idle or hidden, values between 0 and 1 mean the message is sliding in, and 1 means
    /// it is at rest.
    /// </summary>
    private float messageSlide = 0;
    private float messageTargetY;
    private bool onlyShowPlayerInfo0;
    private GameHudTrouble hudTrouble;
    /// <summary>
    /// Static so StartHitStun can record a stun before any instance check. Only one entity is
    /// tracked, and each StartHitStun call replaces the previous one.
    /// </summary>
    private static HitableEntity hitStunEntity;
    private static floatf hitStunDuration;
    private static bool hitStunReduced;

    // Positions
    const float playerInfoYHidden   = 550;
    /// <summary>
    /// Player panels slide between y 550 (off screen) and 365; the boom box slides between -550 and
    /// -365.
    /// </summary>
    const float playerInfoYShow     = 365;
    const float boomBoxYHidden      = -550;
    const float boomBoxYShow        = -365;
    const float doomBoxYShow        = -340;

    private Sprite[] eyesFrames;
    private static ScreenGameHud instance;
    /// <summary>
    /// Non-null while CShowSpeedChange is running. UpdateSpeed only writes the readout directly
    /// while this is null.
    /// </summary>
    private static Coroutine coroutineSpeedChange;
    private static Coroutine coroutineTutorialPointers;

    public override void OnOpen(ScreenType screenTypePrev) {
        base.OnOpen(screenTypePrev);

        // instance is passed by ref here; every static method below reaches the screen through it.
        GameStates.CheckSingleton<ScreenGameHud>(this, ref instance);

        playerInfos = new GameHudPlayerInfo[4];
        onlyShowPlayerInfo0 = false;
        int nPlayersJoined = Player.nPlayersJoinedMatch;
        // With zero players nothing is spawned, so every slot stays null and DoUpdate skips all of
        // them.
        if (nPlayersJoined>0) SpawnPlayerInfos(nPlayersJoined);

        // The boom box starts off screen; KShowHud or CBoomBoxReplacement slides it in.
        rtBoomBox.localPosition = new Vector3(0, boomBoxYHidden);

        obMessage.transform.SetAsLastSibling();
        // The message's authored y becomes the target of its slide; ShowMessage with an empty
        // string then hides it.
        messageTargetY = obMessage.transform.localPosition.y;
        ShowMessage(string.Empty);

        imTutorialArrows.enabled = false;

        Transform tf;
        tf = Instantiate(pfTrouble).transform;
        tf.SetParent(UIScreen.GetUIBack());
        // Dividing by the scale and then resetting the scale to 1 keeps the same visual offset;
        // for example, scale 2 at (100,0) becomes scale 1 at (50,0).
        tf.localPosition /= tf.localScale.x;
        tf.localScale = Vector3.one;
        hudTrouble = tf.GetComponent<GameHudTrouble>();

        timePrev = shownSpeed = int.MinValue;

        // init=true forces the normal and reduced image pairs into a known state whatever
        // hitStunReducedPrev holds.
        SetHitStunIndicator(1, false, true);
        imtextSpeed.Init();
        // 0 is clamped up to GameSettings minSpeed, so the readout starts at the minimum.
        ShowSpeed(0);

        SetTrack(AudioHandler.GetCurrentMusic());

        msgEsc = msgMenu = Msg.NONE;
    }

    public override void UpdateText() {
        base.UpdateText();
        lbMessage.fontSize = TextHandler.GetFontSize("HUD_MESSAGE");
    }

    private void SpawnPlayerInfos(int n) {
        int i = 0;
        // x is centred using 1280/n before w is overridden for 3 or 4 players. For n=4, x starts
        // at -480 with step 290, giving -480, -190, 100 and 390. For n=3 the panels land at -426,
        // -26 and 373 after the int truncation.
        float w = 1280f / n;
        float x = -(n-1)*0.5f*w;
        float y = playerInfoYHidden;
        int playerNameSize = 14;
        if (n==3) {
            w = 400;
        }else if (n==4) {
            w = 290;
            playerNameSize = 12;
        }

        Transform tf = UIScreen.GetUIBack();
        // i caps the spawn count at n, so with n=1 only the first player visited gets a panel.
        // Panels spawn at the hidden y and need KShowHud to slide in.
        Player.ForAllJoinedMatch((player) => {
            if (i<n) {
                GameObject ob = Instantiate(pfPlayerInfo);
                Transform trans = ob.transform;
                trans.SetParent(tf);
                trans.localPosition = new Vector3((int)x, (int)y);
                trans.localScale = Vector3.one;
                GameHudPlayerInfo info = ob.GetComponent<GameHudPlayerInfo>();
                info.SetPlayer(player, playerNameSize);
                playerInfos[player.nr] = info;
                x += w;
                i++;
            }
        });
    }

    public void ShowOnlyPlayer0(bool _onlyShowPlayerInfo0) {
        // Repeating the current mode does nothing; otherwise the panels are rebuilt and animated
        // in, and the boom box is left alone.
        if (onlyShowPlayerInfo0 == _onlyShowPlayerInfo0) return;

        onlyShowPlayerInfo0 = _onlyShowPlayerInfo0;
        int n;
        if (onlyShowPlayerInfo0) {
            n = 1;
        } else {
            n = Player.nPlayersJoinedMatch;
        }
        StartKoroutine(KUpdatePlayerInfos(n));
    }

    public IEnumerator KUpdatePlayerInfos(int newAmount) {
        var kId = SetFinalizer(() => {});
        
        DestroyPlayerInfos(); //We need to delete the old infos first, so the new ones appear in the same order.
        SpawnPlayerInfos(newAmount);
        // The true, true arguments animate only the player panels.
        yield return StartKoroutine(kId, KShowHud(true, true));

        StopKoroutine(kId, true);
    }

    public void ShowTutorialPointers(bool visible) {
        if (visible) {
            // The arrows blink by toggling enabled every 0.4 seconds until
            // ShowTutorialPointers(false) stops the stored coroutine.
            coroutineTutorialPointers = StartCoroutine(CUpdateTutorialPointers());
        } else {
            StopCoroutine(coroutineTutorialPointers);
            imTutorialArrows.enabled = false;
        }
    }

    private IEnumerator CUpdateTutorialPointers() {
        while (true) {
            imTutorialArrows.enabled = !imTutorialArrows.enabled;
            yield return new WaitForSeconds(0.4f);
        }
    }

    public void ShowPlayerNames(bool visible) {
        for (int i = 0; i < playerInfos.Length; i++) {
            if (playerInfos[i] != null) { playerInfos[i].ShowPlayerNames(visible); }
        }
    }

    public static void BallHitSpeedChange(floatf oldSpeed, floatf newSpeed, floatf duration) {
        // A running speed animation is cancelled so only one coroutine drives the readout. The old
        // speed is floored into display units by dividing by World.FPIXEL60_SIZE, and the readout
        // then lerps toward the new target over the duration.
        if (coroutineSpeedChange!=null) instance.StopCoroutine(coroutineSpeedChange);
        int oldN = floatf.FloorToInt(oldSpeed / World.FPIXEL60_SIZE);
        float dur = (float)duration;

        SetSpeedTarget(newSpeed);
        coroutineSpeedChange = instance.StartCoroutine(instance.CShowSpeedChange(oldN, dur));
    }

    public static void StartHitStun(HitableEntity entity, bool reduced = false) {
        hitStunEntity = entity;
        // The total is captured now so DoUpdate can draw the remaining fraction as timer divided
        // by total.
        hitStunDuration = hitStunEntity.hitableData.hitstunDuration;
        hitStunReduced = reduced;
    }

    public static void EndHitStun(HitableEntity entity) {
        // Only the entity currently tracked can clear the stun, so an older entity ending its stun
        // does not cancel a newer one. The bars reset to full and normal.
        if (hitStunEntity == entity) {
            hitStunEntity = null;
            if (instance != null) {
                instance.SetHitStunIndicator(1f, false);
            }
        }
    }

    static void SetSpeedTarget(floatf speed) {
        shownSpeedTarget = floatf.FloorToInt(speed / World.FPIXEL60_SIZE);
        // Every target also feeds achievements and the highest ball speed recorded for the match.
        Achievements.UpdateBallSpeed(shownSpeedTarget);
        GameStatesGame.highestBallSpeed = Mathf.Max(GameStatesGame.highestBallSpeed, shownSpeedTarget);
    }

    public static void UpdateSpeed(floatf speed) {
        SetSpeedTarget(speed);
        // While an animation runs, only the target moves. CShowSpeedChange reads shownSpeedTarget
        // every frame, so it ends on the new value.
        if (coroutineSpeedChange==null) instance.ShowSpeed(shownSpeedTarget);
    }

    public IEnumerator CShowSpeedChange(int oldSpeed, float duration) {
        // Progress is scaled by BG.timeScale, so slowed time slows the count. For example,
        // duration 0.5 at 60 fps with timeScale 1 takes about 30 frames.
        for (float f=0; f<1f; f+=BG.timeScale*Time.deltaTime/duration) {
            ShowSpeed(Mathf.RoundToInt(Mathf.Lerp(oldSpeed, shownSpeedTarget, f)));
            yield return null;
        }
        // Snaps to the exact target. Clearing the handle lets UpdateSpeed write the readout
        // directly again.
        ShowSpeed(shownSpeedTarget);
        coroutineSpeedChange = null;
    }

    public override void DoUpdate() {
        base.DoUpdate();
        int tl = World.GetTimeLeftSecs();
        // The timer is redrawn only when the whole-second value changes, and it shows one more
        // than GetTimeLeftSecs.
        if (tl!=timePrev) {
            imtextTime.SetText(Math.SecondsToString(tl+1));
            // The countdown fires only when the time drops below 10 while running and not
            // infinite. A step from 10 to 9 shows 10, and a step to 0 shows 1.
            if (tl<timePrev && tl<10 && World.instance.worldData.isTimeRunning && !GameSettings.current.timeInfinite) {
                ShowCountDown(tl+1, true);
            }
            timePrev = tl;
        }

        for (int i = 0; i<4; i++) {
            Player player = Player.Get(i);
            var info = playerInfos[i];
            if (info==null) continue;

            PlayerEntity pe = player.playerEntity;
            if (pe==null) continue;

            int a, b;
            Rules.current.GetHudInfo(pe, out a, out b);
            BallEntity ball = BallHandler.instance.GetBall(0);
            // Rules supply the two HUD numbers a and b, damage comes from ball 0, and the last
            // flag is true when the rules would not respawn the player with their current stocks.
            info.UpdateInfo(
                a, b, pe.playerData.energy, pe.playerData.hp,
                ball.GetDamage(pe.playerData.team), ball.ballData.team, pe.playerData.team,
                !Rules.current.ShouldSpawnPlayer(pe.playerData.stocks)
            );
            info.DoUpdate();
        }

        if (imBoomBox.IsActive()) UIScreen.SpriteLoop(imBoomBox, "_spriteSpeedometer", 1.1f, 2, ref boomboxLoopPrev);
        
        UpdateMessageSlide();

        for (int i = 0; i < 4; i++) {
            Player p = Player.Get(i);
            if (p.controller.GetButtonDown(InputAction.PAUSE)) {
                // break stops at the first player pressing pause, so only one GAME_PAUSE is sent
                // per frame.
                GameStates.Send(Msg.GAME_PAUSE, i, -1);
                break;
            }
        }

        if (hitStunEntity != null) {
            // The fraction is timer divided by total; for example, 15 left of 30 gives 0.5.
            SetHitStunIndicator((float)(hitStunEntity.hitableData.hitstunTimer / hitStunDuration), hitStunReduced);
        }
    }

    private void ShowSpeed(int speed) {
        int minSpd = GameSettings.current.minSpeed;
        // Speeds under the minimum are shown as the minimum, and the text is only rewritten when
        // the shown value changes.
        if (speed<minSpd) speed = minSpd;
        if (speed!=shownSpeed) {
            shownSpeed = speed;
            imtextSpeed.SetText(speed.ToString());
        }
    }

    public void SetHitStunIndicator(float hitStun, bool reduced) {
        SetHitStunIndicator(hitStun, reduced, false);
    }

    private void SetHitStunIndicator(float hitStun, bool reduced, bool init) {
        // The normal and reduced image pairs are swapped only when the mode changes or on init.
        if (hitStunReducedPrev != reduced || init) {
            hitStunReducedPrev = reduced;
            imHitStunLeft.enabled = imHitStunRight.enabled = !reduced;
            imHitStunLeftReduced.enabled = imHitStunRightReduced.enabled = reduced;
        }
        // Maps 0..1 onto 0.22..0.98, so the bar never fully vanishes; for example, 0.5 gives 0.6.
        float cli = hitStun * 0.76f + 0.22f;
        this.SetHitStunIndicator(!reduced ? imHitStunLeft : imHitStunLeftReduced, cli);
        this.SetHitStunIndicator(!reduced ? imHitStunRight : imHitStunRightReduced, cli);
    }

    private void SetHitStunIndicator(RawImage im, float f) {
        var rt = im.rectTransform;
        rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, f * 128);
        float xMult = Mathf.Sign(rt.localScale.x);
        // Width is f*128, centred at -59-f*64, and mirrored by the sign of the x scale. For
        // example, f=0.6 gives width 76.8 at x -97.4, or +97.4 on a mirrored bar.
        rt.localPosition = new Vector2((-59 - f * 64) * xMult, rt.localPosition.y);
        var rect = im.uvRect;
        // The uvRect shows the rightmost fraction f of the texture, so the image is cropped rather
        // than squashed.
        rect.x = 1 - f;
        rect.width = f;
        im.uvRect = rect;
    }

    public override void OnClose(ScreenType screenTypePrev) {
        base.OnClose(screenTypePrev);
        DestroyPlayerInfos();
    }

    private void DestroyPlayerInfos() {
        for (int i=0; i<4; i++) {
            if (playerInfos[i]!=null) {
                Destroy(playerInfos[i].gameObject);
                // Nulling the slot is what makes the later loops and DoUpdate skip it.
                playerInfos[i] = null;
            }
        }
    }

    //Show and hide HUD
    public IEnumerator KShowHud(bool vis, bool onlyAffectPlayerInfos = false) {
        var kId = SetFinalizer(() => {});

        float dur = 0.15f;
        // Showing activates the boom box before sliding it in; hiding only slides it out.
        if (!onlyAffectPlayerInfos) {
            if (vis) {
                rtBoomBox.gameObject.SetActive(true);
                StartKoroutine(kId, KAnimVert(dur, rtBoomBox, boomBoxYHidden, boomBoxYShow));
            }else{
                StartKoroutine(kId, KAnimVert(dur, rtBoomBox, boomBoxYShow, boomBoxYHidden));
            }
        }
        float piY1 = vis ? playerInfoYHidden : playerInfoYShow;
        float piY2 = vis ? playerInfoYShow : playerInfoYHidden;
        for (int i=0; i<4; i++) {
            if (playerInfos[i]!=null) {
                StartKoroutine(kId, KAnimVert(dur, playerInfos[i].transform, piY1, piY2));
            }
        }

        // All slides run in parallel for the same 0.15 seconds, so one wait covers them.
        yield return new WaitForSeconds(dur);

        StopKoroutine(kId, true);
    }


    public IEnumerator KShowIntro(int burstNr, bool showBurst) {
        var kId = SetFinalizer(null);
        // The finally block also runs when the iterator is disposed early, so the koroutine id is
        // always stopped.
        try {
            yield return null;
            // The burst runs in parallel and is not awaited; Get Ready and then Play Ball run one
            // after the other.
            if (showBurst) StartKoroutine(kId, KShowBurst(burstNr, 1.3f));
            yield return StartKoroutine(kId, KShowGetReady(1.4f));
            yield return StartKoroutine(kId, KShowPlayBall(1.4f));
        } finally {
            StopKoroutine(kId, true);
        }
    }

    //Show Get Ready text
    private IEnumerator KShowGetReady(float dur) {
        float y = 40f;
        RectTransform tfBar = LLControl.CreateImage(transform, Assets.GetGameSprite("_spriteWinBackdrop"), 0f, y).rectTransform;
        RectTransform tfGetReady = LLControl.CreateImage(transform, Assets.GetGameSprite("_spriteGetReady")).rectTransform;
        
        var kId = SetFinalizer(() => {
            Destroy(tfBar.gameObject);
            Destroy(tfGetReady.gameObject);
        });

        tfBar.localScale = new Vector3(1.31f, 0.5f, 1);
        tfGetReady.localPosition = new Vector3(0, y);
        tfGetReady.localScale = Vector3.one * 0.8f;
        AudioHandler.PlayAnnounce(Sfx.ANN_GET_READY);

        // The text drifts from x 60 to -60 over the whole duration, and then the finalizer removes
        // both images.
        yield return StartKoroutine(kId, KAnimHor(dur, tfGetReady, 60, -60));
        
        StopKoroutine(kId, true);
    }

    private IEnumerator KShowPlayBall(float dur) {
        RectTransform tfPlayBall = LLControl.CreatePanel(UIScreen.tfUIRoot, "Playball", 0f, 0f);
        var kId = SetFinalizer(() => {
            Destroy(tfPlayBall.gameObject);
        });

        RectTransform tfBat1 = LLControl.CreateImage(tfPlayBall, Assets.GetGameSprite("_spriteBat1")).rectTransform;
        RectTransform tfBat2 = LLControl.CreateImage(tfPlayBall, Assets.GetGameSprite("_spriteBat2")).rectTransform;

        tfBat1.localScale = Vector3.one * 0.8f;
        tfBat2.localScale = Vector3.one * 0.8f;

        Image imPlayBall = LLControl.CreateImage(tfPlayBall, Assets.GetGameSprite("_spritePlayBall"), 0f, 0f);
        imPlayBall.transform.localScale = Vector3.one * 0.8f;
        imPlayBall.enabled = false;

        float durMove = 0.1f;
        float xBat1 = 800;
        float xBat2 = -800;
        // The bats slide in from x ±800 over 0.1 seconds using unscaled Time.deltaTime.
        for (float f = 0; f < 1; f += Time.deltaTime / durMove) {
            tfBat1.anchoredPosition = new Vector3(Mathf.Lerp(xBat1, 0, f), 0);
            tfBat2.anchoredPosition = new Vector3(Mathf.Lerp(xBat2, 0, f), 0);
            yield return null;
        }

        imPlayBall.enabled = true;
        tfBat1.anchoredPosition = Vector3.zero;
        tfBat2.anchoredPosition = Vector3.zero;

        AudioHandler.PlayAnnounce(Sfx.ANN_PLAY_BALL);
        // Holds for the duration minus both slides; with 1.4 that is 1.2 seconds.
        yield return new WaitForSeconds(dur - 2 * durMove);
        imPlayBall.enabled = false;

        for (float f = 0; f < 1f; f += Time.deltaTime / durMove) {
            tfBat1.anchoredPosition = new Vector3(Mathf.Lerp(0, xBat1, f), 0);
            tfBat2.anchoredPosition = new Vector3(Mathf.Lerp(0, xBat2, f), 0);
            yield return null;
        }
        
        // Destroying the panel in the finalizer also removes the bats and the text parented to it.
        StopKoroutine(kId, true);
    }

    public IEnumerator KShowBurst(int burstNr, float dur) {
        RectTransform tfBurst = LLControl.CreatePanel(UIScreen.tfUIRoot, "Burst", 0f, 0f);
        var kId = SetFinalizer(() => {
            if (tfBurst!=null) Destroy(tfBurst.gameObject);
        });
        try {
            // Bails out immediately if the rules are inactive, and the finalizer still destroys
            // the panel.
            if (Rules.isActive == ActivityState.INACTIVE) yield break;

            tfBurst.SetParent(transform);

            Image imBurst = LLControl.CreateImage(tfBurst, Assets.GetGameSprite("_spriteBurst"), 0f, 0f);
            imBurst.transform.localScale = Vector3.one * 0.8f;

            string burstStr = burstNr.ToString();
            float x = 200;
            for (int i = 0; i < burstStr.Length; i++) {
                // Each character of burstNr becomes a digit sprite index. Digits start at x 200
                // and step 72, so 12 puts its digits at 200 and 272.
                int number = burstStr[i] - '0';

                Image imNumber = LLControl.CreateImage(tfBurst, Assets.GetGameSprite("_spriteBurstNumbers", number), x, 0f);
                imNumber.transform.localScale = Vector3.one * 0.8f;

                x += 144 / 2;
            }

            float durMoveFast = 0.15f;
            // With dur 1.3, the slow drift lasts 1.0 second between two 0.15-second fast slides:
            // in from x -960 to -160, drift to 55, and out to 855.
            float durMoveSlow = dur - 2 * durMoveFast;
            float x1 = -160;
            float x2 = 55;
            float y = 160;
            for (float f = 0; f < 1f; f += Time.deltaTime / durMoveFast) {
                tfBurst.anchoredPosition = new Vector3(Mathf.Lerp(x1 - 800, x1, f), y);
                while (World.state == ActivityState.PAUSED) yield return null;
                if(World.state == ActivityState.INACTIVE) f = 1;
                yield return null;
                if (Rules.isActive == ActivityState.INACTIVE) yield break;

            }

            for (float f = 0; f < 1f; f += Time.deltaTime / durMoveSlow) {
                tfBurst.anchoredPosition = new Vector3(Mathf.Lerp(x1, x2, f), y);

                while (World.state == ActivityState.PAUSED) yield return null;
                if(World.state == ActivityState.INACTIVE) f = 1;
                yield return null;
                if (Rules.isActive == ActivityState.INACTIVE) yield break;

            }
            for (float f = 0; f < 1f; f += Time.deltaTime / durMoveFast) {
                tfBurst.anchoredPosition = new Vector3(Mathf.Lerp(x2, x2 + 800, f), y);
                
                while (World.state == ActivityState.PAUSED) yield return null;
                if(World.state == ActivityState.INACTIVE) f = 1;
                yield return null;
                if (Rules.isActive == ActivityState.INACTIVE) yield break;
            }

        } finally {
            StopKoroutine(kId, true);
        }
    }

    public IEnumerator KShowTimeOut() {
        var kId = SetFinalizer(null);
        try {
            // The HUD hides in parallel while the 0.5-second wait runs before the announcement.
            StartKoroutine(kId, KShowHud(false, false));
            yield return new WaitForSeconds(0.5f);
            AudioHandler.PlayAnnounce(Sfx.ANN_TIME_UP);
            yield return StartKoroutine(kId, KShowEndImage("_spriteTimeUp", 0.75f));
        } finally {
            StopKoroutine(kId, true);
        }
    }

    public IEnumerator KShowGame() {
        var kId = SetFinalizer(null);
        try {
            StartKoroutine(kId, KShowHud(false, false));
            yield return new WaitForSeconds(0.5f);
            AudioHandler.PlayAnnounce(Sfx.ANN_GAME);
            // Unlike KShowTimeOut, this also starts the music before the end image.
            AudioHandler.PlayMusic();
            yield return StartKoroutine(kId, KShowEndImage("_spriteGame", 0.8f));
        } finally {
            StopKoroutine(kId, true);
        }
    }

    public IEnumerator KShowEndImage(string spriteName, float barThickness) {
        RectTransform tfBar = null;
        // These start as null so the finalizer can run safely if the koroutine stops before they
        // are created.
        RectTransform tfTimeout = null;
        var kId = SetFinalizer(() => {
            if (tfBar!=null) Destroy(tfBar.gameObject);
            if (tfTimeout!=null) Destroy(tfTimeout.gameObject);
        });

        try {
            float y = 77f;

            tfBar = LLControl.CreateImage(UIScreen.GetUIBack(), Assets.GetGameSprite("_spriteWinBackdrop"), 0, y).rectTransform;
            tfBar.localScale = new Vector3(1.31f, barThickness, 1);

            tfTimeout = LLControl.CreateImage(UIScreen.GetUIBack(), Assets.GetGameSprite(spriteName)).rectTransform;
            tfTimeout.localPosition = new Vector3(0, y);
            // The sprite shrinks from scale 2.9 to 0.8 in 0.15 seconds and then holds for 2
            // seconds over a bar whose height is set by barThickness.
            yield return StartKoroutine(kId, KAnimScale(0.15f, tfTimeout, 2.9f, 0.8f));
            yield return new WaitForSeconds(2f);

        } finally {
            StopKoroutine(kId, true);
        }
    }

    public void SetTrack(string trackName) {
        lbTrack.text = trackName;
    }

    public void ShowMessageCode(string code, params string[] vars) {
        string messageStr = TextHandler.Get(code, vars);
        ShowMessage(messageStr);
    }

    public void ShowMessage(string str="") {
        // An empty string hides the message and stops the slide.
        if (str == string.Empty) {
            obMessage.SetActive(false);
            messageSlide = 0;
        }else{
            obMessage.SetActive(true);
            TextHandler.SetText(lbMessage, str);
            // Any value above 0 arms UpdateMessageSlide, which is then called once so the first
            // step happens this frame.
            messageSlide = 0.001f;
            UpdateMessageSlide();
        }
    }

    private void UpdateMessageSlide() {
        if (messageSlide>0 && messageSlide<1) {
            messageSlide += Time.deltaTime / 0.15f;
            if (messageSlide>1) messageSlide = 1;
            // Slides from y 400 to the authored target over 0.15 seconds; clamping at 1 stops
            // further updates.
            if (obMessage != null) obMessage.transform.localPosition = new Vector3(0, Mathf.Lerp(400f, messageTargetY, messageSlide));
        }
    }

    public GameObject SpawnOk() {
        // The caller owns the returned object and must destroy it.
        Image im = LLControl.CreateImage(transform, Assets.GetGameSprite("_spriteTutOK"), 0, 40);
        im.transform.localScale = Vector3.one * 0.8f;
        return im.gameObject;
    }

    public IEnumerator CBoomBoxReplacement() {
        rtBoomBox.gameObject.SetActive(true);
        SetTrack(AudioHandler.GetCurrentMusic());
        StartKoroutine(KAnimVert(0.15f, rtBoomBox, boomBoxYHidden, boomBoxYShow));
        yield return new WaitForFrames((floatf)0.15m);
    }

    public static void ShowTrouble(float duration = -1f) {
        if(instance != null && instance.hudTrouble != null) {
            instance.hudTrouble.Show(duration);
        }
    }

    // Returns duration of animation
    public static float HideTrouble() {
        float animDuration = 0.3f;
        if (instance != null && instance.hudTrouble != null) {
            instance.StartCoroutine(instance.hudTrouble.CShrink(animDuration));
        }
        return animDuration;
    }

    public void SetDisconnected(int playerNr) {
        // playerNr indexes the 4-slot array; a slot with no panel is ignored.
        var info = playerInfos[playerNr];
        if (info != null) {
            info.SetDisconnected();
        }
    }
}
