/*
 * Tests the Get-CloudUrl cmdlet through a shared PowerShell fixture and a local endpoint reached
 * at 127.0.0.1. Each test first calls Bucket to fill a fresh bucket with the same small tree. It
 * then pipes that bucket into Get-CloudUrl and checks the URL, HTML or signed-URL strings that
 * come back. Every test uses its own bucket name because all of them share the fixture's storage.
 */
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Xunit;

namespace TorbeRo.Explorer.Tests;

[Collection("ps")]
public class UrlTests(PowerShellFixture ps)
{
	// A bucket holding a.txt, b.txt, c.log and d/e.txt; the pipeline that selects it.
	private string Bucket(string name)
	{
		string src = ps.Tree("a.txt=hello url", "b.txt=b", "c.log=c", "d/e.txt=e");
		// Copies the whole local tree into the new bucket; the -Filter * pattern lets the d folder
		// and its file go too.
		ps.Run($"$s3 | New-CloudBucket {name}; $fs | Select-CloudFolder '{src}' | Copy-CloudItem ($s3 | Select-CloudFolder {name}) -Filter *");
		return $"$s3 | Select-CloudFolder {name}";
	}

	[Fact]
	public void UrlsFollowTypeCNameTorrentAndChilpIt()
	{
		string f = Bucket("url-plain"), host = $"127.0.0.1:{ps.Port}";
		Assert.Equal(new[] { $"http://{host}/url-plain/a.txt" }, ps.Run($"{f} | Get-CloudUrl -Filter a.txt -DomainName").Strings);
		Assert.Equal(new[] { $"https://{host}/url-plain/a.txt?torrent" }, ps.Run($"{f} | Get-CloudUrl a.txt https -Bitorrent").Strings);
		Assert.Equal(new[] { "http://cdn.example.com/a.txt" }, ps.Run($"{f} | Get-CloudUrl a.txt -CName cdn.example.com -ChilpIt").Strings);
		// With rtmp and a CName, the bucket name is dropped and the key sits under /cfx/st/.
		Assert.Equal(new[] { "rtmp://cdn.example.com/cfx/st/a.txt" }, ps.Run($"{f} | Get-CloudUrl a.txt rtmp cdn.example.com").Strings);
	}

	[Fact]
	public void FilterOnAFolderGivesOneUrlPerMatchingItem()
	{
		string f = Bucket("url-filter");
		string[] urls = ps.Run($"{f} | Get-CloudUrl '*.txt;d'").Strings;
		// Only these three paths come back: c.log fails both patterns, and d/e.txt is not listed
		// on its own.
		Assert.Equal(new[] { "/url-filter/d/", "/url-filter/a.txt", "/url-filter/b.txt" }, urls.Select(u => new Uri(u).AbsolutePath));
	}

	[Fact]
	public async Task ExpiringUrlDownloadsTheObject()
	{
		string f = Bucket("url-expire");
		string url = ps.Run($"{f} | Get-CloudUrl a.txt -Expire (Get-Date).AddHours(1)").Strings.Single();
		using var http = new HttpClient();
		Assert.Equal("hello url", await http.GetStringAsync(url));
		// Without the query string the same object is refused, so access comes only from the
		// signature.
		Assert.Equal(System.Net.HttpStatusCode.Forbidden, (await http.GetAsync(url.Split('?')[0])).StatusCode);
	}

	[Fact]
	public void DomainNameTakesABucketNamedLikeADomainAsTheHost()
	{
		string f = Bucket("www.url-domain.test");
		Assert.Equal(new[] { "http://www.url-domain.test/a.txt" }, ps.Run($"{f} | Get-CloudUrl a.txt -DomainName").Strings);
	}

	[Fact]
	public void HtmlFillsTheDefaultOrGivenTemplate()
	{
		string f = Bucket("url-html"), url = $"http://127.0.0.1:{ps.Port}/url-html/a.txt";
		Assert.Contains($"<video src=\"{url}\"", ps.Run($"{f} | Get-CloudUrl a.txt html").Strings.Single());
		// In the C# string, {{0}} becomes {0}, the placeholder the template fills with the URL.
		Assert.Equal(new[] { $"<a href=\"{url}\">a</a>" }, ps.Run($"{f} | Get-CloudUrl a.txt html -HtmlTemplate '<a href=\"{{0}}\">a</a>'").Strings);
	}

	[Fact]
	public void PolicySignsCloudFrontsWayVerifiedWithThePublicKey()
	{
		string f = Bucket("url-policy"), url = $"http://127.0.0.1:{ps.Port}/url-policy/a.txt";
		using var rsa = RSA.Create(2048);
		string pem = rsa.ExportRSAPrivateKeyPem();
		// Reverses the character swaps of the signed query values back to standard base64 before
		// decoding.
		Func<string, byte[]> unsafe64 = s => Convert.FromBase64String(s.Replace('-', '+').Replace('_', '=').Replace('~', '/'));
		Func<string, string, bool> verifies = (json, sig) => rsa.VerifyData(Encoding.UTF8.GetBytes(json), unsafe64(sig), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);

		string canned = ps.Run($"$p = New-CloudPolicy '{pem}' KP1 -IsCanned; {f} | Get-CloudUrl a.txt -Policy $p -Expire ([datetime]'2030-01-01Z')").Strings.Single();
		var q = HttpUtility.ParseQueryString(new Uri(canned).Query);
		// 1893456000 is the Unix seconds of the 2030-01-01Z expiry passed to -Expire.
		Assert.Equal(("1893456000", "KP1"), (q["Expires"], q["Key-Pair-Id"]));
		Assert.True(verifies($"{{\"Statement\":[{{\"Resource\":\"{url}\",\"Condition\":{{\"DateLessThan\":{{\"AWS:EpochTime\":1893456000}}}}}}]}}", q["Signature"]));

		// Without -IsCanned the policy is custom: the query carries the signed JSON policy itself,
		// including the IP range and wildcard resource.
		string custom = ps.Run($"$p = New-CloudPolicy '{pem}' KP2 10.0.0.0/8 'http://127.0.0.1:*'; {f} | Get-CloudUrl a.txt -Policy $p").Strings.Single();
		q = HttpUtility.ParseQueryString(new Uri(custom).Query);
		string policy = Encoding.UTF8.GetString(unsafe64(q["Policy"]));
		Assert.StartsWith(url + "?Policy=", custom);
		Assert.Contains("\"Resource\":\"http://127.0.0.1:*\"", policy);
		Assert.Contains("\"IpAddress\":{\"AWS:SourceIp\":\"10.0.0.0/8\"}", policy);
		Assert.True(verifies(policy, q["Signature"]));
	}
}
