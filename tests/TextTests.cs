using System;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>The rules of the text sheet, read by TextHandler from the program's Data folder.</summary>
[Collection("game in process")]
public class TextTests : IDisposable
{
	public void Dispose()
	{
		// The game goes on with its own sheet.
		TextHandler.Init();
	}

	[Fact]
	public void AnEmptyCellShowsTheCodeAndBackslashNBreaksTheLine()
	{
		Load(Row("T_EMPTY", "", ""), Row("T_LINES", "", "one\\ntwo"));
		Assert.Equal("<T_EMPTY>", TextHandler.Get("T_EMPTY"));
		Assert.Equal("one\r\ntwo", TextHandler.Get("T_LINES"));
	}

	[Fact]
	public void ADuplicateCodeIsReportedAndThePlatformColumnPicksTheRows()
	{
		// The game runs on the STEAM platform: its row replaces the common one without a report,
		// and rows of other platforms are left out.
		string log = Load(Row("T_DUP", "", "first"), Row("T_DUP", "", "second"),
			Row("T_PLAT", "", "all"), Row("T_PLAT", "STEAM", "steam"), Row("T_PLAT", "PS4", "ps4"), Row("T_PS4", "PS4", "ps4"));
		Assert.Contains("Error: Reading text: duplicate code ('T_DUP')", log);
		Assert.Equal("first", TextHandler.Get("T_DUP"));
		Assert.DoesNotContain("'T_PLAT'", log);
		Assert.Equal("steam", TextHandler.Get("T_PLAT"));
		Assert.Equal("[T_PS4]", TextHandler.Get("T_PS4", true));
	}

	private static string Row(params string[] cells)
	{
		return "<table:table-row>" + string.Concat(cells.Select(c => "<table:table-cell><text:p>" + c + "</text:p></table:table-cell>")) + "</table:table-row>";
	}

	/// <summary>Reads the text rows (and a size and a dialogue line) as the game's start does, from a program folder of their own; returns the log.</summary>
	private static string Load(params string[] textRows)
	{
		string dir = GameRun.NewDir();
		Directory.CreateDirectory(Path.Combine(dir, "Data"));
		File.WriteAllText(Path.Combine(dir, "Data", "text.fods"),
			"<office:document xmlns:office=\"urn:oasis:names:tc:opendocument:xmlns:office:1.0\" xmlns:table=\"urn:oasis:names:tc:opendocument:xmlns:table:1.0\" xmlns:text=\"urn:oasis:names:tc:opendocument:xmlns:text:1.0\"><office:body><office:spreadsheet>"
			+ "<table:table table:name=\"Text\">" + Row("Code", "Platform", "ENGLISH") + string.Concat(textRows) + "</table:table>"
			+ "<table:table table:name=\"Sizes\">" + Row("Code", "ENGLISH") + Row("S", "40") + "</table:table>"
			+ "<table:table table:name=\"Dialogue\">" + Row("Comic", "Line", "ENGLISH") + Row("1.pre", "0", "x") + "</table:table>"
			+ "</office:spreadsheet></office:body></office:document>");
		TextWriter console = Console.Out;
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		AppContext.SetData("APP_CONTEXT_BASE_DIRECTORY", dir + "/");
		try {
			TextHandler.Init();
			Assert.True(TextHandler.isInited);
		} finally {
			AppContext.SetData("APP_CONTEXT_BASE_DIRECTORY", null);
			Console.SetOut(console);
			Directory.Delete(dir, true);
		}
		return output.ToString();
	}
}
