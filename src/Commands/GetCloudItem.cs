/*
 * Lists the contents of a piped-in folder, writing its subfolders first and then its files. Each
 * one is wrapped through the folder's own factory methods, so a folder subclass can choose the
 * wrapper type.
 */
using System.Management.Automation;

using TorbeRo.Explorer.PSSnapIn.Commands.Base;
using TorbeRo.Explorer.PSSnapIn.Object;

namespace TorbeRo.Explorer.PSSnapIn.Commands
{
    [Cmdlet(VerbsCommon.Get, "CloudItem")]
    public class GetCloudItem : BaseCmdlet
    {
        /// <summary>
        /// ProcessRecord. Required override.
        /// </summary>
        protected override void ProcessRecord()
        {
            // Clearing sub-items first makes the listing start from an empty set instead of items
            // kept from an earlier listing.
            Folder.Folder.ClearSubItems();
            var subFolders = Folder.Folder.GetSubFolders(Filter);
            foreach (var subFolder in subFolders)
            {
                WriteObject(Folder.CreateCloudFolderObject(subFolder));
            }

            var files = Folder.Folder.GetFiles(Filter);
            foreach (var file in files)
            {
                WriteObject(Folder.CreateCloudFileObject(file));
            }
        }

        #region Parameters
        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "Folder",
                   Mandatory = true, ValueFromPipeline = true)]
        [ValidateNotNullOrEmpty]
        public CloudFolder Folder
        {
            get; set;
        }


        /// <summary>
        /// An optional pattern passed to both the subfolder and the file query; when it is omitted,
        /// null is passed through.
        /// </summary>
        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "Filter",
                   Mandatory = false, Position = 0)]
        public string Filter
        {
            get;
            set;
        }
        #endregion
    }
}
