// Stand-in for the maker's S3 client library (see README.md): the work is handed to AWSSDK.S3.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Amazon.S3;
using Amazon.S3.Model;
using TorbeRo.Base.Api;
using TorbeRo.Base.HttpUtil;
using TorbeRo.Client;
using TorbeRo.Client.Command;
using TorbeRo.Client.IO;
using TorbeRo.Client.Options;
using TorbeRo.Client.Reporting.Events;
using TorbeRo.Client.Reporting.Headers;
using TorbeRo.Client.Security;
using TorbeRo.S3Client;
using TorbeRo.S3Client.Commands;
using TorbeRo.S3Client.S3;

namespace TorbeRo.S3Client
{
	public enum BucketLocation
	{
		US,
		EU
	}

	public class CloudRegion
	{
		public CloudRegion(string id, string name)
		{
			Id = id;
			Name = name;
		}

		public string Id { get; private set; }
		public string Name { get; private set; }

		// "US" and "EU" are the old names of us-east-1 and eu-west-1; region names are taken as they are.
		internal static string RegionOf(string location)
		{
			return location == "US" ? "us-east-1" : location == "EU" ? "eu-west-1" : location;
		}
	}

	// A connection to an S3 service: its client, its buckets and the bucket location new buckets get.
	public class S3Instance : CloudInstance
	{
		private CloudRegion m_location;

		public S3Instance(Client.Options.Settings settings)
			: base(settings)
		{
			S3Settings = (S3Settings)settings;
			Client = S3Calls.CreateClient(S3Settings);
			Account = new CloudAccount(string.IsNullOrEmpty(S3Settings.ServicePoint) ? S3Settings.AWSKey : S3Settings.AWSKey + "@" + S3Settings.ServicePoint,
				() => S3Calls.Call(Client.ListBucketsAsync()).Buckets.OrEmpty()
					.Select(b => (Client.IO.CloudFolder)new S3Folder(this, b.BucketName, string.Empty, b.CreationDate == null ? DateTime.MinValue : b.CreationDate.Value.ToLocalTime())));
		}

		internal IAmazonS3 Client { get; private set; }
		internal S3Settings S3Settings { get; private set; }

		public void SetBucketLocation(string location)
		{
			m_location = new CloudRegion(location, CloudRegion.RegionOf(location));
		}

		public CloudRegion GetBucketLocation()
		{
			return m_location;
		}

		// "bucket/dir/sub": the folder for that key prefix.
		public Client.IO.CloudFolder ResolvePath(string path)
		{
			string[] parts = path.Trim('/').Split(new[] { '/' }, 2);
			return new S3Folder(this, parts[0], parts.Length == 1 ? string.Empty : parts[1].TrimEnd('/') + "/", DateTime.MinValue);
		}

		public override Client.IO.CloudFolder GetFolder(string path, bool skipResolve)
		{
			return ResolvePath(path);
		}

		// Whether a server-side copy can reach objects of other.
		internal bool SameService(S3Instance other)
		{
			return other.S3Settings.ServicePoint == S3Settings.ServicePoint && other.S3Settings.AWSKey == S3Settings.AWSKey;
		}
	}

	public class S3Service
	{
		private readonly S3Instance m_instance;

		internal S3Service(S3Instance instance)
		{
			m_instance = instance;
		}

		// us-east-1 is the default location and is not named in the request.
		public void CreateBucket(string name, string location)
		{
			PutBucketRequest request = new PutBucketRequest { BucketName = name, UseClientRegion = false };
			if (location != "us-east-1")
				request.BucketRegionName = location;
			S3Calls.Call(m_instance.Client.PutBucketAsync(request));
		}

		public void DeleteBucket(string name)
		{
			S3Calls.Call(m_instance.Client.DeleteBucketAsync(name));
		}
	}

	public static class S3ServiceFactory
	{
		public static S3Service Create(S3Instance instance)
		{
			return new S3Service(instance);
		}
	}
}

namespace TorbeRo.Client.IO
{
	// A folder inside a bucket; Bucket is the bucket's root folder.
	public abstract class BucketFolder : CloudFolder
	{
		protected BucketFolder(Options.Settings settings)
			: base(settings)
		{
		}

