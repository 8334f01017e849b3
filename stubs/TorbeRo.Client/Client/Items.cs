// Stand-in for the maker's client library item model (see README.md): the interfaces the snap-in calls and the
// abstract folder and file that every kind (local, S3, Glacier) fills in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using TorbeRo.Base.Api;
using TorbeRo.Client.Command;
using TorbeRo.Client.IO;
using TorbeRo.Client.Options;
using TorbeRo.Client.Security;
using TorbeRo.S3Client;
using TorbeRo.S3Client.ClientCommand;
using TorbeRo.S3Client.S3;

namespace TorbeRo.Client.Command
{
	// The root of every item type.
	public interface ICloudFileSystemEntry
	{
		string RelativePath { get; }
		string FullPath { get; }
	}
}

namespace TorbeRo.S3Client.ClientCommand
{
	public interface ICloudFileSystemInfo
	{
	}
}

namespace TorbeRo.S3Client
{
	public interface ICloudItem : ICloudFileSystemEntry
	{
		ICloudFileSystemInfo GetCloudFileSystemInfo();
	}
}

namespace TorbeRo.Client
{
	// The client item.
	public interface CloudItem : ICloudItem
	{
		string Name { get; }
		object Affect { get; }
		void Delete();
		string FullName();
		string GetUrl(UrlType type, string cname, DateTime? expire, bool torrent, bool chilpIt, PolicySettings policy);
	}
}

namespace TorbeRo.Client.IO
{
	public enum UrlType
	{
		Http,
		Https,
		Rtmp
	}

	public interface TordaFenItem
	{
		string ItemFilename { get; }
	}

	public interface ICloudClientFolderItem : CloudItem, TordaFenItem
	{
		new string Name();
		DateTime LastModified();
		ObjectType Type();
		CloudClientACL ACL { get; }
		CloudClientACL GetPermissions();
	}

	public interface ICloudClientFile : ICloudClientFolderItem
	{
		long Size();
	}

	public interface ICloudClientFileS3 : ICloudClientFile
	{
		StorageClass GetStorageClass();
	}

	public interface ICloudClientFolder : ICloudClientFolderItem
	{
		IEnumerable<CloudItem> Items { get; }
		Options.Settings ConnectionSettings { get; }
		void ClearItems();
		void ClearSubItems();
		bool Exists();
		ICloudClientFolder GetParent();
		ICloudClientFolder CreateFolder(string name);
		CloudItem[] GetCloudItem(string mask);
		CloudItem[] GetCloudFolder(string mask);
		CloudItem[] GetMatchingItems(string mask);
		ICloudClientFolderItem[] GetFolderItems(string mask);
		ICloudClientFolderItem[] GetFileItems(string mask);
		CloudFolder[] GetSubFolders(string mask);
		CloudFile[] GetFiles(string mask);
		Options.Settings Connection();
	}

	public interface IWebItem
	{
		string GetUrl(UrlType type, string cname, DateTime? expire, bool torrent, bool chilpIt);
	}

	public interface CloudHtml
	{
		string GetHtml(string template, string cname, DateTime? expire, PolicySettings policy);
	}

	public static class SizeExtensions
	{
		public static string FormatFileSize(this long size, int minDecimals, int maxDecimals)
		{
			return Base.Helpers.SizeFormatter.Format(size, minDecimals, maxDecimals);
		}
	}

	public static class CBMWCUtil
	{
		// A mask is a ';'-separated list of wildcards ('*', '?'); an empty mask matches everything.
		public static bool MaskCheckPath(string path, string mask, bool caseSensitive)
		{
			if (string.IsNullOrEmpty(mask))
				return true;

			RegexOptions options = caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase;
			return mask.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Any(m =>
				Regex.IsMatch(path, "^" + Regex.Escape(m.Trim()).Replace("\\*", ".*").Replace("\\?", ".") + "$", options));
		}
	}

	// What every item kind shares; the kinds fill in the abstract members (URLs and access lists: S3UrlItems.cs).
	public abstract partial class CloudClientItem : ICloudClientFolderItem, ICloudFileSystemInfo
	{
		protected CloudClientItem(Options.Settings settings)
		{
			Settings = settings;
		}

