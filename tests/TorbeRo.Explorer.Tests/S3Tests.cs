/*
 * Exercises the module's S3 commands end to end against the fixture's moto server, through scripts
 * run in the one shared runspace where $s3 and $fs already exist. Each test makes its own uniquely
 * named buckets and local trees, so tests sharing the runspace never touch each other's objects.
 * Small helpers fill a bucket from a local tree and read listings, headers and ACLs back as
 * ordered strings that asserts compare exactly. Options changed with Set-CloudOption are reset at
 * the end of the same script, because the runspace and its settings outlive each test. Two tests
 * run their own loopback listeners to see the raw requests the module sends.
 */
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace TorbeRo.Explorer.Tests;

/// <summary>
/// Joins the "ps" collection, so xunit gives every test the same fixture instance and runs these
/// tests one after another with the other tests in the collection, never in parallel with them.
/// </summary>
[Collection("ps")]
public class S3Tests(PowerShellFixture ps)
{
	/// <summary>
	/// A PowerShell expression for a 32-byte array holding 1 through 32, spliced into scripts as a
	/// customer SSE key; 32 bytes is the 256-bit length the module requires.
	/// </summary>
	private const string Key = "([byte[]](1..32))";

	/// <summary>
	/// A local folder as sorted "relative/path=content" strings, so two folders compare equal only
	/// when they hold the same files with the same text; empty folders add no entry, and the
	/// expected strings assume '/' as the separator.
	/// </summary>
	private static string[] Files(string dir) =>
		Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(dir, f) + "=" + File.ReadAllText(f)).Order().ToArray();

	/// <summary>
	/// Starts with a letter followed by lowercase hex, so it is usable as a bucket name; the GUID
	/// makes each call's name distinct.
	/// </summary>
	private static string NewName() => "t" + Guid.NewGuid().ToString("N")[..12];

	// A new bucket holding the given files ("dir/name=content"), copied up from a local folder; its name.
	private string Bucket(params string[] files)
	{
		string name = NewName();
		// Out-Null drops the returned bucket object; only the name is needed.
		ps.Run($"$s3 | New-CloudBucket {name} | Out-Null");
		// With no files the copy is skipped and the bucket stays empty.
		if (files.Length > 0)
			ps.Run($"$fs | Select-CloudFolder '{ps.Tree(files)}' | Copy-CloudItem ($s3 | Select-CloudFolder {name}) *");
		return name;
	}

	/// <summary>
	/// Binds $f to the folder at path ("bucket" or "bucket/dir/...") before the script, so helper
	/// and test scripts can start from $f; the path sits in single quotes, so it must contain none.
	/// </summary>
	private PowerShellFixture.Result Run(string path, string script) => ps.Run($"$f = $s3 | Select-CloudFolder '{path}'; {script}");

	// "name=value" of each header of the file name in the folder path ("bucket/dir").
	private string[] Headers(string path, string name, string options = "") =>
		Run(path, $"$h = $f | Get-CloudItem '{name}' | Get-CloudItemHeaders {options}; $h | % {{ $_.Name + '=' + $_.Value }}").Strings;

	// "name type size storageclass" of each item of the folder path.
	private string[] Items(string path) =>
		Run(path, "$f | Get-CloudItem | % { \"$($_.DisplayName) $($_.Type) $($_.Size) $($_.StorageClass)\".Trim() }").Strings;

	// "user:rights" of each entry of the item (a file or folder name in the folder path, or "" for the bucket), read afresh.
	private string[] Acl(string path, string name = "") =>
		ps.Run((name.Length == 0 ? $"$s3 | Get-CloudRootFolder | ? DisplayName -eq '{path}'" : $"$s3 | Select-CloudFolder '{path}' | Get-CloudItem '{name}'") +
			" | Get-CloudItemACL | % { $a = $_; $a.UserName + ':' + (('FullControl','Read','Write','ReadACP','WriteACP' | ? { $a.$_ }) -join ',') }").Strings;

	// The first request line a loopback listener gets while script (given its port) runs; it answers none (the client
	// tries again: each try is taken and dropped). tls: it shows a self-signed certificate.
	private string FirstRequestLine(bool tls, Func<int, string> script)
	{
		// Port 0 lets the OS pick a free port, and the listener stays bound for the whole script.
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		// A throwaway self-signed certificate valid from a day ago to a day ahead, so small clock
		// differences cannot make it not yet valid.
		var request = new CertificateRequest("CN=localhost", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
		// Round-tripping through PKCS#12 yields a certificate carrying its private key in a form
		// AuthenticateAsServer can use.
		var certificate = X509CertificateLoader.LoadPkcs12(request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1)).Export(X509ContentType.Pfx), null);
		// Written by the accept loop and read after it has ended; the Wait below orders that read
		// after every write.
		string line = null;
		Task accept = Task.Run(() =>
		{
			// The client retries, so each retry arrives as a new connection that is accepted, read
			// at most once and closed by the using.
			while (true)
			{
				// Ends (throwing) once the listener is stopped.
				using TcpClient client = listener.AcceptTcpClient();
				// A failed handshake or a client that hangs up is swallowed so the loop keeps
				// accepting.
				try
				{
					Stream stream = client.GetStream();
					if (tls)
					{
						var ssl = new SslStream(stream);
						ssl.AuthenticateAsServer(certificate);
						stream = ssl;
					}
					// ??= keeps the first line read; once line is set, later connections are
					// closed without reading. A null from a connection closed early leaves line
					// null for the next try to fill.
					line ??= new StreamReader(stream).ReadLine();
				}
				catch (Exception)
				{
				}
			}
		});
		// Runs synchronously and returns once the module's requests have failed, since every
		// connection is closed unanswered.
		ps.Run(script(((IPEndPoint)listener.LocalEndpoint).Port));
		// Stopping the listener makes the blocked AcceptTcpClient throw, which ends the loop.
		listener.Stop();
		// ContinueWith absorbs that exception, so Wait returns instead of throwing.
		accept.ContinueWith(_ => { }).Wait();
		return line;
	}

	[Fact]
	public void ProxyAndIgnoreSslValidationReachTheRequests()
	{
		// The trailing assignment turns auto proxy off again, so later tests in the shared
		// runspace do not go through the proxy.
		string proxied = FirstRequestLine(false, port => $"Set-CloudOption -ProxyAuto; Set-CloudOption -ProxyAddress 127.0.0.1 -ProxyPort {port}; " +
			$"Get-CloudS3Connection k s -Endpoint 127.0.0.1:{ps.Port} -UseSSL:$false | Get-CloudRootFolder; [TorbeRo.Client.GlobalOptions]::Instance.Proxy.IsAutoProxy = $false");
		// Through a proxy the request line uses the absolute URI of moto's port, not just the
		// path.
		Assert.Equal($"GET http://127.0.0.1:{ps.Port}/ HTTP/1.1", proxied);
		// With TLS and -IgnoreSSLValidation the self-signed certificate is accepted and the
		// decrypted request line arrives without a proxy in between; a failed handshake would
		// leave null.
		Assert.Equal("GET / HTTP/1.1", FirstRequestLine(true, port => $"Get-CloudS3Connection k s -Endpoint 127.0.0.1:{port} -IgnoreSSLValidation | Get-CloudRootFolder"));
	}

	[Fact]
	public async Task NewBucketsInTheirLocationsAreTheRootFolders()
	{
		string plain = NewName(), eu = NewName();
		// The second bucket is made with the location EU.
		var made = ps.Run($"$s3 | New-CloudBucket {plain}; $s3 | New-CloudBucket {eu} EU");
		Assert.Equal(new[] { plain, eu }, made.Prop<string>("DisplayName"));
		Assert.Equal("Bucket", made.Prop<string>("Type")[0]);
		using var http = new HttpClient();
		// Asks moto directly for each bucket's location; only the bucket made with EU reports it.
		Assert.Contains(">EU<", await http.GetStringAsync($"http://127.0.0.1:{ps.Port}/{eu}?location"));
		Assert.DoesNotContain(">EU<", await http.GetStringAsync($"http://127.0.0.1:{ps.Port}/{plain}?location"));

		var roots = ps.Run("$s3 | Get-CloudRootFolder");
		Assert.Contains(plain, roots.Prop<string>("DisplayName"));
		Assert.Contains(eu, roots.Prop<string>("DisplayName"));
		Assert.All(roots.Prop<string>("ModifyDate"), Assert.NotEmpty);

		// "ab" has two characters, below the three-character minimum S3 sets for bucket names.
		var refused = ps.Run("$s3 | New-CloudBucket ab");
		Assert.Empty(refused.Output);
		// The refusal is exactly one error and nothing in the output.
		Assert.Contains("not valid", refused.Errors.Single());
	}

	[Fact]
	public void RemoveBucketByNameOrObjectWithForceAndAsksWithout()
	{
		string one = Bucket("a.txt=1", "d/b.txt=2"), two = Bucket();
		// Without -Force the bucket holding objects is not removed: one error, and the bucket is
		// still listed.
		Assert.Contains("remove bucket", ps.Run($"$s3 | Remove-CloudBucket {one}").Errors.Single());
		Assert.Contains(one, ps.Run("$s3 | Get-CloudRootFolder").Prop<string>("DisplayName"));

		// The second removal pipes the bucket object from Get-CloudRootFolder instead of giving a
		// name.
		ps.Run($"$s3 | Remove-CloudBucket {one} -Force; $s3 | Get-CloudRootFolder | ? DisplayName -eq {two} | Remove-CloudBucket -Force");
		string[] roots = ps.Run("$s3 | Get-CloudRootFolder").Prop<string>("DisplayName");
		Assert.DoesNotContain(one, roots);
		Assert.DoesNotContain(two, roots);
	}

	[Fact]
	public void SelectCloudFolderByPathSubfolderAndParentOrSayWhy()
	{
		string b = Bucket("dir/sub/x.txt=1");
		Assert.Equal(new[] { "Bucket" }, ps.Run($"($s3 | Select-CloudFolder {b}).Type").Strings);
		Assert.Equal(new[] { "sub Folder" }, ps.Run($"$s3 | Select-CloudFolder {b}/dir/sub | % {{ $_.DisplayName + ' ' + $_.Type }}").Strings);
		// ".." goes from dir/sub up to dir.
		Assert.Equal(new[] { "dir" }, ps.Run($"($s3 | Select-CloudFolder {b}/dir/sub | Select-CloudFolder ..).DisplayName").Strings);
		// A wildcard picks the subfolder by pattern.
		Assert.Equal(new[] { "sub" }, ps.Run($"($s3 | Select-CloudFolder {b}/dir | Select-CloudFolder s*).DisplayName").Strings);

		Assert.Equal(new[] { "nobucket0 not exists" }, ps.Run("$s3 | Select-CloudFolder nobucket0/dir").Errors);
		// The C# "\\" is a single backslash inside the single-quoted PowerShell path; that
		// separator is refused with this message.
		Assert.Equal(new[] { "S3 path cannot contains '/'" }, ps.Run($"$s3 | Select-CloudFolder '{b}\\dir'").Errors);
		// At a bucket, ".." has nowhere to go and is refused.
		Assert.Equal(new[] { "Canno not select parent in current directory" }, ps.Run($"$s3 | Select-CloudFolder {b} | Select-CloudFolder ..").Errors);
	}

	[Fact]
	public void GetCloudItemListsFoldersThenFilesWithSizeDateAndStorageClass()
	{
		string b = Bucket("b.txt=22", "a.log=1", "z/y/x.txt=333");
		// Folders come before files, and files are ordered by name, not in the order they were
		// made; sizes print as "1 B".
		Assert.Equal(new[] { "z Folder", "a.log File 1 B STANDARD", "b.txt File 2 B STANDARD" }, Items(b));
		Assert.Equal(new[] { "y Folder" }, Items(b + "/z"));
		Assert.Equal(new[] { "x.txt File 3 B STANDARD" }, Items(b + "/z/y"));
		// Each item matched by *.TXT must carry a modify date.
		Assert.All(Run(b, "$f | Get-CloudItem *.TXT").Prop<string>("ModifyDate"), Assert.NotEmpty);
	}

	[Fact]
	public void AddCloudFolderMakesItOnce()
	{
		string b = Bucket("d/a.txt=1");
		// The returned object is the new folder.
		var added = Run(b + "/d", "$f | Add-CloudFolder New");
		Assert.Equal(new[] { "New" }, added.Prop<string>("DisplayName"));
		Assert.Equal(new[] { "New Folder", "a.txt File 1 B STANDARD" }, Items(b + "/d"));
		// "new" is refused although "New" differs in case; the message text is asserted exactly as
		// the module returns it.
		Assert.Equal(new[] { "Folder '{0}' already exists" }, Run(b + "/d", "$f | Add-CloudFolder new").Errors);
	}

	[Fact]
	public void CopyLocalToS3ToS3ToLocalWithFolders()
	{
		string src = ps.Tree("a.txt=A", "b.log=B", "d/e.txt=E", "d/f/g.txt=G"), back = ps.Tree(), one = Bucket(), two = Bucket();
		// The filter "a.txt;d" is a semicolon list that takes the file and all of folder d, and
		// leaves b.log behind.
		ps.Run($"$fs | Select-CloudFolder '{src}' | Copy-CloudItem ($s3 | Select-CloudFolder {one}) 'a.txt;d'");
		// A copy from bucket to bucket.
		ps.Run($"$s3 | Select-CloudFolder {one} | Copy-CloudItem ($s3 | Select-CloudFolder {two}) *");
		ps.Run($"$s3 | Select-CloudFolder {two} | Copy-CloudItem ($fs | Select-CloudFolder '{back}') *");
		Assert.Equal(new[] { "a.txt=A", "d/e.txt=E", "d/f/g.txt=G" }, Files(back));
		// Both buckets must list the same names, types, sizes and storage classes.
		Assert.Equal(Items(one), Items(two));
	}

	[Theory]
	[InlineData(1)]
	[InlineData(4)]
	public void MoveATreeLocalToS3AndS3ToLocalTakesItWholeAndLeavesNothingBehind(int threads)
	{
		// Several sibling and nested folders, so four threads have more than one folder to work
		// on.
		string[] tree = { "a.txt=A", "d/e.txt=E", "d/s/f.txt=F", "d/s/t/g.txt=G", "d/u/h.txt=H", "d/u/i.txt=I", "d/v/j.txt=J", "d/w/k.txt=K" };
		// keep.log is outside the filter and must stay in the source.
		string src = ps.Tree(tree.Append("keep.log=L").ToArray()), back = ps.Tree(), b = Bucket();
		ps.Run($"Set-CloudOption -ThreadCount {threads}; $fs | Select-CloudFolder '{src}' | Move-CloudItem ($s3 | Select-CloudFolder {b}) 'a.txt;d'");
		// Among files only keep.log is left; moved files are gone from the source.
		Assert.Equal(new[] { "keep.log=L" }, Files(src));
		Assert.Equal(new[] { "d Folder", "a.txt File 1 B STANDARD" }, Items(b));
		// The trailing option sets ThreadCount to 2 for later tests.
		ps.Run($"$s3 | Select-CloudFolder {b} | Move-CloudItem ($fs | Select-CloudFolder '{back}') *; Set-CloudOption -ThreadCount 2");
		Assert.Equal(tree.Order(), Files(back));
		// After moving back the bucket lists nothing, so no folder entries are left over.
		Assert.Empty(Items(b));
	}

	[Fact]
	public void CopyToS3WithHeadersStorageClassSseAndContentType()
	{
		string src = ps.Tree("a.txt=A", "b.s3x=B"), b = Bucket(), two = Bucket();
		// Add-CloudContentType maps .s3x to type/x in this runspace; rrs stands for
		// REDUCED_REDUNDANCY and -sse asks for AES256.
		ps.Run($"Add-CloudContentType .s3x type/x; $fs | Select-CloudFolder '{src}' | Copy-CloudItem ($s3 | Select-CloudFolder {b}) * " +
			"-Headers (New-CloudHeaders Cache-Control max-age=60 x-amz-meta-a 1) -StorageClass rrs -sse");
		string[] headers = Headers(b, "a.txt");
		Assert.Contains("Cache-Control=max-age=60", headers);
		Assert.Contains("x-amz-meta-a=1", headers);
		Assert.Contains("Content-Type=text/plain", headers);
		Assert.Contains("x-amz-storage-class=REDUCED_REDUNDANCY", headers);
		Assert.Contains("x-amz-server-side-encryption=AES256", headers);
		Assert.Contains("Content-Type=type/x", Headers(b, "b.s3x"));

		// A server-side copy keeps what the object has and takes the new storage class.
		ps.Run($"$s3 | Select-CloudFolder {b} | Copy-CloudItem ($s3 | Select-CloudFolder {two}) a.txt -StorageClass standard_ia");
		// Last-Modified and storage class are meant to differ after the copy; every other header,
		// including metadata, content type and encryption, must match the source's.
		Assert.Equal(headers.Where(h => !h.StartsWith("Last-Modified") && !h.StartsWith("x-amz-storage")).Append("x-amz-storage-class=STANDARD_IA").Order(),
			Headers(two, "a.txt").Where(h => !h.StartsWith("Last-Modified")).Order());
	}

	[Fact]
	public void CustomerKeysWriteAndReadAndMustBe32Bytes()
	{
		string src = ps.Tree("a.txt=secret"), back = ps.Tree(), b = Bucket();
		// Uploading with the 32-byte customer key must raise no error.
		Assert.Empty(ps.Run($"$fs | Select-CloudFolder '{src}' | Copy-CloudItem ($s3 | Select-CloudFolder {b}) a.txt -DstSseKey {Key}").Errors);
		// Reading an SSE-C object's headers takes the same key; Content-Length=6 is the length of
		// "secret".
		Assert.Contains("Content-Length=6", Headers(b, "a.txt", "-SrcSseKey " + Key));
		ps.Run($"$s3 | Select-CloudFolder {b} | Copy-CloudItem ($fs | Select-CloudFolder '{back}') a.txt -SrcSseKey {Key}");
		Assert.Equal(new[] { "a.txt=secret" }, Files(back));

		// A 16-byte key is refused with a single error.
		var refused = ps.Run($"$fs | Select-CloudFolder '{src}' | Copy-CloudItem ($s3 | Select-CloudFolder {b}) a.txt -DstSseKey ([byte[]](1..16))");
		Assert.Equal(new[] { "The SSE customer-provided key must be a 256-bit key." }, refused.Errors);
	}

	[Fact]
	public void ChunksUploadInPartsOfChunkSize()
	{
		string src = ps.Tree(), back = ps.Tree(), b = Bucket();
		// 11 MiB in 5120 KB parts splits as 5 + 5 + 1 MiB, three parts.
		byte[] data = new byte[11 * 1024 * 1024];
		// Seed 1 makes the content the same on every run.
		new Random(1).NextBytes(data);
		File.WriteAllBytes(Path.Combine(src, "big.bin"), data);
		// UseChunks is set off again in the same script for later tests.
		ps.Run($"Set-CloudOption -UseChunks $true -ChunkSizeKB 5120; $fs | Select-CloudFolder '{src}' | Copy-CloudItem ($s3 | Select-CloudFolder {b}) big.bin; Set-CloudOption -UseChunks $false");
		// A multipart object's ETag ends in "-" and the part count, so "-3" shows that three parts
		// were sent.
		Assert.Matches("^ETag=\".*-3\"$", Headers(b, "big.bin").Single(h => h.StartsWith("ETag")));
		ps.Run($"$s3 | Select-CloudFolder {b} | Copy-CloudItem ($fs | Select-CloudFolder '{back}') big.bin");
		// The download must equal the uploaded bytes one for one.
		Assert.Equal(data, File.ReadAllBytes(Path.Combine(back, "big.bin")));
	}

	[Fact]
	public void RemoveAndRenameInAnS3Folder()
	{
		string b = Bucket("d/a.txt=A", "d/c.txt=C", "d/s/e.txt=E", "d/t/f.txt=F");
		// $d stays defined for the later scripts, because they all run in the same runspace.
		ps.Run($"$d = $s3 | Select-CloudFolder {b}/d; $d | Rename-CloudItem a.txt b.txt; $d | Rename-CloudItem s s2");
		// Renaming folder s to s2 moved the object under it as well.
		Assert.Equal(new[] { "s2 Folder", "t Folder", "b.txt File 1 B STANDARD", "c.txt File 1 B STANDARD" }, Items(b + "/d"));
		Assert.Equal(new[] { "e.txt File 1 B STANDARD" }, Items(b + "/d/s2"));
		// The asserted error names "*.txt" as not found rather than matching both .txt files.
		Assert.Equal(new[] { "File '*.txt' not found" }, ps.Run("$d | Rename-CloudItem *.txt x").Errors);

		var removed = ps.Run("$d | Remove-CloudItem -Filter 'c.txt;t' -Verbose");
		// Sorted because the order of the deletion messages is not fixed; folder t is reported in
		// the same "File" form.
		Assert.Equal(new[] { $"File '{b}/d/c.txt' successfully deleted", $"File '{b}/d/t' successfully deleted" }, removed.Verbose.Order());
		Assert.Equal(new[] { "s2 Folder", "b.txt File 1 B STANDARD" }, Items(b + "/d"));
		Assert.Equal(new[] { "Folder {0} not exists" }, ps.Run("$d | Remove-CloudItem -Filter zzz").Errors);
	}

	[Fact]
	public void SyncLocalToS3WithStorageClassAndSseAndBack()
	{
		string src = ps.Tree("a.txt=A", "sub/b.txt=B"), back = ps.Tree(), b = Bucket();
		// The sync must raise no warnings.
		Assert.Empty(ps.Run($"$fs | Select-CloudFolder '{src}' | Copy-CloudSyncFolders ($s3 | Select-CloudFolder {b}) -IncludeSubfolders -StorageClass standard_ia -sse").Warnings);
		Assert.Equal(new[] { "sub Folder", "a.txt File 1 B STANDARD_IA" }, Items(b));
		// Encryption reaches files in subfolders too.
		Assert.Contains("x-amz-server-side-encryption=AES256", Headers(b + "/sub", "b.txt"));
		ps.Run($"$s3 | Select-CloudFolder {b} | Copy-CloudSyncFolders ($fs | Select-CloudFolder '{back}') -IncludeSubfolders");
		Assert.Equal(Files(src), Files(back));
	}

	[Fact]
	public void AddItemHeadersOnAFileAndOnAFoldersItemsKeepsTheRest()
	{
		string b = Bucket("a.txt=A", "d/b.txt=B", "d/e/c.txt=C");
		// The later add on a.txt must keep these headers: additions merge with what the object
		// has.
		Run(b, "$f | Get-CloudItem a.txt | Add-CloudItemHeaders -Headers (New-CloudHeaders x-amz-meta-z 9 Content-Language fr)");
		// With a folder filter the header reaches every object under d, down to d/e.
		Run(b, "$f | Add-CloudItemHeaders -Filter d -Headers (New-CloudHeaders Cache-Control no-cache)");
		Run(b, "$f | Get-CloudItem a.txt | Add-CloudItemHeaders -Headers (New-CloudHeaders x-amz-meta-y 8)");
		string[] headers = Headers(b, "a.txt");
		Assert.Contains("x-amz-meta-z=9", headers);
		Assert.Contains("x-amz-meta-y=8", headers);
		Assert.Contains("Content-Language=fr", headers);
		// Rewriting headers keeps the content type.
		Assert.Contains("Content-Type=text/plain", headers);
		Assert.Contains("Cache-Control=no-cache", Headers(b + "/d/e", "c.txt"));

		string back = ps.Tree();
		ps.Run($"$s3 | Select-CloudFolder {b} | Copy-CloudItem ($fs | Select-CloudFolder '{back}') *");
		// Header changes leave every object's content unchanged.
		Assert.Equal(new[] { "a.txt=A", "d/b.txt=B", "d/e/c.txt=C" }, Files(back));
	}

	[Fact]
	public void StorageClassOfAFileAndOfAFoldersItemsUnderBothNames()
	{
		string b = Bucket("a.txt=A", "d/b.txt=B", "d/e/c.txt=C");
		Run(b, "$f | Get-CloudItem a.txt | Set-CloudItemStorageClass -StorageClass standard_ia");
		// Set-CloudStorageClass is the second name for the command; given a folder it must run
		// without error and reach every object under d.
		var obsolete = Run(b, "$f | Set-CloudStorageClass -Filter d -StorageClass rrs");
		Assert.Empty(obsolete.Errors);
		Assert.Equal(new[] { "d Folder", "a.txt File 1 B STANDARD_IA" }, Items(b));
		Assert.Equal(new[] { "e Folder", "b.txt File 1 B REDUCED_REDUNDANCY" }, Items(b + "/d"));
		Assert.Equal(new[] { "c.txt File 1 B REDUCED_REDUNDANCY" }, Items(b + "/d/e"));
	}

	[Fact]
	public void ServerSideEncryptionOnOffCustomerKeyAndExclusiveSwitches()
	{
		string b = Bucket("a.txt=A");
		// Each switch changes the object in place and is checked through its headers.
		Run(b, "$f | Get-CloudItem a.txt | Set-CloudItemServerSideEncryption -SSE");
		Assert.Contains("x-amz-server-side-encryption=AES256", Headers(b, "a.txt"));
		Run(b, "$f | Get-CloudItem a.txt | Set-CloudItemServerSideEncryption -None");
		Assert.DoesNotContain(Headers(b, "a.txt"), h => h.StartsWith("x-amz-server-side-encryption"));
		Assert.Empty(Run(b, $"$f | Get-CloudItem a.txt | Set-CloudItemServerSideEncryption -DstSseKey {Key}").Errors);
		// Once encrypted with the customer key, headers can be read only with that key.
		Assert.Contains("Content-Type=text/plain", Headers(b, "a.txt", "-SrcSseKey " + Key));

		// Each of the three pairs among -None, -SSE and -DstSseKey is refused with one error.
		foreach (string switches in new[] { "-None -SSE", $"-None -DstSseKey {Key}", $"-SSE -DstSseKey {Key}" })
			Assert.Contains("mutual exclusive", Run(b, $"$f | Get-CloudItem a.txt | Set-CloudItemServerSideEncryption {switches}").Errors.Single());
	}

	[Fact]
	public void InPlaceChangesAndRenameKeepTheObjectsGrants()
	{
		string b = Bucket("a.txt=A");
		Run(b, "$f | Get-CloudItem a.txt | Add-CloudItemPermission http://acs.amazonaws.com/groups/global/AllUsers -Read");
		// Grants before the changes, used as the reference.
		string[] grants = Acl(b, "a.txt");
		// Storage class, encryption and header changes rewrite the object in place, and the rename
		// gives it a new key.
		Run(b, "$a = $f | Get-CloudItem a.txt; $a | Set-CloudItemStorageClass -StorageClass standard_ia; $a | Set-CloudItemServerSideEncryption -SSE; " +
			"$a | Add-CloudItemHeaders -Headers (New-CloudHeaders x-amz-meta-a 1); $f | Rename-CloudItem a.txt b.txt");
		// The owner appears as webfile with FullControl next to the group's Read grant.
		Assert.Equal(new[] { "webfile:FullControl", "http://acs.amazonaws.com/groups/global/AllUsers:Read" }, grants);
		Assert.Equal(grants, Acl(b, "b.txt"));
	}

	[Fact]
	public void CopyOptionsKeepAnOverwrittenObjectsHeadersAndGrantsAndGiveACopyTheSourcesGrants()
	{
		// "old!" is four bytes and "new" three, so Content-Length tells which content is stored.
		string src = ps.Tree("a.txt=new"), one = Bucket("a.txt=old!"), two = Bucket();
		Run(one, "$a = $f | Get-CloudItem a.txt; $a | Add-CloudItemHeaders -Headers (New-CloudHeaders Cache-Control max-age=5); " +
			"$a | Add-CloudItemPermission http://acs.amazonaws.com/groups/global/AllUsers -Read");
		string[] grants = Acl(one, "a.txt");
		// All three options are set before the two copies and cleared in the same script.
		ps.Run("Set-CloudOption -KeepExistingHeaders $true -DoNotChangePermissionsForExisting $true -KeepExistingPemissionsOnCloudCopy $true; " +
			$"$fs | Select-CloudFolder '{src}' | Copy-CloudItem ($s3 | Select-CloudFolder {one}) a.txt; $s3 | Select-CloudFolder {one} | Copy-CloudItem ($s3 | Select-CloudFolder {two}) a.txt; " +
			"Set-CloudOption -KeepExistingHeaders $false -DoNotChangePermissionsForExisting $false -KeepExistingPemissionsOnCloudCopy $false");
		string[] headers = Headers(one, "a.txt");
		// The new content was written, yet the existing Cache-Control header stayed.
		Assert.Contains("Content-Length=3", headers);
		Assert.Contains("Cache-Control=max-age=5", headers);
		Assert.Equal(grants, Acl(one, "a.txt"));
		// The bucket-to-bucket copy carries the source's grants.
		Assert.Equal(grants, Acl(two, "a.txt"));
	}

	[Fact]
	public async Task AFailedUploadIsTriedOnceAndRetryAttemptsTimesMore()
	{
		// A server that fails every upload and counts them, and answers the rest with an empty 200.
		var free = new TcpListener(IPAddress.Loopback, 0);
		// HttpListener cannot bind port 0, so a TcpListener finds a free port first and releases
		// it at once.
		free.Start();
		int port = ((IPEndPoint)free.LocalEndpoint).Port, puts = 0;
		free.Stop();
		var listener = new HttpListener();
		listener.Prefixes.Add($"http://127.0.0.1:{port}/");
		listener.Start();
		Task serve = Task.Run(() =>
		{
			while (true)
			{
				// Ends (throwing) once the listener is stopped.
				HttpListenerContext context = listener.GetContext();
				// Only PUTs are counted and failed with 500; other requests get an empty 200 so
				// the copy gets as far as uploading.
				if (context.Request.HttpMethod == "PUT")
				{
					// Incremented on the server thread and read after that thread has ended.
					Interlocked.Increment(ref puts);
					context.Response.StatusCode = 500;
				}
				context.Response.Close();
			}
		});
		// RetryAttempts 2 means one try plus two retries, three PUTs; interval 0 removes waits,
		// and both options are reset at the end.
		var copy = ps.Run($"Set-CloudOption -RetryAttempts 2 -RetryInterval 0; $f = Get-CloudS3Connection k s -Endpoint 127.0.0.1:{port} -UseSSL:$false | Select-CloudFolder b; " +
			$"$fs | Select-CloudFolder '{ps.Tree("a.txt=A")}' | Copy-CloudItem $f a.txt; Set-CloudOption -RetryAttempts 0 -RetryInterval 1");
		listener.Stop();
		// Waits for the serve loop to end on the exception GetContext throws after Stop, so puts
		// holds its final count.
		await serve.ContinueWith(_ => { });
		Assert.NotEmpty(copy.Errors);
		Assert.Equal(3, puts);
	}

	[Fact]
	public void AclShowsTheOwnerAndAddedGrantsByNameEmailAndAce()
	{
		string b = Bucket("a.txt=A");
		// A new object's ACL holds only the owner with FullControl.
		Assert.Equal(new[] { "webfile:FullControl" }, Acl(b, "a.txt"));
		var added = Run(b, "$a = $f | Get-CloudItem a.txt; $a | Add-CloudItemPermission webfile -Read; $a | Add-CloudItemPermission someone@example.com -WriteACP; $a | Get-CloudItemACL");
		// The first two entries are what the two adds return; the last two are the ACL listing.
		Assert.Equal(new[] { "webfile", "someone@example.com", "webfile", "someone@example.com" }, added.Prop<string>("UserName"));
		// [2..] skips the adds' entries and checks WriteACP in the listed ACL.
		Assert.Equal(new[] { false, true }, added.Prop<bool>("WriteACP")[2..]);
		// Read is added to the owner's existing entry instead of a second entry for the same user.
		Assert.Equal(new[] { "webfile:FullControl,Read", "someone@example.com:WriteACP" }, Acl(b, "a.txt"));

		// An ACL entry piped in names the user, so only the right is given.
		Run(b, "$f | Get-CloudItem a.txt | Get-CloudItemACL | ? UserName -eq webfile | Add-CloudItemPermission -Write");
		Assert.Equal("webfile:FullControl,Read,Write", Acl(b, "a.txt")[0]);
	}

	[Fact]
	public void AclWithDescendantsReachesEveryObjectUnderAFolderOrBucket()
	{
		string b = Bucket("d/a.txt=A", "d/e/c.txt=C", "top.txt=T");
		// -Descendants applies the grant to folder d and every object under it.
		Run(b, "$f | Get-CloudItem d | Add-CloudItemPermission http://acs.amazonaws.com/groups/global/AllUsers -Read -Descendants");
		string[] expected = { "webfile:FullControl", "http://acs.amazonaws.com/groups/global/AllUsers:Read" };
		Assert.Equal(expected, Acl(b, "d"));
		Assert.Equal(expected, Acl(b + "/d", "a.txt"));
		Assert.Equal(expected, Acl(b + "/d/e", "c.txt"));
		// top.txt lies outside d and keeps only the owner's grant.
		Assert.Equal(new[] { "webfile:FullControl" }, Acl(b, "top.txt"));

		// On the bucket, -Descendants reaches the bucket itself and every object in it.
		ps.Run($"$s3 | Get-CloudRootFolder | ? DisplayName -eq {b} | Add-CloudItemPermission webfile -ReadACP -Descendants");
		Assert.Equal(new[] { "webfile:FullControl,ReadACP" }, Acl(b));
		Assert.Equal(new[] { "webfile:FullControl,ReadACP" }, Acl(b, "top.txt"));
	}

	[Fact]
	public void RemovePermissionClearsRightsDropsUsersByNameOrAceAndSaysWhenMissing()
	{
		string b = Bucket("a.txt=A");
		Run(b, "$a = $f | Get-CloudItem a.txt; $a | Add-CloudItemPermission webfile -Read -Write; $a | Add-CloudItemPermission http://acs.amazonaws.com/groups/global/AllUsers -ReadACP");
		// Only Write is removed; the user's Read stays.
		Run(b, "$f | Get-CloudItem a.txt | Remove-CloudItemPermission webfile -Write");
		Assert.Equal(new[] { "webfile:FullControl,Read", "http://acs.amazonaws.com/groups/global/AllUsers:ReadACP" }, Acl(b, "a.txt"));

		Run(b, "$f | Get-CloudItem a.txt | Get-CloudItemACL | ? UserName -eq webfile | Remove-CloudItemPermission -Read");
		// -RemoveUser drops the group's entry entirely.
		Run(b, "$f | Get-CloudItem a.txt | Remove-CloudItemPermission http://acs.amazonaws.com/groups/global/AllUsers -RemoveUser");
		Assert.Equal(new[] { "webfile:FullControl" }, Acl(b, "a.txt"));
		// A user missing from the ACL gives a single error.
		Assert.Equal(new[] { "ACE nobody not exists" }, Run(b, "$f | Get-CloudItem a.txt | Remove-CloudItemPermission nobody -Read").Errors);
	}
}
