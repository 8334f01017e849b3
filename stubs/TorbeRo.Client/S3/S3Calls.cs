// Stand-in for the maker's S3 client library (see README.md): the requests the S3 items make, handed to AWSSDK.S3.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
using TorbeRo.Base.HttpUtil;
using TorbeRo.Client;
using TorbeRo.Client.Options;
using TorbeRo.Client.Security;
using TorbeRo.Core.TransferManagement;

namespace TorbeRo.S3Client.S3
{
	internal static class S3Calls
	{
		private static readonly Dictionary<StorageClass, S3StorageClass> s_classes = new Dictionary<StorageClass, S3StorageClass>
		{
			{ StorageClass.Standard, S3StorageClass.Standard },
			{ StorageClass.ReducedRedundancy, S3StorageClass.ReducedRedundancy },
			{ StorageClass.Infrequent, S3StorageClass.StandardInfrequentAccess },
			{ StorageClass.OneZone, S3StorageClass.OneZoneInfrequentAccess },
			{ StorageClass.Glacier, S3StorageClass.Glacier }
		};

		// The client for the settings: endpoint, request style, retries; the proxy and certificate check are the HTTP
		// factory's. AWSSDK.S3 4 signs with Signature Version 4 only, so SignatureVersion 2 has no knob.
		public static IAmazonS3 CreateClient(S3Settings settings)
		{
			AmazonS3Config config = new AmazonS3Config
			{
				ServiceURL = (settings.UseSSL ? "https://" : "http://") + (string.IsNullOrEmpty(settings.ServicePoint) ? "s3.amazonaws.com" : settings.ServicePoint),
				ForcePathStyle = settings.RequestStyle == RequestStyle.Path,
				MaxErrorRetry = GlobalOptions.Instance.GeneralOptions.RetryAttempts,
				HttpClientFactory = new HttpFactory()
			};
			return new AmazonS3Client(settings.AWSKey, settings.AWSSecret, config);
		}

		public static T Call<T>(Task<T> task)
		{
			return task.GetAwaiter().GetResult();
		}

		public static IEnumerable<T> OrEmpty<T>(this IEnumerable<T> list)
		{
			return list ?? Enumerable.Empty<T>();
		}

		// The listing pages of the keys under prefix; with a delimiter, the keys below the next "/" come as prefixes.
		public static IEnumerable<ListObjectsV2Response> List(S3Instance instance, string bucket, string prefix, string delimiter)
		{
			ListObjectsV2Request request = new ListObjectsV2Request { BucketName = bucket, Prefix = prefix, Delimiter = delimiter };
			ListObjectsV2Response page;
			do
			{
				page = Call(instance.Client.ListObjectsV2Async(request));
				request.ContinuationToken = page.NextContinuationToken;
				yield return page;
			}
			while (page.IsTruncated == true);
		}

		public static GetObjectMetadataResponse Head(S3Instance instance, string bucket, string key, SseCustomerKey sseKey)
		{
			GetObjectMetadataRequest request = new GetObjectMetadataRequest { BucketName = bucket, Key = key };
			if (sseKey != null)
			{
				request.ServerSideEncryptionCustomerMethod = ServerSideEncryptionCustomerMethod.AES256;
				request.ServerSideEncryptionCustomerProvidedKey = sseKey.Base64;
			}
			return Call(instance.Client.GetObjectMetadataAsync(request));
		}

