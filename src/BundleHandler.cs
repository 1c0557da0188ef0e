/*
 * Loads Unity asset bundles from a Bundles folder beside the game's data folder and caches each
 * one under the int from Bundle.GetHashCode. CLoadBundle preloads a bundle asynchronously,
 * GetAssetBundle falls back to a synchronous load when a bundle was not preloaded, and the
 * LoadFromBundle methods pull assets out of the cached bundles. CLoadFromBundle tracks the assets
 * being loaded so that two coroutines asking for the same asset do not both start a load. Init
 * must run first to set bundlePath, and outside play mode every load returns null.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BundleHandler : MonoBehaviour
{
	static string bundlePath;

	public static void Init()
	{
		bundlePath = Application.dataPath;
		// Drops the last path segment and appends Bundles/, so /x/Game_Data becomes /x/Bundles/.
		bundlePath = bundlePath.Substring(0, bundlePath.LastIndexOf("/")) + "/Bundles/";
	}

	/// <summary>
	/// A null value marks a bundle whose async load CLoadBundle has started but not finished.
	/// </summary>
	static Dictionary<int, AssetBundle> loadedBundles = new Dictionary<int, AssetBundle>();

	/// <summary>
	/// Bundle/asset pairs with an async load in flight, matched by the struct's default field-wise
	/// equality.
	/// </summary>
	static HashSet<BundleAsset> assetsLoading = new HashSet<BundleAsset>();

	struct BundleAsset
	{
		public Bundle bundle;
		public string asset;
		
		public BundleAsset(Bundle _bundle, string _asset)
		{
			bundle = _bundle;
			asset = _asset;
		}
	}

	public static IEnumerator CLoadBundle(Bundle bundle, bool loadAllAssets = false, System.Action funcFail = null)
	{
		if (FakeBundles())
			yield break;

		int bundleIndex = bundle.GetHashCode();
		AssetBundle assetBundle;
		if (!loadedBundles.TryGetValue(bundleIndex, out assetBundle))
		{
			string bundleFile = bundlePath + bundle.GetBundleName();
			// The placeholder goes in before the first yield, so a second call for the same bundle
			// finds the key and starts no second load.
			loadedBundles.Add(bundleIndex, null);
			AssetBundleCreateRequest request = AssetBundle.LoadFromFileAsync(bundleFile);
			while (!request.isDone)
				yield return null;

			assetBundle = request.assetBundle;
			if (assetBundle == null)
			{
				Debug.LogError("Can't find bundle '" + bundleFile + "'");
				if (funcFail != null)
					funcFail();
				yield break;
			}
			loadedBundles[bundleIndex] = assetBundle;
		}

		// A call that found only the placeholder skips this; loading priority is raised for the
		// bulk load and then reset.
		if (loadAllAssets && assetBundle != null)
		{
			Application.backgroundLoadingPriority = ThreadPriority.High;
			yield return assetBundle.LoadAllAssetsAsync();
			Application.backgroundLoadingPriority = ThreadPriority.Normal;
		}
	}

	public static void UnloadBundle(Bundle bundle)
	{
		if (FakeBundles())
			return;

		AssetBundle assetBundle;
		int bundleIndex = bundle.GetHashCode();
		if (loadedBundles.TryGetValue(bundleIndex, out assetBundle))
		{
			if (assetBundle != null)
				assetBundle.Unload(true);
			loadedBundles.Remove(bundleIndex);
		}
	}

	static AssetBundle GetAssetBundle(Bundle bundle)
	{
		if (FakeBundles())
			return null;

		AssetBundle assetBundle;
		int bundleIndex = bundle.GetHashCode();
		if (!loadedBundles.TryGetValue(bundleIndex, out assetBundle))
		{
			// not loaded yet, load right away :( if this shows up in the log, you're prolly doing something wrong
			Debug.LogWarning("Bundle " + bundle + " wasn't loaded; loading synchronically on the fly");
			string bundleFile = bundlePath + bundle.GetBundleName();
			assetBundle = AssetBundle.LoadFromFile(bundleFile);
			if (assetBundle == null)
			{
				Debug.LogError("Can't find bundle '" + bundleFile + "'");
				return null;
			}
			loadedBundles.Add(bundleIndex, assetBundle);
		}
		else if (assetBundle == null)
			Debug.LogError("Bundle " + bundle + " is being loaded; can't load synchronically");

		return assetBundle;
	}

	public static bool FakeBundles()
	{
		// True whenever the player is not running, as in the editor outside play mode.
		if (!Application.isPlaying)
			return true;
		return false;
	}

	/** Only works in editor */
	public static bool IsInBundle(Bundle bundle, string asset)
	{
		Debug.LogError("IsInBundle can't be called outside the editor");
		return false;
	}

	public static T LoadFromBundle<T>(Bundle bundle, string asset, bool noWarning = false) where T : UnityEngine.Object
	{
		T result;
		if (FakeBundles())
			result = null;
		else
		{
			AssetBundle assetBundle = GetAssetBundle(bundle);
			if (assetBundle == null) return null;
			result = assetBundle.LoadAsset<T>(asset);
		}

		if (result == null && !noWarning)
			Debug.LogError("Couldn't find '" + asset + "' in bundle " + bundle);

		return result;
	}

	public static Sprite[] LoadSpritesFromBundle(Bundle bundle, string asset, bool noWarning = false)
	{
		Sprite[] result = null;
		if (FakeBundles())
			result = null;
		else
		{
			AssetBundle assetBundle = GetAssetBundle(bundle);
			if (assetBundle == null) return null;
			// Returns the asset's Sprite sub-assets; unlike LoadFromBundle, a null result is
			// logged regardless of noWarning.
			result = assetBundle.LoadAssetWithSubAssets<Sprite>(asset);
		}

		if (result == null)
			Debug.LogError("Couldn't find '" + asset + "' in bundle " + bundle);

		return result;
	}

	public static IEnumerator CLoadFromBundle<T>(Bundle bundle, string asset, System.Action<T> funcResult = null, bool noWarning = false) where T : UnityEngine.Object
	{
		T result;
		if (FakeBundles())
		{
			result = LoadFromBundle<T>(bundle, asset, noWarning);
		}
		else
		{
			BundleAsset bundleAsset = new BundleAsset(bundle, asset);
			// Another coroutine is loading this asset: wait up to one real-time second. If it
			// finishes, the asset is read synchronously from the loaded bundle and handed over; on
			// timeout this call starts its own load.
			if (assetsLoading.Contains(bundleAsset))
			{
				float timeout = Time.realtimeSinceStartup + 1;
				while (assetsLoading.Contains(bundleAsset) && Time.realtimeSinceStartup < timeout)
					yield return null;
				if (assetsLoading.Contains(bundleAsset))
				{
					Debug.Log("Timeout waiting for load " + bundle + "." + asset);
				}
				else
				{
					if (funcResult != null)
					{
						result = LoadFromBundle<T>(bundle, asset, noWarning);
						funcResult(result);
					}
					yield break;
				}
			}
			// Removed again on both the failure and success paths so that waiting coroutines are
			// released.
			assetsLoading.Add(bundleAsset);
			AssetBundle assetBundle = GetAssetBundle(bundle);
			if (assetBundle == null)
			{
				assetsLoading.Remove(bundleAsset);
				result = null;
			}
			else
			{
				AssetBundleRequest request = assetBundle.LoadAssetAsync<T>(asset);
				yield return request;
				assetsLoading.Remove(bundleAsset);
				result = (T)request.asset;
			}
		}

		if (result == null && !noWarning)
			Debug.LogError("Couldn't find '" + asset + "' in bundle " + bundle);

		// funcResult is the only way the result leaves the coroutine, and it receives null on
		// failure too.
		if (funcResult != null)
			funcResult(result);
	}
}

