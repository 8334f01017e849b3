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

		// The client for the settings: endpoint, request style; the proxy and certificate check are the HTTP factory's.
		// The queue retries a failed command, so the client does not. AWSSDK.S3 4 signs with Signature Version 4 only,
		// so SignatureVersion 2 has no knob.
		public static IAmazonS3 CreateClient(S3Settings settings)
		{
			AmazonS3Config config = new AmazonS3Config
			{
				ServiceURL = (settings.UseSSL ? "https://" : "http://") + (string.IsNullOrEmpty(settings.ServicePoint) ? "s3.amazonaws.com" : settings.ServicePoint),
				ForcePathStyle = settings.RequestStyle == RequestStyle.Path,
				MaxErrorRetry = 0,
				HttpClientFactory = new HttpFactory()
			};
			return new AmazonS3Client(settings.AWSKey, settings.AWSSecret, config);
		}

		public static T Call<T>(Task<T> task)
		{
			return task.GetAwaiter().GetResult();
		}

		// What read gives, or null when there is no such object or bucket.
		public static T IfExists<T>(Func<T> read) where T : class
		{
			try
			{
				return read();
			}
			catch (AmazonS3Exception ex) when (ex.StatusCode == System.Net.HttpStatusCode.NotFound)
			{
				return null;
			}
		}

		// Sets the SSE-C method and key through set, when there is a key.
		public static void CustomerKey(SseCustomerKey key, Action<ServerSideEncryptionCustomerMethod, string> set)
		{
			if (key != null)
				set(ServerSideEncryptionCustomerMethod.AES256, key.Base64);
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
			CustomerKey(sseKey, (method, base64) => { request.ServerSideEncryptionCustomerMethod = method; request.ServerSideEncryptionCustomerProvidedKey = base64; });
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
		// SSE-C object is read with sourceKey; the copy is written with destinationKey), and its grants when keepGrants is
		// set; the headers and metadata are those of kept instead, when given. change then alters the copy.
		public static void CopyObject(CloudBlob source, string bucket, string key, SseCustomerKey sourceKey, SseCustomerKey destinationKey, bool keepGrants,
			GetObjectMetadataResponse kept, Action<CopyObjectRequest> change)
		{
			GetObjectMetadataResponse head = Head(source.Instance, source.BucketName, source.Key, sourceKey);
			CloudClientACL grants = keepGrants ? LoadAcl(source.Instance, source.BucketName, source.Key) : null;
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
			KeepHeaders(kept ?? head, request.Headers, request.Metadata);
			CustomerKey(sourceKey, (method, base64) => { request.CopySourceServerSideEncryptionCustomerMethod = method; request.CopySourceServerSideEncryptionCustomerProvidedKey = base64; });
			CustomerKey(destinationKey, (method, base64) => { request.ServerSideEncryptionCustomerMethod = method; request.ServerSideEncryptionCustomerProvidedKey = base64; });
			if (change != null)
				change(request);
			Call(source.Instance.Client.CopyObjectAsync(request));
			if (grants != null)
				SaveAcl(source.Instance, bucket, key, grants);
		}

		// The headers (but Content-Length) and metadata of head, onto a request.
		private static void KeepHeaders(GetObjectMetadataResponse head, HeadersCollection headers, MetadataCollection metadata)
		{
			foreach (string name in head.Headers.Keys.Where(n => !string.Equals(n, "Content-Length", StringComparison.OrdinalIgnoreCase)))
				headers[name] = head.Headers[name];
			foreach (string name in head.Metadata.Keys)
				metadata[name] = head.Metadata[name];
		}

		// Uploads source's bytes as folder's key (Content-Type by the name's extension unless kept, the head of an object
		// whose headers and metadata to keep, or the headers give one); in parts of ChunkSizeKB when chunks are on and
		// the file is larger.
		public static void Upload(S3Folder folder, string key, string name, Client.IO.CloudFile source, SseCustomerKey sourceKey, GetObjectMetadataResponse kept,
			HttpFileHeaders headers, S3SpecificArguments s3)
		{
			AdvancedOptions advanced = GlobalOptions.Instance.AdvancedOptions;
			long partSize = advanced.ChunkSizeKB * 1024;
			using (Stream input = Seekable(source.OpenRead(sourceKey)))
			using (TransferUtility transfer = new TransferUtility(folder.Instance.Client, new TransferUtilityConfig { MinSizeBeforePartUpload = advanced.UseChunks ? partSize : long.MaxValue }))
			{
				TransferUtilityUploadRequest request = new TransferUtilityUploadRequest { BucketName = folder.BucketName, Key = key, InputStream = input, PartSize = partSize, AutoCloseStream = false };
				request.Headers.ContentType = Client.Settings.MimeContentTypeProvider.GetContentType(name);
				if (kept != null)
					KeepHeaders(kept, request.Headers, request.Metadata);
				S3StorageClass storageClass = null;
				ServerSideEncryptionMethod sse = null;
				Apply(headers, s3, request.Headers, request.Metadata, ref storageClass, ref sse);
				request.StorageClass = storageClass;
				request.ServerSideEncryptionMethod = sse;
				CustomerKey(s3 == null ? null : s3.DestinationSseCustomerKey,
					(method, base64) => { request.ServerSideEncryptionCustomerMethod = method; request.ServerSideEncryptionCustomerProvidedKey = base64; });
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
			GetBucketAclResponse bucketAcl = key.Length == 0 ? Call(instance.Client.GetBucketAclAsync(new GetBucketAclRequest { BucketName = bucket })) : null;
			GetObjectAclResponse objectAcl = bucketAcl == null ? Call(instance.Client.GetObjectAclAsync(new GetObjectAclRequest { BucketName = bucket, Key = key })) : null;
			Owner owner = bucketAcl != null ? bucketAcl.Owner : objectAcl.Owner;

			List<CloudClientACE> aces = new List<CloudClientACE>();
			foreach (S3Grant grant in (bucketAcl != null ? bucketAcl.Grants : objectAcl.Grants).OrEmpty())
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
			// The grantees of full control, read, write, read ACP and write ACP.
			string[] grantees = new Func<CloudClientACE, bool>[] { a => a.FullControl, a => a.Read, a => a.Write, a => a.ReadACP, a => a.WriteACP }.Select(has =>
			{
				string list = string.Join(", ", acl.Where(has).Select(a => a.Principal.IsGroup || a.UserName.Contains("://") ? "uri=\"" + a.UserName + "\""
					: a.Principal.Id != null ? "id=\"" + a.Principal.Id + "\"" : "emailAddress=\"" + a.UserName + "\""));
				return list.Length == 0 ? null : list;
			}).ToArray();
			if (key.Length == 0)
				Call(instance.Client.PutBucketAclAsync(new PutBucketAclRequest
					{ BucketName = bucket, GrantFullControl = grantees[0], GrantRead = grantees[1],
						GrantWrite = grantees[2], GrantReadACP = grantees[3], GrantWriteACP = grantees[4] }));
			else
				Call(instance.Client.PutObjectAclAsync(new PutObjectAclRequest
					{ BucketName = bucket, Key = key, GrantFullControl = grantees[0], GrantRead = grantees[1],
						GrantWrite = grantees[2], GrantReadACP = grantees[3], GrantWriteACP = grantees[4] }));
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