		public static HttpFileHeaders ReadHeaders(GetObjectMetadataResponse head)
		{
			HttpFileHeaders headers = new HttpFileHeaders();
			Action<string, string, bool> add = (name, value, system) =>
			{
				if (!string.IsNullOrEmpty(value))
					headers[name] = new HttpFileHeader(name, value, system);
			};
			foreach (string name in head.Headers.Keys)
				add(name, head.Headers[name], true);
			add("Content-Length", head.ContentLength.ToString(), true);
			add("ETag", head.ETag, true);
			add("Last-Modified", head.LastModified == null ? null : head.LastModified.Value.ToUniversalTime().ToString("R"), true);
			add(HttpFileHeader.Key.StorageClass, head.StorageClass == null ? null : head.StorageClass.Value, true);
			add(HttpFileHeader.Key.ServerSideEncryption, head.ServerSideEncryptionMethod == null ? null : head.ServerSideEncryptionMethod.Value, true);
			add("x-amz-server-side-encryption-customer-algorithm", head.ServerSideEncryptionCustomerMethod == null ? null : head.ServerSideEncryptionCustomerMethod.Value, true);
			add("x-amz-website-redirect-location", head.WebsiteRedirectLocation, true);
			foreach (string name in head.Metadata.Keys)
				add(name, head.Metadata[name], false);
			return headers;
		}

		// Copies source to bucket/key on the server keeping its headers, metadata, storage class and encryption (an
		// SSE-C object is read with sourceKey; the copy is written with destinationKey); change then alters the copy.
		public static void CopyObject(CloudBlob source, string bucket, string key, SseCustomerKey sourceKey, SseCustomerKey destinationKey, Action<CopyObjectRequest> change)
		{
			GetObjectMetadataResponse head = Head(source.Instance, source.BucketName, source.Key, sourceKey);
			CopyObjectRequest request = new CopyObjectRequest
			{
				SourceBucket = source.BucketName,
				SourceKey = source.Key,
				DestinationBucket = bucket,
				DestinationKey = key,
				MetadataDirective = S3MetadataDirective.REPLACE,
				StorageClass = head.StorageClass,
				ServerSideEncryptionMethod = destinationKey == null ? head.ServerSideEncryptionMethod : null,
				WebsiteRedirectLocation = head.WebsiteRedirectLocation
			};
			foreach (string name in head.Headers.Keys.Where(n => !string.Equals(n, "Content-Length", StringComparison.OrdinalIgnoreCase)))
				request.Headers[name] = head.Headers[name];
			foreach (string name in head.Metadata.Keys)
				request.Metadata[name] = head.Metadata[name];
			if (sourceKey != null)
			{
				request.CopySourceServerSideEncryptionCustomerMethod = ServerSideEncryptionCustomerMethod.AES256;
				request.CopySourceServerSideEncryptionCustomerProvidedKey = sourceKey.Base64;
			}
			if (destinationKey != null)
			{
				request.ServerSideEncryptionCustomerMethod = ServerSideEncryptionCustomerMethod.AES256;
				request.ServerSideEncryptionCustomerProvidedKey = destinationKey.Base64;
			}
			if (change != null)
				change(request);
			Call(source.Instance.Client.CopyObjectAsync(request));
		}

		// Uploads source's bytes as folder's key (Content-Type by the name's extension unless the headers give one); in
		// parts of ChunkSizeKB when chunks are on and the file is larger.
		public static void Upload(S3Folder folder, string key, string name, Client.IO.CloudFile source, SseCustomerKey sourceKey, HttpFileHeaders headers, S3SpecificArguments s3)
		{
			AdvancedOptions advanced = GlobalOptions.Instance.AdvancedOptions;
			long partSize = advanced.ChunkSizeKB * 1024;
			using (Stream input = Seekable(source.OpenRead(sourceKey)))
			using (TransferUtility transfer = new TransferUtility(folder.Instance.Client, new TransferUtilityConfig { MinSizeBeforePartUpload = advanced.UseChunks ? partSize : long.MaxValue }))
			{
				TransferUtilityUploadRequest request = new TransferUtilityUploadRequest { BucketName = folder.BucketName, Key = key, InputStream = input, PartSize = partSize, AutoCloseStream = false };
				request.Headers.ContentType = Client.Settings.MimeContentTypeProvider.GetContentType(name);
				S3StorageClass storageClass = null;
				ServerSideEncryptionMethod sse = null;
				Apply(headers, s3, request.Headers, request.Metadata, ref storageClass, ref sse);
				request.StorageClass = storageClass;
				request.ServerSideEncryptionMethod = sse;
				if (s3 != null && s3.DestinationSseCustomerKey != null)
				{
					request.ServerSideEncryptionCustomerMethod = ServerSideEncryptionCustomerMethod.AES256;
					request.ServerSideEncryptionCustomerProvidedKey = s3.DestinationSseCustomerKey.Base64;
				}
				transfer.UploadAsync(request).GetAwaiter().GetResult();
			}
		}

