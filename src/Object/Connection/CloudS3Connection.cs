/*
 * S3 connection built from settings through the instance factory; it casts that instance to
 * S3Instance to get a service for bucket create and delete calls, and wraps resolved buckets as
 * CloudBucket objects. Bucket lookup and creation resolve paths on a fresh S3Instance built from
 * the same settings, not on the stored one.
 */
using System;
using System.Management.Automation;
using TorbeRo.Client;
using TorbeRo.Client.IO;
using TorbeRo.S3Client;
using TorbeRo.Base;
using TorbeRo.Base.Helpers;

namespace TorbeRo.Explorer.PSSnapIn.Object.Connection
{
	public class CloudS3Connection : BaseCloudConnection
	{
		readonly ICloudInstance m_instance;

		#region Constructors

		internal CloudS3Connection(Client.Options.Settings settings)
		{
			m_instance = CloudInstanceFactory.Create(settings);
		}

		#region ICloudConnection Members

		protected override ICloudInstance Instance {get { return m_instance; }}

		internal S3Service GetS3Connection()
		{
			// The cast throws InvalidCastException if the factory did not return an S3Instance for
			// these settings.
			return S3ServiceFactory.Create((S3Instance)m_instance);
		}

		#endregion ICloudConnection Members

		#endregion Constructors

		#region API for external calls

		public void RemoveBucket(string bucketName)
		{
			GetS3Connection().DeleteBucket(bucketName);
		}

		public override CloudFolder CreateBucket(string bucketName, string location)
		{
			// The location is set on a separate instance so its resolved name can be passed to the
			// create call; the new bucket comes back as a plain CloudFolder, not a CloudBucket.
			var cli = new S3Instance(Instance.Settings);
			cli.SetBucketLocation(location);
			GetS3Connection().CreateBucket(bucketName, cli.GetBucketLocation().Name);

			return new CloudFolder(cli.ResolvePath(bucketName));
		}

		#endregion API for external calls

		#region overwritten methods

		protected override CloudFolder CreateCloudBucketObject(Client.IO.CloudFolder folder)
		{
			return new CloudBucket(folder);
		}


		protected override Client.IO.CloudFolder GetBucketByName(string name)
		{
			return new S3Instance(Instance.Settings).ResolvePath(name);
		}
		#endregion overwritten methods
	}
}
