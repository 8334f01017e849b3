/*
 * Connection to the local file system that creates its client instance on first use from default
 * physical-file settings and wraps root folders as plain folders.
 */
using System;
using System.IO;
using System.Management.Automation;
using TorbeRo.Client;
using TorbeRo.Client.Options;

namespace TorbeRo.Explorer.PSSnapIn.Object.Connection
{
	public class CloudFilesystemConnection : BaseCloudConnection
	{
		private Client.ICloudInstance connection;

		public CloudFilesystemConnection()
		{
		}
		protected override Client.ICloudInstance Instance
		{
			get
			{
				// Created on first access and reused for every later call.
				if (connection == null)
				{
					TorbeRo.Client.Options.Settings accountInfo =
						TorbeRo.Client.Options.PhysicalFileSettings.Default;
					connection = CloudInstanceFactory.Create(accountInfo);
				}
				return connection;
			}
		}

		protected override CloudFolder CreateCloudBucketObject(Client.IO.CloudFolder folder)
		{
			return new CloudFolder(folder);
		}
	}
}
