// Stand-in for the engine's asset bundles and Resources: a bundle is a folder of views (see
// ViewLoader) beside the program (Bundles/<name>), Resources is the folder Resources/ beside the
// program; an asset with no view is, for art, a blank placeholder made by name (of lettered
// variants the first only), and for a sprite sheet a set of blank sprites; a bundle with no views
// needs no folder.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		/// <summary>Blank sprites of a sprite sheet that has no view.</summary>
		public const int PLACEHOLDER_SHEET_SIZE = 100;

		private readonly string folder;
		private readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

		private AssetBundle(string folder)
		{
			this.folder = folder;
			name = Path.GetFileName(folder);
		}

		/// <summary>A bundle without a folder has no views, only placeholders.</summary>
		public static AssetBundle LoadFromFile(string path)
		{
			return new AssetBundle(path);
		}

		public static AssetBundleCreateRequest LoadFromFileAsync(string path)
		{
			AssetBundleCreateRequest request = new AssetBundleCreateRequest();
			request.assetBundle = LoadFromFile(path);
			request.Finish();
			return request;
		}

		internal static Object Load(string folder, Dictionary<string, Object> cache, string assetName, Type type)
		{
			Object o;
			string view = Path.Combine(folder, assetName + ".view");
			bool hasView = File.Exists(view);
			string key = hasView ? assetName : type.Name + "/" + assetName;
			if (cache.TryGetValue(key, out o)) return o;
			if (hasView) {
				o = ViewLoader.Load(view, (n, t) => Load(folder, cache, n, t));
				if (!(o is GameObject) && !type.IsInstanceOfType(o)) o = null;
			}
			else if (ViewLoader.IsArt(type) && !LaterVariant(assetName)) {
				o = ViewLoader.Placeholder(type, assetName);
			}
			if (o != null) cache[key] = o;
			return o;
		}

		/// <summary>The asset as a T: of a view's object asked as a component type, its component.</summary>
		internal static T As<T>(Object o) where T : Object
		{
			if (o is GameObject && typeof(Component).IsAssignableFrom(typeof(T))) return ((GameObject)o).GetComponent<T>();
			return o as T;
		}

		/// <summary>Of art in lettered variants (name_a, name_b, ...) with no views, a bundle has the first only.</summary>
		private static bool LaterVariant(string name)
		{
			int n = name.Length;
			return n > 2 && name[n - 2] == '_' && name[n - 1] > 'a' && name[n - 1] <= 'z';
		}

		public T LoadAsset<T>(string assetName) where T : Object
		{
			return As<T>(Load(folder, assets, assetName, typeof(T)));
		}

		public Object LoadAsset(string assetName, Type type)
		{
			return Load(folder, assets, assetName, type);
		}

		public T[] LoadAssetWithSubAssets<T>(string assetName) where T : Object
		{
			T single = LoadAsset<T>(assetName);
			if (single == null) return null;
			T[] sheet = new T[PLACEHOLDER_SHEET_SIZE];
			for (int i = 0; i < sheet.Length; i++) sheet[i] = (T)ViewLoader.Placeholder(typeof(T), assetName + "_" + i);
			return sheet;
		}

		public AssetBundleRequest LoadAssetAsync<T>(string assetName) where T : Object
		{
			AssetBundleRequest request = new AssetBundleRequest();
			request.asset = LoadAsset<T>(assetName);
			request.Finish();
			return request;
		}

		public AssetBundleRequest LoadAllAssetsAsync()
		{
			AssetBundleRequest request = new AssetBundleRequest();
			request.Finish();
			return request;
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects) {
				foreach (Object o in assets.Values) o.destroyed = true;
			}
			assets.Clear();
		}
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		public AssetBundle assetBundle { get; internal set; }
	}

	public class AssetBundleRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}

	public static class Resources
	{
		private static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		private static string Folder { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		public static T Load<T>(string path) where T : Object
		{
			return AssetBundle.As<T>(Load(path, typeof(T)));
		}

		public static Object Load(string path)
		{
			string file = Path.Combine(Folder, path + ".view");
			return File.Exists(file) ? Load(path, typeof(GameObject)) : Load(path, typeof(Material));
		}

		private static Object Load(string path, Type type)
		{
			string folder = Path.GetDirectoryName(Path.Combine(Folder, path));
			return AssetBundle.Load(folder, cache, Path.GetFileName(path), type);
		}
	}
}
