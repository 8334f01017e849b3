// Stand-in for the maker's S3 URL builder (see README.md): pre-signed URLs are handed to AWSSDK.S3, CloudFront
// signatures to System.Security.Cryptography's RSA and SHA1.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Amazon.S3;
using Amazon.S3.Model;
using TorbeRo.Base.HttpUtil;
using TorbeRo.Client.IO;
using TorbeRo.Client.Options;

namespace TorbeRo.S3Client.S3
{
	internal static class S3Urls
	{
		private const string AmazonHost = "s3.amazonaws.com";

		// URL of the object key in bucket (key "" = the bucket, "dir/" = a folder) for Get-CloudUrl.
		public static string GetUrl(S3Settings settings, IAmazonS3 client, string bucket, string key, UrlType type, string cname, DateTime? expire, bool torrent, bool chilpIt, PolicySettings policy)
		{
			string host = string.IsNullOrEmpty(settings.ServicePoint) ? AmazonHost : settings.ServicePoint;
			string path = string.Join("/", key.Split('/').Select(Uri.EscapeDataString));
			string url;

			if (type == UrlType.Rtmp)
			{
				// Without -CName the streaming host is the bucket's virtual host.
				url = "rtmp://" + (cname ?? bucket + "." + host) + "/cfx/st/" + path;
			}
			else if (expire != null && policy == null)
			{
				// Signed by S3 for its own host: -CName and -Bitorrent would break the signature.
				url = client.GetPreSignedURL(new GetPreSignedUrlRequest
				{
					BucketName = bucket,
					Key = key,
					Verb = HttpVerb.GET,
					Expires = expire.Value.ToUniversalTime(),
					Protocol = type == UrlType.Https ? Protocol.HTTPS : Protocol.HTTP
				});
			}
			else
			{
				string scheme = type == UrlType.Https ? "https://" : "http://";
				if (cname != null)
					url = scheme + cname + "/" + path;
				else if (settings.RequestStyle == RequestStyle.Path)
					url = scheme + host + "/" + bucket + "/" + path;
				else
					url = scheme + bucket + "." + host + "/" + path;

				if (torrent)
					url += "?torrent";
			}

			if (policy != null)
				url = SignCloudFront(url, policy, expire);

			return chilpIt ? ChilpIt.Shorten(url) : url;
		}

		// The HTML template filled with the item's URL (template uses {0} for the URL).
		public static string GetHtml(S3Settings settings, IAmazonS3 client, string bucket, string key, string template, string cname, DateTime? expire, PolicySettings policy)
		{
			return template.Replace("{0}", GetUrl(settings, client, bucket, key, UrlType.Http, cname, expire, false, false, policy));
		}

		// What the bucket's name gives for -DomainName: a bucket named like a domain is served under that name.
		public static DomainPolicy GetDomainPolicy(string bucket)
		{
			bool has = bucket.Contains('.');
			return new DomainPolicy { Has = has, Header = has ? new DomainHeader { Domain = bucket } : null };
		}

		// CloudFront's signed URL: canned (Expires) or custom (Policy, with -Resource and -IpRange); without -Expire it
		// expires one day from now.
		private static string SignCloudFront(string url, PolicySettings policy, DateTime? expire)
		{
			long epoch = new DateTimeOffset((expire ?? DateTime.UtcNow.AddDays(1)).ToUniversalTime()).ToUnixTimeSeconds();
			string condition = "{\"DateLessThan\":{\"AWS:EpochTime\":" + epoch + "}";
			if (!policy.IsCanned && !string.IsNullOrEmpty(policy.IpRange))
				condition += ",\"IpAddress\":{\"AWS:SourceIp\":\"" + policy.IpRange + "\"}";
			string resource = policy.IsCanned || string.IsNullOrEmpty(policy.Resource) ? url : policy.Resource;
			string json = "{\"Statement\":[{\"Resource\":\"" + resource + "\",\"Condition\":" + condition + "}}]}";

			byte[] signature;
			using (RSA rsa = RSA.Create())
			{
				rsa.ImportFromPem(policy.PrivateKey);
				signature = rsa.SignData(Encoding.UTF8.GetBytes(json), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
			}

			string first = policy.IsCanned ? "Expires=" + epoch : "Policy=" + UrlSafe(Encoding.UTF8.GetBytes(json));
			return url + (url.Contains('?') ? "&" : "?") + first + "&Signature=" + UrlSafe(signature) + "&Key-Pair-Id=" + policy.KeyPairId;
		}

		private static string UrlSafe(byte[] data)
		{
			return Convert.ToBase64String(data).Replace('+', '-').Replace('=', '_').Replace('/', '~');
		}
	}

	// Stand-in for the outside URL-shortening service behind -ChilpIt, which can't be had: it hands the URL back
	// unshortened.
	internal static class ChilpIt
	{
		public static string Shorten(string url)
		{
			return url;
		}
	}
}