		// A stream whose length is known: a downloaded one goes through a temporary file first.
		private static Stream Seekable(Stream stream)
		{
			if (stream.CanSeek)
				return stream;
			Stream copy = new FileStream(Path.GetTempFileName(), FileMode.Open, FileAccess.ReadWrite, FileShare.None, 81920, FileOptions.DeleteOnClose);
			using (stream)
			{
				stream.CopyTo(copy);
			}
			copy.Position = 0;
			return copy;
		}

		public static void Apply(CopyObjectRequest request, HttpFileHeaders headers, S3SpecificArguments s3)
		{
			S3StorageClass storageClass = request.StorageClass;
			ServerSideEncryptionMethod sse = request.ServerSideEncryptionMethod;
			Apply(headers, s3, request.Headers, request.Metadata, ref storageClass, ref sse);
			request.StorageClass = storageClass;
			request.ServerSideEncryptionMethod = sse;
		}

		// What the user asks of an object: x-amz-meta-* headers become metadata, storage class and SSE headers their
		// own settings, the rest plain headers; then the S3 arguments' storage class and SSE.
		private static void Apply(HttpFileHeaders source, S3SpecificArguments s3, HeadersCollection headers, MetadataCollection metadata, ref S3StorageClass storageClass, ref ServerSideEncryptionMethod sse)
		{
			foreach (HttpFileHeader header in source == null ? Enumerable.Empty<HttpFileHeader>() : source.Values)
			{
				if (header.Name.StartsWith("x-amz-meta-", StringComparison.OrdinalIgnoreCase))
					metadata[header.Name] = header.Value;
				else if (string.Equals(header.Name, HttpFileHeader.Key.StorageClass, StringComparison.OrdinalIgnoreCase))
					storageClass = ParseStorageClass(header.Value);
				else if (string.Equals(header.Name, HttpFileHeader.Key.ServerSideEncryption, StringComparison.OrdinalIgnoreCase))
					sse = ServerSideEncryptionMethod.FindValue(header.Value);
				else
					headers[header.Name] = header.Value;
			}
			if (s3 != null && s3.StorageClass != null)
				storageClass = ToS3(s3.StorageClass.Value);
			if (s3 != null && s3.GetSseParameters() != null && s3.GetSseParameters().ServerSideEncryption == ServerSideEncryption.AES256)
				sse = ServerSideEncryptionMethod.AES256;
		}

		// A storage class by its S3 name (STANDARD_IA) or its name here (Infrequent).
		private static S3StorageClass ParseStorageClass(string value)
		{
			StorageClass named;
			return Enum.TryParse(value, true, out named) ? ToS3(named) : S3StorageClass.FindValue(value.ToUpperInvariant());
		}

		public static S3StorageClass ToS3(StorageClass storageClass)
		{
			return s_classes[storageClass];
		}

		public static StorageClass ToStorageClass(S3StorageClass storageClass)
		{
			return s_classes.FirstOrDefault(c => c.Value.Value == storageClass.Value).Key;
		}

