/*
 * Writes each root folder of a piped or positional connection as a separate pipeline object.
 * Downstream commands therefore receive folders one at a time rather than an array.
 */
using System.Management.Automation;
using TorbeRo.Explorer.PSSnapIn.Commands.Base;
using TorbeRo.Explorer.PSSnapIn.Object.Connection;
using TorbeRo.Base.Api;

namespace TorbeRo.Explorer.PSSnapIn.Commands
{
    [Cmdlet(VerbsCommon.Get, "CloudRootFolder")]
    public class GetCloudRootFolder : BaseCmdlet
    {
        /// <summary>
        /// Backing field for Connection. Mandatory binding with ValidateNotNullOrEmpty keeps it
        /// non-null by the time ProcessRecord runs.
        /// </summary>
        private BaseCloudConnection con;

        /// <summary>
        /// ProcessRecord. Required override.
        /// </summary>
        protected override void ProcessRecord()
        {
            foreach (var folder in con.GetRootFolders())
            {
                WriteObject(folder);
            }
        }

        #region Parameters

        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "Connection",
            Mandatory = true, ValueFromPipeline = true, Position = 0), ValidateNotNullOrEmpty]
        public BaseCloudConnection Connection
        {
            set { con = value; }
            get { return con; }
        }
        #endregion
    }
}
