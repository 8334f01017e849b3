/*
 * Builds a CloudHeaders collection from the remaining arguments, read as alternating names and
 * values, and writes it as a single object.
 */
using System.Management.Automation;
using TorbeRo.Explorer.PSSnapIn.Commands.Base;
using TorbeRo.Explorer.PSSnapIn.Object;

namespace TorbeRo.Explorer.PSSnapIn.Commands
{
    [Cmdlet(VerbsCommon.New, "CloudHeaders")]
    public class NewCloudHeaders : BaseCmdlet
    {
        [Parameter(Mandatory = true,  Position = 0,
           HelpMessageResourceId = "Headers", HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", ValueFromRemainingArguments = true)]
        public object[] Headers { get; set; }

        protected override void ProcessRecord()
        {
            var headers = new CloudHeaders();
            // Steps through the arguments two at a time; an odd trailing name gets an empty value,
            // so the arguments a b c give a=b plus c with an empty value.
            for (int i = 0; i < Headers.Length; i += 2)
            {
                if ( i + 1 < Headers.Length)
                {
                    headers.Add(new CloudHeader(Headers[i].ToString(), Headers[i + 1].ToString()));
                }
                else
                {
                    headers.Add(new CloudHeader(Headers[i].ToString(), string.Empty));
                }
            }
            WriteObject(headers);
        }
    }
}
