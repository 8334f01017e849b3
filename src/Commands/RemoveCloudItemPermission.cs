/*
 * Clears chosen rights from one access control entry of a cloud item, or removes a user from the
 * item's permissions entirely, and then saves the permissions. The entry comes either from an item
 * plus a user name, found by scanning GetPermissions, or from a CloudACE object that already
 * carries its entry and item. Switch parameters are bound into private flags before ProcessRecord
 * reads them, and FullControl sets all five flags at once. The changed entry is then written back
 * to the pipeline.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;

using TorbeRo.Client.Security;
using TorbeRo.Explorer.PSSnapIn.Commands.Base;
using TorbeRo.Explorer.PSSnapIn.Object;
using TorbeRo.Explorer.PSSnapIn.Properties;
using TorbeRo.Explorer.PSSnapIn.Object.ACL;

namespace TorbeRo.Explorer.PSSnapIn.Commands
{
    [Cmdlet(VerbsCommon.Remove,"CloudItemPermission")]
    public class RemoveCloudItemPermission : BaseCmdlet
    {
        /// <summary>
        /// Flags filled by the switch setters; each flag that is true makes ProcessRecord set the
        /// matching right on the entry to false.
        /// </summary>
        private bool removeUser;
        private bool write;
        private bool writeACP;
        private bool read;
        private bool readACP;
        private bool full;

        protected override void ProcessRecord()
        {
            CloudClientACE ace = null;            
            switch (ParameterSetName)
            {
                case "ByItemAndUserName":
                    foreach (CloudClientACE p in Item.Item.GetPermissions())
                    {
                        // The match is case-sensitive, and only the first entry with that user
                        // name is used.
                        if (string.Compare(p.UserName, UserName, false)==0)
                        {
                            ace = p;
                            break;
                        }
                    }

                    // When no entry matches, the record ends with an ObjectNotFound error and
                    // nothing is saved.
                    if (ace == null)
                    {
                        string mess = string.Format(Resources.messageACENotExists, UserName);
                        WriteError(new ErrorRecord(new Exception(mess), mess, ErrorCategory.ObjectNotFound, UserName));
                        return;
                    }

                    // -RemoveUser drops the whole principal and saves, skipping the per-right
                    // clearing and writing nothing to the pipeline.
                    if (removeUser)
                    {
                        Item.Item.GetPermissions().RemovePrincipal(UserName);
                        Item.Item.GetPermissions().Save();
                        return;
                    }
                    break;
                case "ByACE":
                    // Item is replaced by the entry's own item, so the save below targets the item
                    // the entry came from.
                    ace = CloudACE.Ace;
                    Item = CloudACE.Item;
                    break;
            }
            

            // Each right is cleared independently; with -Read alone, only Read becomes false and
            // the entry's other rights stay as they were.
            if (full)
            {
                ace.FullControl = false;
            }
            if (read)
            {
                ace.Read = false;
            }
            if (readACP)
            {
                ace.ReadACP = false;
            }
            if (write)
            {
                ace.Write = false;
            }
            if (writeACP)
            {
                ace.WriteACP = false;
            }


            // Persists the permission changes made above through the item's permission set.
            Item.Item.GetPermissions().Save();

            // In the ByACE set, the same CloudACE that came in is returned, now holding the
            // altered entry; otherwise a new wrapper is built from the item and the entry.
            if(CloudACE!=null)
            {
                WriteObject(CloudACE);
            }
            else
            {
                WriteObject(new Object.ACL.CloudACE(Item, ace));
            }
        }

        [Parameter(ParameterSetName = "ByItemAndUserName", HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "Item", Mandatory = true, ValueFromPipeline = true)]
        [ValidateNotNullOrEmpty]
        public CloudItem Item { get; set; }

        [Parameter(ParameterSetName = "ByItemAndUserName", Position=0, HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "UserName", Mandatory = true, ValueFromPipeline = false),
        ValidateNotNullOrEmpty]
        public string UserName { get; set; }

        [Parameter(ParameterSetName = "ByACE", Position = 0, HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "ACE", Mandatory = true, ValueFromPipeline = true),
        ValidateNotNullOrEmpty]
        public CloudACE CloudACE { get; set; }

        [Parameter(ParameterSetName = "ByItemAndUserName", HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "RemoveUser", Mandatory = false)]
        public SwitchParameter RemoveUser
        {
            get
            {
                return new SwitchParameter(removeUser);
            }
            set
            {
                removeUser = value;
            }
        }

        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "Write", Mandatory = false)]
        public SwitchParameter Write
        {
            get
            {
                return new SwitchParameter(write);
            }
            set
            {
                write = value;
            }
        }

        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "WriteACP", Mandatory = false)]
        public SwitchParameter WriteACP
        {
            get
            {
                return new SwitchParameter(writeACP);
            }
            set
            {
                writeACP = value;
            }
        }

        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "Read", Mandatory = false)]
        public SwitchParameter Read
        {
            get
            {
                return new SwitchParameter(read);
            }
            set
            {
                read = value;
            }
        }

        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "ReadACP", Mandatory = false)]
        public SwitchParameter ReadACP
        {
            get
            {
                return new SwitchParameter(readACP);
            }
            set
            {
                readACP = value;
            }
        }

        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "FullControl", Mandatory = false)]
        public SwitchParameter FullControl
        {
            get
            {
                return new SwitchParameter(full);
            }
            // Setting FullControl writes the same value into all five flags. So -FullControl
            // clears every right, and -FullControl:$false turns off any single-right switch bound
            // before it.
            set
            {
                full = value;
                read = value;
                readACP = value;
                write = value;
                writeACP = value;
            }
        }

    }
}
