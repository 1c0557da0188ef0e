// Stand-in for Steamworks' remote storage (cloud files): this user's files in the data folder,
// steam/USER/remote/NAME.
using System;
using System.IO;

namespace Steamworks
{
	public static class SteamRemoteStorage
	{
		/// <summary>The file's path, or null for a name that is not a plain file name.</summary>
		private static string PathOf(string name)
		{
			if (string.IsNullOrEmpty(name) || Path.GetFileName(name) != name || name == "." || name == "..") return null;
			return Store.User("remote", name);
		}

		public static bool FileWrite(string pchFile, byte[] pvData, int cubData)
		{
			string path = PathOf(pchFile);
			if (path == null || pvData == null || cubData < 0 || cubData > pvData.Length) return false;
			Store.WriteBytes(path, pvData[..cubData]);
			return true;
		}

		/// <summary>The file's size in bytes, 0 if there is none.</summary>
		public static int GetFileSize(string pchFile)
		{
			string path = PathOf(pchFile);
			return path != null && File.Exists(path) ? (int)new FileInfo(path).Length : 0;
		}

		/// <summary>Reads up to cubDataToRead bytes; returns how many were read.</summary>
		public static int FileRead(string pchFile, byte[] pvData, int cubDataToRead)
		{
			string path = PathOf(pchFile);
			byte[] data = path == null ? null : Store.ReadBytes(path);
			if (data == null || pvData == null) return 0;
			int n = Math.Max(0, Math.Min(data.Length, Math.Min(cubDataToRead, pvData.Length)));
			Buffer.BlockCopy(data, 0, pvData, 0, n);
			return n;
		}
	}
}
