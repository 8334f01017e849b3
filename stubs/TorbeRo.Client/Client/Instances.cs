// Stand-in for the maker's client library connections (see README.md): an instance per kind of storage, its
// account and root folders. FTP and SFTP are not part of this stand-in: no cmdlet makes their settings.
using System;
using System.Collections.Generic;
using System.IO;
using TorbeRo.Client.Command;
using TorbeRo.Client.IO;
using TorbeRo.Client.Options;
using TorbeRo.S3Client;
using TorbeRo.S3Client.Glacier;

namespace TorbeRo.Client
{
	public interface ICloudInstance
	{
		CloudAccount Account { get; }
		Options.Settings Settings { get; }
		CloudFolder GetFolder(string path, bool skipResolve);
	}

	public class CloudAccount
	{
		private readonly Func<IEnumerable<CloudFolder>> m_rootFolders;

		public CloudAccount(string friendlyName, Func<IEnumerable<CloudFolder>> rootFolders)
		{
			FriendlyName = friendlyName;
			m_rootFolders = rootFolders;
		}

		public string FriendlyName { get; private set; }

		public IEnumerable<CloudFolder> RootFolders
		{
			get { return m_rootFolders(); }
		}
	}

	public abstract class CloudInstance : ICloudInstance
	{
		protected CloudInstance(Options.Settings settings)
		{
			Settings = settings;
		}

		public Options.Settings Settings { get; private set; }
		public CloudAccount Account { get; protected set; }

		public abstract CloudFolder GetFolder(string path, bool skipResolve);
	}

	public class CloudInstancePhysicalFile : CloudInstance
	{
		public CloudInstancePhysicalFile(Options.Settings settings)
			: base(settings)
		{
			Account = new CloudAccount(Environment.MachineName, () =>
			{
				var roots = new List<CloudFolder>();
				foreach (string root in OperatingSystem.IsWindows() ? Environment.GetLogicalDrives() : new[] { "/" })
					roots.Add(new LocalFolder(root, settings));
				return roots;
			});
		}

		public override CloudFolder GetFolder(string path, bool skipResolve)
		{
			return new LocalFolder(Path.GetFullPath(path), Settings);
		}
	}

	public class CloudInstanceS3 : S3Instance
	{
		public CloudInstanceS3(S3Settings settings)
			: base(settings)
		{
		}
	}

	public class CloudInstanceLeoRgw : S3Instance
	{
		public CloudInstanceLeoRgw(LeoNovusSettings settings, bool secure)
			: base(settings)
		{
		}
	}

	public class CloudInstanceGlacier : GlacierInstance
	{
		public CloudInstanceGlacier(AmazonGlacierSettings settings)
			: base(settings)
		{
		}
	}

	public class CloudInstanceGlacierChinese : GlacierInstance
	{
		public CloudInstanceGlacierChinese(AmazonGlacierChineseSettings settings)
			: base(settings)
		{
		}
	}

	// Not part of this stand-in: FTP is reached by no cmdlet.
	public class CloudInstanceFTP : CloudInstance
	{
		public CloudInstanceFTP(Options.Settings settings)
			: base(settings)
		{
		}

		public override CloudFolder GetFolder(string path, bool skipResolve)
		{
			throw new NotSupportedException("FTP is not part of this stand-in.");
		}
	}

	// Not part of this stand-in: SFTP is reached by no cmdlet.
	public class CloudInstanceSFTP : CloudInstance
	{
		public CloudInstanceSFTP(SFTPSettings settings)
			: base(settings)
		{
		}

		public override CloudFolder GetFolder(string path, bool skipResolve)
		{
			throw new NotSupportedException("SFTP is not part of this stand-in.");
		}
	}
}