		internal Options.Settings Settings { get; private set; }

		public abstract string Name();
		public abstract string FullName();
		public abstract void Delete();
		public abstract ObjectType Type();
		public abstract DateTime LastModified();

		// Renames the item in its folder.
		internal abstract void Rename(string newName, SseCustomerKey sourceKey);

		string CloudItem.Name
		{
			get { return Name(); }
		}

		public string ItemFilename
		{
			get { return Name(); }
		}

		public virtual string RelativePath
		{
			get { return FullName(); }
		}

		public string FullPath
		{
			get { return FullName(); }
		}

		public CloudClientACL ACL
		{
			get { return GetPermissions(); }
		}

		public ICloudFileSystemInfo GetCloudFileSystemInfo()
		{
			return this;
		}

		public override string ToString()
		{
			return FullName();
		}
	}

	public abstract class CloudFile : CloudClientItem, ICloudClientFile
	{
		protected CloudFile(Options.Settings settings)
			: base(settings)
		{
		}

		public abstract long Size();

		public override ObjectType Type()
		{
			return ObjectType.File;
		}

		// The file's bytes; sourceKey is the SSE-C key the object was written with, if any.
		internal abstract Stream OpenRead(SseCustomerKey sourceKey);
	}

	public abstract class CloudFolder : CloudClientItem, ICloudClientFolder
	{
		private List<CloudClientItem> m_items;

		protected CloudFolder(Options.Settings settings)
			: base(settings)
		{
		}

		public Options.Settings ConnectionSettings
		{
			get { return Settings; }
		}

		public Options.Settings Connection()
		{
			return Settings;
		}

		public abstract bool Exists();
		public abstract ICloudClientFolder GetParent();
		public abstract ICloudClientFolder CreateFolder(string name);

		// The subfolders and files, as the server or disk has them now.
		protected abstract IEnumerable<CloudClientItem> LoadItems();

		// Writes a file named name into this folder with the bytes of source.
		internal abstract void PutFile(string name, CloudFile source, CopyMoveOptions options);

		public IEnumerable<CloudItem> Items
		{
			get { return ChildItems; }
		}

		private List<CloudClientItem> ChildItems
		{
			get
			{
				List<CloudClientItem> items = m_items;
				if (items == null)
					m_items = items = LoadItems().ToList();
				return items;
			}
		}

		public void ClearItems()
		{
			m_items = null;
		}

		public void ClearSubItems()
		{
			ClearItems();
		}

		public CloudFolder[] GetSubFolders(string mask)
		{
			return Matching<CloudFolder>(mask);
		}

		public CloudFile[] GetFiles(string mask)
		{
			return Matching<CloudFile>(mask);
		}

		public CloudItem[] GetCloudItem(string mask)
		{
			return GetFiles(mask);
		}

		public CloudItem[] GetCloudFolder(string mask)
		{
			return GetSubFolders(mask);
		}

		public CloudItem[] GetMatchingItems(string mask)
		{
			return Matching<CloudClientItem>(mask);
		}

		public ICloudClientFolderItem[] GetFolderItems(string mask)
		{
			return GetSubFolders(mask);
		}

		public ICloudClientFolderItem[] GetFileItems(string mask)
		{
			return GetFiles(mask);
		}

		// The listing methods read what is there now; Items keeps what was read until ClearItems.
		private T[] Matching<T>(string mask) where T : CloudClientItem
		{
			ClearItems();
			return ChildItems.OfType<T>().Where(i => CBMWCUtil.MaskCheckPath(i.Name(), mask, false)).ToArray();
		}

		// The subfolder named name, made when it is missing.
		internal CloudFolder GetOrCreateFolder(string name)
		{
			CloudFolder existing = GetSubFolders(null).FirstOrDefault(f => string.Equals(f.Name(), name, StringComparison.Ordinal));
			return existing ?? (CloudFolder)CreateFolder(name);
		}
	}
}
