// Stand-in for the maker's S3 client library (see README.md): what S3 folders and files share, their bucket and key,
// and the URLs (built by S3Urls) and access list that these give.
using System;
using TorbeRo.Client.IO;
using TorbeRo.Client.Options;
using TorbeRo.Client.Security;
using TorbeRo.S3Client;
using TorbeRo.S3Client.S3;

namespace TorbeRo.S3Client.S3
{
	internal interface IS3Item : IWebItem, CloudHtml
	{
		S3Instance Instance { get; }
		string BucketName { get; }
		// The object's key; a folder's key prefix ("" for the bucket itself).
		string Key { get; }

		string IWebItem.GetUrl(UrlType type, string cname, DateTime? expire, bool torrent, bool chilpIt)
		{
			return ((CloudClientItem)this).GetUrl(type, cname, expire, torrent, chilpIt, null);
		}

		string CloudHtml.GetHtml(string template, string cname, DateTime? expire, PolicySettings policy)
		{
			return S3Urls.GetHtml(Instance.S3Settings, Instance.Client, BucketName, Key, template, cname, expire, policy);
		}
	}
}

namespace TorbeRo.Client.IO
{
	// URLs and access lists are given for S3 items only.
	public abstract partial class CloudClientItem
	{
		private CloudClientACL m_acl;

		public object Affect
		{
			get { return this is IS3Item ? S3Urls.GetDomainPolicy(((IS3Item)this).BucketName) : null; }
		}

		// The same list each call.
		public CloudClientACL GetPermissions()
		{
			IS3Item s3 = S3Item("Permissions are kept");
			return m_acl ?? (m_acl = S3Calls.LoadAcl(s3.Instance, s3.BucketName, s3.Key));
		}

		public string GetUrl(UrlType type, string cname, DateTime? expire, bool torrent, bool chilpIt, PolicySettings policy)
		{
			IS3Item s3 = S3Item("URLs are given");
			return S3Urls.GetUrl(s3.Instance.S3Settings, s3.Instance.Client, s3.BucketName, s3.Key, type, cname, expire, torrent, chilpIt, policy);
		}

		private IS3Item S3Item(string what)
		{
			IS3Item s3 = this as IS3Item;
			if (s3 == null)
				throw new NotSupportedException(what + " for S3 items only.");
			return s3;
		}
	}
}