		public abstract ICloudClientFolder Bucket { get; }
	}

	public class DomainPolicy
	{
		public bool Has { get; set; }
		public object Header { get; set; }
	}

	public class DomainHeader
	{
		public string Domain { get; set; }
	}
}

namespace TorbeRo.Client
{
	// An S3 "folder": the keys under a prefix, with "/" as the delimiter; the bucket itself has the prefix "".
	public class S3Folder : BucketFolder, IS3Item
	{
		private readonly DateTime m_created;

		internal S3Folder(S3Instance instance, string bucket, string prefix, DateTime created)
			: base(instance.Settings)
		{
			Instance = instance;
			BucketName = bucket;
			Key = prefix;
			m_created = created;
		}

		public S3Instance Instance { get; private set; }
		public string BucketName { get; private set; }
		// The key prefix: "" for the bucket itself, "dir/" for a folder.
		public string Key { get; private set; }

		private bool IsRoot
		{
			get { return Key.Length == 0; }
		}

		public override ICloudClientFolder Bucket
		{
			get { return IsRoot ? this : new S3Folder(Instance, BucketName, string.Empty, DateTime.MinValue); }
		}

		public override string Name()
		{
			return IsRoot ? BucketName : Key.TrimEnd('/').Split('/').Last();
		}

		public override string FullName()
		{
			return (BucketName + "/" + Key).TrimEnd('/');
		}

		public override ObjectType Type()
		{
			return IsRoot ? ObjectType.Bucket : ObjectType.Folder;
		}

		public override DateTime LastModified()
		{
			return m_created;
		}

		public override bool Exists()
		{
			if (!IsRoot)
				return S3Calls.List(Instance, BucketName, Key, null).Any(r => r.KeyCount > 0);
			return S3Calls.IfExists(() => S3Calls.Call(Instance.Client.HeadBucketAsync(new HeadBucketRequest { BucketName = BucketName }))) != null;
		}

		// Every object under the prefix; the bucket itself too when this is its root.
		public override void Delete()
		{
			foreach (ListObjectsV2Response page in S3Calls.List(Instance, BucketName, Key, null).ToList())
			{
				if (page.S3Objects.OrEmpty().Any())
					S3Calls.Call(Instance.Client.DeleteObjectsAsync(new DeleteObjectsRequest { BucketName = BucketName, Objects = page.S3Objects.Select(o => new KeyVersion { Key = o.Key }).ToList() }));
			}
			if (IsRoot)
				S3Calls.Call(Instance.Client.DeleteBucketAsync(BucketName));
		}

		public override ICloudClientFolder GetParent()
		{
			string parent = Key.TrimEnd('/');
			parent = parent.Contains('/') ? parent.Substring(0, parent.LastIndexOf('/') + 1) : string.Empty;
			return new S3Folder(Instance, BucketName, parent, DateTime.MinValue);
		}

		// The zero-byte "prefix/name/" object.
		public override ICloudClientFolder CreateFolder(string name)
		{
			S3Calls.Call(Instance.Client.PutObjectAsync(new PutObjectRequest { BucketName = BucketName, Key = Key + name + "/", ContentBody = string.Empty }));
			ClearItems();
			return new S3Folder(Instance, BucketName, Key + name + "/", DateTime.MinValue);
		}

		protected override IEnumerable<CloudClientItem> LoadItems()
		{
			List<ListObjectsV2Response> pages = S3Calls.List(Instance, BucketName, Key, "/").ToList();
			return pages.SelectMany(p => p.CommonPrefixes.OrEmpty()).Select(p => (CloudClientItem)new S3Folder(Instance, BucketName, p, DateTime.MinValue))
				.Concat(pages.SelectMany(p => p.S3Objects.OrEmpty()).Where(o => o.Key != Key).Select(o => new CloudBlob(Instance, BucketName, o)));
		}

		// Every object under the prefix, folder markers included.
		internal IEnumerable<CloudBlob> AllObjects()
		{
			return S3Calls.List(Instance, BucketName, Key, null).SelectMany(p => p.S3Objects.OrEmpty()).Select(o => new CloudBlob(Instance, BucketName, o)).ToList();
		}

