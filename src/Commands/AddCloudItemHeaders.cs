/*
 * Sets HTTP headers on a cloud item, or on the matching contents of a folder, through a
 * progress-tracked queued operation. The piped header objects become a header collection, the
 * target items are chosen from the Filter, and a set-headers command carrying that collection and
 * customer encryption keys goes to StartOperation, which blocks until the queue finishes.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using TorbeRo.Base;
using TorbeRo.Base.HttpUtil;
using TorbeRo.Explorer.PSSnapIn.Commands.Base;
using TorbeRo.Explorer.PSSnapIn.Object;
using TorbeRo.Client;
using TorbeRo.Client.Command;
using TorbeRo.Client.Reporting;
using TorbeRo.Client.Reporting.Events;
using TorbeRo.Client.Reporting.Headers;
using TorbeRo.Client.Security;
using CloudItem = TorbeRo.Client.CloudItem;

namespace TorbeRo.Explorer.PSSnapIn.Commands
{
	[Cmdlet(VerbsCommon.Add, "CloudItemHeaders")]
	public class AddCloudItemHeaders : BaseProgressCmdlet
	{
		[Parameter(ValueFromPipeline = true, Mandatory = true, HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "Item"),
			ValidateNotNullOrEmpty]
		public Object.CloudItem Item { get; set; }

		[Parameter(Position = 0, Mandatory = false, HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "Filter")]
		public string Filter { get; set; }

		[Parameter(Position = 1, Mandatory = true, HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "Headers"),
			ValidateNotNullOrEmpty]
		public CloudHeaders Headers { get; set; }

		[Parameter(Mandatory = false, HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "SourceSseCustomerKey"),
			Alias("SrcSseKey")]
		public byte[] SourceSseCustomerKey { get; set; }
	
		protected override void ProcessRecord()
		{
			HttpFileHeaderCollection fileHeaders = new HttpFileHeaderCollection(KeepHeadersType.SetHeadersCmdlet);
			foreach (CloudHeader header in Headers)
			{
				// When two headers share a name, only the first is kept; later ones are skipped
				// instead of overwriting it.
				if (!fileHeaders.ContainsKey(header.Name))
				{
					fileHeaders.Add(header.Name, header.Header);
				}
			}

			List<CloudItem> items;
			if (string.IsNullOrEmpty(Filter))
			{
				items = new List<CloudItem>();
				items.Add(Item.Item);
			}
			else
			{
				// With a Filter the piped item is treated as a folder; if it is not a CloudFolder
				// the cast yields null, GetItems returns an empty list, and StartOperation returns
				// without doing anything.
				items = GetItems(Item as CloudFolder);
			}

			MultipleCommandEventArgs args = new MfuSetHeaders(fileHeaders);
			SseCustomerKeyOptions sseOptions = new SseCustomerKeyOptions();
			// The source and the destination keys are both derived from the one
			// SourceSseCustomerKey parameter.
			sseOptions.SourceKey = SseValidationHelper.ValidateSseKeyParameter(SourceSseCustomerKey);
			sseOptions.DestinationKey = SseValidationHelper.ValidateSseKeyParameter(SourceSseCustomerKey);
			args.SetSseOptions(sseOptions);
			SingleCommandEventArgs eventArgs = new SingleCommandEventArgs(items, CommandType.SetHeaders, args);
			StartOperation(eventArgs);
		}
		
		protected List<CloudItem> GetItems(CloudFolder folder)
		{
			List<CloudItem> items = new List<CloudItem>();

			if (folder != null)
			{
				// Matching files come first, then matching subfolders.
				items.AddRange(folder.Folder.GetCloudItem(Filter));
				items.AddRange(folder.Folder.GetCloudFolder(Filter));
			}

			return items;
		}
	}
}
