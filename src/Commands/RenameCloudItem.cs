/*
 * Renames one cloud item inside the folder held in Folder by wrapping it in a move whose source
 * and destination folders are the same. Name is stored as the base class's Filter, so GetItems
 * returns the items that match it. ProcessRecord builds the rename command, its key settings and
 * the move, then hands the move to StartOperation. The overrides supply the command factory and
 * the progress text for that operation.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;

using TorbeRo.S3Client;
using TorbeRo.S3Client.ClientCommand;
using TorbeRo.S3Client.CommandCopy;
using TorbeRo.Explorer.PSSnapIn.Commands.Base;
using TorbeRo.Explorer.PSSnapIn.Properties;

namespace TorbeRo.Explorer.PSSnapIn.Commands
{    
    [Cmdlet("Rename", "CloudItem")]
    public class RenameCloudItem : BaseFolderOperationCmdlet
    {
        protected override void ProcessRecord()
        {            
            var cloudItems = this.GetItems();

            // Exactly one match is required; zero matches and several matches, such as a Name that
            // matches two items, both end in the same not-found error.
            if(cloudItems.Count!=1)
            {
                string mess = string.Format(Resources.messageNotFound, Name);
                WriteError(new ErrorRecord(new Exception(mess), mess, ErrorCategory.ObjectNotFound, Name));
                return;
            }

            List<ICloudItem> list = new List<ICloudItem>();
            list.Add(cloudItems[0]);

            ClientCommandRename clientCommandRename = new ClientCommandRename(NewName, cloudItems[0].GetCloudFileSystemInfo());

            CommandRenameObject commandRenameObject = new CommandRenameObject();

            // Both SSE properties take the result of the same validation call on
            // SourceSseCustomerKey.
            commandRenameObject.SourceSseCustomerKeyEncryption = SseValidationHelper.ValidateSseKeyParameter(SourceSseCustomerKey);
            commandRenameObject.SourceSseCustomerKey = SseValidationHelper.ValidateSseKeyParameter(SourceSseCustomerKey);

            clientCommandRename.Data = commandRenameObject;

            CommandMove commandMove = new CommandMove(list, TorbeRo.Client.Command.CommandType.Renaming, clientCommandRename);

            // Source and destination are the same folder, so the item only changes its name;
            // NewName is set on both the rename command and the move.
            commandMove.SourceCloudFolder = Folder.Folder;
            commandMove.DestinationCloudFolder = Folder.Folder;
            commandMove.NewName = NewName;


            StartOperation(commandMove);
        }

        protected override IClientCommandFactory GetCommandFactory()
        {
            return ClientCommandFactory.Instance;
        }

        protected override string GetProgressMessage()
        {
            return Resources.strRenameProgress;
        }

        [Parameter(Position = 0, HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "FileName", Mandatory = true)]
        public string Name
        {
            get
            {
                return this.Filter;
            }
            set
            {
                this.Filter = value;
            }
        }

        [Parameter(Position=1, HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "NewName", Mandatory = true)]
        public string NewName { get; set; }

        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "SourceSseCustomerKey", Mandatory = false)]
        [Alias("SrcSseKey")]
        public byte[] SourceSseCustomerKey { get; set; }
    }
}