/// <summary>
/// Names one bundle by type, plus a character or stage for those two types; the unused field is
/// NONE.
/// </summary>
public struct Bundle
{
	public BundleType bundleType;
	public Character character;
	public Stage stage;

	public Bundle(BundleType _bundleType)
	{
		bundleType = _bundleType;
		character = Character.NONE;
		stage = Stage.NONE;
	}

	public Bundle(Character _character)
	{
		bundleType = BundleType.CHARACTER;
		character = _character;
		stage = Stage.NONE;
	}

	public Bundle(Stage _stage)
	{
		bundleType = BundleType.STAGE;
		stage = _stage;
		character = Character.NONE;
	}

	/// <summary>
	/// Narrowing to BundleType drops the character or stage, so a warning is logged for those
	/// types.
	/// </summary>
	public static implicit operator BundleType(Bundle bundle)
	{
		if (bundle.bundleType == BundleType.CHARACTER | bundle.bundleType == BundleType.STAGE)
			Debug.LogWarning(bundle + ": cast to BundleType, losing info");
		return bundle.bundleType;
	}

	public static implicit operator Bundle(BundleType bundleType)
	{
		if (bundleType == BundleType.CHARACTER | bundleType == BundleType.STAGE)
			Debug.LogWarning(bundleType + ": cast to Bundle, don't have extra info");
		return new Bundle(bundleType);
	}

	
	public static implicit operator Character(Bundle bundle)
	{
		if (bundle.bundleType != BundleType.CHARACTER)
		{
			Debug.LogWarning("Can't cast " + bundle + " to Character");
			return Character.NONE;
		}
		return bundle.character;
	}

