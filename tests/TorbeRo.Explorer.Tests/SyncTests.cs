/*
 * Runs Copy-CloudSyncFolders between two local folders through the shared runspace's $fs
 * connection, then compares the folders as sorted path=content lists. Age sets a file's write time
 * an hour back, so the other side's copy is clearly the newer one. Every test builds fresh trees
 * under HOME, so tests sharing the runspace cannot interfere.
 */
using Xunit;

namespace TorbeRo.Explorer.Tests;

[Collection("ps")]
public class SyncTests(PowerShellFixture ps)
{
	private static string[] Files(string dir) =>
		Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(dir, f) + "=" + File.ReadAllText(f)).Order().ToArray();

	private PowerShellFixture.Result Sync(string left, string right, string options) =>
		ps.Run($"$fs | Select-CloudFolder '{left}' | Copy-CloudSyncFolders ($fs | Select-CloudFolder '{right}') {options}");

	private static void Age(string dir, string file) => File.SetLastWriteTime(Path.Combine(dir, file), DateTime.Now.AddHours(-1));

	[Fact]
	public void OneWayTakesNewAndChangedFilesOnly()
	{
		string left = ps.Tree("new.txt=N", "changed.txt=C2", "same.txt=S", "sub/deep.txt=D"), right = ps.Tree("changed.txt=C1", "same.txt=S", "only.txt=O");
		// Makes the left changed.txt newer, so it replaces the right one; same.txt has equal
		// content on both sides.
		Age(right, "changed.txt");
		Assert.Empty(Sync(left, right, "").Errors);
		// Without -IncludeSubfolders sub/deep.txt is left behind, and without -DeleteOnTarget
		// only.txt stays.
		Assert.Equal(new[] { "changed.txt=C2", "new.txt=N", "only.txt=O", "same.txt=S" }, Files(right));
		Sync(left, right, "-IncludeSubfolders -DeleteOnTarget");
		// -DeleteOnTarget removes only.txt, so the right ends up equal to the left.
		Assert.Equal(Files(left), Files(right));
	}

	[Fact]
	public void BidirectionalGivesEachSideWhatTheOtherHas()
	{
		string left = ps.Tree("l.txt=L", "both.txt=old", "ld/x.txt=X"), right = ps.Tree("r.txt=R", "both.txt=new", "rd/y.txt=Y");
		// The right both.txt is newer and wins on both sides.
		Age(left, "both.txt");
		Sync(left, right, "-Bidirectional -IncludeSubfolders");
		Assert.Equal(new[] { "both.txt=new", "l.txt=L", "ld/x.txt=X", "r.txt=R", "rd/y.txt=Y" }, Files(left));
		Assert.Equal(Files(left), Files(right));
	}

	[Fact]
	public void MissingOnlyLeavesExistingTargetsAlone()
	{
		string left = ps.Tree("a.txt=new", "b.txt=B"), right = ps.Tree("a.txt=old");
		Age(right, "a.txt");
		Sync(left, right, "-MissingOnly");
		// -MissingOnly copies b.txt but leaves the older a.txt on the right in place.
		Assert.Equal(new[] { "a.txt=old", "b.txt=B" }, Files(right));
	}

	[Fact]
	public void FiltersChooseFilesAndFolders()
	{
		string left = ps.Tree("a.txt=A", "b.log=B", "c.md=C", "skip/s.txt=S", "take/t.txt=T");
		string included = ps.Tree(), excluded = ps.Tree();
		Sync(left, included, "-IncludeFiles '*.txt;*.md' -IncludeSubfolders -ExcludeFolders 'sk*'");
		// "sk*" excludes folder skip, while take is included along with its file.
		Assert.Equal(new[] { "a.txt=A", "c.md=C", "take/t.txt=T" }, Files(included));
		Sync(left, excluded, "-ExcludeFiles *.txt");
		Assert.Equal(new[] { "b.log=B", "c.md=C" }, Files(excluded));
	}

	[Fact]
	public void RefusesTwoFileFiltersAndCompareByContent()
	{
		string left = ps.Tree("a.txt=A"), right = ps.Tree();
		Assert.Equal(new[] { "Only one filter which includes or excludes file is allowed to be passed to the command" }, Sync(left, right, "-IncludeFiles *.txt -ExcludeFiles *.log").Errors);
		// The error is returned before anything is copied, so the right stays empty.
		Assert.Equal(new[] { "To use md5 for upload, you must have TorbeRo.Explorer.PSSnapIn.Pro addon." }, Sync(left, right, "-CompareByContent").Errors);
		Assert.Empty(Files(right));
	}
}