		// Uploads source as "prefix/name", or copies it on the server when it is an object of the same service. As
		// Set-CloudOption asks, an object written over keeps its headers or its grants, and a server-side copy takes the
		// source's grants.
		internal override void PutFile(string name, Client.IO.CloudFile source, CopyMoveOptions options)
		{
			S3SpecificArguments s3 = options == null ? null : options.SpecificArguments as S3SpecificArguments;
			SseCustomerKey destinationKey = s3 == null ? null : s3.DestinationSseCustomerKey;
			CopyMoveOptions keep = GlobalOptions.Instance.CopyMoveOptions;
			GetObjectMetadataResponse existing = keep.KeepExistingHeaders ? S3Calls.IfExists(() => S3Calls.Head(Instance, BucketName, Key + name, destinationKey)) : null;
			CloudClientACL grants = keep.DoNotChangePermissionsForExisting ? S3Calls.IfExists(() => S3Calls.LoadAcl(Instance, BucketName, Key + name)) : null;
			CloudBlob blob = source as CloudBlob;
			if (blob != null && blob.Instance.SameService(Instance))
				S3Calls.CopyObject(blob, BucketName, Key + name, options == null ? null : options.SourceSseCustomerKey, destinationKey, keep.KeepExistingPemissionsOnCloudCopy, existing,
					r => S3Calls.Apply(r, options == null ? null : options.Headers, s3));
			else
				S3Calls.Upload(this, Key + name, name, source, options == null ? null : options.SourceSseCustomerKey, existing, options == null ? null : options.Headers, s3);
			if (grants != null)
				grants.Save();
			ClearItems();
		}

		// Copies every object under the prefix to the new prefix, then deletes the old ones.
		internal override void Rename(string newName, SseCustomerKey sourceKey)
		{
			string parent = ((S3Folder)GetParent()).Key;
			foreach (CloudBlob blob in AllObjects())
			{
				S3Calls.CopyObject(blob, BucketName, parent + newName + "/" + blob.Key.Substring(Key.Length), sourceKey, sourceKey, true, null, null);
				blob.Delete();
			}
		}
	}
}

namespace TorbeRo.S3Client.S3
{
	// The S3 file: an object as the listing gave it.
	public class CloudBlob : Client.IO.CloudFile, ICloudClientFileS3, IS3Item
	{
		private readonly S3Object m_object;

		internal CloudBlob(S3Instance instance, string bucket, S3Object obj)
			: base(instance.Settings)
		{
			Instance = instance;
			BucketName = bucket;
			m_object = obj;
		}

		public S3Instance Instance { get; private set; }
		public string BucketName { get; private set; }

		public string Key
		{
			get { return m_object.Key; }
		}

		// The SSE-C key LoadHeaders reads the object with.
		public SseCustomerKey DestinationSseCustomerKey { get; set; }
		public HttpFileHeaders Headers { get; protected set; }

		public override string Name()
		{
			return Key.Substring(Key.TrimEnd('/').LastIndexOf('/') + 1);
		}

		public override string FullName()
		{
			return BucketName + "/" + Key;
		}

		public override long Size()
		{
			return m_object.Size ?? 0;
		}

		public override DateTime LastModified()
		{
			return m_object.LastModified == null ? DateTime.MinValue : m_object.LastModified.Value.ToLocalTime();
		}

		public StorageClass GetStorageClass()
		{
			return S3Calls.ToStorageClass(m_object.StorageClass ?? S3StorageClass.Standard);
		}

		public override void Delete()
		{
			S3Calls.Call(Instance.Client.DeleteObjectAsync(BucketName, Key));
		}

		internal override Stream OpenRead(SseCustomerKey sourceKey)
		{
			GetObjectRequest request = new GetObjectRequest { BucketName = BucketName, Key = Key };
			S3Calls.CustomerKey(sourceKey, (method, base64) => { request.ServerSideEncryptionCustomerMethod = method; request.ServerSideEncryptionCustomerProvidedKey = base64; });
			return S3Calls.Call(Instance.Client.GetObjectAsync(request)).ResponseStream;
		}

