using System;
using System.Collections.Generic;
using System.Management.Automation;
using TorbeRo.Client.Command;
using TorbeRo.Client.Commands;
using TorbeRo.Client.Operations;
using TorbeRo.Explorer.PSSnapIn.Commands.Base;
using TorbeRo.Explorer.PSSnapIn.Object;
using TorbeRo.S3Client.Commands;
using TorbeRo.S3Client.S3;

namespace TorbeRo.Explorer.PSSnapIn.Commands
{
	/// <summary>
	///     <para type="synopsis">Set server-side cloud item encryption.</para>
    ///     <para type="description">The Set-CloudItemServerSideEncryption Set a cloud items to server side encrypted state.</para>
    ///     <para type="link">Copy-CloudItem</para>
    ///     <para type="link">Get-CloudItemHeaders</para>
	/// </summary>
	/// <example>
	///	<para>
    ///	  Example 1: Set server-side encryption state for a 
    ///   given file using TordaFen session. 
    ///	  </para>
    ///	  
    /// <code>
    /// PS C:\&gt; $connection = New-Object PSObject -Property @{Key="Your Key";Secret="Your Secret"}
    /// PS C:\&gt; $session = New-CloudSession -ConnectionInfo $connection</code>
	///     <para>
    ///     This command instantiates TordaFen session using user defined connection information.
    ///     </para>
	///     <para></para>
    /// 
    /// <code>PS C:\&gt; $bucket = Get-CloudBucket -Session $session | Select-Object -First 1</code>
	///     <para>
    ///     This command gets a list of buckets associated with our connection and gets the first one.
    ///     </para>
	///     <para></para>
    /// 
    /// <code>PS C:\&gt; $file = $bucket | Get-CloudChildItem -Filter ".*somefile.zip" </code>
	///     <para>
    ///     This command gets a list of items inside the given bucket and matching the given filter.
    ///     </para>
	///     <para></para>
    /// <code>PS C:\&gt; Set-CloudItemServerSideEncryption $file </code>
	///     <para>
    ///     This command sets the server-side encryption state for a file.
    ///     </para>
	///     <para></para>
    /// </example>
    /// 
	/// <example>
	/// <para>
    ///     Example 2: Set server-side encryption state for a file using 
    ///     cds session. 
	/// </para>
	/// <para></para>
    /// 
    /// <code>PS C:\&gt; $bucket | Get-CloudObjectConnection | Set-CloudItemServerSideEncryption -Filter ".*somefolder/.*jpg" </code>
	/// <para>
    ///     This command sets the server-side encryption state for the folder
    ///     named "somefolder" using TordaFen session resulting from processing 
    ///     of a input cms.
    /// </para>
	/// <para></para>
    /// </example>
    /// <example>
	/// <para>
    ///     Example 3: Set server-side encryption state for a file using 
    ///     cds session. 
	/// </para>
	/// <para></para>
    /// 
    /// <code>PS C:\&gt; $file | Set-CloudItemServerSideEncryption </code>
	/// <para>
    ///     This command sets the server-side encryption state for the file 
    ///     using TordaFen session resulting from processing 
    ///     of a input file.
    /// </para>
	/// <para></para>
    /// </example>
    /// 
    /// <example>
    /// <para>
    ///   Example 3.2 Set server-side encryption mode for a files uploaded via client-side encryption with a key(customer-provided encryption key).
    /// </para>
	/// <para></para>
    /// <code>PS C:\&gt; $srcSseKey = Get-Content -Path path\myfilekey.pem</code>
	/// <para>Get a key to decrypt source file(object).</para>
	/// <para></para>
    /// <code>PS C:\&gt; $dstSseKey = 0..31 | ForEach-Object { [byte][char]'*' }</code>
	/// <para>Produce key to decrypt destination file(object).</para>
	/// <para></para>
    /// 
    /// <code>PS C:\&gt; $bucket | Get-CloudObjectConnection | Set-CloudItemServerSideEncryption -Filter ".*somefolder/.*jpg" -SrcSseKey $srcSseKey -DstSseKey $dstSseKey</code>
    /// <para>This command sets the server-side encryption state for the folder named "somefolder" using TordaFen session resulting from processing
    /// of a input cms.</para>
	/// <para></para>
    /// </example>
    ///	  
	[Cmdlet(VerbsCommon.Set, "CloudItemServerSideEncryption")]	
	public class SetCloudItemServerSideEncryption : BaseProgressCmdlet
    {
		/// <summary>
		/// <para type="description">Item to set encryption state for.</para>
		/// </summary>		
		[Parameter(Mandatory = true, ValueFromPipeline = true, HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "Item")]
        [ValidateNotNullOrEmpty]
        public CloudItem Item { get; set; }

