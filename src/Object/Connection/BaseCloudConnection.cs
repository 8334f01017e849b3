/*
 * Base for snap-in connections: each subclass supplies a client instance, and the public methods
 * read folders and account root folders from it, wrapping client folders into snap-in objects
 * through overridable factory methods. GetBucket and GetRootFolders go through
 * CreateCloudBucketObject, which throws in this base, so a subclass must override it, and
 * GetBucketByName as well for GetBucket to work.
 */
namespace TorbeRo.Explorer.PSSnapIn.Object.Connection
{
	public abstract class BaseCloudConnection
	{
		protected abstract Client.ICloudInstance Instance { get; }

		protected BaseCloudConnection()
		{
		}

		#region API for external calls

		/// <summary>
		/// Returns null unless overridden, so connection types that cannot create buckets give
		/// callers no folder.
		/// </summary>
		public virtual CloudFolder CreateBucket(string bucketName, string location)
		{
			return null;
		}

		public virtual CloudFolder GetFolder(string path, bool skipResolve)
		{
			return CreateCloudFolderObject(Instance.GetFolder(path, skipResolve));
		}

		public CloudFolder GetBucket(string name)
		{
			return CreateCloudBucketObject(GetBucketByName(name));
		}

		public CloudItemList GetRootFolders()
		{
			var dirs = Instance.Account.RootFolders;
			var items = new CloudItemList();
			foreach (var dir in dirs)
			{
				items.Add(CreateCloudBucketObject(dir));
			}

			return items;
		}

		#endregion API for external calls

		internal string ConnectionType
		{
			get { return Instance.ToString(); }
		}

		public override string ToString()
		{
			return Instance.Account.FriendlyName;
		}

		#region virtual methods

		protected virtual CloudFolder CreateCloudBucketObject(Client.IO.CloudFolder folder)
		{
			throw new System.NotImplementedException();
		}

		internal virtual CloudFolder CreateCloudFolderObject(Client.IO.CloudFolder folder)
		{
			return new CloudFolder(folder);
		}

		protected virtual Client.IO.CloudFolder GetBucketByName(string name)
		{
			throw new System.NotImplementedException();
		}

		#endregion virtual methods
	}
}
