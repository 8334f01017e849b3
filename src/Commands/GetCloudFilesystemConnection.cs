/*
 * Takes no parameters and writes one new CloudFilesystemConnection for each record processed.
 */
using System.Management.Automation;
using TorbeRo.Explorer.PSSnapIn.Commands.Base;
using TorbeRo.Explorer.PSSnapIn.Object.Connection;

namespace TorbeRo.Explorer.PSSnapIn.Commands
{
    [Cmdlet(VerbsCommon.Get, "CloudFilesystemConnection")]
    public class GetCloudFilesystemConnection : BaseCmdlet
    {
        /// <summary>
        /// ProcessRecord
        /// </summary>
        protected override void ProcessRecord()
        {
            WriteObject(new CloudFilesystemConnection());
        }
    }
}
