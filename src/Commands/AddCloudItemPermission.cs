/*
 * Grants access rights on a cloud item to a user, either found by name in the item's ACL or given
 * as a piped ACE object. An existing entry gains the requested rights, and a user with no entry is
 * added as a principal identified by email. The ACL is then saved directly or, with Descendants,
 * applied through a queued grant-permission operation over the item.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using TorbeRo.Explorer.PSSnapIn.Commands.Base;
using TorbeRo.Explorer.PSSnapIn.Object.ACL;
using TorbeRo.Client;
using TorbeRo.Client.Command;
using TorbeRo.Client.Reporting;
using TorbeRo.Client.Reporting.Events;
using TorbeRo.Client.Security;
using TorbeRo.Client.Security.Commands;

namespace TorbeRo.Explorer.PSSnapIn.Commands
{
	[Cmdlet(VerbsCommon.Add, "CloudItemPermission")]
	public class AddCloudItemPermission : BaseProgressCmdlet
	{
		/// <summary>
		/// Each flag mirrors a switch; keeping them as fields lets the FullControl setter change
		/// all of them at once.
		/// </summary>
		private bool write;
		private bool writeACP;
		private bool read;
		private bool readACP;
		private bool full;

		[Parameter(ParameterSetName = "ByItemAndUserName", ValueFromPipeline = true, Mandatory = true, HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "Item"),
			ValidateNotNullOrEmpty]
		public Object.CloudItem Item { get; set; }

		[Parameter(ParameterSetName = "ByItemAndUserName", Position = 0, Mandatory = true, HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "UserName"),
			ValidateNotNullOrEmpty]
		public string UserName { get; set; }
		
		[Parameter(ParameterSetName = "ByACE", Position = 0, ValueFromPipeline = true, Mandatory = true, HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "ACE"),
			ValidateNotNullOrEmpty]
		public CloudACE CloudACE { get; set; }

		[Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "Write")]
		public SwitchParameter Write
		{
			get { return write; }
			set { write = value; }
		}

		[Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "WriteACP")]
		public SwitchParameter WriteACP
		{
			get { return writeACP; }
			set { writeACP = value; }
		}

		[Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "Read")]
		public SwitchParameter Read
		{
			get { return read; }
			set { read = value; }
		}
	
		[Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "ReadACP")]
		public SwitchParameter ReadACP
		{
			get { return readACP; }
			set { readACP = value; }
		}

		[Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "FullControl")]
		public SwitchParameter FullControl
		{
			get { return full; }
			// Setting FullControl also sets every other right, so -FullControl passes true for all
			// five rights to AddPrincipal.
			set { full = value; read = value; readACP = value; write = value; writeACP = value; }
		}

		[Parameter(ParameterSetName = "ByItemAndUserName", HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "Descendants")]
		public SwitchParameter Descendants { get; set; }


		protected override void ProcessRecord()
		{
			CloudClientACE cloudClientACE = null;
			switch (ParameterSetName)
			{
				case "ByItemAndUserName":
					// User names match case-insensitively, and the first matching entry wins.
					foreach (CloudClientACE ace in Item.Item.ACL)
					{
						if (string.Compare(ace.UserName, UserName, true) == 0)
						{
							cloudClientACE = ace;
							break;
						}
					}
					break;
				case "ByACE":
					cloudClientACE = CloudACE.Ace;
					// In the ByACE set the target item comes from the ACE, because Item is not
					// bound in that set.
					Item = CloudACE.Item;
					break;
			}

			if (cloudClientACE == null)
			{
				// Reached when no entry matched the user name; the user name is treated as an
				// email address for the new principal.
				cloudClientACE = Item.Item.ACL.AddPrincipal(new AmazonCustomerByEmail(UserName), full, write, read, writeACP, readACP);
			}
			else
			{
				// Only requested rights are applied, so rights are only ever added: with -Read
				// alone on an entry that holds Write, the entry ends up with both Read and Write.
				if (full) cloudClientACE.FullControl = full;
				if (read) cloudClientACE.Read = read;
				if (readACP) cloudClientACE.ReadACP = readACP;
				if (write) cloudClientACE.Write = write;
				if (writeACP) cloudClientACE.WriteACP = writeACP;
			}

			// Descendants exists only in the ByItemAndUserName set; the processor built from the
			// item carries the change through the queue, and no ACE is written to the pipeline on
			// this path.
			if (Descendants.ToBool())
			{
				List<CloudItem> items = new List<CloudItem>();
				items.Add(Item.Item);
				CloudACLProcessor processor = new CloudACLProcessor(items);
				SingleCommandEventArgs args = new SingleCommandEventArgs(items, CommandType.GrantPermission, processor);
				StartOperation(args);
			}
			else
			{
				Item.Item.ACL.Save(null);

				// A piped ACE is written back as received; otherwise a new wrapper pairs the item
				// with the found or added entry.
				if (CloudACE != null)
					WriteObject(CloudACE);
				else
					WriteObject(new TorbeRo.Explorer.PSSnapIn.Object.ACL.CloudACE(Item, cloudClientACE));
			}
		}
	}
}
