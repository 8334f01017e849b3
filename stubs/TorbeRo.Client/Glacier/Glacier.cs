// Stand-in for the maker's Glacier client library (see README.md): its REST API over HttpClient.
using System;
using System.Collections.Generic;
using System.IO;
using TorbeRo.Client;
using TorbeRo.Client.Command;
using TorbeRo.Client.IO;
using TorbeRo.Client.Options;
using TorbeRo.S3Client.Glacier.Archives;
using TorbeRo.S3Client.Glacier.Jobs;
using TorbeRo.S3Client.Glacier.Vaults;
using TorbeRo.S3Client.S3;

namespace TorbeRo.S3Client.Glacier
{
	public class GlacierRegion
	{
		public GlacierRegion(BucketLocation location)
		{
			Location = location;
		}

		public BucketLocation Location { get; private set; }

		public override bool Equals(object obj)
		{
			GlacierRegion other = obj as GlacierRegion;
			return other != null && other.Location == Location;
		}

		public override int GetHashCode()
		{
			return Location.GetHashCode();
		}
	}

	public class GlacierInstance : CloudInstance
	{
		public GlacierInstance(GlacierSettings settings)
			: base(settings)
		{
			Regions = new Dictionary<GlacierRegion, CloudRegion>();
		}

		public Dictionary<GlacierRegion, CloudRegion> Regions { get; private set; }

		public new GlacierAccount Account
		{
			get { return (GlacierAccount)base.Account; }
		}

		public override Client.IO.CloudFolder GetFolder(string path, bool skipResolve)
		{
			throw new NotSupportedException("Glacier comes with the Glacier issue.");
		}
	}

	public class GlacierAccount : CloudAccount
	{
		public GlacierAccount(string friendlyName, Func<IEnumerable<Client.IO.CloudFolder>> rootFolders)
			: base(friendlyName, rootFolders)
		{
		}

		public Vault CreateVault(string regionId, string name, string description)
		{
			throw new NotSupportedException("Glacier comes with the Glacier issue.");
		}

		public Vault GetVault(string path)
		{
			throw new NotSupportedException("Glacier comes with the Glacier issue.");
		}
	}
}

namespace TorbeRo.S3Client.Glacier.Jobs
{
	public enum GlacierJobTypes
	{
		Inventory,
		Retrieval
	}

	public enum GlacierJobStatus
	{
		InProgress,
		Succeeded,
		Failed
	}

	public class GlacierJob
	{
		public string Id { get; protected set; }
		public DateTime CreationDate { get; protected set; }
		public DateTime? CompletionDate { get; protected set; }
		public GlacierJobStatus Status { get; protected set; }
		public bool Completed { get; protected set; }

		public Vault NewFromExisting()
		{
			throw new NotSupportedException("Glacier comes with the Glacier issue.");
		}
	}

	public class RetrievalJob : GlacierJob
	{
		public string ArchiveID { get; protected set; }
	}
}

namespace TorbeRo.S3Client.Glacier.Vaults
{
	public abstract class Vault : Client.IO.CloudFolder
	{
		protected Vault(Client.Options.Settings settings)
			: base(settings)
		{
		}

		public abstract long Size { get; }
		public abstract IEnumerable<GlacierJob> GetJobs(GlacierJobTypes type);
		public abstract GlacierJob GetJob(string id);
		public abstract GlacierJob StartInventoryRetrievalJob();
	}
}

namespace TorbeRo.S3Client.Glacier.Archives
{
	public abstract class Archive : Client.IO.CloudFile
	{
		protected Archive(Client.Options.Settings settings)
			: base(settings)
		{
		}

		public abstract string ID { get; }
	}
}
