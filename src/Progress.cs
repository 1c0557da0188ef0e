/*
 * Answers every unlock, price and progression question for the game by reading and writing static
 * fields of SaveData, and packs one player's character and skin unlocks into bytes for another
 * player. Each kind of unlock is a bitmask in which bit n stands for enum value n: one int each
 * for characters, modes, music and stages, and one int per character for skins. Each IsUnlocked
 * check tries the debug override first, then a hard-coded default list, then the bit. Unlock sets
 * a bit only when IsUnlocked is false, while GetCost, CanUnlock and SubtractCurrency are separate
 * calls that the caller combines. XP is kept as a running total and turned into a level by walking
 * a per-level cost curve, while queries with a peer player number read the static playerUnlocks
 * array instead of SaveData.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;

public class Progress
{
#region Values
	/// <summary>
	/// Cap applied only by AddCurrency; SubtractCurrency and CanUnlock do not check it.
	/// </summary>
	public const int CURRENCY_MAX = 9999;
	/// <summary>
	/// Highest reachable level: XpToLevel returns it once xp covers every step, and GetXpToNext
	/// gives 0 from this level on, so LevelToXp stops growing past it.
	/// </summary>
	public const int LEVEL_MAX = 999;
	public const int LVL_UP_BONUS = 80;
	/// <summary>
	/// Total xp needed to reach LEVEL_MAX. Levels 0 to 24 cost 500 up to 2900 (42,500 together) and
	/// the 974 levels from 25 to 998 cost 3000 each, giving 2,964,500. Calling LevelToXp in a
	/// static initializer works because LEVEL_MAX is a const.
	/// </summary>
	public static readonly int XP_MAX = LevelToXp(LEVEL_MAX);
#endregion
#region Methods

    /// <summary>
    /// Unlock data for other players, indexed by the peerPlayerNr argument of the IsUnlocked and
    /// GetUnlocked overloads. Entries start as null, so an entry must be assigned before any peer
    /// query uses its number, and valid numbers are 0 to 3.
    /// </summary>
    public static PlayerUnlocks[] playerUnlocks = new PlayerUnlocks[4];

	public Progress()
	{
        
	}

    public static void Init()
    {
    }

	public static void Reset()
    {
        // Restores only the progress part of the save data to its defaults; the SaveData fields
        // below are read directly, so later queries see the reset values at once.
        SaveData.instance.SetDefault(SaveDataPart.PROGRESS);
    }
    
    public static int GetXp()
    {
        return SaveData.xp;
    }

    public static int GetCurrency()
    {
        return SaveData.currency;
    }

    /// <summary>
    /// Skin check for the local player or, when peerPlayerNr is not -1, for a peer. Variants below
    /// ALT3 come free with an unlocked character; every other variant needs its bit in that
    /// character's skin mask.
    /// </summary>
    public static bool IsUnlocked(Character pChar, CharacterVariant pCharVar, int peerPlayerNr = -1 /*Only if other player*/)
    {
        if(DebugSettings.instance.allUnlocked)
        {
            return true;
        }

        // The first skins come with the character, the rest have to be unlocked.
        if(IsUnlocked(pChar, peerPlayerNr) && pCharVar < CharacterVariant.ALT3) return true;

        // Picks the peer's skin masks from playerUnlocks or the local ones from SaveData; both are
        // arrays with one int per character.
        int[] characters = peerPlayerNr != -1 ? Progress.playerUnlocks[peerPlayerNr].skinsUnlocked : SaveData.skinsUnlocked;

        // A character index past the array counts as locked instead of throwing, which matters for
        // peer arrays read with fewer entries.
        if ((int)pChar >= characters.Length) return false;
        // Variant value 4 tests bit 4 (mask 16), so a stored value of 16 unlocks only that variant
        // through the mask.
        return (characters[(int)pChar] & (1 << (int)pCharVar)) != 0;
    }

    /// <summary>
    /// Checks the six variants ALT3 to ALT6, STATIC_ALT and MODEL_ALT against local save data only;
    /// true as soon as the debug override is on.
    /// </summary>
    public static bool AllOutfitsAboveModelAlt2AreUnlocked(Character pChar)
    {
        if (DebugSettings.instance.allUnlocked)
        {
            return true;
        }
        return IsUnlocked(pChar, CharacterVariant.ALT3) && IsUnlocked(pChar, CharacterVariant.ALT4) && IsUnlocked(pChar, CharacterVariant.ALT5) && IsUnlocked(pChar, CharacterVariant.ALT6) && IsUnlocked(pChar, CharacterVariant.STATIC_ALT) && IsUnlocked(pChar, CharacterVariant.MODEL_ALT);
    }

    /// <summary>
    /// Reports whether a skin may be shown as buyable, using local data only. Variants below
    /// STATIC_ALT are available once the character itself is unlocked; STATIC_ALT and later need
    /// their bit in skinsAvaliableforUnlocking, which SetAvailableforUnlocking sets.
    /// </summary>
    public static bool IsAvaliableForUnlocking(Character pChar, CharacterVariant pCharVar)
    {
        if(DebugSettings.instance.allUnlocked)
        {
            return true;
        }

        // Skins from the static alt onwards are only available for unlocking once marked as such
        if (IsUnlocked(pChar) && pCharVar < CharacterVariant.STATIC_ALT) return true;

        // There is no peer variant of this mask; availability only concerns the local player.
        int[] characters = SaveData.skinsAvaliableforUnlocking;

        if ((int)pChar >= characters.Length) return false;
        return (characters[(int)pChar] & (1 << (int)pCharVar)) != 0;
    }

	/// <summary>
	/// Ties most purchasable tracks to a stage unlock, and some to a matches-played count as well.
	/// Tracks not listed in the switch are always available, whether or not they are unlocked.
	/// </summary>
	public static bool IsAvaliableForUnlocking(AudioTrack track)
	{
		if (DebugSettings.instance.allUnlocked)
        {
            return true;
        }

        switch (track)
        {
        case AudioTrack.X:
            return IsUnlocked(Stage.STADIUM);
        case AudioTrack.SHRED:
            return IsUnlocked(Stage.STREETS);
        case AudioTrack.DECIBLE:
            return IsUnlocked(Stage.JUNKTOWN);
        case AudioTrack.RUINER:
            return IsUnlocked(Stage.FACTORY);
        case AudioTrack.HEADBANGEREN:
            // Either condition suffices: 400 played matches make the track available even while
            // OUTSKIRTS_2D is still locked.
            return SaveData.matchesPlayed >= 400 || IsUnlocked(Stage.OUTSKIRTS_2D);
        case AudioTrack.URABON:
            return SaveData.matchesPlayed >= 300 || IsUnlocked(Stage.POOL);
        case AudioTrack.SCREAM:
            return SaveData.matchesPlayed >= 200 || IsUnlocked(Stage.STREETS);
        case AudioTrack.ORDINARY_DAYS:
            return SaveData.matchesPlayed >= 100 || IsUnlocked(Stage.ROOM21_2D);
        }

        return true;
    }

    /// <summary>
    /// Any nonzero entry counts as completed. The character value is used as an index with no
    /// bounds check, so an index past the array throws.
    /// </summary>
    public static bool DidCharacterCompleteArcade(Character pChar)
    {
        return SaveData.charactersCompletedArcade[(int)pChar] != 0;
    }

    /// <summary>
    /// Only these ten characters are checked; a single one with a zero entry makes the result
    /// false.
    /// </summary>
    public static bool DidAllCharactersCompleteArcade()
    {
        Character[] defaultCharacters = new Character[] { Character.KID, Character.ROBOT, Character.CANDY, Character.BOOM, Character.CROC, Character.PONG, Character.BOSS, Character.COP, Character.ELECTRO, Character.SKATE };
        foreach (Character c in defaultCharacters)
        {
            if (SaveData.charactersCompletedArcade[(int)c] == 0)
            {
                return false;
            }
        }
        return true;
    }

    public static void CharacterCompleteArcadeSet(Character pChar)
    {
        // Stores 1 as the completed marker, the only value this file writes; readers treat any
        // nonzero value as done.
        SaveData.charactersCompletedArcade[(int)pChar] = 1;
    }

    /// <summary>
    /// Character check for the local player or a peer; characters that are unlocked by default
    /// return true without looking at any mask.
    /// </summary>
    public static bool IsUnlocked(Character pChar, int peerPlayerNr = -1 /*Only if other player*/)
    {
        if(DebugSettings.instance.allUnlocked)
        {
            return true;
        }

        if (IsDefaultUnlocked(pChar))
        {
            return true;
        }

        // A peer number other than -1 reads that entry of playerUnlocks, which must not be null.
        int characters = peerPlayerNr != -1 ? Progress.playerUnlocks[peerPlayerNr].charactersUnlocked : SaveData.charactersUnlocked;

        // Character value 6 tests bit 6 (mask 64); values of 32 or more would shift past the int,
        // since C# masks the shift count.
        return (characters & (1 << (int)pChar)) != 0;
    }

    /// <summary>
    /// Modes left out of IsDefaultUnlocked are free from the start; the rest need their bit in
    /// SaveData.modesUnlocked.
    /// </summary>
    public static bool IsUnlocked(UnlockableMode pMode)
    {
        if(DebugSettings.instance.allUnlocked)
        {
            return true;
        }

        if (IsDefaultUnlocked(pMode))
        {
            return true;
        }

        // Only the local player's modes are stored; there is no peer form.
        return (SaveData.modesUnlocked & (1 << (int)pMode)) != 0;
    }

    public static bool IsUnlocked(AudioTrack track)
    {
        if (DebugSettings.instance.allUnlocked)
        {
            return true;
        }

        if (IsDefaultUnlocked(track))
        {
            return true;
        }

        // Default tracks return true above, so their bits are never needed or written.
        return (SaveData.musicUnlocked & (1 << (int)track)) != 0;
    }

    /// <summary>
    /// Maps a game mode to its purchasable mode; every game mode without an unlockable counterpart
    /// is playable.
    /// </summary>
    public static bool IsUnlocked(GameMode pGameMode)
    {
        if (DebugSettings.instance.allUnlocked)
        {
            return true;
        }
        switch (pGameMode)
        {
        case GameMode.STRIKERS:
            return IsUnlocked(UnlockableMode.STRIKERS);
        case GameMode.VOLLEYBALL:
            return IsUnlocked(UnlockableMode.VOLLEYBALL);
        default:
            return true;
        }
    }

    /// <summary>
    /// Stages in the default list are always open; the rest need their bit in
    /// SaveData.stagesUnlocked.
    /// </summary>
    public static bool IsUnlocked(Stage pStage)
    {
        if(DebugSettings.instance.allUnlocked)
        {
            return true;
        }

        if (IsDefaultUnlocked(pStage))
        {
            return true;
        }

        return (SaveData.stagesUnlocked & (1 << (int)pStage)) != 0;
    }

    /// <summary>
    /// All characters except BOSS, COP and ELECTRO are unlocked from the start; these three match
    /// the nonzero prices in GetCost(Character).
    /// </summary>
    private static bool IsDefaultUnlocked(Character pChar)
    {
        switch (pChar)
        {
        case Character.BOSS:
        case Character.COP:
        case Character.ELECTRO:
            return false;
        }
        return true;
    }

    /// <summary>
    /// Six stages are open from the start; every other stage, including the _2D versions, needs a
    /// bit.
    /// </summary>
    private static bool IsDefaultUnlocked(Stage pStage)
    {
        switch (pStage)
        {
        case Stage.OUTSKIRTS:
        case Stage.SEWERS:
        case Stage.CONSTRUCTION:
        case Stage.SUBWAY:
        case Stage.POOL:
        case Stage.ROOM21:
            return true;
        }
        return false;
    }

    /// <summary>
    /// Three tracks are unlocked from the start; IsUnlocked(AudioTrack) needs a bit for every other
    /// track.
    /// </summary>
    private static bool IsDefaultUnlocked(AudioTrack track)
    {
        switch (track)
        {
        case AudioTrack.BEVERLY_CHILLS:
        case AudioTrack.CHAMPTHEM:
        case AudioTrack.DIAL_HOP:
            return true;
        }
        return false;
    }

    /// <summary>
    /// VOLLEYBALL, STRIKERS and ADVANCED_TUTORIAL start locked; every other mode, including
    /// TRAINING, starts unlocked.
    /// </summary>
    private static bool IsDefaultUnlocked(UnlockableMode pMode)
    {
        switch (pMode)
        {
        case UnlockableMode.VOLLEYBALL:
            return false;
        case UnlockableMode.STRIKERS:
        case UnlockableMode.ADVANCED_TUTORIAL:
            return false;
        }
        return true;
    }

    /// <summary>
    /// Sets the character bit in local save data and returns true, or returns false when IsUnlocked
    /// already holds. This means it also returns false without writing for characters unlocked by
    /// default and whenever the debug override is on. Currency is not touched here.
    /// </summary>
    public static bool Unlock(Character pChar)
    {
        if (!IsUnlocked(pChar))
        {
            SaveData.charactersUnlocked |= 1 << (int)pChar;
            
            Debug.Log("Unlocked " + pChar);
            return true;
        }
		
        Debug.Log("Already unlocked " + pChar);
        
        return false;
    }

    /// <summary>
    /// Writes to the local skin mask only. Variants below ALT3 of an unlocked character already
    /// count as unlocked, so for them this returns false and sets nothing.
    /// </summary>
    public static bool Unlock(Character pChar, CharacterVariant pCharVar)
    {
        if (!IsUnlocked(pChar, pCharVar))
        {
            // The character index must lie inside SaveData.skinsUnlocked; unlike the read path
            // there is no length check here.
            SaveData.skinsUnlocked[(int)pChar] |= 1 << (int)pCharVar;
            Debug.Log("Unlocked " + pChar + " " + pCharVar);
            return true;
        }
		
        Debug.Log("Already unlocked " + pChar + " " + pCharVar);

        return false;
    }

    /// <summary>
    /// Marks a skin as buyable for IsAvaliableForUnlocking by setting its bit in the availability
    /// mask, unless the skin already counts as unlocked, in which case it writes nothing and
    /// returns false.
    /// </summary>
    public static bool SetAvailableforUnlocking(Character pChar, CharacterVariant pCharVar)
    {
        if (!IsUnlocked(pChar, pCharVar))
        {
            SaveData.skinsAvaliableforUnlocking[(int)pChar] |= 1 << (int)pCharVar;
            Debug.Log("Set available for unlocking " + pChar + " " + pCharVar);
            return true;
        }

        Debug.Log("Already unlocked even though it shouldn't be available... " + pChar + " " + pCharVar);

        return false;
    }

    /// <summary>
    /// Same rule as the other Unlock overloads: the bit is written only when IsUnlocked is false,
    /// so default modes never get a bit.
    /// </summary>
    public static bool Unlock(UnlockableMode pMode)
    {
        if (!IsUnlocked(pMode))
        {
            SaveData.modesUnlocked |= 1 << (int)pMode;
            
            Debug.Log("Unlocked " + pMode);
            return true;
        }

        Debug.Log("Already unlocked " + pMode);
        
        return false;
    }

    /// <summary>
    /// Writes the track bit into SaveData.musicUnlocked; default tracks and the debug override make
    /// this return false.
    /// </summary>
    public static bool Unlock(AudioTrack track)
    {
        if (!IsUnlocked(track))
        {
            SaveData.musicUnlocked |= 1 << (int)track;
            
            Debug.Log("Unlocked " + track);
            return true;
        }

        Debug.Log("Already unlocked " + track);
        
        return false;
    }

    /// <summary>
    /// Writes the stage bit into SaveData.stagesUnlocked; the six default stages never get a bit.
    /// </summary>
    public static bool Unlock(Stage pStage)
    {
        if (!IsUnlocked(pStage))
        {
            SaveData.stagesUnlocked |= 1 << (int)pStage;
            
            Debug.Log("Unlocked " + pStage);
            return true;
        }

        Debug.Log("Already unlocked " + pStage);
        
        return false;
    }

    /// <summary>
    /// Only the three characters that start locked have a price; every other character costs 0.
    /// </summary>
    public static int GetCost(Character pChar)
    {
        switch (pChar)
        {
        case Character.BOSS:
            return 1000;
        case Character.COP:
            return 1000;
        case Character.ELECTRO:
            return 1000;
        }
        return 0;
    }

    /// <summary>
    /// Every track has the same price; the argument does not change the result.
    /// </summary>
    public static int GetCost(AudioTrack track)
    {
        return 400;
    }

    /// <summary>
    /// Skin prices: STATIC_ALT costs 600 for every character and is checked before the
    /// per-character table, and MODEL_ALT and MODEL_ALT2 cost 3000 each.
    /// </summary>
    public static int GetCost(Character pChar, CharacterVariant pCharVar)
    {            
        if(pCharVar == CharacterVariant.STATIC_ALT)
        {
            return 600;
        }

        switch (pChar)
        {
            case Character.KID:
                switch (pCharVar)
                {
                    case CharacterVariant.ALT3:
                        return 400;
                    case CharacterVariant.ALT4:
                        return 160;
                    case CharacterVariant.ALT5:
                        return 2000;
                    case CharacterVariant.ALT6:
                        return 1200;
                    case CharacterVariant.MODEL_ALT:
                    case CharacterVariant.MODEL_ALT2:
                        return 3000;
                }
                break;
            case Character.ROBOT:
                switch (pCharVar)
                {
                    case CharacterVariant.ALT3:
                        return 160;
                    case CharacterVariant.ALT4:
                        return 1400;
                    case CharacterVariant.ALT5:
                        return 2000;
                    case CharacterVariant.ALT6:
                        return 400;
                    case CharacterVariant.MODEL_ALT:
                    case CharacterVariant.MODEL_ALT2:
                        return 3000;
                }
                break;
            case Character.CANDY:
                switch (pCharVar)
                {
                    case CharacterVariant.ALT3:
                        return 1000;
                    case CharacterVariant.ALT4:
                        return 160;
                    case CharacterVariant.ALT5:
                        return 720;
                    case CharacterVariant.ALT6:
                        return 2000;
                    case CharacterVariant.MODEL_ALT:
                    case CharacterVariant.MODEL_ALT2:
                        return 3000;
                }
                break;
            case Character.BOOM:
                switch (pCharVar)
                {
                    case CharacterVariant.ALT3:
                        return 2000;
                    case CharacterVariant.ALT4:
                        return 1200;
                    case CharacterVariant.ALT5:
                        return 160;
                    case CharacterVariant.ALT6:
                        return 600;
                    case CharacterVariant.MODEL_ALT:
                    case CharacterVariant.MODEL_ALT2:
                        return 3000;
                }
                break;
            case Character.CROC:
                switch (pCharVar)
                {
                    case CharacterVariant.ALT3:
                        return 1600;
                    case CharacterVariant.ALT4:
                        return 2400;
                    case CharacterVariant.ALT5:
                        return 160;
                    case CharacterVariant.ALT6:
                        return 800;
                    case CharacterVariant.MODEL_ALT:
                    case CharacterVariant.MODEL_ALT2:
                        return 3000;
                }
                break;
            case Character.BOSS:
                switch (pCharVar)
                {
                    case CharacterVariant.ALT3:
                        return 1800;
                    case CharacterVariant.ALT4:
                        return 400;
                    case CharacterVariant.ALT5:
                        return 1200;
                    case CharacterVariant.ALT6:
                        return 1000;
                    case CharacterVariant.MODEL_ALT:
                    case CharacterVariant.MODEL_ALT2:
                        return 3000;
                }
                break;
            case Character.SKATE:
                switch (pCharVar)
                {
                    case CharacterVariant.ALT3:
                        return 160;
                    case CharacterVariant.ALT4:
                        return 800;
                    case CharacterVariant.ALT5:
                        return 800;
                    case CharacterVariant.ALT6:
                        return 1600;
                    case CharacterVariant.MODEL_ALT:
                    case CharacterVariant.MODEL_ALT2:
                        return 3000;
                }
                break;
            case Character.COP:
                switch (pCharVar)
                {
                    case CharacterVariant.ALT3:
                        return 720;
                    case CharacterVariant.ALT4:
                        return 1000;
                    case CharacterVariant.ALT5:
                        return 2000;
                    case CharacterVariant.ALT6:
                        return 320;
                    case CharacterVariant.MODEL_ALT:
                    case CharacterVariant.MODEL_ALT2:
                        return 3000;
                }
                break;
            case Character.ELECTRO:
                switch (pCharVar)
                {
                    case CharacterVariant.ALT3:
                        return 400;
                    case CharacterVariant.ALT4:
                        return 1600;
                    case CharacterVariant.ALT5:
                        return 800;
                    case CharacterVariant.ALT6:
                        return 1600;
                    case CharacterVariant.MODEL_ALT:
                    case CharacterVariant.MODEL_ALT2:
                        return 3000;
                }
                break;
            case Character.PONG:
                switch (pCharVar)
                {
                    case CharacterVariant.ALT3:
                        return 400;
                    case CharacterVariant.ALT4:
                        return 1600;
                    case CharacterVariant.ALT5:
                        return 800;
                    case CharacterVariant.ALT6:
                        return 1600;
                    case CharacterVariant.MODEL_ALT:
                    case CharacterVariant.MODEL_ALT2:
                        return 3000;
                }
                break;
            default:
                // Characters without their own case share this price table.
                switch (pCharVar)
                {
                    case CharacterVariant.ALT3:
                        return 720;
                    case CharacterVariant.ALT4:
                        return 160;
                    case CharacterVariant.ALT5:
                        return 800;
                    case CharacterVariant.ALT6:
                        return 2400;
                    case CharacterVariant.MODEL_ALT:
                    case CharacterVariant.MODEL_ALT2:
                        return 3000;
                }
                break;
        }

        // Variants not named in a table, such as DEFAULT, fall through to a price of 0.
        return 0;
    }

    /// <summary>
    /// Display name for skin number n, cast straight to CharacterVariant. Skins that are not yet
    /// available show as "???", and number 8 has the same name for every character.
    /// </summary>
    public static string SkinName(Character character, int n)
    {
        if (IsAvaliableForUnlocking(character, (CharacterVariant)n) == false)
        {
            return "???";
        }

        // Reached only after the availability check, so a hidden skin 8 still shows as "???".
        if(n == 8)
        {
            return "Noise Clone";
        }

        switch (character)
        {
            case Character.KID:
                if (n == 1)
                {
                    return "Beach Style";
                }
                if (n == 2)
                {
                    return "On The Road";
                }
                if (n == 3)
                {
                    return "Nighttime Rain";
                }
                if (n == 4)
                {
                    return "Too Sweet";
                }
                if (n == 5)
                {
                    return "Mean Green";
                }
                if (n == 6)
                {
                    return "Thriller";
                }
                if (n == 7)
                {
                    return "Rockin' Red";
                }
                if (n == 9)
                {
                    return "BALLHEAD";
                }
                if(n == 10)
                {
                    return "BALLHEAD 2";
                }

                // Any number without its own name in this character's list gets this placeholder;
                // ELECTRO and COP have no names for 9 and 10 and end here for them.
                return "something else";
            case Character.ROBOT:
                if (n == 1)
                {
                    return "Gold Chain";
                }
                if (n == 2)
                {
                    return "RGB";
                }
                if (n == 3)
                {
                    return "Freeware";
                }
                if (n == 4)
                {
                    return "Dark Industry";
                }
                if (n == 5)
                {
                    return "Upgrade";
                }
                if (n == 6)
                {
                    return "Overheat";
                }
                if (n == 7)
                {
                    return "Arctic Metal";
                }
                if (n == 9)
                {
                    return "Workbot Frame";
                }
                if (n == 10)
                {
                    return "Old Workbot Frame";
                }

                return "something else";
            case Character.CANDY:
                if (n == 1)
                {
                    return "Minty Man";
                }
                if (n == 2)
                {
                    return "Sunny Day";
                }
                if (n == 3)
                {
                    return "Casino";
                }
                if (n == 4)
                {
                    return "Pastel";
                }
                if (n == 5)
                {
                    return "Saturate";
                }
                if (n == 6)
                {
                    return "Showtime";
                }
                if (n == 7)
                {
                    return "Black Licorice";
                }
                if (n == 9)
                {
                    return "Straitjacket";
                }
                if(n == 10)
                {
                    return "Straitjacket Alert";
                }

                return "something else";
            case Character.BOOM:
                if (n == 1)
                {
                    return "Summertime";
                }
                if (n == 2)
                {
                    return "Dynamic Style";
                }
                if (n == 3)
                {
                    return "Springtime";
                }
                if (n == 4)
                {
                    return "Strawberry Cream";
                }
                if (n == 5)
                {
                    return "Deadly Honey";
                }
                if (n == 6)
                {
                    return "Sweet Poison";
                }
                if (n == 7)
                {
                    return "Blazin'";
                }
                if (n == 9)
                {
                    return "Zoot Suit";
                }
                if(n == 10)
                {
                    return "Zoot Suit Deluxe";
                }

                return "something else";
            case Character.CROC:
                if (n == 1)
                {
                    return "Dune Strider";
                }
                if (n == 2)
                {
                    return "Sly Style";
                }
                if (n == 3)
                {
                    return "Blue Tech";
                }
                if (n == 4)
                {
                    return "Dark Future";
                }
                if (n == 5)
                {
                    return "Nile Predator";
                }
                if (n == 6)
                {
                    return "Anaglyph";
                }
                if (n == 7)
                {
                    return "Science Beast";
                }

                if (n == 9)
                {
                    return "L.2 Full Mecha";
                }
                if(n == 10)
                {
                    return "L.2 Full Mecha B";
                }

                return "something else";
            case Character.BOSS:
                if (n == 1)
                {
                    return "Stealthbox";
                }
                if (n == 2)
                {
                    return "Blaster Hornet";
                }
                if (n == 3)
                {
                    return "Sweet Tooth";
                }
                if (n == 4)
                {
                    return "Grand Funk";
                }
                if (n == 5)
                {
                    return "Deep Sea Banger";
                }
                if (n == 6)
                {
                    return "Radarbox";
                }
                if (n == 7)
                {
                    return "Prime Poppa";
                }
                if (n == 9)
                {
                    return "Safety Weapon";
                }
                if (n == 10)
                {
                    return "Dark Safety Weapon";
                }

                return "something else";
            case Character.ELECTRO:
                if (n == 1)
                {
                    return "Blood & Business";
                }
                if (n == 2)
                {
                    return "Inferno Transistor";
                }
                if (n == 3)
                {
                    return "Electro Lotus";
                }
                if (n == 4)
                {
                    return "Lithium-ion";
                }
                if (n == 5)
                {
                    return "Circuitry Overclock";
                }
                if (n == 6)
                {
                    return "Taxi Driver";
                }
                if (n == 7)
                {
                    return "Checkmate";
                }
                return "something else";
            case Character.COP:
                if (n == 1)
                {
                    return "Justice Deluxe";
                }
                if (n == 2)
                {
                    return "Street Hero";
                }
                if (n == 3)
                {
                    return "Alpha Militia";
                }
                if (n == 4)
                {
                    return "Teal Commander";
                }
                if (n == 5)
                {
                    return "Supertactical";
                }
                if (n == 6)
                {
                    return "Supreme Ranger";
                }
                if (n == 7)
                {
                    return "Sakura Strikeforce";
                }
                return "something else";
            case Character.SKATE:
                if (n == 1)
                {
                    return "Phantom Blader";
                }
                if (n == 2)
                {
                    return "Nuclear Alert";
                }
                if (n == 3)
                {
                    return "Fruit Juice";
                }
                if (n == 4)
                {
                    return "Bringing The Heat";
                }
                if (n == 5)
                {
                    return "Coco girl";
                }
                if (n == 6)
                {
                    return "Midnight Trickster";
                }
                if (n == 7)
                {
                    return "Torpedo Girl";
                }
                if (n == 9)
                {
                    return "Scuba";
                }
                if (n == 10)
                {
                    return "Scuba";
                }
                return "something else";
            case Character.PONG:
                if (n == 1)
                {
                    return "Desert Sky";
                }
                if (n == 2)
                {
                    return "Mars";
                }
                if (n == 3)
                {
                    return "Intergalactic";
                }
                if (n == 4)
                {
                    return "Swampman";
                }
                if (n == 5)
                {
                    return "Sporty";
                }
                if (n == 6)
                {
                    return "Funky Friday";
                }
                if (n == 7)
                {
                    return "Divine Technique";
                }
                if (n == 9)
                {
                    return "Domino The Cursed";
                }
                if(n == 10)
                {
                    return "Domino The Blessed";
                }

                return "something else";
            default:
                // Characters with no name list get an empty string instead of the placeholder.
                return string.Empty;
        }
    }

    /// <summary>
    /// Builds a localization key from the enum name. For OUTSKIRTS_2D the key becomes
    /// "STAGE_OUTSKIRTS", and " RETRO" is appended to the text found for it, so a 2D stage shares
    /// its text key with the normal stage.
    /// </summary>
    public static string GetStageName(Stage stage)
    {
        string name = "STAGE_" + stage.ToString();

        bool is2d = name.EndsWith("_2D");
        if (is2d) name = name.Substring(0, name.Length - 3);

        string dispName = TextHandler.Get(name);

        if (is2d) dispName += " RETRO";

        return dispName;
    }

    /// <summary>
    /// Mode prices; TRAINING has a price of 80 even though IsDefaultUnlocked already treats it as
    /// unlocked.
    /// </summary>
    public static int GetCost(UnlockableMode pMode)
    {
        switch (pMode)
        {
        case UnlockableMode.VOLLEYBALL:
            return 400;
        case UnlockableMode.STRIKERS:
            return 400;
        case UnlockableMode.TRAINING:
            return 80;
        case UnlockableMode.ADVANCED_TUTORIAL:
            return 160;
        }
        return 0;
    }

    /// <summary>
    /// Only these four stages have a price; every other stage costs 0.
    /// </summary>
    public static int GetCost(Stage pStage)
    {
        switch (pStage)
        {
        case Stage.STADIUM:
            return 1000;
        case Stage.STREETS:
            return 600;
        case Stage.JUNKTOWN:
            return 600;
        case Stage.FACTORY:
            return 800;
        }
        return 0;
    }

    /// <summary>
    /// Counts unlocked skins over the 11 variant values 0 to 10, local data only; the first
    /// variants count for any unlocked character.
    /// </summary>
    public static int GetNrSkinsUnlocked(Character pChar)
    {
        int nrSkinsUnlocked = 0;

        for (CharacterVariant i = CharacterVariant.DEFAULT; i < (CharacterVariant)11; i++) 
        {
            if (IsUnlocked(pChar, i))
            { 
                nrSkinsUnlocked += 1;
            }
        }
        return nrSkinsUnlocked;
    }

    public static bool CanUnlock(Character pChar)
    {
        // Only compares; the caller must call SubtractCurrency and the matching Unlock itself.
        // Free items always pass because currency is compared against 0.
        return SaveData.currency >= GetCost(pChar);
    }

    public static bool CanUnlock(AudioTrack track)
    {
        return SaveData.currency >= GetCost(track);
    }

    public static bool CanUnlock(Character pChar, CharacterVariant pCharVar)
    {
        return SaveData.currency >= GetCost(pChar, pCharVar);
    }

    public static bool CanUnlock(UnlockableMode pMode)
    {
        return SaveData.currency >= GetCost(pMode);
    }

    public static bool CanUnlock(Stage pStage)
    {
        return SaveData.currency >= GetCost(pStage);
    }

    /// <summary>
    /// Returns 11 for the seven characters listed and 9 for every other one, including the NONE
    /// default.
    /// </summary>
    public static int MaxSkinToShowForUnlocking(Character c = Character.NONE)
    {
        switch (c)
        {
            case Character.CROC:
            case Character.BOSS:
            case Character.PONG:
            case Character.CANDY:
            case Character.KID:
            case Character.BOOM:
            case Character.ROBOT:
                return 11;
            default:
                return 9;
        }
    }
    #endregion

    #region Gameplay related

    public static int GetLevel()
    {
        // Level derived from the stored xp total each time; the level itself is not stored.
        return XpToLevel(SaveData.xp);
    }

    /// <summary>
    /// Adds the step costs of levels 0 to level-1. Example: LevelToXp(2) is 500 + 600 = 1100; steps
    /// at or beyond LEVEL_MAX add 0.
    /// </summary>
    public static int LevelToXp(int level)
    {
        int xp = 0;
        for (int i = 0; i < level; i++)
        {
            xp += GetXpToNext(i);
        }
        return xp;
    }

    /// <summary>
    /// Subtracts step costs until the remainder turns negative and returns the level reached.
    /// Example: 1100 xp leaves 600 and then 0, and level 2's step of 700 drives it to -700, giving
    /// level 2; with 1099 xp the result is level 1. Negative xp gives 0, and any total of at least
    /// XP_MAX gives LEVEL_MAX.
    /// </summary>
    public static int XpToLevel(int xp)
    {
        for (int i = 0; i < LEVEL_MAX; i++)
        {
            xp -= GetXpToNext(i);
            if (xp < 0)
            {
                return i;
            }
        }
        return LEVEL_MAX;
    }

    public static int GetXpToNext(int level)
    {
        // Out-of-range levels cost nothing, which keeps LevelToXp flat past LEVEL_MAX.
        if (level < 0 || level >= LEVEL_MAX)
        {
            return 0;
        }
        // Grows by 100 a level from 500 at level 0 and caps at 3000 from level 25 on, for example
        // 1500 at level 10 and 2900 at level 24.
        return Mathf.Min((level+5) * 100, 3000);
    }
    
    /// <summary>
    /// Lists the variants 0 to 10 that count as unlocked, in ascending order, for the local player
    /// or a peer.
    /// </summary>
    public static List<CharacterVariant> GetUnlockedVariants(Character character, int peerPlayerNr = -1 /*Only if other player*/)
    {
        List<CharacterVariant> res = new List<CharacterVariant>(10);

        for (CharacterVariant j = CharacterVariant.DEFAULT; j < (CharacterVariant)11; j++)
        {
            if(IsUnlocked(character, j, peerPlayerNr))
            {
                res.Add(j);
            }
        }

        return res;
    }

    public static List<Character> GetUnlockedCharacters(int peerPlayerNr = -1 /*Only if other player*/)
    {
        // The capacity of 10 only presizes the list; more characters simply grow it.
        List<Character> res = new List<Character>(10);

        // Walks the normal characters, KID up to, but not including, _MAX_NORMAL.
        for (Character i = Character.KID; i < Character._MAX_NORMAL; i++)
        {
            if (IsUnlocked(i, peerPlayerNr))
            {
                res.Add(i);
            }
        }

        return res;
    }

    /// <summary>
    /// Keeps the input order and uses only local stage data; an empty input returns an empty list.
    /// </summary>
    public static List<Stage> GetUnlockedStages(List<Stage> stages)
    {
        List<Stage> res = new List<Stage>();

        foreach (Stage stage in stages)
        {
            if (IsUnlocked(stage))
            {
                res.Add(stage);
            }
        }

        return res;
    }

    public static void AddXp(int xpGain)
    {
        // No cap here; XpToLevel caps the level at LEVEL_MAX instead.
        SaveData.xp += xpGain;
    }

    public static void AddCurrency(int pAmount)
    {
        // Clamps the sum to CURRENCY_MAX, so adding 500 to 9800 leaves 9999.
        SaveData.currency = Mathf.Min(CURRENCY_MAX, SaveData.currency + pAmount);
    }

    public static void SubtractCurrency(int pAmount)
    {
        // Applies no lower bound; CanUnlock is the check that the balance covers a price.
        SaveData.currency -= pAmount;
    }

    public static void CheckLevelAchievement(int xp)
    {
        // The variable holds a level computed from the xp given, not the stored xp, and that level
        // is what Achievements.GainedLevel receives.
        int newXp = XpToLevel(xp);
        Achievements.GainedLevel(newXp);
    }
    
    #endregion

    #region Static Gameplay
    
    /// <summary>
    /// Linear xp reward over match time: under 30 seconds gives 0, 30 seconds gives 50, and 360
    /// seconds or more gives 800. For example, 195 seconds gives 50 + 165 × 750 / 330 = 425.
    /// </summary>
    public static int CalcXPGain(float time)
    {
        float xpMin = 50f;
        float xpMax = 800f;
        float timeMin = 30f;
        float timeMax = 60f * 6;
        if (time < timeMin) return 0;
        // The slope is 750 xp over 330 seconds, about 2.27 xp per second.
        float m = (xpMax - xpMin) / (timeMax - timeMin);
        return Mathf.RoundToInt(xpMin + Mathf.Clamp(time - timeMin, 0, timeMax- timeMin) * m);
    }

	/// <summary>
	/// Same linear shape for currency: under 60 seconds gives 0, 60 seconds gives 40, and 270
	/// seconds or more gives 100. For example, 165 seconds gives 40 + 105 × 60 / 210 = 70.
	/// </summary>
	public static int CalcCurrencyGain(float time)
    {
        int xpMin = 10 * 4;
        int xpMax = 25 * 4;
        float timeMin = 60f;
        float timeMax = 60f * 4 + 30;
        if (time < timeMin) return 0;
        // The int difference of 60 is divided by a float, so the slope stays fractional (about
        // 0.286) instead of truncating.
        float m = (xpMax - xpMin) / (timeMax - timeMin);
        return Mathf.RoundToInt(xpMin + Mathf.Clamp(time - timeMin, 0, timeMax - timeMin) * m);
    }

    /// <summary>
    /// Share of LEVEL_MAX reached. Exactly 0 and 100 are kept for level 0 and max level, and every
    /// level in between maps into 1 to 99.
    /// </summary>
    public static int GetProgressPercentage()
    {
        int level = GetLevel();
        int maxLevel = LEVEL_MAX;
        if (level <= 0)
        {
            return 0;
        }
        if (level >= maxLevel)
        {
            return 100;
        }
        // Level 1 gives 0.1, which rounds to 0 and is lifted to 1; level 998 gives 99.9, which
        // rounds to 100 and is held at 99.
        int percentage = Mathf.RoundToInt(100f * level / maxLevel);
        return Mathf.Clamp(percentage, 1, 99);
    }

    #endregion
}

