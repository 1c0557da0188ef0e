using System;
using System.Collections.Generic;
using Xunit;

/// <summary>
/// The rollback sync of an online match, on the game running in this process, hosting a
/// match against a peer whose sync packets the test hands to the sync itself (its id is no user's,
/// so what this side sends it goes nowhere).
/// </summary>
[Collection("game in process")]
public class SyncTests : IDisposable
{
	private const int Frames = 300;
	private readonly Peer other = new Peer("other", "Other");
	// The crc of each frame's state as played here, by frame (the state before the frame is played).
	private readonly Dictionary<int, int> crcs = new Dictionary<int, int>();
	private int sentInput = -1, sentCrc = 0;

	/// <summary>The other player walks right, stops and jumps.</summary>
	private static int Input(int frame)
	{
		return frame == 20 ? 3 << 2 * InputAction.RIGHT : frame > 20 && frame < 60 ? 1 << 2 * InputAction.RIGHT : frame == 80 ? 3 << 2 * InputAction.JUMP : 0;
	}

	/// <summary>The crc of the world's state as the sync keeps it.</summary>
	private static int Crc()
	{
		WorldData copy = WorldDataPool.Get();
		copy.Load(World.instance.worldData, true);
		int crc = new FrameState(copy, 0).GetCrc();
		WorldDataPool.Return(copy);
		return crc;
	}

	private void StartMatch()
	{
		GameStates.Set(GameState.NONE);
		BootedGame.Frames(10);
		GameSettings.Reset();
		GameSettings.onlineMode = OnlineMode.HOSTED;
		GameSettings.current.stage = Stage.STREETS;
		ControlledRandom.SetSeed(7);
		DebugSettings.instance.skipMatchIntro = true;
		P2P.CreateLocalHost().StartHost();
		other.LinkToPlayer(1);
		other.inMatch = other.ready = true;
		Player.ForAll(p => {
			p.JoinMatch(p.nr < 2);
			p.character = p.characterSelected = p.nr == 0 ? Character.KID : Character.ROBOT;
			p.team = (Team)p.nr;
			p.controller = p.nr == 0 ? Controller.all : Controller.none;
		});
		GameStates.Set(GameState.GAME_INTRO);
		BootedGame.FramesUntil(() => Sync.isActive, 600);
		Assert.True(Sync.isActive);
		crcs[GameStatesGame.curFrame] = Crc();
	}

	/// <summary>
	/// Runs the match to the frame (in at most that many frames played), handing the sync the
	/// other's inputs up to the frame to come, or, when late, only up to the last tenth frame, and
	/// the crcs it has for frames whose inputs it has sent; with crcsStuck, the other confirms no
	/// more of this side's crcs.
	/// </summary>
	private void Play(int until, bool late, Func<int, int> crcOf, bool crcsStuck = false)
	{
		for (int n = 0; n < until && GameStatesGame.curFrame < until && GameStates.GetCurrent() == GameState.GAME; n++) {
			int frame = GameStatesGame.curFrame, upTo = late ? frame - frame % 10 - 1 : frame;
			List<int> data = new List<int> { System.Math.Max(0, upTo - sentInput) };
			if (upTo > sentInput) data.Add(sentInput + 1);
			for (int f = sentInput + 1; f <= upTo; f++) data.Add(Input(f));
			int crcTo = crcOf == null ? sentCrc : sentInput;
			data.Add(System.Math.Max(0, crcTo - sentCrc));
			if (crcTo > sentCrc) data.Add(sentCrc + 1);
			for (int f = sentCrc + 1; f <= crcTo; f++) data.Add(crcOf(f));
			data.AddRange(new[] { frame - 1, upTo, crcsStuck ? 0 : frame - 1, crcTo });
			sentInput = System.Math.Max(sentInput, upTo);
			sentCrc = System.Math.Max(sentCrc, crcTo);
			Sync.ReceivedSync(new Message(Msg.P2P_SYNC, 1, -1, data.ToArray(), -1));
			other.ResolvePing(0.05f);
			BootedGame.Frames(1);
			crcs[GameStatesGame.curFrame] = Crc();
		}
	}

	[Fact]
	public void LateInputsAreRolledBackToTheStateTheyGiveOnTime()
	{
		StartMatch();
		Play(Frames, false, null);
		Assert.Equal(0, Sync.nRollbacks);
		Dictionary<int, int> onTime = new Dictionary<int, int>(crcs);
		Dispose();
		sentInput = -1;
		sentCrc = 0;

		// The same match with the other's inputs up to ten frames late: the predicted frames are
		// played again, and the crcs of the frames on time, compared by the sync, still match.
		StartMatch();
		Play(Frames, true, f => onTime[f]);
		Assert.True(Sync.nRollbacks > 0);
		Assert.Equal(GameState.GAME, GameStates.GetCurrent());
		Assert.Equal(onTime[Frames], crcs[Frames]);
	}

	[Fact]
	public void AStateTheOtherSeesOtherwiseEndsTheMatchOutOfSync()
	{
		StartMatch();
		Play(100, false, null);
		Play(130, false, f => f == 50 ? crcs[f] + 1 : crcs[f]);
		BootedGame.Frames(30);
		Assert.Equal(GameState.GAME_RESULT, GameStates.GetCurrent());
		Assert.Equal(TextHandler.Get("MSG_OOS"), GameStatesGameResult.errMessage);
	}

	[Fact]
	public void AMatchGoesOnWhileTheOtherConfirmsNoCrcsForLongerThanTheHistoryKeepsThem()
	{
		// The other's crcs stop at frame 2; past 840 frames of lag the history is trimmed while
		// its inputs still come up to ten frames late.
		StartMatch();
		Play(4, false, f => crcs[f]);
		Play(1000, true, null, true);
		Assert.Equal(GameState.GAME, GameStates.GetCurrent());
		Assert.Equal(1000, GameStatesGame.curFrame);
	}

	public void Dispose()
	{
		// Through the results, which clear the match's world, as after every match.
		if (GameStates.GetCurrent() == GameState.GAME) GameStates.Set(GameState.GAME_RESULT);
		BootedGame.Frames(30);
		GameStates.Set(GameState.MENU, false);
		BootedGame.Frames(30);
		// The out-of-sync message's closing, timed, is not for the next test's states.
		GameStates.ClearMessages();
		P2P.RemoveSelf(DisconnectReason.PLAYER_LEFT);
		GameSettings.onlineMode = OnlineMode.NONE;
		DebugSettings.instance.skipMatchIntro = false;
		Player.ResetAll();
		BootedGame.Frames(30);
	}
}
