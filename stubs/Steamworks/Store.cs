// Stand-in for what Steam's servers and client keep: the settings (user, network folder), the shared
// network folder (lobbies, leaderboards, each signed-in user's stats and UDP port) and the per-user
// data folder.
using System;
using System.IO;
using System.Text.Json;
using System.Threading;

namespace Steamworks
{
	internal static class Store
	{
		/// <summary>A user whose port file is older than this is taken as gone.</summary>
		private static readonly TimeSpan Stale = TimeSpan.FromSeconds(5);
		private static readonly JsonSerializerOptions json = new JsonSerializerOptions { IncludeFields = true };
		private static readonly object gate = new object();
		private static int lockDepth;
		private static string netDir;

		internal static readonly CSteamID UserId;
		internal static readonly string UserName;

		static Store()
		{
			uint account;
			if (!uint.TryParse(Setting("-playerId", "STEAM_PLAYER_ID"), out account) || account == 0) account = 1;
			UserId = CSteamID.Make(account, EAccountType.k_EAccountTypeIndividual);
			UserName = Setting("-playerName", "STEAM_PLAYER_NAME") ?? "Player" + account;
		}

		/// <summary>The value after argument name on the command line, else environment variable env, else null.</summary>
		internal static string Setting(string name, string env)
		{
			string[] args = Environment.GetCommandLineArgs();
			for (int i = 1; i + 1 < args.Length; i++) {
				if (string.Equals(args[i], name, StringComparison.OrdinalIgnoreCase)) return args[i + 1];
			}
			string value = Environment.GetEnvironmentVariable(env);
			return string.IsNullOrEmpty(value) ? null : value;
		}

		/// <summary>A path in the shared network folder (-steamNet DIR, else STEAM_NET, else the temp folder's steam-standin-net); its folder is made.</summary>
		internal static string Net(string folder, string file)
		{
			if (netDir == null) netDir = Path.GetFullPath(Setting("-steamNet", "STEAM_NET") ?? Path.Combine(Path.GetTempPath(), "steam-standin-net"));
			string dir = Path.Combine(netDir, folder);
			Directory.CreateDirectory(dir);
			return Path.Combine(dir, file);
		}

		/// <summary>A path in this user's folder of the instance's data folder (steam/USER/folder); its folder is made.</summary>
		internal static string User(string folder, string file)
		{
			string dir = Path.Combine(UnityEngine.Application.persistentDataPath, "steam", UserId.ToString(), folder);
			Directory.CreateDirectory(dir);
			return Path.Combine(dir, file);
		}

		/// <summary>Runs f holding the network folder's lock, which every instance takes to change shared files.</summary>
		internal static T Locked<T>(Func<T> f)
		{
			lock (gate) {
				if (lockDepth > 0) return f();
				FileStream lockFile = null;
				for (int i = 0; lockFile == null && i < 500; i++) {
					try { lockFile = new FileStream(Net("", ".lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None); }
					catch (IOException) { Thread.Sleep(10); }
				}
				lockDepth++;
				try { return f(); }
				finally { lockDepth--; lockFile?.Dispose(); }
			}
		}

		/// <summary>Runs f again while another process holds the file (up to about a second).</summary>
		private static T Retry<T>(Func<T> f)
		{
			for (int i = 0; ; i++) {
				try { return f(); }
				catch (IOException e) when (i < 100 && !(e is FileNotFoundException || e is DirectoryNotFoundException)) { Thread.Sleep(10); }
			}
		}

		internal static byte[] ReadBytes(string path)
		{
			try { return Retry(() => File.ReadAllBytes(path)); }
			catch (FileNotFoundException) { return null; }
			catch (DirectoryNotFoundException) { return null; }
		}

		/// <summary>Writes a temporary file and renames it over path, so readers see the old or the new file whole.</summary>
		internal static void WriteBytes(string path, byte[] data)
		{
			string temp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
			File.WriteAllBytes(temp, data);
			Retry(() => { File.Move(temp, path, true); return true; });
		}

		internal static void Delete(string path) { Retry(() => { File.Delete(path); return true; }); }

		internal static T ReadJson<T>(string path) where T : class
		{
			byte[] data = ReadBytes(path);
			if (data == null) return null;
			try { return JsonSerializer.Deserialize<T>(data, json); }
			catch (JsonException) { return null; }
		}

		internal static void WriteJson<T>(string path, T value) { WriteBytes(path, JsonSerializer.SerializeToUtf8Bytes(value, json)); }

		private static string PortFile(ulong user) { return Net("users", user + ".txt"); }

		/// <summary>Publishes this user's UDP port with the time now; refreshed every second while signed in.</summary>
		internal static void WritePort(int port) { WriteBytes(PortFile(UserId.m_SteamID), System.Text.Encoding.ASCII.GetBytes(port + " " + DateTime.UtcNow.Ticks)); }

		internal static void DeletePort() { Delete(PortFile(UserId.m_SteamID)); }

		/// <summary>True if the user is signed in on some instance (its port file is fresh); port: its UDP port.</summary>
		internal static bool Alive(ulong user, out int port)
		{
			port = 0;
			byte[] data = ReadBytes(PortFile(user));
			if (data == null) return false;
			string[] parts = System.Text.Encoding.ASCII.GetString(data).Split(' ');
			long ticks;
			if (parts.Length != 2 || !int.TryParse(parts[0], out port) || !long.TryParse(parts[1], out ticks)) return false;
			return DateTime.UtcNow - new DateTime(ticks, DateTimeKind.Utc) < Stale;
		}

		internal static bool Alive(ulong user) { return user == UserId.m_SteamID && SteamAPI.inited || Alive(user, out _); }
	}
}
