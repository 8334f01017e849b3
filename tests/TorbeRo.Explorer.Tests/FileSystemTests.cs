/*
 * Checks the module's commands and their output objects on the file-system connection $fs. It
 * covers the command count and table view, root and folder selection, listing order and filters,
 * and making and removing folders. It also checks the header and policy objects, which are built
 * without a connection. Errors are compared as exact message strings, so any change to a message's
 * text breaks these asserts.
 */
using Xunit;

namespace TorbeRo.Explorer.Tests;

[Collection("ps")]
public class FileSystemTests(PowerShellFixture ps)
{
	[Fact]
	public void ModuleExportsEveryCmdletAndItsTableView()
	{
		string dir = ps.Tree("a.txt=1");
		string[] names = ps.Run("(Get-Command -Module TorbeRo.Explorer.PSSnapIn).Name").Strings;
		// Exactly 35 commands are expected, so adding or removing a cmdlet means changing this
		// number.
		Assert.Equal(35, names.Length);
		Assert.Contains("Set-CloudStorageClass", names);
		string table = ps.Run($"$fs | Select-CloudFolder '{dir}' | Get-CloudItem | Out-String").Strings[0];
		Assert.Matches(@"DisplayName\s+Type\s+Size\s+ModifyDate\s+StorageClass", table);
		// The one-byte file a.txt (content "1") shows a Size of "1 B".
		Assert.Matches(@"a\.txt\s+File\s+1 B", table);
	}

	[Fact]
	public void RootFolderOfTheFileSystem()
	{
		var roots = ps.Run("$fs | Get-CloudRootFolder");
		Assert.Equal(new[] { "/" }, roots.Prop<string>("DisplayName"));
		Assert.Equal("RootFolder", roots.Prop<string>("Type")[0]);
	}

	[Fact]
	public void SelectCloudFolderByPathSubfolderAndParent()
	{
		string dir = ps.Tree("sub/x.txt=1");
		// s* picks the only subfolder, sub. ".." from dir/sub gives dir, shown by its leaf name.
		Assert.Equal(new[] { "x.txt" }, ps.Run($"($fs | Select-CloudFolder '{dir}' | Select-CloudFolder s* | Get-CloudItem).DisplayName").Strings);
		Assert.Equal(new[] { Path.GetFileName(dir) }, ps.Run($"($fs | Select-CloudFolder '{dir}/sub' | Select-CloudFolder ..).DisplayName").Strings);

		var missing = ps.Run($"$fs | Select-CloudFolder '{dir}/nope'");
		// A missing folder gives no object, only the error.
		Assert.Empty(missing.Output);
		Assert.Equal(new[] { "Folder {0} not exists" }, missing.Errors);
		Assert.Equal(new[] { "Canno not select parent in current directory" }, ps.Run("$fs | Select-CloudFolder / | Select-CloudFolder ..").Errors);
	}

	[Fact]
	public void GetCloudItemListsFoldersThenFilesAndFilters()
	{
		string dir = ps.Tree("b.txt=22", "a.log=1", "z/");
		var items = ps.Run($"$fs | Select-CloudFolder '{dir}' | Get-CloudItem");
		// Folders come first, then files by name: a.log comes before b.txt although b.txt is first
		// in the tree spec.
		Assert.Equal(new[] { "z", "a.log", "b.txt" }, items.Prop<string>("DisplayName"));
		Assert.Equal(new[] { "Folder", "File", "File" }, items.Prop<string>("Type"));
		// *.TXT still matches b.txt, so the filter ignores case here.
		Assert.Equal(new[] { "b.txt" }, ps.Run($"$fs | Select-CloudFolder '{dir}' | Get-CloudItem *.TXT").Prop<string>("DisplayName"));
	}

	[Fact]
	public void AddCloudFolderMakesItOnceAndRemoveCloudItemDeletes()
	{
		string dir = ps.Tree("old.txt=1", "keep.log=1");
		var added = ps.Run($"$f = $fs | Select-CloudFolder '{dir}'; $f | Add-CloudFolder New");
		Assert.Equal(new[] { "New" }, added.Prop<string>("DisplayName"));
		Assert.True(Directory.Exists(Path.Combine(dir, "New")));
		// "new" differs from the existing "New" only in case, yet it is reported as already
		// existing.
		Assert.Equal(new[] { "Folder '{0}' already exists" }, ps.Run("$f | Add-CloudFolder new").Errors);

		var removed = ps.Run("$f | Remove-CloudItem -Filter *.txt -Verbose; $f | Remove-CloudItem New");
		// With -Filter, only old.txt goes, with one verbose line naming its full path. The second
		// call removes the folder New by name.
		Assert.Equal(new[] { $"File '{dir}/old.txt' successfully deleted" }, removed.Verbose);
		Assert.Equal(new[] { "keep.log" }, Directory.GetFileSystemEntries(dir).Select(Path.GetFileName));
		// Nothing matching *.txt is left, and this name form gives the not-exists error.
		Assert.Equal(new[] { "Folder {0} not exists" }, ps.Run("$f | Remove-CloudItem *.txt").Errors);
	}

	[Fact]
	public void HeadersArePairedAndAdded()
	{
		// Arguments pair up in order as name, then value. The last name, x-amz-meta-a, has no
		// value and gets an empty one. Add-CloudHeader appends to the piped list.
		var headers = ps.Run("New-CloudHeaders Cache-Control max-age=60 x-amz-meta-a | Add-CloudHeader x-amz-meta-b 2").Output[0].BaseObject as System.Collections.IEnumerable;
		// Name and Value are read by reflection, since the header type is not referenced in this
		// project.
		var pairs = headers.Cast<object>().Select(h => $"{h.GetType().GetProperty("Name").GetValue(h)}={h.GetType().GetProperty("Value").GetValue(h)}");
		Assert.Equal(new[] { "Cache-Control=max-age=60", "x-amz-meta-a=", "x-amz-meta-b=2" }, pairs);
	}

	[Fact]
	public void PolicyIsCannedOrCustom()
	{
		var canned = ps.Run("New-CloudPolicy pem key1 -IsCanned -IpRange 10.0.0.0/8").Output[0];
		Assert.True((bool)canned.Properties["IsCanned"].Value);
		// -IsCanned drops the IP range given with it.
		Assert.Null(canned.Properties["IpRange"].Value);
		// The positional order is private key, key pair id, IP range, then resource.
		var custom = ps.Run("New-CloudPolicy pem key1 192.168.0.0/16 'https://d1/*'").Output[0];
		Assert.Equal(new object[] { false, "192.168.0.0/16", "https://d1/*", "key1" }, new[] { "IsCanned", "IpRange", "Resource", "KeyPairId" }.Select(n => custom.Properties[n].Value));
	}
}
