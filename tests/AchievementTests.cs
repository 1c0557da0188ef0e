using System.IO;
using System.Linq;
using Xunit;

/// <summary>Achievements through the platform into the stand-in's stats in the data folder.</summary>
[Collection("game in process")]
public class AchievementTests
{
	[Fact]
	public void TheHundredthMatchEarnsItsAchievementWhichTheNextStartKeeps()
	{
		// A save of 99 matches played, written as the game writes it, in a fresh data folder.
		int played = SaveData.matchesPlayed;
		SaveData.matchesPlayed = 99;
		SaveData.Save(SaveDataPart.PROGRESS);
		BootedGame.Frames(2);
		SaveData.matchesPlayed = played;
		string data = GameRun.NewDir();
		string save = Directory.GetFiles(Path.Combine(UnityEngine.Application.persistentDataPath, "steam"), "progress.sav", SearchOption.AllDirectories).Single();
		string copy = Path.Combine(data, Path.GetRelativePath(UnityEngine.Application.persistentDataPath, save));
		Directory.CreateDirectory(Path.GetDirectoryName(copy));
		File.Copy(save, copy);

		string first = GameRun.Run(Script.Of(Script.Title) + Script.MatchKeys() + Script.Of("wait 17800"), 19700, data);
		Assert.Contains("Matches played: 100", first);
		Assert.Contains("ACHIEVED: MATCH_100", first);
		Assert.Contains("MATCH_100", File.ReadAllText(Directory.GetFiles(data, "stats.json", SearchOption.AllDirectories).Single()));

		// The run ends on the results, before the progress is saved: the next start's match is the
		// hundredth again, and the achievement read back is not earned again.
		string next = GameRun.Run(Script.Of(Script.Title) + Script.MatchKeys() + Script.Of("wait 17800"), 19700, data);
		Assert.Contains("Matches played: 100", next);
		Assert.DoesNotContain("ACHIEVED", next);
		Directory.Delete(data, true);
	}

	[Fact]
	public void AMatchCountBelowTheMarkEarnsNothingAndTheMarkEarnsIt()
	{
		int played = SaveData.matchesPlayed;
		SaveData.matchesPlayed = 98;
		Achievements.MatchPlayed();
		Assert.False(Platform.current.GetAchievement(Achievement.MATCH_100));
		Achievements.MatchPlayed();
		Assert.True(Platform.current.GetAchievement(Achievement.MATCH_100));
		SaveData.matchesPlayed = played;
		Platform.current.ResetAchievements();
	}
}
