// Stand-in for the maker's S3 client library (see README.md): the URLs of S3 folders and files, built by S3Urls.
using System;
using TorbeRo.Client.IO;
using TorbeRo.Client.Options;
using TorbeRo.S3Client.S3;

namespace TorbeRo.Client
{
	public partial class S3Folder : IWebItem, CloudHtml
	{
		public string GetUrl(UrlType type, string cname, DateTime? expire, bool torrent, bool chilpIt)
		{
			return GetUrl(type, cname, expire, torrent, chilpIt, null);
		}

		public override string GetUrl(UrlType type, string cname, DateTime? expire, bool torrent, bool chilpIt, PolicySettings policy)
		{
			return S3Urls.GetUrl(Instance.S3Settings, Instance.Client, BucketName, Key, type, cname, expire, torrent, chilpIt, policy);
		}

		public string GetHtml(string template, string cname, DateTime? expire, PolicySettings policy)
		{
			return S3Urls.GetHtml(Instance.S3Settings, Instance.Client, BucketName, Key, template, cname, expire, policy);
		}

		public override object Affect
		{
			get { return S3Urls.GetDomainPolicy(BucketName); }
		}
	}
}

namespace TorbeRo.S3Client.S3
{
	public partial class CloudBlob : IWebItem, CloudHtml
	{
		public string GetUrl(UrlType type, string cname, DateTime? expire, bool torrent, bool chilpIt)
		{
			return GetUrl(type, cname, expire, torrent, chilpIt, null);
		}

		public override string GetUrl(UrlType type, string cname, DateTime? expire, bool torrent, bool chilpIt, PolicySettings policy)
		{
			return S3Urls.GetUrl(Instance.S3Settings, Instance.Client, BucketName, Key, type, cname, expire, torrent, chilpIt, policy);
		}

		public string GetHtml(string template, string cname, DateTime? expire, PolicySettings policy)
		{
			return S3Urls.GetHtml(Instance.S3Settings, Instance.Client, BucketName, Key, template, cname, expire, policy);
		}

		public override object Affect
		{
			get { return S3Urls.GetDomainPolicy(BucketName); }
		}
	}
}
