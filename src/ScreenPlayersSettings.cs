/*
 * Builds a settings menu out of PlayersSettingsBar rows. When the screen opens, each row is
 * enabled, hidden or wired to a handler according to the current game mode. The handlers never
 * write settings themselves. They compute the next value and send it to GameStates as a
 * SEL_SETTING message, and UpdateSettingTexts rereads the settings to refresh every label.
 * ESettingsBars fixes one top-to-bottom order that vertical navigation, default focus and
 * horizontal input all walk. The static GetSettingTexts turns the current settings into display
 * strings and can be used without an open screen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LLHandlers;


public class ScreenPlayersSettings : ScreenBase
{
    public PlayersSettingsBar btStocks;
	public PlayersSettingsBar btTime;
	public PlayersSettingsBar btTag;
    public PlayersSettingsBar btSpeed;
    public PlayersSettingsBar btBallType;
    public PlayersSettingsBar btEnergy;
    public PlayersSettingsBar btUseHp;
    public PlayersSettingsBar btHavePowerups;
    public PlayersSettingsBar btReset;
	public PlayersSettingsBar btBack;


    static GameSettings mCurGameSettings;
    /// <summary>
    /// The first read caches GameSettings.current in the static field. Every later read, from any
    /// instance or from the static GetSettingTexts, returns that cached object without looking at
    /// GameSettings.current again.
    /// </summary>
    static GameSettings curGameSettings
    {
        get
        {
            if (mCurGameSettings == null)
                mCurGameSettings = GameSettings.current;
            return mCurGameSettings;
        }
    }
    public override void OnOpen(ScreenType screenTypePrev)
	{
		base.OnOpen(screenTypePrev);
        // TRAINING has no stock or time limit to edit, so both bars are disabled. Their handlers
        // are attached only in the other modes.
        if (curGameSettings.gameMode == GameMode.TRAINING)
        {
            btStocks.SetEnabled(false);
            btTime.SetEnabled(false);
        }
        else
        {
            btStocks.SetEnabled(true);
            btTime.SetEnabled(true);

            btStocks.onClick = (int playerNr) => BtStocksClick();
            btStocks.onChange = (int playerNr, int delta) => BtStocksChange(delta);
            btTime.onChange = (int playerNr, int delta) => BtTimeChange(delta);
        }


        // Ball tagging is offered only in TRAINING. In every other mode the bar is also made
        // invisible, not just disabled.
        if (curGameSettings.gameMode != GameMode.TRAINING)
        {
            btTag.SetEnabled(false);
            btTag.onChange = null;
            btTag.visible = false;
        }
        else
        {
            btTag.SetEnabled(true);
            btTag.onClick = (int playerNr) => BtTagClick();
        }

        // The HP toggle is locked for STRIKERS and VOLLEYBALL. BtUseHpClick also refuses STRIKERS
        // on its own.
        if (curGameSettings.gameMode == GameMode.STRIKERS || curGameSettings.gameMode == GameMode.VOLLEYBALL)
        {
            btUseHp.SetEnabled(false);
        }
        else
        {
            btUseHp.SetEnabled(true);
            btUseHp.onClick = (int playerNr) => BtUseHpClick();
        }

        // Challenges enable the bar here, but BtHavePowerupClick only toggles for FREE_FOR_ALL, _1v1 and
        // TEAM, so in other challenge modes the click does nothing.
        if (curGameSettings.gameMode == GameMode.FREE_FOR_ALL || curGameSettings.gameMode == GameMode._1v1 || curGameSettings.gameMode == GameMode.TEAM || GameSettings.isChallenge)
        {
            btHavePowerups.SetEnabled(true);
            btHavePowerups.onClick = (int playerNr) => BtHavePowerupClick();
        }
        else
        {
            btHavePowerups.SetEnabled(false);
        }


		btSpeed.onChange = (int playerNr, int delta) => BtSpeedChange(delta);
		btEnergy.onChange = (int playerNr, int delta) => BtEnergyChange(delta);
        // The ball-type row exists only for STRIKERS. Elsewhere its whole GameObject is
        // deactivated, so it takes no space or input.
        if (GameSettings.current.gameMode != GameMode.STRIKERS)
        {
            btBallType.SetEnabled(false);
            btBallType.gameObject.SetActive(false);
        }
        else
        {
            btBallType.SetEnabled(true);
            btBallType.onClick = (int playerNr) => BtBallTypeClick();
        }
        // Reset and back go straight to GameStates with the number of the player who pressed them;
        // nothing is changed locally.
        btReset.onClick = (int playerNr) => GameStates.Send(Msg.SEL_RESET, playerNr);
		btBack.onClick = (int playerNr) => GameStates.Send(Msg.BACK, playerNr);

        // This runs after all wiring. Through UpdateBallType it also disables the speed bar
        // whenever the current ball is not REGULAR.
        UpdateSettingTexts();

		// Menu, escape and cancel all leave the screen the same way as the back bar.
		msgMenu = msgEsc = msgCancel = Msg.BACK;
	}


	public override void UpdateText()
	{
		base.UpdateText();

        // Only these two bars have fixed text codes. The others show values, so their text comes
        // from UpdateSettingTexts.
        btReset.SetTextCode(        "SETTINGS_BT_RESET");
		btBack.SetTextCode(         "SETTINGS_BT_BACK");
	}


    /// <summary>
    /// The order here differs from the field order and is the on-screen order used for focus and
    /// navigation. A bar missing from this list could never be reached by controller input.
    /// </summary>
    private IEnumerable<PlayersSettingsBar> ESettingsBars()
    {
        yield return btStocks;
        yield return btTime;
        yield return btEnergy;
        yield return btUseHp;
        yield return btSpeed;
        yield return btHavePowerups;
        yield return btBallType;
        yield return btTag;
        yield return btReset;
        yield return btBack;
    }


	public override void GetControls(ref List<LLClickable> list, bool vert, LLClickable curFocus, LLCursor cursor)
	{
        // Horizontal input adds no controls here; left and right go through DirectMove so that a
        // bar can change its value instead.
        if (!vert)
        {
            return;
        }

        foreach (var bar in ESettingsBars())
            bar.GetControls(ref list, curFocus);
	}

    public override LLClickable GetDefaultFocus(LLCursor cursor)
    {
        // Focus starts on the first bar in ESettingsBars order whose GetDefaultFocus is not null,
        // or nowhere if none offers one.
        foreach (var bar in ESettingsBars())
        {
            LLClickable lClick = bar.GetDefaultFocus();
            if (lClick != null)
            {
                return lClick;
            }
        }
        return null;
    }

    public override bool DirectMove(Vector2 move, LLClickable curFocus, bool shouldMove)
    {
        // Only clearly horizontal moves count. For example, (0.9, 0.3) is offered to each bar in
        // turn until one accepts it, while (0.3, 0.9) returns false at once.
        if (!shouldMove || move.x == 0 || Mathf.Abs(move.x) < Mathf.Abs(move.y))
            return false;

        foreach(var bar in ESettingsBars())
        {
            if (bar.DirectMove(move.x, curFocus))
                return true;
        }

        return false;
    }

    private void BtStocksClick()
    {
        // Toggles between counting points and counting stocks, except in STRIKERS and VOLLEYBALL,
        // where the choice stays fixed.
        if (curGameSettings.gameMode == GameMode.STRIKERS || curGameSettings.gameMode == GameMode.VOLLEYBALL)
            return;
        ChangeSetting(GameSetting.USE_POINTS, !curGameSettings.usePoints);
    }

    private void BtStocksChange(int delta)
    {
        if (delta == 0)
        {
            return;
        }

        int min, max, val;
        // Points run from 1 to 20. The value 21 is not stored as a number; it stands for
        // POINTS_INFINITE, so the range wraps through "infinite".
        if (curGameSettings.usePoints)
        {
            min = 1;
            max = 21;
            // An infinite setting is treated as 21, and the flag is cleared first so that the
            // value chosen below replaces it. With delta -1, 21 becomes 20 and POINTS 20 is sent.
            if (curGameSettings.pointsInfinite)
            {
                val = max;
                ChangeSetting(GameSetting.POINTS_INFINITE, false);
            }
            else
            {
                val = curGameSettings.points;
            }
        }
        else
        {
            min = 1;
            max = 10;
            val = curGameSettings.stocks;
        }

        // Wrapping jumps to the other end rather than using a modulo. For stocks, 10 + 1 = 11
        // becomes 1, and 1 - 1 = 0 becomes 10.
        val += delta;
        if (val > max)
            val = min;
        if (val < min)
            val = max;

        if (curGameSettings.usePoints)
        {
            // Reaching 21, for example 20 + 1, or 1 - 1 wrapped to 21, turns points to infinite
            // instead of sending POINTS 21.
            if (val == max)
            {
                ChangeSetting(GameSetting.POINTS_INFINITE, true);
            }
            else
            {
                ChangeSetting(GameSetting.POINTS, val);
            }
        }
        else
        {
            ChangeSetting(GameSetting.STOCKS, val);
        }

    }

    private void BtTimeChange(int delta)
    {
        if (delta == 0)
        {

            return;
        }

        int step = 60;//60s per step
        int min = 1 * 60;//min 1m
        int max = 20 * 60 + step; //max 20m
        int val;
        // As with points, max is one step past 20 minutes (1260 s) and stands for TIME_INFINITE
        // rather than a real time.
        if (curGameSettings.timeInfinite)
        {
            val = max;
            ChangeSetting(GameSetting.TIME_INFINITE, false);
        }
        else
        {
            val = curGameSettings.time;
        }

        // Traces: 1200 s + 60 = 1260 becomes infinite; 60 s - 60 = 0 wraps to 1260 and becomes
        // infinite; infinite + 1 gives 1320, which wraps to 60 s, the flag having been cleared
        // above.
        val += delta * step;
        if (val > max)
            val = min;
        if (val < min)
            val = max;

        if (val == max)
        {
            ChangeSetting(GameSetting.TIME_INFINITE, true);
        }
        else
        {
            ChangeSetting(GameSetting.TIME, val);
        }

    }

	private void BtTagClick()
    {
        if (curGameSettings.gameMode == GameMode.TRAINING)
            ChangeSetting(GameSetting.BALL_TAGGING, !curGameSettings.ballTagging);
    }

    private void BtUseHpClick()
    {
        // STRIKERS is refused here as well; VOLLEYBALL is kept out only because OnOpen disables
        // the bar.
        if (curGameSettings.gameMode == GameMode.STRIKERS)
            return;

        ChangeSetting(GameSetting.USE_HP, !curGameSettings.useHP);
    }


    private void BtHavePowerupClick()
    {
        // OnOpen also enables this bar in challenges, but a click changes the setting only in
        // these three modes.
        if (curGameSettings.gameMode == GameMode.FREE_FOR_ALL || curGameSettings.gameMode == GameMode._1v1 || curGameSettings.gameMode == GameMode.TEAM)
            ChangeSetting(GameSetting.HAVE_POWERUPS, !curGameSettings.havePowerups);
    }

    private void BtSpeedChange(int delta)
    {

        // UpdateBallType disables the speed bar while the ball is not REGULAR, so speed changes
        // are ignored then.
        if (!btSpeed.IsEnabled())
            return;

        // Speed moves in powers of two: a negative delta halves minSpeed and any other delta
        // doubles it, clamped to 4..128. For example, 16 goes to 8 or 32, and 4 halved stays 4.
        int newVal = curGameSettings.minSpeed;
        if (delta < 0)
            newVal >>= 1;
        else
            newVal <<= 1;

        ChangeSetting(GameSetting.MIN_SPEED, Mathf.Clamp(newVal, 4, 128));
    }

    /// <summary>
    /// Energy is meant to land only on 1, 2, 4, 6 or 8. The steps parameter lets the method call
    /// itself once with a double step.
    /// </summary>
    private void BtEnergyChange(int delta, int steps = 1)
    {
        int energy = curGameSettings.energy;

        if (delta < 0)
            energy -= steps;
        else
            energy += steps;

        // Odd values 3, 5 and 7 are skipped by retrying from the unchanged stored energy with two
        // steps. For example, 2 + 1 = 3 retries as 2 + 2 = 4, and 8 - 1 = 7 retries as 8 - 2 = 6.
        // Nine is clamped back to 8, and 0 to 1.
        if (energy == 3 || energy == 5 || energy == 7)
        {
            BtEnergyChange(delta, 2);
            return;
        }

        ChangeSetting(GameSetting.ENERGY, Mathf.Clamp(energy, 1, 8));
    }

    private void BtBallTypeClick(int d = 1)
    {
        BallType newType;
        // Only REGULAR and BIG alternate. Any other stored type, such as BEACH or GRAVITY, goes
        // back to REGULAR.
        if (curGameSettings.ballType == BallType.REGULAR)
            newType = BallType.BIG;
        else
            newType = BallType.REGULAR;
        ChangeSetting(GameSetting.BALL_TYPE, (int)newType);
        // The speed bar is updated right away from the chosen type, without waiting for the
        // settings to come back.
        UpdateBallType(newType);
    }

    private void UpdateBallType(BallType ballType)
    {
        btSpeed.SetEnabled(ballType == BallType.REGULAR);
    }

    private void ChangeSetting(GameSetting setting, bool val)
    {
        // Booleans travel as 1 for true and 0 for false, because the message carries only
        // integers.
        ChangeSetting(setting, val ? 1 : 0);
    }

    private void ChangeSetting(GameSetting setting, int val)
    {
        // Every setting change uses this one message: the setting id and its new integer value.
        GameStates.Send(Msg.SEL_SETTING, (int)setting, val);
    }

    public void UpdateSettingTexts()
    {
        string stockHeader, stocks, time, tag, speed, ballType, energy, useHp, havePowerups;
        GetSettingTexts(out stockHeader, out stocks, out time, out tag, out speed, out ballType, out energy, out useHp, out havePowerups);

        // The stocks bar shows a points label or a stocks label, depending on the current mode.
        btStocks.SetText(TextHandler.Get(curGameSettings.usePoints ? "SETTINGS_BT_POINTS" : "SETTINGS_BT_STOCKS", stocks));
        btTime.SetText(TextHandler.Get("SETTINGS_BT_TIME", time));
        btTag.SetText(TextHandler.Get("SETTINGS_BT_TAG", tag));
        btUseHp.SetText(TextHandler.Get("SETTINGS_BT_USE_HP", useHp));
        btHavePowerups.SetText(TextHandler.Get("SETTINGS_BT_HAVE_POWERUPS", havePowerups));
        btSpeed.SetText(TextHandler.Get("SETTINGS_BT_SPEED", speed));
        btBallType.SetText(TextHandler.Get("SETTINGS_BT_BALL", ballType));
        btEnergy.SetText(TextHandler.Get("SETTINGS_BT_ENERGY", energy));
        // Speed is locked for every ball but REGULAR; this re-applies that lock from the stored
        // ball type.
        UpdateBallType(curGameSettings.ballType);
    }

    /// <summary>
    /// Static, so it reads the cached settings object rather than any bar. It returns both the
    /// header and the value for the stock or points row.
    /// </summary>
    public static void GetSettingTexts(
        out string stockHeader, out string stocks,
        out string time,
        out string tag,
        out string speed,
        out string ballType,
        out string energy,
        out string useHp,
        out string havePowerups
        )
    {
        if (curGameSettings.usePoints)
        {
            stockHeader = TextHandler.Get("PLAYER_TXT_POINTS");
            if (curGameSettings.pointsInfinite)
                stocks = TextHandler.Get("POINTS_INFINITE");
            else
                stocks = curGameSettings.points.ToString();
        }
        else
        {
            stockHeader = TextHandler.Get("PLAYER_TXT_STOCKS");
            stocks = curGameSettings.stocks.ToString();
        }

        if (curGameSettings.timeInfinite)
            time = TextHandler.Get("TIME_INFINITE");
        else
            time = Math.SecondsToString(curGameSettings.time); 
        tag  = TextHandler.Get(curGameSettings.ballTagging ? "TAG_ON" : "TAG_OFF");
        useHp = TextHandler.Get(curGameSettings.useHP ? "TAG_ON" : "TAG_OFF");
        havePowerups  = TextHandler.Get(curGameSettings.havePowerups ? "TAG_ON" : "TAG_OFF");
        speed = curGameSettings.minSpeed.ToString();
        energy = curGameSettings.energy.ToString();
        string sBallType;
        // Unlisted ball types are shown with the regular ball's text.
        switch (curGameSettings.ballType)
        {
            case BallType.REGULAR: sBallType = "BALL_REGULAR"; break;
            case BallType.BIG: sBallType = "BALL_BIG"; break;
            case BallType.BEACH: sBallType = "BALL_BEACH"; break;
            case BallType.GRAVITY: sBallType = "BALL_GRAVITY"; break;
            default: sBallType = "BALL_REGULAR"; break;
        }
        ballType = TextHandler.Get(sBallType);
    }

}