		internal override void Rename(string newName, SseCustomerKey sourceKey)
		{
			S3Calls.CopyObject(this, BucketName, Key.Substring(0, Key.Length - Name().Length) + newName, sourceKey, sourceKey, true, null, null);
			Delete();
		}

		// The object's headers as the server gives them: system ones, and x-amz-meta-* as user ones.
		public void LoadHeaders()
		{
			Headers = S3Calls.ReadHeaders(S3Calls.Head(Instance, BucketName, Key, DestinationSseCustomerKey));
		}
	}

	// Headers, storage class, encryption or permissions of an object; of a folder: of every object under it.
	internal class S3ObjectCommand : BaseCommand
	{
		private readonly CommandType m_type;
		private readonly Action<CloudBlob> m_work;
		private readonly Action m_folderWork;

		public S3ObjectCommand(CommandType type, ICloudFileSystemEntry item, Action<CloudBlob> work, Action folderWork = null)
			: base(item is S3Folder ? CommandType.Enumerate : type, item)
		{
			m_type = type;
			m_work = work;
			m_folderWork = folderWork;
		}

		protected override void Run()
		{
			S3Folder folder = SourceItem as S3Folder;
			if (folder == null)
			{
				m_work((CloudBlob)SourceItem);
				return;
			}
			if (m_folderWork != null)
				m_folderWork();
			Queue.AddRange(folder.AllObjects().Select(o => new S3ObjectCommand(m_type, o, m_work)));
		}
	}

	// The commands of the S3 operations (headers, storage class, encryption, permissions).
	internal static class S3Commands
	{
		public static BaseCommand Create(SingleCommandEventArgs args, ICloudFileSystemEntry item)
		{
			if (!(item is S3Folder || item is CloudBlob))
				return null;
			switch (args.CommandType)
			{
				case CommandType.SetHeaders:
					MfuSetHeaders set = (MfuSetHeaders)args.Argument;
					return new S3ObjectCommand(args.CommandType, item, b => S3Calls.CopyObject(b, b.BucketName, b.Key, set.SseOptions.SourceKey, set.SseOptions.DestinationKey, true, null,
						r => S3Calls.Apply(r, set.Headers, null)));
				case CommandType.CommandTypeSetObjectStorageClass:
					UpdateStorageClassCommandArgs storage = (UpdateStorageClassCommandArgs)args.Argument;
					return new S3ObjectCommand(args.CommandType, item, b => S3Calls.CopyObject(b, b.BucketName, b.Key, storage.CommandCommonArgs.SourceSseCustomerKey,
						storage.CommandCommonArgs.DestinationSseCustomerKey, true, null, r => r.StorageClass = S3Calls.ToS3(storage.StorageClass)));
				case CommandType.CommandTypeSetObjectServerSideEncryption:
					UpdateServerSideEncryptionCommandArgs sseArgs = (UpdateServerSideEncryptionCommandArgs)args.Argument;
					SseCustomerKey destinationKey = sseArgs.CommandCommonArgs.DestinationSseCustomerKey;
					return new S3ObjectCommand(args.CommandType, item, b => S3Calls.CopyObject(b, b.BucketName, b.Key, sseArgs.CommandCommonArgs.SourceSseCustomerKey, destinationKey, true, null,
						r => r.ServerSideEncryptionMethod = sseArgs.ServerSideEncryption == ServerSideEncryption.AES256 && destinationKey == null ? ServerSideEncryptionMethod.AES256 : null));
				case CommandType.GrantPermission:
					// The item's own list, as the cmdlet changed it, goes to every object under it; a bucket's own list
					// is not an object under it.
					CloudClientACL acl = ((ICloudClientFolderItem)item).GetPermissions();
					S3Folder folder = item as S3Folder;
					return new S3ObjectCommand(args.CommandType, item, b => S3Calls.SaveAcl(b.Instance, b.BucketName, b.Key, acl),
						folder != null && folder.Key.Length == 0 ? () => acl.Save() : (Action)null);
				default:
					return null;
			}
		}
	}
}