	public static implicit operator Bundle(Character character)
	{
		return new Bundle(character);
	}
	
	public static implicit operator Stage(Bundle bundle)
	{
		if (bundle.bundleType != BundleType.STAGE)
		{
			Debug.LogWarning("Can't cast " + bundle + " to Stage");
			return Stage.NONE;
		}
		return bundle.stage;
	}

	public static implicit operator Bundle(Stage stage)
	{
		return new Bundle(stage);
	}

	public override string ToString()
	{
		switch (bundleType)
		{
			case BundleType.SCRIPTABLE_OBJECTS:
				return bundleType.ToString();
			case BundleType.CHARACTER:
				if (character == Character.NONE)
					return "CHARACTER_???";
				return character.ToString();
			case BundleType.STAGE:
				if (stage == Stage.NONE)
					return "LEVEL_???";
				return stage.ToString();
			default:
				return bundleType.ToString();
		}
	}

	/// <summary>
	/// Character and stage bundles live in characters/ and stages/ under their lowercased enum
	/// name, MODELS is characters/mainmodels, and other types use their lowercased type name.
	/// </summary>
	public string GetBundleName()
	{
		string name = "?";
		switch (bundleType)
		{
			case BundleType.MENU:
				name = "menu";
				break;
			case BundleType.GAME:
				name = "game";
				break;
			case BundleType.MODELS:
				name = "characters/mainmodels";
				break;
			case BundleType.CHARACTER:
				System.Text.StringBuilder sb = new System.Text.StringBuilder(30);
				sb.Append("characters/");
				sb.Append(character.ToString().ToLower());
				name = sb.ToString();
				break;
			case BundleType.STAGE:
				System.Text.StringBuilder sb2 = new System.Text.StringBuilder(30);
				sb2.Append("stages/");
				sb2.Append(stage.ToString().ToLower());
				name = sb2.ToString();
				break;
			default:
				name = bundleType.ToString().ToLower();
				break;
		}
		return name;
	}

	/// <summary>
	/// Used as the loadedBundles key: the type times 1000 plus the character or stage value, so
	/// type 3 with character 7 gives 3007. Keys stay distinct while those values stay below 1000.
	/// </summary>
	public override int GetHashCode()
	{
		if (bundleType == BundleType.CHARACTER)
			return (int) bundleType * 1000 + (int) character;
		if (bundleType == BundleType.STAGE)
			return (int) bundleType * 1000 + (int) stage;
		return (int) bundleType * 1000;
	}
}
