/*
 * Glacier connection and the PowerShell-facing wrappers for its vaults, archives and jobs. The
 * connection treats vaults as buckets: a path whose first segment parses as a BucketLocation has
 * that segment replaced by the region name before lookup, so vaults can be addressed by location.
 * Vault folders become PSVault objects, which keep the connection, route child folder creation
 * back through it and wrap files as PSArchive. Job wrappers read identifiers, dates and status
 * straight from the underlying job.
 */
using System;
using System.Management.Automation;
using TorbeRo.Client;
using TorbeRo.Client.IO;
using TorbeRo.S3Client;
using TorbeRo.Client.Options;
using TorbeRo.S3Client.Glacier.Vaults;
using TorbeRo.S3Client.Glacier;
using TorbeRo.S3Client.Glacier.Jobs;
using TorbeRo.Base.Helpers;
using TorbeRo.S3Client.Glacier.Archives;

namespace TorbeRo.Explorer.PSSnapIn.Object.Glacier
{
	public class CloudGlacierConnection : TorbeRo.Explorer.PSSnapIn.Object.Connection.BaseCloudConnection
	{
		readonly ICloudInstance m_instance;


		#region Constructors

		internal CloudGlacierConnection(Client.Options.Settings settings)
		{
			m_instance = CloudInstanceFactory.Create(settings);
		}

		#region ICloudConnection Members

		protected override ICloudInstance Instance { get { return m_instance; } }
		/// <summary>
		/// Throws InvalidCastException if the settings did not produce a Glacier instance.
		/// </summary>
		public GlacierInstance GetInstance()
		{
			return (GlacierInstance)m_instance;
		}

		#endregion ICloudConnection Members

		#endregion Constructors

		#region API for external calls

		public override CloudFolder CreateBucket(string bucketName, string location)
		{
			// Enum.Parse throws on a location that is not a BucketLocation name or number, so bad
			// input fails before any vault call; the region found supplies the endpoint Id used to
			// create the vault.
			var locationType = (BucketLocation)Enum.Parse(typeof(BucketLocation), location);
			var glacier = m_instance as GlacierInstance;
			var endPoint = glacier.Regions[new GlacierRegion(locationType)];
			var vault = glacier.Account.CreateVault(endPoint.Id, bucketName, null);

			return CreateCloudBucketObject(vault);
		}

		/// <summary>
		/// For "X\vault1" where X parses as a BucketLocation, the normalized "X/vault1" splits into
		/// two parts and the result is the region name plus "\vault1", because the substring is cut
		/// from the original, unnormalized path. Paths with one segment, or whose first segment
		/// does not parse, come back unchanged.
		/// </summary>
		public static string FixRegion(string path, GlacierInstance instance)
		{
			if (!String.IsNullOrEmpty(path))
			{
				string newPath = path.Replace('\\', '/');
				string[] parts = newPath.Split(new[] { '/' });
				if (parts.Length >= 2)
				{
					var locationType = default(BucketLocation);
					bool parsedRegion = true;
					try
					{
						locationType =
							(BucketLocation) Enum.Parse(typeof (BucketLocation), parts[0]);
					}
					catch
					{
						parsedRegion = false;
					}
					if (parsedRegion)
					{
						var region = instance.Regions[new GlacierRegion(locationType)];
						path = region.Name + path.Substring(parts[0].Length);
					}
				}
			}
			return path;
		}

		#endregion API for external calls

		#region overwritten methods

		protected override CloudFolder CreateCloudBucketObject(Client.IO.CloudFolder folder)
		{
			return new PSVault(this, folder);
		}

		internal override CloudFolder CreateCloudFolderObject(Client.IO.CloudFolder folder)
		{
			// Only Vault instances become PSVault; other client folders stay plain folders.
			if (folder is Vault)
				return new PSVault(this, folder);

			return new CloudFolder(folder);
		}

		public override CloudFolder GetFolder(string path, bool skipResolve)
		{
			path = FixRegion(path, GetInstance());
			return base.GetFolder(path, skipResolve);
		}

		protected override Client.IO.CloudFolder GetBucketByName(string name)
		{
			var instance = GetInstance();
			name = FixRegion(name, instance);
			return instance.Account.GetVault(name);
		}
		#endregion overwritten methods
	}

	public abstract class PSJobBase
	{
		protected PSJobBase(CloudGlacierConnection conn, GlacierJob job)
		{
			Connection = conn;
			Job = job;
		}

		protected internal CloudGlacierConnection Connection { get; private set; }

		internal GlacierJob Job { get; set; }
		public string ID { get { return Job.Id; } }
		/// <summary>
		/// Both dates are converted to local time; CompletionDate stays null until the job reports
		/// one.
		/// </summary>
		public DateTime CreationDate { get { return Job.CreationDate.ToLocalTime(); } }
		public DateTime? CompletionDate
		{
			get {return Job.CompletionDate.HasValue == false ? (DateTime?)null : Job.CompletionDate.Value.ToLocalTime(); }				
		}
		public GlacierJobStatus Status { get { return Job.Status; } }
		public bool Completed { get { return Job.Completed; } }
	}

	public class PSRetrievaJob : PSJobBase
	{
 		/// <summary>
 		/// Casts Job to RetrievalJob on each read, so a wrapper built around another job type
 		/// throws here.
 		/// </summary>
 		public string ArchiveID { get { return ((RetrievalJob)Job).ArchiveID; } }
		internal PSRetrievaJob(CloudGlacierConnection conn, GlacierJob job) : base(conn, job) {}
	}
	public class PSInventoryJob : PSJobBase
	{
		internal PSInventoryJob(CloudGlacierConnection conn, GlacierJob job) : base(conn, job) { }

	}

	public class PSArchive : CloudFile
	{
		internal Archive Archive { get; private set; }
		internal PSArchive(Archive archive)
			: base(archive)
		{
			Archive = archive;
		}

		public string ID { get { return Archive.ID; } }
	}
	public class PSVault : CloudFolder
	{
		public Vault Vault { get { return (Vault)Item; } }

		public PSVault(CloudGlacierConnection connection, Client.IO.CloudFolder folder)
			: base(folder)
		{
			Connection = connection;
		}

		internal CloudGlacierConnection Connection { get; private set; }

		public override string Size {get { return SizeFormatter.Format(Vault.Size, 1, 2); }}

		/// <summary>
		/// Delegates to the connection so nested vault folders also become PSVault.
		/// </summary>
		internal override CloudFolder CreateCloudFolderObject(Client.IO.CloudFolder folder)
		{
			return Connection.CreateCloudFolderObject(folder);
		}

		internal override CloudFile CreateCloudFileObject(Client.IO.CloudFile file)
		{
			// Every file under a vault is cast to Archive, so a file of another type throws
			// InvalidCastException.
			return new PSArchive((Archive)file);
		}

		internal override Client.Command.ICloudCommandFactory GetCommandFactory()
		{
			return new PSCommandFactory();
		}
	}
}
