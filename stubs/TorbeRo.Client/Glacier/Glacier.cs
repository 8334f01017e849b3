// Stand-in for the maker's Glacier client library (see README.md): vaults, archives and jobs, the work handed to
// Glacier's REST API through GlacierClient.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using TorbeRo.Base.Api;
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
			Regions = Enum.GetValues<BucketLocation>().Select(l => (Location: l, Id: CloudRegion.RegionOf(l.ToString())))
				.ToDictionary(r => new GlacierRegion(r.Location), r => new CloudRegion(r.Id, r.Id));
			Account = new GlacierAccount(new GlacierClient(settings), settings.AWSKey, Regions.Values.Select(r => r.Id).ToArray());
		}

		public Dictionary<GlacierRegion, CloudRegion> Regions { get; private set; }

		public new GlacierAccount Account
		{
			get { return (GlacierAccount)base.Account; }
			private set { base.Account = value; }
		}

		public override Client.IO.CloudFolder GetFolder(string path, bool skipResolve)
		{
			return Account.VaultAt(path);
		}
	}

	// The vaults of all regions are its root folders.
	public class GlacierAccount : CloudAccount
	{
		private readonly GlacierClient m_client;

		internal GlacierAccount(GlacierClient client, string friendlyName, string[] regions)
			: base(friendlyName, () => regions.SelectMany(region => client.Json(HttpMethod.Get, region, "vaults").GetProperty("VaultList")
				.EnumerateArray().Select(v => new Vault(client, region, v.GetProperty("VaultName").GetString(), v))).ToList())
		{
			m_client = client;
		}

		public Vault CreateVault(string regionId, string name, string description)
		{
			m_client.Send(HttpMethod.Put, regionId, "vaults/" + name, null, null).Dispose();
			return GetVault(regionId + "/" + name);
		}

		// The vault "region/name", described by the server (which fails for a missing one).
		public Vault GetVault(string path)
		{
			Vault vault = VaultAt(path);
			vault.Describe();
			return vault;
		}

		internal Vault VaultAt(string path)
		{
			string[] parts = path.Split('/');
			if (parts.Length < 2)
				throw new ArgumentException("A vault's path is region/vault: " + path);
			return new Vault(m_client, parts[0], parts[1], null);
		}
	}

	// Starts an inventory job on a vault (Get-Inventory's queue command).
	internal class InventoryCommand : Client.Commands.CloudCommand
	{
		public InventoryCommand(Vault vault)
			: base(CommandType.CommandTypeInventory, vault)
		{
		}

		protected override void Run()
		{
			InventoryRetrievalJob = ((Vault)SourceItem).StartInventoryRetrievalJob();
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

	// Glacier's StatusCode values.
	public enum GlacierJobStatus
	{
		InProgress,
		Succeeded,
		Failed
	}

	// A job as the server described it.
	public class GlacierJob
	{
		private readonly Vault m_vault;

		internal GlacierJob(Vault vault, JsonElement info)
		{
			m_vault = vault;
			Id = info.GetProperty("JobId").GetString();
			CreationDate = info.GetProperty("CreationDate").GetDateTime();
			JsonElement completion;
			if (info.TryGetProperty("CompletionDate", out completion) && completion.ValueKind == JsonValueKind.String)
				CompletionDate = completion.GetDateTime();
			Status = Enum.Parse<GlacierJobStatus>(info.GetProperty("StatusCode").GetString());
			Completed = info.GetProperty("Completed").GetBoolean();
		}

		public string Id { get; private set; }
		public DateTime CreationDate { get; private set; }
		public DateTime? CompletionDate { get; private set; }
		public GlacierJobStatus Status { get; private set; }
		public bool Completed { get; private set; }

		internal static GlacierJob Create(Vault vault, JsonElement info)
		{
			return info.GetProperty("Action").GetString() == "ArchiveRetrieval" ? new RetrievalJob(vault, info) : new GlacierJob(vault, info);
		}

		// The job's vault: its GetJob(Id) gives the job's fresh state.
		public Vault NewFromExisting()
		{
			return m_vault;
		}
	}

	public class RetrievalJob : GlacierJob
	{
		internal RetrievalJob(Vault vault, JsonElement info)
			: base(vault, info)
		{
			ArchiveID = info.GetProperty("ArchiveId").GetString();
		}

		public string ArchiveID { get; private set; }
	}
}

namespace TorbeRo.S3Client.Glacier.Vaults
{
	// A vault: a root folder whose files are the archives its latest inventory lists.
	public class Vault : Client.IO.CloudFolder
	{
		private readonly GlacierClient m_client;
		private readonly string m_region;
		private readonly string m_name;
		private JsonElement? m_info;

		internal Vault(GlacierClient client, string region, string name, JsonElement? info)
			: base(client.Settings)
		{
			m_client = client;
			m_region = region;
			m_name = name;
			m_info = info;
		}

		private string VaultPath
		{
			get { return "vaults/" + m_name; }
		}

		private JsonElement Info
		{
			get
			{
				if (m_info == null)
					Describe();
				return m_info.Value;
			}
		}

		public long Size
		{
			get { return Info.GetProperty("SizeInBytes").GetInt64(); }
		}

		internal void Describe()
		{
			m_info = m_client.Json(HttpMethod.Get, m_region, VaultPath);
		}

		public override string Name()
		{
			return m_name;
		}

		public override string FullName()
		{
			return m_region + "/" + m_name;
		}

		public override ObjectType Type()
		{
			return ObjectType.Container;
		}

		public override DateTime LastModified()
		{
			return Info.GetProperty("CreationDate").GetDateTime().ToLocalTime();
		}

		public override bool Exists()
		{
			using (HttpResponseMessage response = m_client.Send(HttpMethod.Get, m_region, VaultPath, null, null, false))
				return response.IsSuccessStatusCode;
		}

		public override void Delete()
		{
			m_client.Send(HttpMethod.Delete, m_region, VaultPath, null, null).Dispose();
		}

		public override ICloudClientFolder GetParent()
		{
			return null;
		}

		public override ICloudClientFolder CreateFolder(string name)
		{
			throw new NotSupportedException("A Glacier vault holds no folders.");
		}

		internal override void Rename(string newName, SseCustomerKey sourceKey)
		{
			throw new NotSupportedException("A Glacier vault cannot be renamed.");
		}

		protected override IEnumerable<CloudClientItem> LoadItems()
		{
			GlacierJob inventory = GetJobs(GlacierJobTypes.Inventory).Where(j => j.Status == GlacierJobStatus.Succeeded)
				.OrderBy(j => j.CompletionDate).LastOrDefault();
			if (inventory == null)
				return Enumerable.Empty<CloudClientItem>();
			return m_client.Json(HttpMethod.Get, m_region, VaultPath + "/jobs/" + inventory.Id + "/output").GetProperty("ArchiveList")
				.EnumerateArray().Select(a => new Archive(this, a)).ToList();
		}

		// Uploads the file as one archive whose description is its name.
		internal override void PutFile(string name, Client.IO.CloudFile source, CopyMoveOptions options)
		{
			byte[] body;
			using (Stream input = source.OpenRead(options == null ? null : options.SourceSseCustomerKey))
			using (MemoryStream buffer = new MemoryStream())
			{
				input.CopyTo(buffer);
				body = buffer.ToArray();
			}
			Dictionary<string, string> headers = new Dictionary<string, string>
			{
				{ "x-amz-archive-description", name },
				{ "x-amz-sha256-tree-hash", GlacierClient.TreeHash(body) }
			};
			m_client.Send(HttpMethod.Post, m_region, VaultPath + "/archives", body, headers).Dispose();
			m_info = null;
			ClearItems();
		}

		public IEnumerable<GlacierJob> GetJobs(GlacierJobTypes type)
		{
			string action = type == GlacierJobTypes.Inventory ? "InventoryRetrieval" : "ArchiveRetrieval";
			return m_client.Json(HttpMethod.Get, m_region, VaultPath + "/jobs").GetProperty("JobList").EnumerateArray()
				.Where(j => j.GetProperty("Action").GetString() == action).Select(j => GlacierJob.Create(this, j)).ToList();
		}

		public GlacierJob GetJob(string id)
		{
			return GlacierJob.Create(this, m_client.Json(HttpMethod.Get, m_region, VaultPath + "/jobs/" + id));
		}

		public GlacierJob StartInventoryRetrievalJob()
		{
			return GetJob(StartJob(new { Type = "inventory-retrieval" }));
		}

		// Starts an archive-retrieval job, waits until the server completes it and reads its output.
		internal Stream Retrieve(string archiveId)
		{
			GlacierJob job = GetJob(StartJob(new { Type = "archive-retrieval", ArchiveId = archiveId }));
			while (!job.Completed)
			{
				Thread.Sleep(1000);
				job = GetJob(job.Id);
			}
			return new MemoryStream(m_client.Bytes(m_region, VaultPath + "/jobs/" + job.Id + "/output"));
		}

		internal void DeleteArchive(string archiveId)
		{
			m_client.Send(HttpMethod.Delete, m_region, VaultPath + "/archives/" + archiveId, null, null).Dispose();
			m_info = null;
			ClearItems();
		}

		private string StartJob(object request)
		{
			using (HttpResponseMessage response = m_client.Send(HttpMethod.Post, m_region, VaultPath + "/jobs", JsonSerializer.SerializeToUtf8Bytes(request), null))
				return response.Headers.GetValues("x-amz-job-id").First();
		}
	}
}

namespace TorbeRo.S3Client.Glacier.Archives
{
	// An archive as the vault's inventory lists it; its name is its description.
	public class Archive : Client.IO.CloudFile
	{
		private readonly Vault m_vault;
		private readonly JsonElement m_info;

		internal Archive(Vault vault, JsonElement info)
			: base(vault.ConnectionSettings)
		{
			m_vault = vault;
			m_info = info;
		}

		public string ID
		{
			get { return m_info.GetProperty("ArchiveId").GetString(); }
		}

		public override string Name()
		{
			return m_info.GetProperty("ArchiveDescription").GetString();
		}

		public override string FullName()
		{
			return m_vault.FullName() + "/" + Name();
		}

		public override long Size()
		{
			return m_info.GetProperty("Size").GetInt64();
		}

		public override DateTime LastModified()
		{
			return m_info.GetProperty("CreationDate").GetDateTime().ToLocalTime();
		}

		public override void Delete()
		{
			m_vault.DeleteArchive(ID);
		}

		internal override Stream OpenRead(SseCustomerKey sourceKey)
		{
			return m_vault.Retrieve(ID);
		}

		internal override void Rename(string newName, SseCustomerKey sourceKey)
		{
			throw new NotSupportedException("A Glacier archive cannot be renamed.");
		}
	}
}
