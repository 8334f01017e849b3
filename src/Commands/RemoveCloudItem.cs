/*
 * Deletes each item that the base class's GetItems selects for the mandatory Filter, writing a
 * verbose message with the item's full name after each deletion. Items are deleted one at a time,
 * so if a deletion throws, the items after it are left in place.
 */
using System.Management.Automation;

using TorbeRo.Explorer.PSSnapIn.Commands.Base;
using TorbeRo.Explorer.PSSnapIn.Properties;

namespace TorbeRo.Explorer.PSSnapIn.Commands
{
    /// <summary>
    /// Remove cloud item cmdlet.
    /// </summary>
    [Cmdlet(VerbsCommon.Remove, "CloudItem")]
    public class RemoveCloudItem : BaseFolderOperationCmdlet
    {
        /// <summary>
        /// ProcessRecord. Required override.
        /// </summary>
        protected override void ProcessRecord()
        {
            foreach (var item in GetItems())
            {
                item.Delete();
                WriteVerbose(string.Format(Resources.messageFileWasDeleted, item.FullName()));
            }
        }

        #region Parameters

        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "Filter",
            Mandatory = true, Position = 0)]
        public override string Filter
        {
            set { base.Filter = value; }
            get { return base.Filter; }
        }

        #endregion
    }
}
