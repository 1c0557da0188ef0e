using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using Xunit;

/// <summary>
/// Two instances of the program meet through the platform stand-in's network folder and
/// play each other over loopback, each with its own user, data folder and key script.
/// </summary>
public class OnlineTests
{
	// Title, the first-time prompt refused, Online; then Down leads from Quick match to Host and Ranked.
	private const string ToOnline = "w300 Return w100 Escape w60 Return w60 ";
	// The lobby cursor is pushed into the top left corner, then down to the row of character buttons.
	private const string Corner = "UpArrow*60 LeftArrow*60 w5 DownArrow*13 w5 ";
	private const string Kid = Corner + "RightArrow*54 w5 Return ";
	private const string Pong = Corner + "RightArrow*37 w5 Return ";

	[Fact]
	public void HostedGameIsJoinedAndPlayedToTheSameResultOnBoth()
	{
		// The host sets one stock and one minute, picks a character and the stage; the invited one
		// picks and, in the match, makes faces, whose inputs reach the host late.
		string net = GameRun.NewDir();
		using Instance a = new Instance(ToOnline + "DownArrow w20 Return w30 Tab w30 LeftArrow w15 LeftArrow w15 LeftArrow w15 DownArrow w15"
			+ " LeftArrow w15 LeftArrow w15 LeftArrow w15 LeftArrow w15 LeftArrow w15 LeftArrow w15 LeftArrow w15 LeftArrow w15 LeftArrow w15 Escape w250 "
			+ Kid + "w900 Return", 1, "Alice", net);
		using Instance b = new Instance("w300 Return w150 " + Pong + "w1800 " + string.Concat(Enumerable.Repeat("Alpha1 w40 ", 10)), 2, "Bob", net,
			"+connect_lobby", a.LobbyId());
		string resultA = a.WaitFor("Result: "), resultB = b.WaitFor("Result: ");
		foreach (Instance i in new[] { a, b }) {
			string output = i.Stop();
			Assert.Equal(new List<string> { "LOBBY_ONLINE", "GAME_INTRO", "GAME", "GAME_RESULT" }, GameRun.States(output, "LOBBY_ONLINE"));
			Assert.DoesNotContain("Out of sync", output);
			GameRun.NoException(output);
		}
		Assert.Equal(resultA, resultB);
	}

	[Fact]
	public void RankedPlayersAreMatchedAndTheResultIsUploadedAndShown()
	{
		// Both search a ranked match; the first one quits it from the pause menu, so the other wins.
		string net = GameRun.NewDir(), dataA = GameRun.NewDir(), dataB = GameRun.NewDir();
		string pickA = ToOnline + "DownArrow w20 DownArrow w20 Return w400 " + Kid, pickB = ToOnline + "DownArrow w20 DownArrow w20 Return w200 " + Pong;
		using Instance a = new Instance(pickA + "w1000 Return w800 Escape w30 DownArrow w20 Return", 1, "Alice", net, "--data", dataA);
		a.LobbyId();
		using Instance b = new Instance(pickB + "w600 Return", 2, "Bob", net, "--data", dataB);
		// The loser's score, lowered to the floor of 1000, and the winner's, raised, go to the leaderboard.
		a.WaitFor("LeaderboardScoreUploaded] - 1 -- ", "-- 1000 --");
		b.WaitFor("LeaderboardScoreUploaded] - 1 -- ", "-- 1015 --");
		foreach (Instance i in new[] { a, b }) {
			string output = i.Stop();
			Assert.Contains("Online lobby opened in RANKED mode", output);
			Assert.Contains("GAME_RESULT", GameRun.States(output));
			GameRun.NoException(output);
		}
		// At the next start the winner reads the new score from the leaderboard, and both read the
		// victory with Pong on the next ranked match's stage screen.
		using Instance a2 = new Instance(pickA, 1, "Alice", net, "--data", dataA);
		a2.LobbyId();
		using Instance b2 = new Instance(pickB, 2, "Bob", net, "--data", dataB);
		b2.WaitFor("[Ranking] User rank downloaded Rank [1] Score [1015]");
		foreach (Instance i in new[] { a2, b2 }) {
			i.WaitFor("[Stats] numMatchesWon_KID of user 76561197960265729: 0");
			i.WaitFor("[Stats] numMatchesWon_PONG of user 76561197960265730: 1");
		}
	}

