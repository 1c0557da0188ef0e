/*
 * Extends the stage carousel for ranked matches with an info panel for each of the two players:
 * player 0 as the user on the left and player 1 as the opponent on the right. On open it copies
 * each player's name from the ScreenPlayers selections and borrows that screen's model preview
 * render texture for the panel. It also shows the selected character's icon unless the character
 * is RANDOM. A coroutine then writes the rank labels and polls both characters' victory stats
 * every quarter second until both are known. OnClose or StopPoolingStats stops it, and OnClose
 * also clears the borrowed textures.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using LLGUI;
using LLHandlers;

public class ScreenPlayersStageRanked : ScreenPlayersStage
{

    public Transform userInfo;
    public Transform opponentInfo;
    /// <summary>
    /// Inspector values used by GetCharacterRenderCustomPosition: horizontal distance from the
    /// centre and render scale.
    /// </summary>
    public float renderOffsetX = 380f;
    public float renderScale = 0.5f;

    private bool stopPoolingStats = false;
    /// <summary>
    /// Handle of the polling coroutine, kept so OnClose and StopPoolingStats can stop it.
    /// </summary>
    private Coroutine playersInfoWatchdog;

    private TextMeshProUGUI userRankLabel;
    private TextMeshProUGUI userNameLabel;
    private RawImage userPlayerRender;
    private Image userCharacterIcon;

    private TextMeshProUGUI opponentRankLabel;
    private TextMeshProUGUI opponentNameLabel;
    private RawImage opponentPlayerRender;
    private Image opponentCharacterIcon;

    public override void OnOpen(ScreenType screenTypePrev)
    {
        base.OnOpen(screenTypePrev);

        // Names and render textures come from the character selection screen, which must still
        // exist in the scene.
        var screenPlayer = GameObject.FindObjectOfType<ScreenPlayers>();
        var userCharacter = Player.Get(0).characterSelected;
        var opponentCharacter = Player.Get(1).characterSelected;


        //UserInfo
        userNameLabel = userInfo.Find("lbName").GetComponent<TextMeshProUGUI>();
        // Names are copied once on open and are not refreshed later.
        userNameLabel.text = screenPlayer.playerSelections[0].btPlayerName.GetText();

        userRankLabel = userInfo.Find("lbRank").GetComponent<TextMeshProUGUI>();

        userPlayerRender = userInfo.GetComponentInChildren<RawImage>();
        // The texture object itself is shared, not duplicated, so the render here shows what the
        // selection screen's preview renders. OnClose detaches it again.
        userPlayerRender.texture = screenPlayer.playerSelections[0].modelPreview.renderTex;
        userPlayerRender.rectTransform.sizeDelta = screenPlayer.playerSelections[0].modelPreview.image.rectTransform.sizeDelta;
        var userVect = Vector3.one;
        // Side decides both the offset and the mirroring; the user's render goes on the left.
        userPlayerRender.rectTransform.anchoredPosition = GetCharacterRenderCustomPosition(userCharacter, out userVect, Side.LEFT);
        userPlayerRender.rectTransform.localScale = userVect;

        userCharacterIcon = userInfo.Find("characterIcon").GetComponent<Image>();
        int charIconIndex = 0;
        // RANDOM has no symbol, so the icon object is hidden for it.
        if (userCharacter != Character.RANDOM)
        {
            charIconIndex = Assets.CharacterToIconSpriteIndex(userCharacter);
            userCharacterIcon.gameObject.SetActive(true);
            userCharacterIcon.sprite   = Assets.GetMenuSprite("_spriteCharacterSymbols", charIconIndex);
        }
        else
        {
            userCharacterIcon.gameObject.SetActive(false);
        }

        //OpponentInfo
        opponentNameLabel = opponentInfo.Find("lbName").GetComponent<TextMeshProUGUI>();
        opponentNameLabel.text = screenPlayer.playerSelections[1].btPlayerName.GetText();

        opponentRankLabel = opponentInfo.Find("lbRank").GetComponent<TextMeshProUGUI>();

        opponentPlayerRender = opponentInfo.GetComponentInChildren<RawImage>();
        opponentPlayerRender.texture = screenPlayer.playerSelections[1].modelPreview.renderTex;
        opponentPlayerRender.rectTransform.sizeDelta = screenPlayer.playerSelections[1].modelPreview.image.rectTransform.sizeDelta;
        var opponentVect = Vector3.one;
        opponentPlayerRender.rectTransform.anchoredPosition = GetCharacterRenderCustomPosition(opponentCharacter, out opponentVect, Side.RIGHT);
        opponentPlayerRender.rectTransform.localScale = opponentVect;

        opponentCharacterIcon = opponentInfo.Find("characterIcon").GetComponent<Image>();
        if (opponentCharacter != Character.RANDOM)
        {
            charIconIndex = Assets.CharacterToIconSpriteIndex(opponentCharacter);
            opponentCharacterIcon.gameObject.SetActive(true);
            opponentCharacterIcon.sprite = Assets.GetMenuSprite("_spriteCharacterSymbols", charIconIndex);
        }
        else
        {
            opponentCharacterIcon.gameObject.SetActive(false);
        }

        //Stop when all characters, users, and rank info are obtained.
        this.stopPoolingStats = false;
        playersInfoWatchdog = StartCoroutine(CheckForPlayersInfoChanges());
    }

    public override void OnClose(ScreenType screenTypeNext)
    {
        if (playersInfoWatchdog != null)
            StopCoroutine(playersInfoWatchdog);

        // Detaches the shared preview textures before the base class closes the screen.
        userPlayerRender.texture     = null;
        opponentPlayerRender.texture = null;

        base.OnClose(screenTypeNext);
    }

    public void StopPoolingStats()
    {
        if(playersInfoWatchdog != null)
            StopCoroutine(playersInfoWatchdog);

        // Also makes a still-running loop skip further stat requests.
        stopPoolingStats = true;
    }

    private IEnumerator CheckForPlayersInfoChanges()
    {
        // -1 marks a value that is not known yet. The loop keeps waiting while either victory
        // count is -1.
        var userRank = -1;
        var userCharacterVictories = (long)-1;
        var opponentRank = -1;
        var opponentCharacterVictories = (long)-1;

        var userCharacter     = Player.Get(0).characterSelected;
        var opponentCharacter = Player.Get(1).characterSelected;

        // Stats are looked up per user, so each player's peer is turned into a platform user ID.
        var userID     = Platform.current.PeerToUserID(Player.Get(0).peer);
        var opponentUserID = Platform.current.PeerToUserID(Player.Get(1).peer);

        userRank = GameStates.instance.Ranking.UserRank;
        opponentRank = GameStates.instance.Ranking.OpponentRank;
        // The ranks are read once, before the loop. When the local peer's player number is not 0,
        // they are swapped so that userRank always belongs to player 0 on the left.
        if (P2P.localPeer.playerNr != 0)
        {
            var temp = opponentRank;
            opponentRank = userRank;
            userRank = temp;
        }


        StatID[] tempCharStats = null;
        var dots = string.Empty;
        while (true)
        {
            if (!stopPoolingStats)
            {
                // The stat ID at index 1 of a character's list is the one read as its victory
                // count. It is requested again on every pass until both counts are known.
                tempCharStats = Stats.GetCharacterStatIDs(userCharacter);
                userCharacterVictories = GameStates.instance.Stats.GetStatValueForUser(userID, tempCharStats[1]);

                tempCharStats = Stats.GetCharacterStatIDs(opponentCharacter);
                opponentCharacterVictories = GameStates.instance.Stats.GetStatValueForUser(opponentUserID, tempCharStats[1]);
            }

            // Cycles the waiting text through ".", ".." and "...", then back to ".".
            if (dots.Length == 3) { dots = string.Empty; }
            dots += ".";

            if (userRank == -1)
            {
                userRankLabel.text = "Rank: " + dots;
            }
            else
            {
                userRankLabel.text = "Rank: " + userRank;
            }

            if (opponentRank == -1)
            {
                opponentRankLabel.text = "Rank: " + dots;
            }
            else
            {
                opponentRankLabel.text = "Rank: " + opponentRank;
            }

            // Ends the coroutine once both victory counts have arrived. Until then it polls again
            // after 0.25 s.
            if (opponentCharacterVictories == -1 || userCharacterVictories == -1)
            {
                yield return new WaitForSeconds(0.25f);
            }
            else
            {
                yield break;
            }
        }
    }

    /// <summary>
    /// Where a player's character render goes beside its info: on its side of the screen, half
    /// size, the right one mirrored to face the left one.
    /// </summary>
    private Vector2 GetCharacterRenderCustomPosition(Character character, out Vector3 scale, Side side)
    {
        // With the defaults of 0.5 and 380, the left render gets scale (0.5, 0.5, 1) at (-380, 0),
        // and the right one gets (-0.5, 0.5, 1) at (380, 0).
        scale = new Vector3(side == Side.RIGHT ? -renderScale : renderScale, renderScale, 1f);
        return new Vector2(side == Side.RIGHT ? renderOffsetX : -renderOffsetX, 0f);
    }
}
