/*
 * Drives one player's in-match HUD panel: score (points or stocks), energy bar, HP bar, name, icon
 * and a 3D head portrait. Awake reads the match settings once to lay the panel out. SetPlayer then
 * binds the panel to one Player. UpdateInfo is fed fresh values each update and redraws a part
 * only when its value changed since the last call. DoUpdate must also be called regularly so the
 * full-energy glow keeps animating. ShowBar is the shared routine that sizes and places both bars.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The *Prev fields cache the last values drawn, so UpdateInfo can skip redrawing anything
/// unchanged.
/// </summary>
public class GameHudPlayerInfo : LLControl {
    public Image imIcon;
    public Image imDisconnected;
    public TMP_Text lbPlayer;
    public TMP_Text lbCharacter;
    public Image imEnergy;
    public Image imEnergyFront;
    public Image imEnergyGlow;
    public Image imHp;
    public Image imHpDamage;
    public Transform tfPoints;
    public GameObject obEnergy;
    public GameObject obHp;
    public LLImageText imtxtPointsCur;
    public LLImageText imtxtPointsMax;
    public Image imPoints;
    public Image imSlash;
    public Vector3 portraitPos;
    Image imStocks;
    Image imStocksBackdrop;
    bool showScore;
    int stocksPrev;
    int pointsPrev;
    int energyPrev;
    floatf hpPrev;
    floatf dmgPotPrev;
    bool energyFull;
    int energyGlowPrev;
    Player shownPlayer;

    /// <summary>
    /// Only animates while ShowEnergy has marked the bar full; energyGlowPrev is passed by ref so
    /// the loop can keep its frame state between calls.
    /// </summary>
    public void DoUpdate() {
        if (energyFull) {
            UIScreen.SpriteLoop(imEnergyGlow, "_spriteEnergyBarFull", 0.3f, 8, ref energyGlowPrev);
        }
    }

    /// <summary>
    /// Layout depends on the settings: points mode, stocks mode, or no score at all. Both scored
    /// modes raise the energy bar by 25 units when HP is off.
    /// </summary>
    void Awake() {
        showScore = Rules.current.ShouldShowScore();
        GameSettings settings = GameSettings.current;

        if (showScore) {
            if (settings.usePoints) {
                imtxtPointsCur.SetText("0");
                // With no points limit the "/max" part is hidden. The points image is moved to 5
                // units right of where the slash was, filling the gap.
                if (settings.pointsInfinite) {
                    imtxtPointsMax.visible = false;
                    Vector3 pp = imPoints.transform.localPosition;
                    Vector3 ps = imSlash.transform.localPosition;
                    pp.x = ps.x + 5;
                    imPoints.transform.localPosition = pp;
                    imSlash.gameObject.SetActive(false);
                } else {
                    imtxtPointsMax.visible = true;
                    imtxtPointsMax.SetText(settings.points.ToString());
                }
                if (!GameSettings.current.useHP)
                    obEnergy.transform.position += new Vector3(0, 25, 0);
                imPoints.sprite = Assets.GetGameSprite("_spritePointText");
            } else {
                tfPoints.gameObject.SetActive(false);
                var tf = GetComponent<Transform>();

                if (!GameSettings.current.useHP)
                    obEnergy.transform.position += new Vector3(0, 25, 0);
                // Stock images sit 10 units higher when there is no HP bar. The backdrop shows the
                // starting stock count; the fill sprite above it is replaced by ShowStocks.
                float yOff = GameSettings.current.useHP ? 0 : 10;
                imStocksBackdrop = CreateImage(tf, Assets.GetGameSprite("_spriteStocksBarFill2", GameSettings.current.stocks - 1), 60, -100 + yOff);
                imStocksBackdrop.transform.localScale = Vector3.one * 0.8f;
                imStocks = CreateImage(tf, Assets.GetGameSprite("_spriteStocksBarFill", 5), 60, -100 + yOff);
                imStocks.transform.localScale = Vector3.one * 0.8f;
            }
        } else {
            tfPoints.gameObject.SetActive(false);
        }

        // Picks the frame matching the energy maximum: 6 gives "_spriteEnergyBar6", 8 gives
        // "_spriteEnergyBar8", any other value the plain "_spriteEnergyBar".
        imEnergyFront.sprite = Assets.GetGameSprite(
            "_spriteEnergyBar" + 
            (settings.energy == 6 ? "6" : (settings.energy == 8 ? "8" : string.Empty))
        );

        obHp.SetActive(settings.useHP);

        imDisconnected.enabled = false;
        // Seeding the caches with minimum values makes the first UpdateInfo call draw every part.
        stocksPrev = pointsPrev = energyPrev = int.MinValue;
        hpPrev = floatf.MinValue;
    }

    /// <summary>
    /// Clears lbPlayer and only resizes it. Online, lbCharacter shows the player's name; offline it
    /// shows the character name.
    /// </summary>
    public void SetPlayer(Player player, int playerNameSize) {
        shownPlayer = player;

        TextHandler.SetText(lbPlayer, string.Empty);
        lbPlayer.fontSize = playerNameSize;
        var name = GameSettings.isOnline ? shownPlayer.name : Assets.GetCharacterName(shownPlayer.character);
        TextHandler.SetText(lbCharacter, name);
        // Bold text and a white outline are added only for Russian and Japanese.
        if (TextHandler.Language == Language.RUSSIAN || TextHandler.Language == Language.JAPANESE) {
            lbCharacter.fontStyle |= FontStyles.Bold;
            (lbCharacter as TextMeshProUGUI).outlineColor = Color.white;
        }

        // Load 3D character
        var data = Assets.GetCharacterModelValues(shownPlayer.character, shownPlayer.variant);
        var characterObj = GameObject.Instantiate(data.LoadModelHUDHead());
        // The head is parented to this panel and placed at portraitPos, and all its renderers are
        // moved to layer 9.
        characterObj.transform.parent = transform;
        characterObj.transform.localPosition = portraitPos;
        var renderers = characterObj.GetComponentsInChildren<Renderer>();
        for(var i = 0; i < renderers.Length; i++) {
            var render = renderers[i];
            render.gameObject.layer = 9;
            if (render.name.Contains("Outline")) {
                // Renderer.materials hands back an array copy, so each slot is set in the copy and
                // the whole array is written back.
                var mats = render.materials;
                for(var j = 0; j < render.materials.Length; j++) {
                    // Outline renderers get the shared outline material. The white variant is used
                    // only for the renderer at index 1, and only when the model's instruction is
                    // "outline_white_on_mesh2".
                    var path = data.instruction == "outline_white_on_mesh2" && i == 1 ? 
                        "Materials/Characters/outlineWhiteMat" : 
                        "Materials/Characters/outlineMat";
                    mats[j] = Resources.Load<Material>(path);
                }
                render.materials = mats;
            } else {
                var mats = render.materials;
                // Each material slot j of other renderers is refilled from the character data's
                // material j.
                for(var j = 0; j < render.materials.Length; j++) {
                    var mat = data.LoadMaterial(j, false);
                    mats[j] = mat;
                }
                render.materials = mats;
            }
        }

        var iconIndex = Assets.CharacterToIconSpriteIndex(shownPlayer.character);
        imIcon.sprite = Assets.GetMenuSprite("_spriteCharacterSymbols", iconIndex);
        imIcon.color = Assets.GetTeamColor(shownPlayer.team, false);
    }

    public void ShowPlayerNames(bool visible) {
        lbPlayer.enabled = visible;
    }

    /// <summary>
    /// hudStocks or hudPoints is used depending on the mode set in Awake. hp and potentialDmg are
    /// fractions of full health.
    /// </summary>
    public void UpdateInfo(
        int hudStocks, int hudPoints, int energy, floatf hp, floatf potentialDmg,
        Team teamBall, Team teamPlayer, bool isOutOfGame
    ) { 
        if (showScore) {
            if (GameSettings.current.usePoints) {
                if (hudPoints != pointsPrev) {
                    ShowPoints(hudPoints);
                    pointsPrev = hudPoints;
                }
            } else {
                if (hudStocks != stocksPrev) {
                    ShowStocks(hudStocks);
                    stocksPrev = hudStocks;
                }
            }
        }

        // An out-of-game player has the energy bar hidden and the stocks backdrop destroyed.
        // Active checks avoid calling SetActive every frame.
        if (isOutOfGame) {
            if (obEnergy.activeSelf)
                obEnergy.SetActive(false);
            Destroy(imStocksBackdrop);
        } else {
            if (!obEnergy.activeSelf)
                obEnergy.SetActive(true);

            // The change test uses the raw value, but the clamped value is what gets drawn and
            // cached.
            if (energy != energyPrev) {
                energy = Mathf.Clamp(energy, 0, GameSettings.current.energy);
                ShowEnergy(energy);
                energyPrev = energy;
            }
        }

        hp = floatf.Clamp(hp, 0, 1);
        potentialDmg = floatf.Clamp(potentialDmg, 0, 1);

        // The cache is refreshed when either hp or potentialDmg changed, though ShowHp draws only
        // hp.
        if (hp != hpPrev || dmgPotPrev != potentialDmg) {
            ShowHp(hp, potentialDmg);
            hpPrev = hp;
            dmgPotPrev = potentialDmg;
        }

        bool healing = false;
        bool hpOn = hp > floatf.zero;

        // Blinking happens only while the world is active and a ball is in play. A heal powerup
        // toggles the bar every 0.05 s; damage that would empty it toggles every 0.1 s.
        if (World.state == ActivityState.ACTIVE && !BallHandler.instance.NoBallsActivelyInMatch()) {
            if (shownPlayer.playerEntity.MyPowerupIs(Powerup.HEAL, PowerupPhase.ANY)) {
                healing = (int)(Time.time * 20) % 2 == 0;
            } else if (potentialDmg >= hp) {
                healing = (int)(Time.time * 10) % 2 == 0;
            }
        }

        imHp.enabled = (hpOn && !healing);
        imHpDamage.enabled = false;
    }

    /// <summary>
    /// Zero or fewer stocks hides the fill. Otherwise sprite index stocks - 1 is used, so 3 stocks
    /// uses frame 2.
    /// </summary>
    void ShowStocks(int stocks) {
        if (stocks <= 0) {
            imStocks.enabled = false;
        } else {
            imStocks.enabled = true;
            imStocks.sprite = Assets.GetGameSprite("_spriteStocksBarFill", stocks - 1);
        }
    }

    /// <summary>
    /// Capped at 99 so the label stays two digits.
    /// </summary>
    void ShowPoints(int points) {
        if (points > 99)
            points = 99;
        imtxtPointsCur.SetText(points.ToString());
    }

    void ShowEnergy(int energy) {
        ShowBar(imEnergy, energy, GameSettings.current.energy);

        // Reaching the settings' maximum turns on the glow. Resetting energyGlowPrev to -1 makes
        // DoUpdate's loop start over.
        energyFull = (energy >= GameSettings.current.energy);
        imEnergyGlow.enabled = energyFull;
        if (energyFull)
            energyGlowPrev = -1;
    }

    /// <summary>
    /// Maps hp to 0..100 so any positive hp shows at least 1. For example 0.004 gives 1 + 0 = 1 and
    /// 0.5 gives 51. Anything above 0.98 shows as 100, and exactly zero gives 0.
    /// </summary>
    void ShowHp(floatf hp, floatf potentialDmg) {
        int val;
        if (hp == floatf.zero)
            val = 0;
        else if (hp > (floatf)0.98m)
            val = 100;
        else
            val = 1 + floatf.FloorToInt(hp * (floatf)100.0m);

        ShowBar(imHp, val, 100);
    }

    /// <summary>
    /// The track is 180 units wide, centred on 0. A zero value disables the image instead of
    /// drawing an empty rectangle.
    /// </summary>
    void ShowBar(Image imBar, int value, int maxValue, int leftFromValue = int.MaxValue) {
        if (value == 0) {
            imBar.enabled = false;
        } else {
            imBar.enabled = true;
            float width = 90 * 2;
            float size = width * ((float)value / (float)maxValue);
            imBar.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size);
            // Default case keeps the left edge fixed at -90: value 3 of 6 gives size 90 and centre
            // -45.
            if (leftFromValue == int.MaxValue) {
                imBar.rectTransform.anchoredPosition = new Vector2(
                    -90 + size * 0.5f,
                    imBar.rectTransform.anchoredPosition.y
                );
            } else {
                // Otherwise the bar's right edge is placed at the end of leftFromValue, so it
                // grows leftwards from there.
                float prevSize = width * ((float)leftFromValue / (float)maxValue);
                imBar.rectTransform.anchoredPosition = new Vector2(
                    -90 + prevSize - size * 0.5f,
                    imBar.rectTransform.anchoredPosition.y
                );
            }
        }
    }

    public void SetDisconnected() {
        imDisconnected.enabled = true;
    }
}