	[Fact]
	public void PeerLeavingMidMatchLeavesTheOtherWithTheDisconnectBackToTheMenu()
	{
		// The host's program ends a few seconds into the match; the other closes the message and
		// then quits the results.
		string net = GameRun.NewDir();
		using Instance a = new Instance(ToOnline + "DownArrow w20 Return w300 " + Kid + "w600 Return", 1, "Alice", net, "--frames", "3300", "--realtime");
		using Instance b = new Instance("w300 Return w150 " + Pong + "w1500 " + string.Concat(Enumerable.Repeat("Return w60 ", 40)), 2, "Bob", net,
			"+connect_lobby", a.LobbyId());
		Assert.Contains("GameStates: GAME", a.Stop(false));
		b.WaitFor("GameStates: MENU");
		string output = b.Stop();
		Assert.Contains("P2P.RemoveOther(Alice (nr 0)", output);
		Assert.Contains("winners 0", b.WaitFor("Result: "));
		Assert.Equal(new List<string> { "GAME", "GAME_RESULT", "MENU" }, GameRun.States(output, "GAME"));
		GameRun.NoException(output);
	}

	[Fact]
	public void JoinIsRefusedByALobbyOfAnotherVersionAndByAFullOne()
	{
		string net = GameRun.NewDir();
		using Instance a = new Instance(ToOnline + "DownArrow w20 Return", 1, "Alice", net);
		string id = a.LobbyId();
		string lobby = Path.Combine(net, "lobbies", id + ".json");
		foreach ((string field, string value, string refusal) in new[] {
			("v", "11", "KJoinLobby: mpVersion mismatch!"), ("max", "1", "JoinLobby failed; k_EChatRoomEnterResponseFull") }) {
			JsonNode node = JsonNode.Parse(File.ReadAllText(lobby));
			if (field == "v") {
				node["data"]["v"] = value;
			} else {
				node["data"]["v"] = "12";
				node["max"] = int.Parse(value);
			}
			File.WriteAllText(lobby, node.ToJsonString());
			using Instance b = new Instance("w300 Return", 2, "Bob", net, "+connect_lobby", id);
			b.WaitFor(refusal);
			b.WaitFor("GameStates: MENU");
			string output = b.Stop();
			Assert.Contains(refusal, output);
			Assert.Equal(new List<string> { "LOBBY_ONLINE", "MENU" }, GameRun.States(output, "LOBBY_ONLINE"));
		}
		Assert.DoesNotContain("OnAskJoin", a.Stop());
	}

	/// <summary>One running instance of the program, playing in real time unless it has --frames.</summary>
	private sealed class Instance : IDisposable
	{
		private readonly Process process;
		private readonly List<string> lines = new List<string>();

		public Instance(string keys, int user, string name, string net, params string[] args)
		{
			ProcessStartInfo psi = GameRun.StartInfo();
			List<string> all = new List<string> { "-steamNet", net, "-playerId", user.ToString(), "-playerName", name };
			if (!args.Contains("--data")) all.AddRange(new[] { "--data", GameRun.NewDir() });
			if (!args.Contains("--frames")) all.Add("--realtime"); // as on a screen, which two instances need
			all.AddRange(args);
			all.ForEach(psi.ArgumentList.Add);
			process = Process.Start(psi);
			process.OutputDataReceived += (sender, e) => {
				if (e.Data != null) lock (lines) lines.Add(e.Data);
			};
			process.BeginOutputReadLine();
			foreach (string part in keys.Split(' ', StringSplitOptions.RemoveEmptyEntries)) {
				string[] held = part.Split('*');
				for (int n = held.Length > 1 ? int.Parse(held[1]) : 1; n > 0; n--) {
					process.StandardInput.WriteLine(part[0] == 'w' && char.IsDigit(part[1]) ? "wait " + part.Substring(1) : held[0]);
				}
			}
			process.StandardInput.WriteLine("wait 100000");
			process.StandardInput.Close();
		}

		/// <summary>The first line that holds all the parts, within three minutes.</summary>
		public string WaitFor(params string[] parts)
		{
			for (int i = 0; i < 1800; i++) {
				lock (lines) {
					string line = lines.FirstOrDefault(l => parts.All(l.Contains));
					if (line != null) return line;
				}
				Thread.Sleep(100);
			}
			lock (lines) throw new TimeoutException(parts[0] + " not seen:\n" + string.Join("\n", lines.TakeLast(30)));
		}

		public string LobbyId()
		{
			return WaitFor("Lobby created: ").Substring(15);
		}

		/// <summary>Ends the instance (or, with kill false, waits until its frames have run) and gives what it printed.</summary>
		public string Stop(bool kill = true)
		{
			if (kill || !process.WaitForExit(120000)) {
				process.Kill();
			}
			process.WaitForExit();
			lock (lines) return string.Join("\n", lines);
		}

		public void Dispose()
		{
			if (!process.HasExited) process.Kill();
			process.Dispose();
		}
	}
}
