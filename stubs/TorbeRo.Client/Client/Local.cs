// Stand-in for the maker's client library file-system kind (see README.md): the work is handed to System.IO.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TorbeRo.Base.Api;
using TorbeRo.Client.IO;
using TorbeRo.S3Client.S3;

namespace TorbeRo.Client.Command
{
	public class LocalFolder : CloudFolder
	{
		private readonly string m_path;

		public LocalFolder(string path, Options.Settings settings)
			: base(settings)
		{
			m_path = path;
		}

		private bool IsRoot
		{
			get { return Path.GetDirectoryName(m_path) == null; }
		}

		public override string Name()
		{
			return IsRoot ? m_path : Path.GetFileName(Path.TrimEndingDirectorySeparator(m_path));
		}

		public override string FullName()
		{
			return m_path;
		}

		public override ObjectType Type()
		{
			return IsRoot ? ObjectType.RootFolder : ObjectType.Folder;
		}

		public override DateTime LastModified()
		{
			return Directory.GetLastWriteTime(m_path);
		}

		public override bool Exists()
		{
			return Directory.Exists(m_path);
		}

		public override void Delete()
		{
			Directory.Delete(m_path, true);
		}

		public override ICloudClientFolder GetParent()
		{
			return new LocalFolder(Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(m_path)), Settings);
		}

		public override ICloudClientFolder CreateFolder(string name)
		{
			ClearItems();
			return new LocalFolder(Directory.CreateDirectory(Path.Combine(m_path, name)).FullName, Settings);
		}

		protected override IEnumerable<CloudClientItem> LoadItems()
		{
			DirectoryInfo dir = new DirectoryInfo(m_path);
			return dir.GetDirectories().OrderBy(d => d.Name, StringComparer.Ordinal).Select(d => (CloudClientItem)new LocalFolder(d.FullName, Settings))
				.Concat(dir.GetFiles().OrderBy(f => f.Name, StringComparer.Ordinal).Select(f => new LocalFile(f.FullName, Settings)));
		}

		internal override void PutFile(string name, CloudFile source, CopyMoveOptions options)
		{
			string target = Path.Combine(m_path, name);
			SseCustomerKey sourceKey = options == null ? null : options.SourceSseCustomerKey;
			using (Stream input = source.OpenRead(sourceKey))
			using (Stream output = File.Create(target))
			{
				input.CopyTo(output);
			}
			File.SetLastWriteTime(target, source.LastModified());
			ClearItems();
		}

		internal override void Rename(string newName, SseCustomerKey sourceKey)
		{
			Directory.Move(m_path, Path.Combine(Path.GetDirectoryName(m_path), newName));
		}
	}

	public class LocalFile : CloudFile
	{
		private readonly string m_path;

		public LocalFile(string path, Options.Settings settings)
			: base(settings)
		{
			m_path = path;
		}

		public override string Name()
		{
			return Path.GetFileName(m_path);
		}

		public override string FullName()
		{
			return m_path;
		}

		public override long Size()
		{
			return new FileInfo(m_path).Length;
		}

		public override DateTime LastModified()
		{
			return File.GetLastWriteTime(m_path);
		}

		public override void Delete()
		{
			File.Delete(m_path);
		}

		internal override Stream OpenRead(SseCustomerKey sourceKey)
		{
			return File.OpenRead(m_path);
		}

		internal override void Rename(string newName, SseCustomerKey sourceKey)
		{
			File.Move(m_path, Path.Combine(Path.GetDirectoryName(m_path), newName));
		}
	}
}
