/*
 * Runs the Glacier cmdlets against a connection from Get-CloudGlacierConnection, addressing each
 * vault as region/name. Each test makes vaults with its own name prefix (GV, GI, GM, GC), and root
 * listings are filtered by that prefix. This is needed because only the first test removes its
 * vaults, so vaults from the others stay listed in the shared session.
 */
using Xunit;

namespace TorbeRo.Explorer.Tests;

// Glacier against moto, whose jobs complete 5 s after they start: only the last test waits for them.
[Collection("ps")]
public class GlacierTests(PowerShellFixture ps)
{
	[Fact]
	public void VaultsAreMadeListedSelectedAndRemoved()
	{
		var made = ps.Run("$g = Get-CloudGlacierConnection key secret; $g | New-CloudBucket GV1 US; $g | New-CloudBucket GV2 EU");
		Assert.Equal(new[] { "GV1", "GV2" }, made.Prop<string>("DisplayName"));
		// Get-CloudRootFolder lists the vaults of both regions together, GV1 from US and GV2 from
		// EU.
		Assert.Equal(new[] { "GV1", "GV2" }, ps.Run("$g | Get-CloudRootFolder").Prop<string>("DisplayName").Where(n => n.StartsWith("GV")));
		Assert.Equal("Container", ps.Run("$g | Select-CloudFolder US/GV1").Prop<string>("Type").Single());
		// Regions are apart: GV2 is in EU only.
		Assert.Equal(new[] { "Folder {0} not exists" }, ps.Run("$g | Select-CloudFolder US/GV2").Errors);
		// A vault has no parent to select.
		Assert.Equal(new[] { "Canno not select parent in current directory" }, ps.Run("$g | Select-CloudFolder US/GV1 | Select-CloudFolder ..").Errors);
		// A vault can be removed by its region/name path or by piping the selected vault.
		ps.Run("$g | Remove-CloudBucket US/GV1 -Force; $g | Select-CloudFolder EU/GV2 | Remove-CloudBucket -Force");
		Assert.DoesNotContain(ps.Run("$g | Get-CloudRootFolder").Prop<string>("DisplayName"), n => n.StartsWith("GV"));
	}

	[Fact]
	public void InventoryJobsAreStartedAndListedByKind()
	{
		ps.Run("$g = Get-CloudGlacierConnection key secret; $a = $g | New-CloudBucket GI1 US; $b = $g | New-CloudBucket GI2 EU");
		var job = ps.Run("$a | New-InventoryJob");
		// A job that has just started is not completed yet, since jobs take 5 s.
		Assert.False(job.Prop<bool>("Completed").Single());
		Assert.Equal(job.Prop<string>("ID"), ps.Run("$a | Get-InventoryJobs | % ID").Strings);
		Assert.Empty(ps.Run("$a | Get-RetrievalJobs").Output);
		// Piping two vaults gives one job for each, in pipe order: piped[0] for $a and piped[1]
		// for $b.
		string[] piped = ps.Run("$a, $b | Get-Inventory").Prop<string>("ID");
		// $a now holds two inventory jobs, so only membership is checked; $b holds just this one.
		Assert.Contains(piped[0], ps.Run("$a | Get-InventoryJobs | % ID").Strings);
		Assert.Equal(new[] { piped[1] }, ps.Run("$b | Get-InventoryJobs | % ID").Strings);
	}

	[Fact]
	public void MovingAFolderIntoAVaultUploadsItsFilesAndRemovesIt()
	{
		string src = ps.Tree("d/a.txt=Alpha", "d/e/b.txt=Beta", "keep.log=K");
		// Moving d sends a.txt and e/b.txt. keep.log is not named, so it stays.
		ps.Run($"$v = Get-CloudGlacierConnection key secret | New-CloudBucket GM US; $fs | Select-CloudFolder '{src}' | Move-CloudItem $v d");
		Assert.Equal(new[] { "keep.log" }, Directory.GetFileSystemEntries(src).Select(Path.GetFileName));
		// "Alpha" (5 bytes) plus "Beta" (4 bytes) give the vault's 9 B, read through a new
		// connection.
		Assert.Equal("9 B", ps.Run("(Get-CloudGlacierConnection key secret | Select-CloudFolder US/GM).Size").Strings.Single());
	}

	[Fact]
	public void FilesGoIntoAVaultAsArchivesAndComeBackThroughRetrieval()
	{
		string src = ps.Tree("a.txt=Alpha", "sub/b.txt=Beta"), dst = ps.Tree();
		ps.Run($"$g = Get-CloudGlacierConnection key secret; $v = $g | New-CloudBucket GC US; $fs | Select-CloudFolder '{src}' | Copy-CloudItem $v *");
		Assert.Equal("9 B", ps.Run("($g | Select-CloudFolder US/GC).Size").Strings.Single());
		// The 6 s sleep outlasts the 5 s job time, and Update-Job then refreshes the job's state.
		var job = ps.Run("$inv = $v | Get-Inventory; Start-Sleep 6; $inv | Update-Job");
		Assert.True(job.Prop<bool>("Completed").Single());
		Assert.NotNull(job.Prop<DateTime?>("CompletionDate").Single());

		var archives = ps.Run("$v | Get-CloudItem");
		// Archives carry only the file name, so sub/b.txt is listed as b.txt.
		Assert.Equal(new[] { "a.txt", "b.txt" }, archives.Prop<string>("DisplayName").Order());
		Assert.All(archives.Output, a => Assert.Equal("PSArchive", a.BaseObject.GetType().Name));
		// The retrieval lasts: the cmdlet writes its progress while it waits.
		Assert.NotEqual(0, ps.Run($"$v | Copy-CloudItem ($fs | Select-CloudFolder '{dst}') *").Progress);
		// Both files come back to the top of dst, without the sub folder.
		Assert.Equal(new[] { "Alpha", "Beta" }, new[] { "a.txt", "b.txt" }.Select(f => File.ReadAllText(Path.Combine(dst, f))));
		// Each archive copied out started one retrieval job, matched by archive ID.
		Assert.Equal(archives.Prop<string>("ID").Order(), ps.Run("$v | Get-RetrievalJobs").Prop<string>("ArchiveID").Order());
	}
}
