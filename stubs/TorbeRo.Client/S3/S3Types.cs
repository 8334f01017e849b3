// Stand-in for the maker's S3 client library (see README.md): the S3 option and argument types.
using System;
using TorbeRo.Client.Command;
using TorbeRo.Client.Operations;

namespace TorbeRo.S3Client.S3
{
	public enum StorageClass
	{
		Standard,
		ReducedRedundancy,
		Glacier,
		Infrequent,
		OneZone
	}

	public enum ServerSideEncryption
	{
		None,
		Amazon_SSE,
		NonEncrypted = None,
		AES256 = Amazon_SSE
	}

	// A customer-provided 256-bit key (SSE-C).
	public class SseCustomerKey
	{
		public SseCustomerKey(byte[] key)
		{
			Key = key;
		}

		public byte[] Key { get; private set; }

		public string Base64
		{
			get { return Convert.ToBase64String(Key); }
		}
	}

	public class SseArguments
	{
		public ServerSideEncryption ServerSideEncryption { get; private set; }

		public void SetServerSideEncryption(ServerSideEncryption sse)
		{
			ServerSideEncryption = sse;
		}
	}

	// What an S3 destination takes beside the headers.
	public class S3SpecificArguments : SpecificArguments
	{
		private SseArguments m_sse;

		public StorageClass? StorageClass { get; set; }
		public SseCustomerKey DestinationSseCustomerKey { get; set; }
		public SseCustomerKey SourceSseCustomerKey { get; set; }

		public void SetSseParameters(SseArguments sse)
		{
			m_sse = sse;
		}

		public SseArguments GetSseParameters()
		{
			return m_sse;
		}
	}
}

namespace TorbeRo.Client.Operations
{
	public interface ITaskController
	{
		S3Client.S3.ServerSideEncryption ServerSideEncryption { get; set; }
	}

	public class EmptyTaskController : ITaskController
	{
		public S3Client.S3.ServerSideEncryption ServerSideEncryption { get; set; }
	}

	public class CloudCommonArgs
	{
		public S3Client.S3.SseCustomerKey SourceSseCustomerKey { get; set; }
		public S3Client.S3.SseCustomerKey DestinationSseCustomerKey { get; set; }
		public ITaskController Owner { get; set; }
	}
}

namespace TorbeRo.S3Client.Commands
{
	public class UpdateStorageClassCommandArgs
	{
		public UpdateStorageClassCommandArgs(S3.StorageClass storageClass)
		{
			StorageClass = storageClass;
		}

		public S3.StorageClass StorageClass { get; private set; }
		public CloudCommonArgs CommandCommonArgs { get; set; }
	}

	public class UpdateServerSideEncryptionCommandArgs
	{
		public UpdateServerSideEncryptionCommandArgs(S3.ServerSideEncryption sse)
		{
			ServerSideEncryption = sse;
		}

		public S3.ServerSideEncryption ServerSideEncryption { get; private set; }
		public CloudCommonArgs CommandCommonArgs { get; set; }
	}
}