/// <summary>
/// Character and skin unlocks of one player in a form that can be written to and read from a byte
/// stream, and stored in Progress.playerUnlocks for peer queries.
/// </summary>
[System.Serializable]
public class PlayerUnlocks
{
    /// <summary>
    /// Bitmask with one bit per character value, laid out like SaveData.charactersUnlocked.
    /// </summary>
    public int charactersUnlocked;
    /// <summary>
    /// One skin bitmask per character, indexed by character value.
    /// </summary>
    public int[] skinsUnlocked;

    public PlayerUnlocks()
    {
    }
    
    public static PlayerUnlocks GetLocal()
    {
        // Fills the fields from SaveData.charactersUnlocked and SaveData.skinsUnlocked at the time
        // of the call.
        PlayerUnlocks playerUnlocks = new PlayerUnlocks();
        playerUnlocks.charactersUnlocked = SaveData.charactersUnlocked;
        playerUnlocks.skinsUnlocked = SaveData.skinsUnlocked;
        return playerUnlocks;
    }

    /// <summary>
    /// Layout: a 4-byte character mask, then one byte giving the count n of skin masks, then n
    /// 4-byte masks; ReadBytes expects exactly this order.
    /// </summary>
    public void WriteBytes(BinaryWriter writer)
    {
        // Write charactersunlocked and unlocked skins
        writer.Write(charactersUnlocked);

        // Written as one byte, so the count only fits up to 255 entries.
        writer.Write((byte)skinsUnlocked.Length);
        for (int i = 0; i < skinsUnlocked.Length; i++)
        {
            writer.Write(skinsUnlocked[i]);
        }
    }

    /// <summary>
    /// Reads the layout written by WriteBytes into a fresh object whose skin array always has 10
    /// entries.
    /// </summary>
    public static PlayerUnlocks ReadBytes(BinaryReader reader)
    {
        PlayerUnlocks playerUnlocks = new PlayerUnlocks();
        playerUnlocks.charactersUnlocked = reader.ReadInt32();
        // The size is fixed at 10 no matter how many masks the sender wrote; entries the sender
        // did not supply stay 0, that is locked.
        playerUnlocks.skinsUnlocked = new int[10];

        for (int i = 0; i < playerUnlocks.skinsUnlocked.Length; i++)
        {
            playerUnlocks.skinsUnlocked[i] = 0;
        }

        byte arrayLength = reader.ReadByte();
        // At most ten masks are taken. When the sender wrote more, the extra 4-byte values are
        // left in the stream, so the reader's position after this call no longer matches the end
        // of the record.
        for (int i = 0; i < arrayLength && i < playerUnlocks.skinsUnlocked.Length; i++) // Just in case..
        {
            playerUnlocks.skinsUnlocked[i] = reader.ReadInt32();
        }
        return playerUnlocks;
    }
}
