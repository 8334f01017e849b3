/*
 * Creates a subfolder under a piped cloud folder and writes the new folder to the pipeline.
 * Existing names are checked first. S3 folders are created by running generated create-folder
 * commands and then re-reading the folder, while other folder types create the folder directly.
 */
using System;
using System.Management.Automation;
using TorbeRo.Base;
using TorbeRo.Client;
using TorbeRo.Explorer.PSSnapIn.Commands.Base;
using TorbeRo.Client.Command;
using TorbeRo.Client.Reporting;
using TorbeRo.Client.Reporting.Events;
using TorbeRo.Explorer.PSSnapIn.Object;
using TorbeRo.Explorer.PSSnapIn.Properties;
using CloudItem = TorbeRo.Client.CloudItem;

namespace TorbeRo.Explorer.PSSnapIn.Commands
{
	[Cmdlet(VerbsCommon.Add, "CloudFolder")]
	public class AddCloudFolder : BaseCmdlet
	{
		private CloudFolder folder = null;

		[Parameter(Position = 0, Mandatory = true, HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "FolderName")]
		public String Name { get; set; }

		[Parameter(ParameterSetName = "SubFolder", ValueFromPipeline = true, Mandatory = true, HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "Folder"),
			ValidateNotNullOrEmpty]
		public CloudFolder Folder
		{
			get { return folder; }
			set { folder = value; }
		}

		protected override void ProcessRecord()
		{
			// ProcessRecord acts only when bound through the SubFolder parameter set.
			switch (ParameterSetName)
			{
				case "SubFolder":
					{
						CreateFolder();
						break;
					}
			}
		}

		private void CreateFolder()
		{
			// The name check ignores case under the current culture, so adding "Docs" beside
			// "docs" throws before anything is created.
			foreach (CloudItem item in folder.Folder.Items)
			{
				if (String.Equals(item.Name, Name, StringComparison.CurrentCultureIgnoreCase))
					throw new Exception(Resources.strFolderAlreadyExists);
			}

			if (folder.Folder is S3Folder)
			{
				SingleCommandEventArgs args = new SingleCommandEventArgs(null, CommandType.CreateFolder, Name);
				args.AddSurceItem(folder.Folder);

				foreach (BaseCommand command in new RegularCommandFactory().GenerateCommands(args))
				{
					command.Execute();
					// The first command that reports an error is written as a non-terminating
					// error, and the remaining commands are not run.
					if (command.LastError != null)
					{
						WriteError(new ErrorRecord(command.LastError, command.LastError.Message, ErrorCategory.NotSpecified, Name));
						return;	
					}
				}

				// Clearing the cached items makes the lookup below fetch fresh contents that
				// include the new folder; the folder is written out only when exactly one match
				// comes back.
				folder.Folder.ClearItems();
				CloudItem[] folders = folder.Folder.GetCloudFolder(Name);
				if (folders.Length == 1)
				{
					WriteObject(new CloudFolder((Client.IO.ICloudClientFolder)folders[0]));
				}
			}
			else
			{
				WriteObject(new CloudFolder(folder.Folder.CreateFolder(Name)));
			}
		}
	}
}
