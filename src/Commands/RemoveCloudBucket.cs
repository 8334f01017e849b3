/*
 * Deletes a bucket after a confirmation check. The bucket is either looked up by name on a
 * connection or given directly as a CloudFolder. The parameter set that PowerShell binds decides
 * which path runs, and both paths end by calling Delete on the bucket's Folder.
 */
using System.Management.Automation;

using TorbeRo.S3Client;
using TorbeRo.Explorer.PSSnapIn.Commands.Base;
using TorbeRo.Explorer.PSSnapIn.Object;
using TorbeRo.Explorer.PSSnapIn.Object.Connection;
using Resources = TorbeRo.Explorer.PSSnapIn.Properties.Resources;

namespace TorbeRo.Explorer.PSSnapIn.Commands
{
    [Cmdlet("Remove", "CloudBucket")]
    public class RemoveCloudBucket : BaseCmdlet
    {
        protected override void ProcessRecord()
        {            
            // Nothing is deleted unless CanContinue, given the remove-bucket question text,
            // returns true.
            if (CanContinue(Resources.questionRemoveBucket))
            {
                switch (ParameterSetName)
                {
                    case "DeleteByConnectionAndName":
                        // The name is resolved against the connection when the record is
                        // processed, so the bucket must exist on that connection at that moment.
                        Connection.GetBucket(Name).Folder.Delete();
                        break;
                    case "DeleteByBucketObject":
                        Bucket.Folder.Delete();
                        break;
                    default:
                        break;
                }
            }
        }

        [Parameter(ParameterSetName ="DeleteByConnectionAndName", HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "Connection", Mandatory = true, ValueFromPipeline = true), ValidateNotNullOrEmpty]
        public BaseCloudConnection Connection { get; set; }

        [Parameter(ParameterSetName ="DeleteByConnectionAndName", Position = 0, HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "BucketName", Mandatory = true)]      
        public string Name { get; set; }

        [Parameter(ParameterSetName = "DeleteByBucketObject",HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "Bucket", Position=0, Mandatory = true, ValueFromPipeline = true), ValidateNotNullOrEmpty]
        public CloudFolder Bucket { get; set; }      

        /// <summary>
        /// Force has no field in this class: the value is kept in the inherited forceinternal
        /// field, and the getter wraps it back into a SwitchParameter.
        /// </summary>
        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "Force", Mandatory = false)]
        public SwitchParameter Force 
        { 
            get
            {
                 return new SwitchParameter(forceinternal);
            }
            set
            {
                forceinternal = value;
            }
        }
       
    }
}
