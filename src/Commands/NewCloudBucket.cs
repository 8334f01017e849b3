/*
 * Creates a bucket on the given connection, using the bound name and location, and writes what
 * CreateBucket returns to the pipeline. Any exception from the call is reported as a
 * non-terminating OperationStopped error that targets the bucket name, so a failure on one piped
 * connection does not stop the rest.
 */
using System;
using System.Management.Automation;

using TorbeRo.Explorer.PSSnapIn.Commands.Base;
using TorbeRo.Explorer.PSSnapIn.Object.Connection;
using TorbeRo.Explorer.PSSnapIn.Properties;

namespace TorbeRo.Explorer.PSSnapIn.Commands
{
    [Cmdlet(VerbsCommon.New, "CloudBucket")]
    public class NewCloudBucket : BaseCmdlet  
    {
        private string name;
        /// <summary>
        /// Used when -Location is not supplied; a supplied value must be one of the ValidateSet
        /// entries below, which PowerShell checks before the setter runs.
        /// </summary>
        private string location = "US";

        protected override void ProcessRecord()
        {           
            try
            {
                WriteObject(Connection.CreateBucket(this.Name, this.Location));
            }
            catch(Exception e)
            {
                // Only the message is carried over: the new Exception drops the original exception
                // type and stack trace, and the same message also serves as the error id.
                WriteError(new ErrorRecord(new Exception(e.Message), e.Message, ErrorCategory.OperationStopped, Name));
            }
        }

        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "Connection", Mandatory = true, ValueFromPipeline = true), ValidateNotNullOrEmpty]
        public BaseCloudConnection Connection { get; set; }       

        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "FolderName", Position = 0, Mandatory = true)]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "BucketLocation", Position = 1, Mandatory = false), 
        ValidateSet("US", 
                    "EU",
                    "us-east-1",
                    "us-west-2",
                    "us-west-1",
                    "eu-west-1",
                    "eu-central-1",
                    "ap-northeast-1",
                    "ap-southeast-2",
                    "ap-northeast-2",
                    "ap-southeast-1",
                    "sa-east-1"

        )]
        public string Location
        {
            get { return location; }
            set { location = value; }
        }
    }
}
