/*
 * Fills one player's row on the results screen: bar colour, clamped hit and out counts, a 3D head
 * portrait, and the online rematch indicator. SetPlayer can make the player name a button that
 * sends a user-select message. ShowOnlineChoices puts the rematch area into a waiting state.
 * SetChoice later replaces it with the player's rematch or quit decision.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GameResultsPlayerBar : LLControl {
    public Image imBar;
    public Image imChoice;
    public TMP_Text lbHits;
    public TMP_Text lbOuts;
    public TMP_Text lbChoice;
    public LLButton btPlayerName;
    public Vector3 portraitPos;
    public bool playerNameClickable = false;

    public void SetColor(Color col) {
        imBar.color = col;
    }

    /// <summary>
    /// The click delegate captures playerNr. A click sends SEL_USER with the clicking player's
    /// number first and this row's player number second.
    /// </summary>
    public void SetPlayer(int playerNr, string playerName, bool _playerNameClickable) {
        playerNameClickable = _playerNameClickable;
        btPlayerName.SetText(playerName, -1);
        btPlayerName.onClick = delegate(int pNr) {
            GameStates.Send(new Message(Msg.SEL_USER, pNr, playerNr));
        };
        btPlayerName.SetActive(playerNameClickable);
    }

    /// <summary>
    /// Counts above 99 are capped. A negative count hides its label, so -1 can be passed to omit
    /// hits or outs.
    /// </summary>
    public void SetHitsOuts(int hits, int outs) {
        if (hits > 99) hits = 99;
        if (outs > 99) outs = 99;

        lbHits.fontSize = TextHandler.GetFontSize("RESULTS_HITS_OUTS");
        lbOuts.fontSize = TextHandler.GetFontSize("RESULTS_HITS_OUTS");
        lbChoice.fontSize = TextHandler.GetFontSize("RESULTS_PLAYER_REMATCH");

        TextHandler.SetText(lbHits, TextHandler.Get("RESULT_TXT_HITS", new string[] { hits.ToString() }));
        TextHandler.SetText(lbOuts, TextHandler.Get("RESULT_TXT_OUTS", new string[] { outs.ToString() }));
        lbHits.enabled = (hits >= 0); 
        lbOuts.enabled = (outs >= 0);
    }

    /// <summary>
    /// Loaded like the in-match HUD head, but scaled by 100, with rotation reset, on layer 12.
    /// </summary>
    public void SetCharacter(Character character, CharacterVariant variant) {

        // Load 3D character
        var data = Assets.GetCharacterModelValues(character, variant);
        var characterObj = GameObject.Instantiate(data.LoadModelHUDHead());

        characterObj.transform.parent = transform;
        characterObj.transform.localScale = Vector3.one * 100;
        characterObj.transform.localRotation = Quaternion.identity;
        characterObj.transform.localPosition = portraitPos;

        var renderers = characterObj.GetComponentsInChildren<Renderer>();
        for (var i = 0; i < renderers.Length; i++) {
            var render = renderers[i];
            render.gameObject.layer = 12;
            // Renderer.materials hands back an array copy, so each slot is set in the copy and the
            // whole array is written back. Outline renderers get the outline material, white only
            // for index 1 when the instruction is "outline_white_on_mesh2".
            if (render.name.Contains("Outline")) {
                var mats = render.materials;
                for (var j = 0; j < render.materials.Length; j++) {
                    var path = data.instruction == "outline_white_on_mesh2" && i == 1 ? 
                        "Materials/Characters/outlineWhiteMat" : 
                        "Materials/Characters/outlineMat";
                    mats[j] = Resources.Load<Material>(path);
                }
                render.materials = mats;
            } else {
                var mats = render.materials;
                for (var j = 0; j < render.materials.Length; j++) {
                    var mat = data.LoadMaterial(j, false);
                    mats[j] = mat;
                }
                render.materials = mats;
            }
        }
    }

    /// <summary>
    /// When online, shows the waiting text and indicator frame 0 until SetChoice arrives.
    /// </summary>
    public void ShowOnlineChoices(bool online) {
        lbChoice.enabled = online;
        imChoice.enabled = online;
        if (online) {
            TextHandler.SetText(lbChoice, ". . .");
            imChoice.sprite = Assets.GetMenuSprite("_spriteRematchIndicators", 0);
        }
    }

    /// <summary>
    /// REMATCH uses indicator frame 1 and QUIT frame 2. Any other value leaves the waiting state
    /// unchanged.
    /// </summary>
    public void SetChoice(RematchChoice choice) {
        switch (choice) {
        case RematchChoice.REMATCH:
            TextHandler.SetTextCode(lbChoice, "RESULT_TXT_REMATCH");
            imChoice.sprite = Assets.GetMenuSprite("_spriteRematchIndicators", 1);
            break;
        case RematchChoice.QUIT:
            TextHandler.SetTextCode(lbChoice, "RESULT_TXT_QUIT");
            imChoice.sprite = Assets.GetMenuSprite("_spriteRematchIndicators", 2);
            break;
        }
    }
}
