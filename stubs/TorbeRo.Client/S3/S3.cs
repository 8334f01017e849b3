// Stand-in for the maker's S3 client library (see README.md): the work is handed to AWSSDK.S3.
using System;
using System.Collections.Generic;
using System.IO;
using TorbeRo.Base.Api;
using TorbeRo.Base.HttpUtil;
using TorbeRo.Client;
using TorbeRo.Client.Command;
using TorbeRo.Client.IO;
using TorbeRo.Client.Options;
using TorbeRo.Client.Reporting.Events;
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
	}

	public class S3Instance : CloudInstance
	{
		public S3Instance(Client.Options.Settings settings)
			: base(settings)
		{
		}

		public void SetBucketLocation(string location)
		{
			throw new NotSupportedException("S3 comes with the S3 issue.");
		}

		public CloudRegion GetBucketLocation()
		{
			throw new NotSupportedException("S3 comes with the S3 issue.");
		}

		public Client.IO.CloudFolder ResolvePath(string path)
		{
			throw new NotSupportedException("S3 comes with the S3 issue.");
		}

		public override Client.IO.CloudFolder GetFolder(string path, bool skipResolve)
		{
			return ResolvePath(path);
		}
	}

	public class S3Service
	{
		public void CreateBucket(string name, string location)
		{
			throw new NotSupportedException("S3 comes with the S3 issue.");
		}

		public void DeleteBucket(string name)
		{
			throw new NotSupportedException("S3 comes with the S3 issue.");
		}
	}

	public static class S3ServiceFactory
	{
		public static S3Service Create(S3Instance instance)
		{
			return new S3Service();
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
	public abstract class S3Folder : BucketFolder
	{
		protected S3Folder(Options.Settings settings)
			: base(settings)
		{
		}
	}
}

namespace TorbeRo.S3Client.S3
{
	public abstract class CloudBlob : Client.IO.CloudFile, ICloudClientFileS3
	{
		protected CloudBlob(Client.Options.Settings settings)
			: base(settings)
		{
		}

		public SseCustomerKey DestinationSseCustomerKey { get; set; }
		public HttpFileHeaders Headers { get; protected set; }

		public abstract StorageClass GetStorageClass();
		public abstract void LoadHeaders();
	}

	// The commands of the S3 operations (headers, storage class, encryption, permissions).
	internal static class S3Commands
	{
		public static BaseCommand Create(SingleCommandEventArgs args, Client.Command.ICloudFileSystemEntry item)
		{
			throw new NotSupportedException(args.CommandType + " comes with the S3 issue.");
		}
	}
}
