/*
 * Loads localized UI text, font sizes and comic dialogue for one language from the Text, Sizes and
 * Dialogue sheets of text.fods into static dictionaries, then serves lookups, variable
 * substitution and icon markup for TextMeshPro labels. SelectLanguage, which Init calls with
 * English, rebuilds all three dictionaries and picks the font. Get, GetFontSize and
 * GetDialogueLines read those dictionaries, so a load must come first. Icon placeholders in braces
 * become sprite tags, whose colours can later be rewritten in place. An optional
 * pseudo-localization mode prefixes English text with characters of the chosen language.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using TMPro;

public class TextHandler : MonoBehaviour {

    public static TextHandler instance;

    /// <summary>
    /// Text by code for the current language and platform; rebuilt by SelectLanguage, so it is null
    /// until the first load.
    /// </summary>
    static Dictionary<string, string> dictText;
    /// <summary>
    /// Font sizes by code; codes whose size cell is not an integer are absent, and GetFontSize then
    /// returns 40.
    /// </summary>
    static Dictionary<string, int> dictFontSizes;

    /// <summary>
    /// Dialogue lines per comic, indexed by the sheet's Line column; empty strings fill any gaps.
    /// </summary>
    static Dictionary<ComicLink, List<string>> dictDialogue;

    static Language curLanguage;
    static TMP_FontAsset curFontTMP;
    
    /// <summary>
    /// True only when the last load filled all three dictionaries; missing-code warnings are logged
    /// only then.
    /// </summary>
    static bool loadedOk;

    public static bool isInited;
    /// <summary>
    /// Set only by a non-forced SelectLanguage call, so the forced English load in Init leaves it
    /// false.
    /// </summary>
    public static bool languageKnown { get; private set; }
    
    public static bool pseudoLoc;
    /// <summary>
    /// Position in the current pseudo character set; kept across strings so consecutive prefixes
    /// differ.
    /// </summary>
    static int pseudoLocIndex;

    public static Language Language => curLanguage;

    void Awake() {
        GameStates.CheckSingleton(this, ref instance);
    }
    
    /// <summary>
    /// Forces an English load even if curLanguage already is English, then reports readiness only
    /// if that load filled all tables.
    /// </summary>
    public static void Init() {
        SelectLanguage(Language.ENGLISH, true);
        isInited = loadedOk;
    }

    /// <summary>
    /// A non-forced call for the current language returns false without reloading; otherwise the
    /// font and all three tables are rebuilt and true is returned even when reading failed.
    /// </summary>
    public static bool SelectLanguage(Language lang, bool force) {
        if (!force) {
            languageKnown = true;
        }
        if (!force && curLanguage == lang) {
            return false;
        }
        // Russian and Japanese get their own fonts; every other language uses "elements".
        var fontName =
            lang == Language.RUSSIAN ? "Rubik-Medium" :
            lang == Language.JAPANESE ? "Kazesawa-Bold" :
                "elements";
        curFontTMP = Assets.GetFontTMP(fontName);

        curLanguage = lang;
        // Kept false while reading, so missing-code warnings stay silent unless the new tables end
        // up complete.
        loadedOk = false;

        // New dictionaries replace the old ones, so nothing from the previous language survives,
        // and an exception midway leaves partly filled tables.
        dictText = new Dictionary<string, string>();
        dictFontSizes = new Dictionary<string, int>();
        dictDialogue = new Dictionary<ComicLink, List<string>>();
        
        String langName = lang.ToString();
        String platformCode = Platform.current.platformCode;
        
        //Get all texts
        try {
            
            foreach (SheetRow row in SheetReader.ERead("text.fods", "Text")) {
                
                String code = row.GetString("Code", String.Empty);
                String platform = row.GetString("Platform", String.Empty);
                
                //Get text string, check for pseudo m.e. flag
                String text;
                if (pseudoLoc) {
                    // In pseudo mode this entry shows the language's enum name, e.g. GERMAN,
                    // instead of prefixed English text.
                    if (code == "TXT_LANGUAGE") {
                        text = lang.ToString();
                    } else {
                        // Pseudo mode always starts from the English column, whatever language is
                        // selected.
                        text = GetPseudoLoc(row.GetString(Language.ENGLISH.ToString(), String.Empty), lang);
                    }
                } else {
                    text = row.GetString(langName, String.Empty);
                }
                
                //Skip comments
                if (code.StartsWith("//")) continue;

                //Skip text for a different platform
                if (platform != String.Empty && platform != platformCode) continue;

                //Missing string: use code in angle brackets
                if (text == String.Empty) {
                    // An empty cell shows as its code in angle brackets, e.g. <TXT_LANGUAGE>, so
                    // untranslated entries stay visible.
                    text = "<" + code + ">";
                }

                // The sheet stores line breaks as the two characters backslash and n; they become
                // CRLF.
                text = text.Replace("\\n", "\r\n");

                //Check and warn for text code duplicates
                if (dictText.ContainsKey(code)) {

                    // A platform-specific row overwrites an existing entry; if the generic row
                    // comes later it is rejected with an error instead, so the platform text wins
                    // either way. Two generic rows log an error and keep the first.
                    if (platform != String.Empty) {
                        dictText[code] = text;
                    } else {

                        String errorString = "Reading text: duplicate code ('" + code + "')";
                        Debug.LogError(errorString);

                    }
                    
                } else {
                    dictText.Add(code, text);
                }
            }
            
            //Get all font sizes
            foreach (SheetRow row in SheetReader.ERead("text.fods", "Sizes")) {
                    
                String code = row.GetString("Code", string.Empty);
                
                // skip comments
                if (code.StartsWith("//")) continue;
                
                
                // Rows with no integer for this language are skipped, leaving GetFontSize to fall
                // back to 40.
                if (!int.TryParse(row.GetString(langName, string.Empty), out int fontSize)) continue;
                
                if (dictFontSizes.ContainsKey(code)) {

                    string errorString = "Reading sizes: duplicate code ('" + code + "')";
                    Debug.LogError(errorString);

                } else {
                    dictFontSizes.Add(code, fontSize);
                }
            }

            //Get all comics dialogue
            ComicLink dialogueComic = default;
            // The same list object is stored in dictDialogue and keeps growing, so writing it back
            // on every row keeps the entry current.
            var dialogueLines = new List<String>();

            foreach (SheetRow row in SheetReader.ERead("text.fods", "Dialogue")) {

                // A row with a Comic cell starts a new comic; rows without one add lines to the
                // current comic.
                String comicCode = row.GetString("Comic", String.Empty);

                //If Comic code is included, we're in a different comic
                if (!String.IsNullOrEmpty(comicCode)) {
                    
                    // Comment rows are skipped entirely and leave the current comic unchanged.
                    if (comicCode.StartsWith("//")) continue;
                    
                    // An unparsable code yields the default link, so all such comics share one
                    // key.
                    dialogueComic = ComicLink.FromCode(comicCode);

                    dialogueLines = new List<String>();
                }
                
                //Get text string, check for pseudo m.e. flag
                String text;
                if (pseudoLoc) {
                    text = GetPseudoLoc(row.GetString(Language.ENGLISH.ToString(), String.Empty), lang);
                } else {
                    text = row.GetString(langName, String.Empty);
                }
                
                //Show code when text is empty
                if (text == String.Empty) {
                    // Empty dialogue text shows the comic code instead, e.g. <3.pre>.
                    text = "<" + dialogueComic.GetCode() + ">";
                }

                text = text.Replace("\\n", "\r\n");
                
                //Add text to list, get line number
                int lineNum = 0;
                // A missing or non-numeric Line cell parses as 0.
                int.TryParse(row.GetString("Line", String.Empty), out lineNum);

                //Check and warn for dialog speaker line duplicates
                while (lineNum >= dialogueLines.Count) {
                    dialogueLines.Add(String.Empty);
                }
                
                // Empty text was already replaced by a placeholder, so a non-empty slot means the
                // line was set before; the first one is kept.
                if (dialogueLines[lineNum] != String.Empty) {
                    
                    String errorString = "Reading dialogue: duplicate line index " + lineNum +
                                         " (" + dialogueComic.GetCode() + ")";
                    Debug.LogError(errorString);
                    
                } else {
                    dialogueLines[lineNum] = text;
                }
                
                //Update the lines for this comic
                dictDialogue[dialogueComic] = dialogueLines;
            }
            
        } catch (Exception e) { 
            // Any reading error is logged once and stops all further reading; the tables keep what
            // was read so far.
            Debug.LogError ("Error reading text file: " + e.Message);
        }
        
		// Readiness needs all three tables non-empty.
		loadedOk = dictText.Keys.Count > 0 &&
            dictFontSizes.Keys.Count > 0 &&
            dictDialogue.Keys.Count > 0;
        return true;
    }

    public static void SetText(TMP_Text textMesh, string str) {
        
        textMesh.text = IconsReplace(str);

        // Assigns the language font only when the name differs; curFontTMP is set by
        // SelectLanguage, so that must have run.
        if (textMesh.font.name != curFontTMP.name) {
            textMesh.font = curFontTMP;
        }
    }

    public static void SetTextCode(TMP_Text textMesh, string code) {
        SetText(textMesh, Get(code));
    }

    public static void SetTextCode(TMP_Text textMesh, string code, params string[] vars) {
        SetText(textMesh, Get(code, vars));
    }
    
    public static string Get (string code, params string[] vars) {
        return Get(code, false, vars);
    }
    
    public static string Get (string code, bool suppressWarning, params string[] vars) {
        // dictText is null until SelectLanguage has run, so this needs a prior load.
        if (dictText.TryGetValue(code, out var str)) {

            if (vars.Length > 0) {
                // Variables for a text without any % are only warned about, and the text is
                // returned unchanged.
                if (!str.Contains("%")) {
                    Debug.LogWarning("Textcode " + code + " expects variables but got none ('" + str + "')");
                } else {
                    for (int i = 0; i < vars.Length; i++) {
                        // Placeholders %1, %2 and so on take vars in order, e.g. "Player %1 wins"
                        // with "2" gives "Player 2 wins".
                        str = str.Replace("%"+(i + 1), vars[i]);
                    }
                }
            }

            return str;
            
        } else if (loadedOk && !suppressWarning) {
            // Warnings are held back until a complete load, and callers can suppress them.
            Debug.LogWarning("Couldn't find text with code '"+code+"'");
        }

        // Unknown codes come back in square brackets, unlike the angle brackets used for empty
        // cells.
        return "[" + code + "]";
    }
    
    /// <summary>
    /// Lookup without warning or placeholder; str is null when the code is absent.
    /// </summary>
    public static bool TryGet (string code, out string str) {
        return dictText.TryGetValue(code, out str);
    }

    public static int GetFontSize (string code) {
        
        if (dictFontSizes.TryGetValue(code, out var size)) {
            return size;
        } else if (loadedOk) {
            Debug.LogWarning("Couldn't find fontsize with code '" + code + "'");
        }
        
        // Fallback size when the code has no entry.
        return 40;

    }
    
    public static string GetInputActionName (int inputAction) {
        string name = string.Empty;

        if (inputAction == InputAction.SWING) name = "Swing";
        if (inputAction == InputAction.JUMP) name = "Jump";
        if (inputAction == InputAction.BUNT) name = "Bunt";
        if (inputAction == InputAction.GRAB) name = "Grab";
        if (inputAction == InputAction.TAUNT) name = "Taunt";
        if (inputAction == InputAction.PAUSE) name = "Pause";
        
        // Unknown actions return "???" without a table lookup.
        if (name == string.Empty) {
            return "???";
        }

        // Looks up e.g. OPTIONS_TXT_SWING for the swing action.
        name = Get("OPTIONS_TXT_" + name.ToUpper());

        return name;
    }

    /// <summary>
    /// Face-button names become brace icon placeholders, which IconsReplace later turns into sprite
    /// tags; other names are looked up as INPUT_ plus the upper-case name, falling back to the name
    /// itself. The null check on dictText lets this run before any text is loaded.
    /// </summary>
    public static string GetInputControlName(string name) {
        
        String platformCode = Platform.current.platformCode;
        
        //Speciald case texts
        switch (name.ToUpper()) {
            case "CROSS":       return "{PS4_CROSS}";
            case "CIRCLE":      return "{PS4_CIRCLE}";
            case "SQUARE":      return "{PS4_SQUARE}";
            case "TRIANGLE":    return "{PS4_TRIANGLE}";
            // Letter buttons become PlayStation icons only when the platform code is PS4, and MENU
            // and VIEW become icons only on XBO; elsewhere the name is returned unchanged.
            case "A":           return platformCode == "PS4" ? "{PS4_CROSS}" : name;
            case "B":           return platformCode == "PS4" ? "{PS4_CIRCLE}" : name;
            case "X":           return platformCode == "PS4" ? "{PS4_SQUARE}" : name;
            case "Y":           return platformCode == "PS4" ? "{PS4_TRIANGLE}" : name;
            case "MENU":        return platformCode == "XBO" ? "{XBONE_MENU}" : name;
            case "VIEW":        return platformCode == "XBO" ? "{XBONE_VIEW}" : name;   
        }
        
        //Get input control name texts
        if (dictText != null && TryGet("INPUT_" + name.ToUpper(), out string newName)) {
            name = newName;
        }
        
        return name;

    }
    
    /// <summary>
    /// Replaces one brace placeholder per call and recurses on the result, e.g. "Press {PS4_CROSS}"
    /// becomes "Press " plus the cross sprite tag in its default colour. A "{" with no later "}"
    /// stops the process and leaves the rest as is.
    /// </summary>
    public static string IconsReplace(string str) {
        if (String.IsNullOrEmpty(str)) {
            return str;
        }

        int first = str.IndexOf('{');
        // The closing brace is searched after the opening brace, so a "}" placed before the
        // first "{" is skipped.
        int second = first >= 0 ? str.IndexOf('}', first + 1) : 0;

        // When no "{" exists second is 0, so the first < 0 test is what stops here.
        if (first < 0 || second < 0) {
            return str; //nothing to replace
        }

        string icon = str.Substring(first + 1, second - first - 1);
        string replace = GetDefaultSpriteTag(icon);
        
        // Sprite tags contain no braces, so each pass removes one placeholder and the recursion
        // ends.
        return IconsReplace(str.Substring(0, first) + replace + str.Substring(second + 1));
    }

    public static void IconsSetColor(TMPro.TextMeshProUGUI textMesh, Color32 col) {
        // Alpha is ignored; e.g. Color32(255, 128, 0, 255) gives FF8000.
        string colHex = col.r.ToString("X2") + col.g.ToString("X2") + col.b.ToString("X2");
        // Rewrites every sprite tag in the label to carry this colour.
        ChangeSprites(textMesh, spriteName => $"<sprite name=\"{spriteName}\" color=#{colHex}>");
    }

    public static void IconsSetColor(TMPro.TextMeshProUGUI textMesh) {
        // Restores each sprite's default tag, dropping any custom colour.
        ChangeSprites(textMesh, spriteName => GetDefaultSpriteTag(spriteName));
    }

    //used to set default sprite color tags. Custom changes would be eaten (the point lol)
    static string GetDefaultSpriteTag(string spriteName) {

        // Only the four PS4 face icons have a default tint; others get a tag without a colour.
        string colHex = string.Empty;
        switch (spriteName) {
            case "PS4_CIRCLE":
                colHex = "E07D82";
                break;
            case "PS4_CROSS":
                colHex = "9CB8E3";
                break;
            case "PS4_SQUARE":
                colHex = "CCADC9";
                break;
            case "PS4_TRIANGLE":
                colHex = "69BFC9";
                break;
        }

        if (colHex == string.Empty) {
            return $"<sprite name=\"{spriteName}\">";
        }

        return $"<sprite name=\"{spriteName}\" color=#{colHex}>";
    }

    /// <summary>
    /// Finds each &lt;sprite ...&gt; tag, reads its name attribute and replaces the whole tag with
    /// funcChange's output; tags without a name are left as they are.
    /// </summary>
    static void ChangeSprites(TextMeshProUGUI textMesh, Converter<string, string> funcChange) {
        if (textMesh == null) {
            return;
        }

        string final = textMesh.text;

        int begin = final.IndexOf("<sprite");

        if (begin >= 0) {
            while (begin >= 0) {
                // A tag with no closing > aborts with an error before the label is written, so no
                // change is applied.
                int end = final.IndexOf('>', begin + 1);

                if (end < 0) {
                    Debug.LogError("Wrong sprite tag in '" + textMesh.text + "'");
                    return;
                }

                string target = final.Substring(begin, end - begin + 1);

                int targetName = target.IndexOf("name=\"");

                if (targetName >= 0) {
                    // Skips past name=" (6 characters) to the start of the name.
                    targetName += 6;

                    int targetNameEnd = target.IndexOf('"', targetName);

                    if (targetNameEnd >= 0) {
                        string targetNameStr = target.Substring(targetName, (targetNameEnd - targetName));

                        string replace = funcChange(targetNameStr);

                        final = final.Substring(0, begin) + replace + final.Substring(end + 1);
                    }

                }

                // Searching from begin + 1 steps past the tag just written, which itself starts
                // with <sprite, so it is not processed again.
                begin = final.IndexOf("<sprite", begin + 1);
            }

            // Writes back only when at least one tag was found.
            textMesh.text = final;
        }
    }

    public static string TimeToStr (float time) {
		int seconds = Mathf.RoundToInt(time);
		
		// 360000 seconds is 100 hours; anything from there on shows as 99:59:59.
		if (seconds >= 360000) {
			return "99:59:59";
		}
		
		// Hours are not zero-padded: e.g. 3725.4 rounds to 3725 and gives 1:02:05.
		int hr = seconds / 3600;
		int min = (seconds % 3600) / 60;
		int sec = seconds % 60;
		
		return hr + ":" + min.ToString("00") + ":" + sec.ToString("00");
	} 
	
    /// <summary>
    /// Prefixes the text with characters from the given language's set; English returns it
    /// unchanged, and languages not listed use "?".
    /// </summary>
    static string GetPseudoLoc(string str, Language lang) {
        string pseudoStr = String.Empty;
        string pseudoChars;
        
        switch (lang) {
            case Language.ENGLISH: return str;
            case Language.FRENCH: pseudoChars = "àâæéèêëîïôœùûüçÀÂÆÉÈÊËÎÏÔŒÙÛÜÇ"; break;
            case Language.GERMAN: pseudoChars = "ÄÖÜẞäöüß"; break;
            case Language.ITALIAN: pseudoChars = "àéèìòùÀÉÈÌÒÙªº"; break;
            case Language.SPANISH: pseudoChars = "áéíóúüñÁÉÍÓÚÜÑ¿¡ªº"; break;
            case Language.BRAZ_PORT: pseudoChars = "àáâãçéêíóôõúüÀÁÂÃÇÉÊÍÓÔÕÚÜ"; break;
            case Language.RUSSIAN: pseudoChars = "абвгдеёжзийклмнопрстуфхцчшщъыьэюяАБВГДЕЁЖЗИЙКЛМНОПРСТУФХЦЧШЩЪЫЬЭЮЯ№"; break;
            case Language.JAPANESE: pseudoChars = "キャンディマは、巨大な黄色い頭を持つダなタップサー。"; break;
            default: pseudoChars = "?"; break;
        }
        
        int strLen = str.Length;
        // Short strings get more padding: under 11 characters 50%, under 21 40%, otherwise 30%,
        // rounded; e.g. 4 characters add 2, 15 add 6, 30 add 9.
        int amountToAdd = Mathf.RoundToInt(strLen *
                                           (strLen < 11 ? 0.5f :
                                            strLen < 21 ? 0.4f :
                                            0.3f));
        
        for (int i = 0; i < amountToAdd; i++) {
            // The index wraps to 0 at the end of the set, including when a longer set from an
            // earlier language left it past the end.
            if (pseudoLocIndex >= pseudoChars.Length) {
                pseudoLocIndex = 0;
            }
            pseudoStr += pseudoChars[pseudoLocIndex];
            pseudoLocIndex++;
        }

        return pseudoStr + str;
    }
    
    public static string[] GetDialogueLines (EventCode eventCode, ComicType comicType) {

        var comicLink = new ComicLink(eventCode, comicType);

        // Keys compare both fields, so event code and comic type must both match; an unknown comic
        // yields an empty array.
        if (!dictDialogue.TryGetValue(comicLink, out var lines)) {
            lines = new List<String>();
        }

        // Returns a copy, so callers cannot change the stored lines.
        return lines.ToArray();

    }
    
    /// <summary>
    /// Most names are fixed strings; three speakers come from the text table, and UNKNOWN and
    /// SAFETY_LEAGUE both show "???".
    /// </summary>
    public static string GetDialogueSpeaker(Speaker speaker) {
        switch (speaker) {
            case Speaker.UNKNOWN:
            case Speaker.SAFETY_LEAGUE: return "???";
            case Speaker.RAPTOR: return "Raptor";
            case Speaker.SWITCH: return "Switch";
            case Speaker.CANDYMAN: return "Candyman";
            case Speaker.SONATA: return "Sonata";
            case Speaker.LATCH: return "Latch";
            case Speaker.DICE: return "Dice";
            case Speaker.DOOMBOX: return "Doombox";
            case Speaker.NITRO: return "Nitro";
            case Speaker.GRID: return "Grid";
            case Speaker.JET: return "Jet";
            case Speaker.QUEEN: return Get("SPEAKER_QUEEN");
            case Speaker.WORKBOT: return Get("SPEAKER_WORKBOT");
            case Speaker.MC: return Get("SPEAKER_MC");
            // Any other speaker shows its enum name in angle brackets.
            default: return "<" + speaker + ">";
        }
    }
    
}
