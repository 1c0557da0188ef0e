/*
 * Loads and spawns the game's assets, and maps game enums to names, colours and asset names.
 * Prefabs, sprites and textures come from asset bundles; materials and fonts come from Resources.
 * Characters, game modes, stages and teams are turned into display names, colours and asset-name
 * suffixes. Character models come from two static tables filled by the static constructor:
 * meshInfos holds a scale and offset per model name, and variantInfos holds model and material
 * names per character and variant. The first call to GetCharacterModelValues adds derived entries
 * to variantInfos once; every lookup then joins the two tables into a ModelValues.
 */
using Rewired;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Assets
{
	public static string version;
    public static int versionMpHard;
    public static int versionMpSoft;
    public static int versionSave;
    public static bool isWinter;
	/// <summary>
	/// Filled in the static constructor with entries for BOOM and PONG only, so callers must handle
	/// a missing key for every other character.
	/// </summary>
	public static Dictionary<Character, Vector2> FullshotOutlineSize;
	/// <summary>
	/// Guards the one-time expansion of variantInfos in GetCharacterModelValues; without it each
	/// call would append another copy of the derived entries.
	/// </summary>
	private static bool skinVariantsAdded;
	private static Assets.MeshInfo[] meshInfos;
	private static Assets.VariantInfo[] variantInfos;

	/// <summary>
	/// Fixed index of each character's icon within the icon sprite set. Characters with no case,
	/// such as RANDOM or DUMMY, fall through to 0, the same index as KID.
	/// </summary>
	public static int CharacterToIconSpriteIndex(Character character)
	{
		int result = 0;
		switch (character)
		{
		case Character.KID:
			result = 0;
			break;
		case Character.ROBOT:
			result = 1;
			break;
		case Character.CANDY:
			result = 2;
			break;
		case Character.BOOM:
			result = 3;
			break;
		case Character.CROC:
			result = 4;
			break;
		case Character.COP:
			result = 5;
			break;
		case Character.ELECTRO:
			result = 6;
			break;
		case Character.PONG:
			result = 7;
			break;
		case Character.SKATE:
			result = 8;
			break;
		case Character.BOSS:
			result = 9;
			break;
		}
		return result;
	}

	/// <summary>
	/// Instantiates the shared UIBase prefab. With secondary set, every child and the
	/// GraphicRaycaster are removed, leaving a bare root that takes no UI clicks. Destroy is
	/// deferred to the end of the frame, so removing children while looping over the transform does
	/// not upset the loop.
	/// </summary>
	public static GameObject SpawnUIBase(string name, bool secondary = false)
	{
		GameObject gameObject = Assets.SpawnFromBundle<GameObject>(BundleType.MENU, "UIBase");
		if (secondary)
		{
			foreach (object child in gameObject.transform)
			{
				Transform transform = (Transform)child;
				UnityEngine.Object.Destroy(transform.gameObject);
			}
			UnityEngine.Object.Destroy(gameObject.GetComponent<GraphicRaycaster>());
		}
		gameObject.name = name;
		return gameObject;
	}

	public static GameObject SpawnDebugHudUber()
	{
		return Assets.SpawnFromBundle<GameObject>(BundleType.MENU, "DebugHudUber");
	}

	public static GameObject SpawnLoadingScreen()
	{
		return Assets.SpawnFromBundle<GameObject>(BundleType.MENU, "LoadingScreen");
	}

	/// <summary>
	/// The prefab is looked up by the enum's own name, so each ScreenType value must match an asset
	/// name exactly. The four in-match screens come from the GAME bundle and all others from MENU;
	/// NONE spawns nothing.
	/// </summary>
	public static GameObject SpawnScreen(ScreenType screenType)
	{
		if (screenType == ScreenType.NONE)
		{
			return null;
		}
		BundleType bundleType;
		switch (screenType)
		{
		case ScreenType.GAME_INTRO:
		case ScreenType.GAME_HUD:
		case ScreenType.GAME_RESULTS:
		case ScreenType.GAME_PAUSE:
			bundleType = BundleType.GAME;
			break;
		default:
			bundleType = BundleType.MENU;
			break;
		}
		return Assets.SpawnFromBundle<GameObject>(bundleType, screenType.ToString());
	}

	public static GameObject SpawnInputManager()
	{
		return Assets.SpawnFromBundle<GameObject>(BundleType.MENU, "Rewired Input Manager");
	}

	/// <summary>
	/// Loads the asset and returns a new instance of it, cast to T; when the bundle has no such
	/// asset it returns null and instantiates nothing.
	/// </summary>
	private static T SpawnFromBundle<T>(Bundle bundle, string asset) where T : UnityEngine.Object
	{
		UnityEngine.Object loadedAsset = Assets.LoadFromBundle<UnityEngine.Object>(bundle, asset, false);
		if (loadedAsset == null)
		{
			return (T)((object)null);
		}
		return (T)((object)UnityEngine.Object.Instantiate<UnityEngine.Object>(loadedAsset));
	}

	public static Material GetMaterial(string name)
	{
		return Assets.LoadFromResources<Material>("Materials", name, false);
	}

	/// <summary>
	/// Loads every sprite stored under one name, as in a sprite sheet, and picks one by index. It
	/// returns null, without a warning, when nothing loads, and with a warning when the index is
	/// past the end: index 5 into 3 sprites logs "(n: 3)".
	/// </summary>
	private static Sprite GetSprite(Bundle bundle, string name, int index)
	{
		Sprite[] sprites = BundleHandler.LoadSpritesFromBundle(bundle, name, false);
		if (sprites == null || sprites.Length == 0)
		{
			return null;
		}
		if (index > sprites.Length - 1)
		{
			Debug.LogWarning(string.Concat(new object[]
			{
				"Sprite ",
				name,
				" index ",
				index,
				" out of bounds (n: ",
				sprites.Length,
				")"
			}));
			return null;
		}
		return sprites[index];
	}

	public static Sprite GetMenuSprite(string name)
	{
		return BundleHandler.LoadFromBundle<Sprite>(BundleType.MENU, name, false);
	}

	public static Sprite GetMenuSprite(string name, int index)
	{
		return Assets.GetSprite(BundleType.MENU, name, index);
	}

	public static Sprite GetGameSprite(string name)
	{
		return BundleHandler.LoadFromBundle<Sprite>(BundleType.GAME, name, false);
	}

	public static Sprite GetGameSprite(string name, int index)
	{
		return Assets.GetSprite(BundleType.GAME, name, index);
	}

	public static Texture2D GetGameSpriteTex(string name, bool noWarning = false)
	{
		return BundleHandler.LoadFromBundle<Texture2D>(BundleType.GAME, name, noWarning);
	}

	/// <summary>
	/// Builds the team-specific asset name from GetTeamColorPostfix, so with Team.NONE the name "x"
	/// becomes "x_0".
	/// </summary>
	public static Texture2D GetGameSpriteTex(string name, Team teamColor, bool noWarning = false)
	{
		string teamAssetName = name + Assets.GetTeamColorPostfix(teamColor);
		return BundleHandler.LoadFromBundle<Texture2D>(BundleType.GAME, teamAssetName, noWarning);
	}

	/// <summary>
	/// Resizes by bilinear sampling. Each output pixel maps back to a fractional source position,
	/// and the four source pixels around it are blended: first along x with weight t, then between
	/// the two rows with weight t2. Example: width 5 at scale 0.5 gives newWidth 2 and stepX = 4 /
	/// 2 = 2, so output columns 0 and 1 read source columns 0 and 2 with t = 0. A scale that floors
	/// a side to zero returns the empty texture without reading any pixels.
	/// </summary>
	public static Texture2D ScaleTexture(Texture2D texOrig, float scale, bool alphaIsTransparency)
	{
		int width = texOrig.width;
		int height = texOrig.height;
		int newWidth = Mathf.FloorToInt((float)width * scale);
		int newHeight = Mathf.FloorToInt((float)height * scale);
		Texture2D scaledTexture = new Texture2D(newWidth, newHeight, texOrig.format, false);
		if (newWidth == 0 || newHeight == 0)
		{
			return scaledTexture;
		}
		Color32[] pixels = texOrig.GetPixels32();
		Color32[] newPixels = new Color32[newWidth * newHeight];
		// Spreads the output across source positions 0 to width - 1, so the last output column
		// lands before the final source pixel and still has a right-hand neighbour to blend with.
		float stepX = 1f / ((float)newWidth / (float)(width - 1));
		float stepY = 1f / ((float)newHeight / (float)(height - 1));
		for (int i = 0; i < newHeight; i++)
		{
			int srcY = Mathf.FloorToInt((float)i * stepY);
			int rowStart = srcY * width;
			// Index of the next source row; with the step above, srcY + 1 stays within the source
			// height.
			int nextRowStart = (srcY + 1) * width;
			for (int j = 0; j < newWidth; j++)
			{
				int srcX = Mathf.FloorToInt((float)j * stepX);
				float t = (float)j * stepX - (float)srcX;
				float t2 = (float)i * stepY - (float)srcY;
				newPixels[i * newWidth + j] = Assets.Col32Lerp(Assets.Col32Lerp(pixels[rowStart + srcX], pixels[rowStart + srcX + 1], t), Assets.Col32Lerp(pixels[nextRowStart + srcX], pixels[nextRowStart + srcX + 1], t), t2);
			}
		}
		// SetPixels32 only changes the CPU copy; Apply uploads it to the GPU, without which the
		// returned texture would not show the new pixels.
		scaledTexture.SetPixels32(newPixels);
		scaledTexture.Apply();
		return scaledTexture;
	}

	/// <summary>
	/// Lerps each channel, alpha included. The byte subtraction is done in int, so a channel that
	/// falls from 200 to 100 at f = 0.5 gives 200 + (-100 * 0.5) = 150 rather than wrapping. The
	/// cast to byte drops the fraction.
	/// </summary>
	private static Color32 Col32Lerp(Color32 c1, Color32 c2, float f)
	{
		return new Color32((byte)((float)c1.r + (float)(c2.r - c1.r) * f), (byte)((float)c1.g + (float)(c2.g - c1.g) * f), (byte)((float)c1.b + (float)(c2.b - c1.b) * f), (byte)((float)c1.a + (float)(c2.a - c1.a) * f));
	}

	/// <summary>
	/// Assigns sharedMaterial, so the change reaches every renderer that uses the same material,
	/// and a missing material leaves the renderer with null.
	/// </summary>
	public static void SetMaterial(Renderer renderer, string strMat)
	{
		renderer.sharedMaterial = Assets.GetMaterial(strMat);
	}

	/// <summary>
	/// Font assets are found by the TextMeshPro naming scheme, in which the name is followed by "
	/// SDF" under the TextMeshPro folder in Resources.
	/// </summary>
	public static TMP_FontAsset GetFontTMP(string name)
	{
		return Assets.LoadFromResources<TMP_FontAsset>("TextMeshPro", name + " SDF", false);
	}

	/// <summary>
	/// Loads from Resources at "path/name", for example "Materials/kidMat", and logs a warning for
	/// a missing asset unless noWarning is set.
	/// </summary>
	private static T LoadFromResources<T>(string path, string name, bool noWarning = false) where T : UnityEngine.Object
	{
		T t = Resources.Load<T>(path + "/" + name);
		if (!noWarning && t == null)
		{
			Debug.LogWarning("Unknown '" + name + "' in " + path);
		}
		return t;
	}

	/// <summary>
	/// Each known mode maps to a localization key read through TextHandler. A mode with no case
	/// returns "???" without any lookup.
	/// </summary>
	public static string GetGameModeName(GameMode mode)
	{
		string text = string.Empty;
		switch (mode)
		{
		case GameMode.FREE_FOR_ALL:
			text = "MODE_FFA";
			break;
		case GameMode.TEAM:
			text = "MODE_TEAM";
			break;
		case GameMode.STRIKERS:
			text = "MODE_STRIKERS";
			break;
		case GameMode.TRAINING:
			text = "MODE_TRAINING";
			break;
		case GameMode.TUTORIAL:
			text = "MODE_TUTORIAL";
			break;
		case GameMode._1v1:
			text = "MODE_1V1";
			break;
		case GameMode.VOLLEYBALL:
			text = "MODE_VOLLEYBALL";
			break;
		}
		if (text == string.Empty)
		{
			return "???";
		}
		return TextHandler.Get(text);
	}

	/// <summary>
	/// The key is "STAGE_" plus the enum name, with a trailing "_2D" removed so a 2D stage uses the
	/// same text as its base stage; a stage named X_2D reads key "STAGE_X".
	/// </summary>
	public static string GetStageName(Stage stage)
	{
		string text = "STAGE_" + stage.ToString();
		if (text.EndsWith("_2D"))
		{
			text = text.Substring(0, text.Length - 3);
		}
		return TextHandler.Get(text);
	}

	/// <summary>
	/// Display names are fixed strings here and not localized; only RANDOM goes through
	/// TextHandler. Any other character falls back to its enum name.
	/// </summary>
	public static string GetCharacterName(Character character)
	{
        switch (character)
        {
		case Character.KID:
			return "RAPTOR";

		case Character.ROBOT:
			return "SWITCH";

		case Character.CANDY:
			return "CANDYMAN";

		case Character.BOOM:
			return "SONATA";

		case Character.CROC:
			return "LATCH";

		case Character.PONG:
			return "DICE";

		case Character.BOSS:
			return "DOOMBOX";

		case Character.COP:
            return "NITRO";
		case Character.ELECTRO:
			return "GRID";
		case Character.SKATE:
			return "JET";
		case Character.RANDOM:
			return TextHandler.Get("PLAYER_TXT_RANDOM");
        }

		return character.ToString();
	}

	/// <summary>
	/// The stage first goes through StageHandler.Get3dIf2d, and the menu sprite named "bg" plus
	/// that stage's enum name is loaded.
	/// </summary>
	public static Sprite GetStageBackground(Stage stage)
	{
		stage = StageHandler.Get3dIf2d(stage);
		return Assets.GetMenuSprite("bg" + stage.ToString());
	}

	public static string GetTeamName(Team team)
	{
		string text = string.Empty;
		switch (team)
		{
		case Team.RED:
			text = "TEAM_RED";
			break;
		case Team.BLUE:
			text = "TEAM_BLUE";
			break;
		case Team.YELLOW:
			text = "TEAM_YELLOW";
			break;
		case Team.GREEN:
			text = "TEAM_GREEN";
			break;
		}
		if (text == string.Empty)
		{
			return "???";
		}
		return TextHandler.Get(text);
	}

	/// <summary>
	/// Teams with no case get white. NONE is the only team whose colour depends on forOutline:
	/// near-white for an outline, near-black otherwise.
	/// </summary>
	public static Color GetTeamColor(Team team, bool forOutline = false)
	{
		Color result = Color.white;
		switch (team)
		{
		case Team.RED:
			result = new Color(1f, 0.24705882f, 0.09803922f);
			break;
		case Team.BLUE:
			result = new Color(0.047058824f, 0.53333336f, 1f);
			break;
		case Team.YELLOW:
			result = new Color(1f, 1f, 0.23921569f);
			break;
		case Team.GREEN:
			result = new Color(0.3529412f, 0.95686275f, 0.3529412f);
			break;
		case Team.NONE:
			if (forOutline)
			{
				result = new Color(0.98f, 0.98f, 0.98f);
			}
			else
			{
				result = new Color(0.1f, 0.1f, 0.1f);
			}
			break;
		}
		return result;
	}

    /// <summary>
    /// Unlike GetTeamColor, NONE gets no special case here and stays white like any other unlisted
    /// team.
    /// </summary>
    public static Color GetTeamTextColor(Team team)
    {
        Color result = Color.white;
        switch (team)
        {
            case Team.RED:
                result = new Color(0.902f, 0.275f, 0.22f);
                break;
            case Team.BLUE:
                result = new Color(0.133f, 0.545f, 0.906f);
                break;
            case Team.YELLOW:
                result = new Color(0.898f, 0.816f, 0.267f);
                break;
            case Team.GREEN:
                result = new Color(0.286f, 0.878f, 0.286f);
                break;
        }

        return result;
    }

	/// <summary>
	/// NONE always maps to "_0"; other teams use their enum value plus one, so a team whose value
	/// is 2 gives "_3".
	/// </summary>
	public static string GetTeamColorPostfix(Team teamColor)
	{
		if (teamColor == Team.NONE)
		{
			return "_0";
		}
		return "_" + (1 + (int)teamColor).ToString();
	}

	/// <summary>
	/// Rebuilds variantInfos with derived entries placed right after their source entry, keeping
	/// table order. Each DEFAULT entry is followed by one entry per variant from ALT0 up to
	/// STATIC_ALT (not included), then a STATIC_ALT entry and a CORPSE entry. Each MODEL_ALT or
	/// MODEL_ALT2 entry is followed by a MODEL_ALT_CORPSE entry. GetCharacterModelValues returns
	/// the first match, so where both model alts exist, the corpse derived from MODEL_ALT is the
	/// one found.
	/// </summary>
	private static void AddSkinVariants()
	{
		List<Assets.VariantInfo> list = new List<Assets.VariantInfo>();
		for (int i = 0; i < Assets.variantInfos.Length; i++)
		{
			Assets.VariantInfo item = Assets.variantInfos[i];
			list.Add(item);
			if (item.variant == CharacterVariant.DEFAULT)
			{
				int altIndex = 0;
				// Only the first material gets the alt suffix, with a two-digit counter that
				// starts at 00: CANDY's ALT0 becomes candyMat_Alt00 plus the unchanged
				// candyEyesMat, and ALT1 becomes candyMat_Alt01.
				for (CharacterVariant characterVariant = CharacterVariant.ALT0; characterVariant < CharacterVariant.STATIC_ALT; characterVariant++)
				{
					string[] altMaterials = new string[item.materials.Length];
					for (int j = 0; j < altMaterials.Length; j++)
					{
						if (j == 0)
						{
							altMaterials[j] = item.materials[j] + "_Alt" + altIndex.ToString("00");
						}
						else
						{
							altMaterials[j] = item.materials[j];
						}
					}
					Assets.VariantInfo altVariant = new Assets.VariantInfo(item.character, characterVariant, item.model, altMaterials, item.instruction);
					list.Add(altVariant);
					altIndex++;
				}
				// The static variant swaps every material for the single noise-overlay material
				// and drops the instruction, but keeps the model.
				Assets.VariantInfo staticVariant = new Assets.VariantInfo(item.character, CharacterVariant.STATIC_ALT, item.model, "ScreenSpaceNoiseOverlayMat", string.Empty);
                list.Add(staticVariant);
				string[] corpseMaterials = new string[item.materials.Length];
				// Corpse variants suffix every material, not just the first, so kidMat becomes
				// kidMat_Corpse.
				for (int k = 0; k < corpseMaterials.Length; k++)
				{
					corpseMaterials[k] = item.materials[k] + "_Corpse";
				}
                Assets.VariantInfo corpseVariant = new Assets.VariantInfo(item.character, CharacterVariant.CORPSE, item.model, corpseMaterials, item.instruction);
                list.Add(corpseVariant);
			}
            else if (item.variant == CharacterVariant.MODEL_ALT || item.variant == CharacterVariant.MODEL_ALT2)
            {
                string[] corpseMaterials = new string[item.materials.Length];
                for (int k = 0; k < corpseMaterials.Length; k++)
                {
                    corpseMaterials[k] = item.materials[k] + "_Corpse";
                }
                Assets.VariantInfo corpseVariant = new Assets.VariantInfo(item.character, CharacterVariant.MODEL_ALT_CORPSE, item.model, corpseMaterials, item.instruction);
                list.Add(corpseVariant);
            }
		}
		Assets.variantInfos = list.ToArray();
	}

	/// <summary>
	/// Looks for the first entry matching both character and variant, then finds its mesh by model
	/// name to get the scale and offset. If the mesh is missing, an error is logged and the scan
	/// goes on. If no entry leads to a result, it retries once with DEFAULT. If DEFAULT also fails,
	/// it logs a warning and returns default(ModelValues), whose model and material fields are
	/// null.
	/// </summary>
	public static ModelValues GetCharacterModelValues(Character character, CharacterVariant variant = CharacterVariant.DEFAULT)
	{
		if (!Assets.skinVariantsAdded)
		{
			Assets.AddSkinVariants();
			Assets.skinVariantsAdded = true;
		}
		for (int i = 0; i < Assets.variantInfos.Length; i++)
		{
			if (Assets.variantInfos[i].character == character && Assets.variantInfos[i].variant == variant)
			{
				Assets.VariantInfo variantInfo = Assets.variantInfos[i];
				for (int j = 0; j < Assets.meshInfos.Length; j++)
				{
					if (Assets.meshInfos[j].model == variantInfo.model)
					{
						return ModelValues.MainCharacterModel(variantInfo.model, variantInfo.materials, Assets.meshInfos[j].scale, Assets.meshInfos[j].offset, variantInfo.instruction);
					}
				}
				Debug.LogError("Couldn't find '" + variantInfo.model + "' in meshInfos");
			}
		}
		if (variant != CharacterVariant.DEFAULT)
		{
			return Assets.GetCharacterModelValues(character, CharacterVariant.DEFAULT);
		}
		Debug.LogWarning(string.Concat(new object[]
		{
			"Couldn't get ModelValues for ",
			character,
			".",
			variant
		}));
		return default(ModelValues);
	}

	public static T LoadFromBundle<T>(Bundle bundle, string asset, bool noWarning = false) where T : UnityEngine.Object
	{
        return BundleHandler.LoadFromBundle<T>(bundle, asset, noWarning);
	}

	/// <summary>
	/// The tables below are the sole source of character model data. Every model named in
	/// variantInfos needs a matching meshInfos entry, or GetCharacterModelValues logs an error for
	/// it.
	/// </summary>
	static Assets()
	{
		Assets.version = "1.04";
		Assets.versionMpHard = 12;
		Assets.versionMpSoft = 1;
		Assets.versionSave = 8;
		Dictionary<Character, Vector2> dictionary = new Dictionary<Character, Vector2>();
		dictionary.Add(Character.BOOM, new Vector2(0.006f, 0.023f));
		dictionary.Add(Character.PONG, new Vector2(0.004f, 0.018f));
		Assets.FullshotOutlineSize = dictionary;
		Assets.skinVariantsAdded = false;
		// Scales given here are raw; the MeshInfo constructor multiplies each one by scaleFactor,
		// so "kid" ends up at 0.4 * 0.923 = 0.3692.
		Assets.meshInfos = new Assets.MeshInfo[]
		{
			new Assets.MeshInfo("kid", 0.4f, 63),
			new Assets.MeshInfo("kidMascot", 0.4f, 63),
			new Assets.MeshInfo("robot", 0.67f, 73),
			new Assets.MeshInfo("robotskeleton", 0.67f, 73),
			new Assets.MeshInfo("candy", 1f, 76),
			new Assets.MeshInfo("candyStrait", 1f, 76),
			new Assets.MeshInfo("boom", 0.42f, 70),
			new Assets.MeshInfo("boomZoot", 0.42f, 70),
			new Assets.MeshInfo("croc", 0.47f, 68),
			new Assets.MeshInfo("crocMecha", 0.47f, 68),
			new Assets.MeshInfo("pong", 0.4f, 73),
			new Assets.MeshInfo("pongSchool", 0.4f, 73),
			new Assets.MeshInfo("boss", 0.71f, 85),
			new Assets.MeshInfo("bossOmega", 0.71f, 85),
			new Assets.MeshInfo("cop", 0.84f, 74),
			new Assets.MeshInfo("electro", 0.36f, 80),
			new Assets.MeshInfo("skate", 0.4f, 74),
			new Assets.MeshInfo("graf", 0.43f, 69),
			new Assets.MeshInfo("bag", 0.39f, 71),
            new Assets.MeshInfo("random", 0.4f, 63),
            new Assets.MeshInfo("dummy", 1f, 76)
        };
		// Only base entries are listed here; the alt, static and corpse entries are added lazily
		// by AddSkinVariants. COP, ELECTRO, SKATE, RANDOM and DUMMY have no model alts, so they
		// get only the entries derived from DEFAULT.
		Assets.variantInfos = new Assets.VariantInfo[]
		{
			new Assets.VariantInfo(Character.KID, CharacterVariant.DEFAULT, "kid", "kidMat", string.Empty),
			new Assets.VariantInfo(Character.KID, CharacterVariant.MODEL_ALT, "kidMascot", "kidMascotMat", string.Empty),
			new Assets.VariantInfo(Character.KID, CharacterVariant.MODEL_ALT2, "kidMascot", "kidMascot2Mat", string.Empty),
			new Assets.VariantInfo(Character.ROBOT, CharacterVariant.DEFAULT, "robot", "robotMat", string.Empty),
			new Assets.VariantInfo(Character.ROBOT, CharacterVariant.MODEL_ALT, "robotskeleton", "robotskeletonMat", string.Empty),
			new Assets.VariantInfo(Character.ROBOT, CharacterVariant.MODEL_ALT2, "robotskeleton", "robotskeleton2Mat", string.Empty),
			new Assets.VariantInfo(Character.CANDY, CharacterVariant.DEFAULT, "candy", new string[]
			{
				"candyMat",
				"candyEyesMat"
			}, string.Empty),
			new Assets.VariantInfo(Character.CANDY, CharacterVariant.MODEL_ALT, "candyStrait", new string[]
			{
				"candyStraitMat",
				"candyEyesMat"
			}, string.Empty),
			new Assets.VariantInfo(Character.CANDY, CharacterVariant.MODEL_ALT2, "candyStrait", new string[]
			{
				"candyStrait2Mat",
				"candyEyesMat"
			}, string.Empty),
			new Assets.VariantInfo(Character.BOOM, CharacterVariant.DEFAULT, "boom", new string[]
			{
				"boomMat",
				"boomEyeMat"
			}, string.Empty),
			new Assets.VariantInfo(Character.BOOM, CharacterVariant.MODEL_ALT, "boomZoot", "boomZootMat", string.Empty),
			new Assets.VariantInfo(Character.BOOM, CharacterVariant.MODEL_ALT2, "boomZoot", "boomZoot2Mat", string.Empty),
			new Assets.VariantInfo(Character.CROC, CharacterVariant.DEFAULT, "croc", "crocMat", string.Empty),
			new Assets.VariantInfo(Character.CROC, CharacterVariant.MODEL_ALT, "crocMecha", "crocMechaMat", string.Empty),
			new Assets.VariantInfo(Character.CROC, CharacterVariant.MODEL_ALT2, "crocMecha", "crocMecha2Mat", string.Empty),
			new Assets.VariantInfo(Character.PONG, CharacterVariant.DEFAULT, "pong", "pongMat", string.Empty),
			new Assets.VariantInfo(Character.PONG, CharacterVariant.MODEL_ALT, "pongSchool", "pongSchoolMat", string.Empty),
			new Assets.VariantInfo(Character.PONG, CharacterVariant.MODEL_ALT2, "pongSchool", "pongSchool2Mat", string.Empty),
			new Assets.VariantInfo(Character.BOSS, CharacterVariant.DEFAULT, "boss", "bossMat", string.Empty),
			new Assets.VariantInfo(Character.BOSS, CharacterVariant.MODEL_ALT, "bossOmega", new string[]
			{
				"bossOmegaMat",
				"bossOmegaGlassMat"
			}, string.Empty),
			new Assets.VariantInfo(Character.BOSS, CharacterVariant.MODEL_ALT2, "bossOmega", new string[]
			{
				"bossOmega2Mat",
				"bossOmegaGlass2Mat"
			}, string.Empty),
			new Assets.VariantInfo(Character.COP, CharacterVariant.DEFAULT, "cop", "copMat", string.Empty),
			new Assets.VariantInfo(Character.ELECTRO, CharacterVariant.DEFAULT, "electro", "electroMat", string.Empty),
			new Assets.VariantInfo(Character.SKATE, CharacterVariant.DEFAULT, "skate", "skateMat", string.Empty),
			new Assets.VariantInfo(Character.RANDOM, CharacterVariant.DEFAULT, "random", "randomMat", string.Empty),
            new Assets.VariantInfo(Character.DUMMY, CharacterVariant.DEFAULT, "dummy", "dummyMat", string.Empty)
        };
	}

	/// <summary>
	/// Per-model sizing, matched to variants by the model string. The stored scale already includes
	/// scaleFactor.
	/// </summary>
	private struct MeshInfo
	{
		public MeshInfo(string _model, float _scale, int _offset)
		{
			this.model = _model;
			// scaleFactor is applied once, at construction, so changing it later does not affect
			// entries already built in the static constructor.
			this.scale = _scale * Assets.MeshInfo.scaleFactor;
			this.offset = _offset;
		}

		public static float scaleFactor = 0.923f;

		public string model;

		public float scale;

		public int offset;
	}

	private struct VariantInfo
	{
		/// <summary>
		/// Convenience overload for a single material, wrapped in a one-element array so every
		/// entry exposes materials the same way.
		/// </summary>
		public VariantInfo(Character _character, CharacterVariant _variant, string _model, string _material, string _instruction = "") : this(_character, _variant, _model, new string[]
		{
			_material
		}, _instruction)
		{
		}

		public VariantInfo(Character _character, CharacterVariant _variant, string _model, string[] _materials, string _instruction = "")
		{
			this.character = _character;
			this.variant = _variant;
			this.model = _model;
			this.materials = _materials;
			this.instruction = _instruction;
		}

		public Character character;

		public CharacterVariant variant;

		public string model;

		public string[] materials;

		public string instruction;
	}
}
