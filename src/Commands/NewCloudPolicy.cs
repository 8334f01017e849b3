/*
 * Creates a CloudPolicy from a private key and a key pair id and writes it to the pipeline. The
 * policy is either canned or carries an IP range and a resource.
 */
using System.Management.Automation;
using TorbeRo.Explorer.PSSnapIn.Commands.Base;
using TorbeRo.Explorer.PSSnapIn.Object;

namespace TorbeRo.Explorer.PSSnapIn.Commands
{
    [Cmdlet(VerbsCommon.New, "CloudPolicy")]
    public class NewCloudPolicy : BaseCmdlet
    {
        [Parameter(Mandatory = true, Position = 0,
            HelpMessageResourceId = "PrivateKey", HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages")]
        public string PrivateKey { get; set; }

        [Parameter(Mandatory = true, Position = 1,
            HelpMessageResourceId = "KeyPairId", HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages")]
        public string KeyPairId { get; set; }

        [Parameter(Mandatory = false,
            HelpMessageResourceId = "IsCanned", HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages")]
        public SwitchParameter IsCanned { get; set; }

        [Parameter(Mandatory = false, Position = 2,
            HelpMessageResourceId = "IpRange", HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages")]
        public string IpRange { get; set; }

        [Parameter(Mandatory = false, Position = 3,
            HelpMessageResourceId = "Resource", HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages")]
        public string Resource { get; set; }

        protected override void ProcessRecord()
        {
            var policy = new CloudPolicy(PrivateKey, KeyPairId);

            // A canned policy ignores IpRange and Resource. Otherwise both are copied onto the
            // policy as given, and either one is null when it was not passed.
            if (IsCanned.ToBool())
            {
                policy.IsCanned = true;
            } else
            {
                policy.IpRange = IpRange;
                policy.Resource = Resource;
            }

            WriteObject(policy);
        }
    }
}
