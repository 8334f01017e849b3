/*
 * Lists the access control entries of a cloud item passed as Item or piped in. It writes one
 * CloudACE object per entry, pairing the item with its CloudClientACE so each output keeps a link
 * to the item it came from.
 */
using System;
using System.Management.Automation;

using TorbeRo.Client.Security;
using TorbeRo.Explorer.PSSnapIn.Commands.Base;
using TorbeRo.Explorer.PSSnapIn.Object.ACL;
using TorbeRo.Explorer.PSSnapIn.Object;

namespace TorbeRo.Explorer.PSSnapIn.Commands
{
    /// <summary>
    /// Command:
    /// Get-CloudItemACL
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "CloudItemACL")]   
    public class GetCloudItemAcl : BaseCmdlet
    {
        protected override void ProcessRecord()
        {
            foreach (CloudClientACE ace in Item.Item.GetPermissions())
            {
                WriteObject(new Object.ACL.CloudACE(Item, ace));
            }
        }

        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "Item", Mandatory = true, ValueFromPipeline = true),
        ValidateNotNullOrEmpty]
        public CloudItem Item { get; set; }
    }
}