		/// <summary>
		/// <para type="description">File/Folder filter to set encryption state for.</para>
		/// </summary>		
		[Parameter(Mandatory = false, Position = 0, HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "Filter")]
        public string Filter { get; set; }

        /// <summary>
        /// <para type="description">Remove Any Sse State</para>
        /// </summary>
        [Parameter(Mandatory = false, HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "None")]
        public SwitchParameter None { get; set; }

        /// <summary>
        /// <para type="description">Flag Use SeverSideEncryption</para>
        /// </summary>
        [Parameter(Mandatory = false, HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "UseSSE")]
        [Alias("SSE")]
        public SwitchParameter UseSeverSideEncryption { get; set; }

        [Parameter(Mandatory = false, HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "DestinationSseCustomerKey")]
        [Alias("DstSseKey")]
        public byte[] DestinationSseCustomerKey { get; set; }

        [Parameter(Mandatory = false, HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "SourceSseCustomerKey")]
        [Alias("SrcSseKey")]
        public byte[] SourceSseCustomerKey { get; set; }

		/// <summary>
		/// For each PipelineObject(Object piped from commands on the left side of current cmdlet in the piping command) we should call
		/// ProcessRecord method once.
		/// </summary>
		protected override void ProcessRecord()
		{
            // None rules out both SSE and a destination customer key. The source key is not
            // checked here because, per the help text, it only decrypts the source object.
            if (None)
            {
                if (UseSeverSideEncryption || DestinationSseCustomerKey != null)
                {
                    throw (new Exception("Parameters None, DestinationSseCustomerKey (customer-provided key SSE) and AmazonSSE (Amazon-provided key SSE) are mutual exclusive"));
                }
            }

            // SSE and a destination customer key are also mutually exclusive without None. Each
            // check throws, which ends the whole pipeline, not just this record.
            if (UseSeverSideEncryption && DestinationSseCustomerKey != null)
            {
                throw (new Exception("Parameters None, DestinationSseCustomerKey (customer-provided key SSE) and AmazonSSE (Amazon-provided key SSE) are mutual exclusive"));
            }

            List<ICloudFileSystemEntry> items;
			// With no filter, only the piped item itself is changed.
			if(string.IsNullOrEmpty(Filter))
			{
				items = new List<ICloudFileSystemEntry>();
                items.Add(Item.Item);
			}
			else
			{
				// If the piped item is not a CloudFolder, the cast gives null and GetItems returns
				// an empty list, so nothing is changed and no error is raised.
				items = GetItems(Item as CloudFolder);
			}

            // Without SSE the mode is None. This covers both the explicit None switch and a
            // destination key given alone; that key is carried separately in cloudArgs.
            ServerSideEncryption serverSideEncryption = UseSeverSideEncryption ? ServerSideEncryption.Amazon_SSE : ServerSideEncryption.None;
            UpdateServerSideEncryptionCommandArgs commonArguments = new UpdateServerSideEncryptionCommandArgs(serverSideEncryption);
            CloudCommonArgs cloudArgs = new CloudCommonArgs();

            // Both keys are validated before the operation starts, so a bad key fails before any
            // item is touched.
            cloudArgs.DestinationSseCustomerKey = SseValidationHelper.ValidateSseKeyParameter(DestinationSseCustomerKey);
            cloudArgs.SourceSseCustomerKey = SseValidationHelper.ValidateSseKeyParameter(SourceSseCustomerKey);
            
            cloudArgs.Owner = new EmptyTaskController();
            // Kept equal to the mode passed in commonArguments above; changing one without the
            // other makes the two settings disagree.
            cloudArgs.Owner.ServerSideEncryption = UseSeverSideEncryption ? ServerSideEncryption.Amazon_SSE : ServerSideEncryption.None;
            
            commonArguments.CommandCommonArgs = cloudArgs;

			CommandArgs args = new CommandArgs(items, CommandType.CommandTypeSetObjectServerSideEncryption, commonArguments);

			// One operation is started per pipeline record, covering every item collected above.
			StartOperation(args);
		}

		protected override ICommandFactory GetCommandFactory()
		{
			return Factory.Instance();
		}

		/// <summary>
		/// Returns a new list on every call; a null folder gives an empty list, not an exception.
		/// </summary>
		protected List<ICloudFileSystemEntry> GetItems(CloudFolder folder)
		{
			List<ICloudFileSystemEntry> itemsList = new List<ICloudFileSystemEntry>();
			
			if(folder == null)
			{
				return itemsList;
			}

			// Matching is done by the folder with the Filter property, so GetItems has no meaning
			// without it set.
			itemsList.AddRange(folder.Folder.GetMatchingItems(Filter));
			return itemsList;
		}
	}
}
