using System;
using System.Management.Automation;
using TorbeRo.Explorer.PSSnapIn.Commands.Base;
using TorbeRo.Explorer.PSSnapIn.Object;
using TorbeRo.S3Client.S3;

namespace TorbeRo.Explorer.PSSnapIn.Commands
{
    /// <summary>
    /// <para type="synopsis">Get item headers.</para>
    /// <para type="description">The Get-CloudItemHeaders cmdlet allows you to get list of headers of a given item.</para>
    /// <para type="link">Copy-CloudItem</para>
    /// <para type="link">Get-CloudContentTypes</para>
    /// <para type="link">Get-CloudItemProperties</para>
    /// </summary>
    /// <example>
	///	<para>Example 1: Get item headers.</para>
	///	<para></para>
    ///	<code>PS C:\&gt; $item | Get-CloudItemHeaders</code>
	///	<para>Get headers of a specified item.</para>
    ///     <para></para>
    /// </example>
    [Cmdlet(VerbsCommon.Get, "CloudItemHeaders")]	
    public class GetCloudItemHeaders : BaseCmdlet
    {
        /// <summary>
        /// <para type="description">An item of to get headers for.</para>
        /// </summary>
        [Parameter(Mandatory = true, ValueFromPipeline = true, HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "Item")]
        [ValidateNotNullOrEmpty]
        public CloudItem Item { get; set; }

        [Parameter(Mandatory = false, HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "SourceSseCustomerKey")]
        [Alias("SrcSseKey")]
        public byte[] SourceSseCustomerKey { get; set; }

        /// <summary>
        /// For each PipelineObject(Object piped from commands on the left side of current cmdlet in the piping command) we should call
        /// ProcessRecord method once.
        /// </summary>
        protected override void ProcessRecord()
        {
            // Items that are not a CloudBlob, such as folders, produce no output and no error.
            CloudBlob blob = Item.Item as CloudBlob;
            if (blob != null)
            {
                // The validated key is set before LoadHeaders so that the header load carries it.
                blob.DestinationSseCustomerKey = SseValidationHelper.ValidateSseKeyParameter(SourceSseCustomerKey);

                blob.LoadHeaders();
                CloudHeaders headers = new CloudHeaders();

                foreach (var kvp in blob.Headers)
                {
                    // Only the value of each pair is passed on; the dictionary key is not kept in
                    // the header.
                    CloudHeader header = new CloudHeader(kvp.Value);
                    headers.Add(header);
                }

                // Written as one CloudHeaders object, not enumerated, so the pipeline receives one
                // collection per item.
                WriteObject(headers);
            }
        }
    }
}