		// The grants of an object ("" = the bucket), one entry per grantee; a user the server names by id only is
		// shown by the owner's display name when it is the owner.
		public static CloudClientACL LoadAcl(S3Instance instance, string bucket, string key)
		{
			List<S3Grant> grants;
			Owner owner;
			if (key.Length == 0)
			{
				GetBucketAclResponse response = Call(instance.Client.GetBucketAclAsync(new GetBucketAclRequest { BucketName = bucket }));
				grants = response.Grants;
				owner = response.Owner;
			}
			else
			{
				GetObjectAclResponse response = Call(instance.Client.GetObjectAclAsync(new GetObjectAclRequest { BucketName = bucket, Key = key }));
				grants = response.Grants;
				owner = response.Owner;
			}

			List<CloudClientACE> aces = new List<CloudClientACE>();
			foreach (S3Grant grant in grants.OrEmpty())
			{
				S3Grantee grantee = grant.Grantee;
				string name = grantee.DisplayName ?? grantee.EmailAddress ?? grantee.URI
					?? (owner != null && owner.Id == grantee.CanonicalUser && owner.DisplayName != null ? owner.DisplayName : grantee.CanonicalUser);
				CloudClientACE ace = aces.FirstOrDefault(a => a.UserName == name);
				if (ace == null)
				{
					ace = new CloudClientACE(new CloudPrincipal(name, grantee.CanonicalUser, grantee.Type == GranteeType.Group));
					aces.Add(ace);
				}
				string permission = grant.Permission.Value;
				ace.FullControl |= permission == "FULL_CONTROL";
				ace.Read |= permission == "READ";
				ace.Write |= permission == "WRITE";
				ace.ReadACP |= permission == "READ_ACP";
				ace.WriteACP |= permission == "WRITE_ACP";
			}
			return new CloudClientACL(aces, acl => SaveAcl(instance, bucket, key, acl));
		}

		// Writes the list as the object's ("" = the bucket's) grants, in the x-amz-grant-* headers; the owner stays. A
		// grantee is a group by its URI, a user by canonical id, or else by e-mail.
		public static void SaveAcl(S3Instance instance, string bucket, string key, CloudClientACL acl)
		{
			Func<Func<CloudClientACE, bool>, string> grantees = has =>
			{
				string list = string.Join(", ", acl.Where(has).Select(a => a.Principal.IsGroup || a.UserName.Contains("://") ? "uri=\"" + a.UserName + "\""
					: a.Principal.Id != null ? "id=\"" + a.Principal.Id + "\"" : "emailAddress=\"" + a.UserName + "\""));
				return list.Length == 0 ? null : list;
			};
			if (key.Length == 0)
				Call(instance.Client.PutBucketAclAsync(new PutBucketAclRequest
				{
					BucketName = bucket, GrantFullControl = grantees(a => a.FullControl), GrantRead = grantees(a => a.Read), GrantWrite = grantees(a => a.Write),
					GrantReadACP = grantees(a => a.ReadACP), GrantWriteACP = grantees(a => a.WriteACP)
				}));
			else
				Call(instance.Client.PutObjectAclAsync(new PutObjectAclRequest
				{
					BucketName = bucket, Key = key, GrantFullControl = grantees(a => a.FullControl), GrantRead = grantees(a => a.Read), GrantWrite = grantees(a => a.Write),
					GrantReadACP = grantees(a => a.ReadACP), GrantWriteACP = grantees(a => a.WriteACP)
				}));
		}

		// The HTTP client with the saved proxy and the certificate check of ConfigHelper.
		private class HttpFactory : HttpClientFactory
		{
			public override HttpClient CreateHttpClient(IClientConfig clientConfig)
			{
				return new HttpClient(ConfigHelper.CreateHandler()) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
			}

			// The SDK shares clients between configurations with the same string: these settings must be part of it.
			public override string GetConfigUniqueString(IClientConfig clientConfig)
			{
				ProxyOptions proxy = GlobalOptions.Instance.Proxy;
				return string.Join("|", base.GetConfigUniqueString(clientConfig), proxy.IsAutoProxy, proxy.UseAutoProxyScript, proxy.ProxyServerAddress,
					proxy.ProxyServerPort, proxy.UseProxyServerAuthentication, proxy.ProxyServerUsername, proxy.ProxyServerPassword, ConfigHelper.IgnoreSSL);
			}
		}
	}
}
