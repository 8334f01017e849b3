/*
 * Drives the copy, move and rename cmdlets through the shared "ps" PowerShell fixture over local
 * folders and compares the folder trees they leave. Scripts use $fs and the ThreadCount option
 * from the fixture's one session. So a test that changes ThreadCount sets it back to 2 in the same
 * script, for the tests that run after it.
 */
using System.Management.Automation;
using Xunit;

namespace TorbeRo.Explorer.Tests;

[Collection("ps")]
public class EngineTests(PowerShellFixture ps)
{
	/// <summary>
	/// Lists every file below dir (empty folders don't appear) as "relative path=content", sorted.
	/// The expected strings use '/', the separator Path.GetRelativePath gives on Unix-like systems.
	/// </summary>
	private static string[] Files(string dir) =>
		Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(dir, f) + "=" + File.ReadAllText(f)).Order().ToArray();

	[Theory]
	[InlineData(1)]
	[InlineData(4)]
	public void CopyTakesMatchingFilesAndFoldersWithAllUnderThem(int threads)
	{
		// The filter *.txt matches the file a.txt and also the folder d.txt. The folder is copied
		// whole, e.log included, while b.log stays out.
		string src = ps.Tree("a.txt=A", "b.log=B", "d.txt/e.log=E", "d.txt/f/g.txt=G"), dst = ps.Tree();
		ps.Run($"Set-CloudOption -ThreadCount {threads}; $fs | Select-CloudFolder '{src}' | Copy-CloudItem ($fs | Select-CloudFolder '{dst}') *.txt; Set-CloudOption -ThreadCount 2");
		Assert.Equal(new[] { "a.txt=A", "d.txt/e.log=E", "d.txt/f/g.txt=G" }, Files(dst));
		// The copy leaves all four source files in place.
		Assert.Equal(4, Files(src).Length);
	}

	[Fact]
	public void CopyOfTwoPipedFoldersWaitsForEach()
	{
		string one = ps.Tree("x/1.txt=1"), two = ps.Tree("y/2.txt=2"), dst = ps.Tree();
		ps.Run($"($fs | Select-CloudFolder '{one}'), ($fs | Select-CloudFolder '{two}') | Copy-CloudItem ($fs | Select-CloudFolder '{dst}') *");
		Assert.Equal(new[] { "x/1.txt=1", "y/2.txt=2" }, Files(dst));
	}

	[Fact]
	public void MoveLeavesNothingBehind()
	{
		string src = ps.Tree("a.txt=A", "d/e.txt=E", "keep.log=K"), dst = ps.Tree();
		// The semicolon separates two names. Both leave src, and so does folder d, since
		// GetFileSystemEntries lists folders too.
		ps.Run($"$fs | Select-CloudFolder '{src}' | Move-CloudItem ($fs | Select-CloudFolder '{dst}') 'a.txt;d'");
		Assert.Equal(new[] { "a.txt=A", "d/e.txt=E" }, Files(dst));
		Assert.Equal(new[] { "keep.log" }, Directory.GetFileSystemEntries(src).Select(Path.GetFileName));
	}

	[Fact]
	public void CopyErrorReachesTheUser()
	{
		// A folder where the file should go: the copy fails, and the cmdlet says why.
		string src = ps.Tree("a.txt=A", "b.txt=B"), dst = ps.Tree("a.txt/");
		var error = ps.Run($"Set-CloudOption -ThreadCount 1; $fs | Select-CloudFolder '{src}' | Copy-CloudItem ($fs | Select-CloudFolder '{dst}') *.txt; Set-CloudOption -ThreadCount 2").Errors;
		// dst already holds a folder named a.txt, so only that file fails. It gives the one error,
		// which names its target path.
		Assert.Contains(dst + "/a.txt", error.Single());
	}

	[Fact]
	public void RenameFileAndFolderOrSayNotFound()
	{
		string dir = ps.Tree("a.txt=A", "c.txt=C", "d/e.txt=E");
		// $r stays set in the session, so the later Run calls can use it.
		ps.Run($"$r = $fs | Select-CloudFolder '{dir}'; $r | Rename-CloudItem a.txt b.txt; $r | Rename-CloudItem d d2");
		Assert.Equal(new[] { "b.txt=A", "c.txt=C", "d2/e.txt=E" }, Files(dir));
		// The wildcard is not taken as a pattern here.
		Assert.Equal(new[] { "File '*.txt' not found" }, ps.Run("$r | Rename-CloudItem *.txt x").Errors);
		Assert.Equal(new[] { "Folder {0} not exists" }, ps.Run("$r | Rename-CloudItem nope x").Errors);
	}
}
