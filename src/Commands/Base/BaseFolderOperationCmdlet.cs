/*
 * Base for cmdlets that act on the contents of a piped cloud folder; GetItems turns the Filter
 * into a list of matching files followed by matching subfolders.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using TorbeRo.Explorer.PSSnapIn.Object;
using TorbeRo.Explorer.PSSnapIn.Properties;
using TorbeRo.Client;
using TorbeRo.Client.Command;
using TorbeRo.Client.Config;
using TorbeRo.Client.Reporting;
using TorbeRo.Client.Reporting.Events;
using CloudItem = TorbeRo.Client.CloudItem;

namespace TorbeRo.Explorer.PSSnapIn.Commands.Base
{
	public class BaseFolderOperationCmdlet : BaseProgressCmdlet
	{
		/// <summary>
		/// Carries no Parameter attribute here, and derived cmdlets can override it.
		/// </summary>
		public virtual String Filter { get; set; }

		[Parameter(ValueFromPipeline = true, Mandatory = true, HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "Folder"),
			ValidateNotNullOrEmpty]
		public CloudFolder Folder { get; set; }

		protected internal List<CloudItem> GetItems()
		{
			List<CloudItem> items = new List<CloudItem>();
			items.AddRange(Folder.Folder.GetCloudItem(Filter));
			items.AddRange(Folder.Folder.GetCloudFolder(Filter));
			// An empty result throws, so a filter that matches nothing stops the cmdlet before any
			// operation starts.
			if (items.Count == 0)
				throw new Exception(Resources.messageFolderNotExists);

			return items;
		}
	}
}
