using System;
using System.Collections.Generic;
using System.Management.Automation;
using TorbeRo.Client.Command;
using TorbeRo.Client.Commands;
using TorbeRo.Client.Operations;
using TorbeRo.Explorer.PSSnapIn.Commands.Base;
using TorbeRo.Explorer.PSSnapIn.Object;
using TorbeRo.Explorer.PSSnapIn.Object.Glacier;
using TorbeRo.S3Client.Commands;
using TorbeRo.S3Client.S3;

namespace TorbeRo.Explorer.PSSnapIn.Commands
{
	/// <summary>
	/// <para type="synopsis">Set cloud item storage class.</para>
    /// <para type="description">The Set-CloudItemStorageClass set a cloud items to a new storage class.</para>
    /// <para type="link">Copy-CloudItem</para>
	/// </summary>
	/// <example>
	///   <para>Example 1: Set storage class for a given file using TordaFen session.</para>
	///   <para></para>
    /// <code>PS C:\&gt; $connection = New-Object PSObject -Property @{Key="Your Key";Secret="Your Secret"}</code>
	///   <para>This command instantiates TordaFen session using user defined connection information.</para>
	///   <para></para>	
    /// <code>PS C:\&gt; $bucket = Get-CloudBucket -Session $session | Select-Object -First 1</code>
	///   <para>This command gets a list of buckets associated with our connection and gets the first one.</para>
	///   <para></para>
    /// <code>PS C:\&gt; $file = $bucket | Get-CloudChildItem -Filter ".*somefile.zip" </code>
	///   <para>This command gets a list of items inside the given bucket and matching the given filter.</para>
	///   <para></para>
    /// <code>PS C:\&gt; Set-CloudItemStorageClass -Item $file -StorageClass Standard_IA </code>
	///   <para>This command sets the storage class of a file to Standard_IA storage class.</para>
    ///   <para></para>
    ///	</example>
    /// <example>
    ///   <para>Example 2: Set storage class (infrequent access) for a given folder using cds session.</para>
	///   <para></para>
    /// <code>PS C:\&gt; $bucket | Get-CloudObjectConnection | Set-CloudItemStorageClass -Filter ".*somefolder/.*jpg" -StorageClass Standard_IA</code>
	///   <para>This command sets the storage class of the files in the folder named "somefolder" to Standard_IA storage class using
	///   TordaFen session resulting from processing of a input cds.</para>
	///   <para></para>
    /// </example>
    /// 
    /// <example>
    ///   <para>Example 3: Set storage class (reduced redundancy) for a given file using cds session.</para>
	///   <para></para>
    /// <code>PS C:\&gt; $file | Set-CloudItemStorageClass -StorageClass rrs</code>
	///   <para>This command sets the storage class of the file to reduced redundancy storage class using TordaFen session resulting
	///   from processing of a input file.</para>
	///   <para></para>
    /// </example>
    ///	  
    /// <example>
    /// <para>
    ///   Example 3.2 Set storage class (rrs) for a files uploaded via client-side encryption with a key(customer-provided encryption key).
    /// </para>
	/// <para></para>
    /// <code>PS C:\&gt; $srcSseKey = Get-Content -Path path\myfilekey.pem</code>
	/// <para>Get a key to decrypt source file(object).</para>
	/// <para></para>    
    /// <code>PS C:\&gt; $bucket | Get-CloudObjectConnection | Set-CloudItemStorageClass -Filter ".*somefolder/.*jpg" -StorageClass rrs -SrcSseKey $srcSseKey</code>
	/// <para>This command sets the storage class of the files in the folder named "somefolder" to reduced redundancy storage class using TordaFen session resulting
	///   from processing of a input cops.</para>
	///   <para></para>
    /// </example>
	[Cmdlet(VerbsCommon.Set, "CloudItemStorageClass")]	
	public class SetCloudItemStorageClass : BaseProgressCmdlet
	{
		/// <summary>
		/// <para type="description">Item to be set to a new storage class.</para>
		/// </summary>		
		[Parameter(Mandatory = true, ValueFromPipeline = true, HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "Item")]
        [ValidateNotNullOrEmpty]
        public CloudItem Item { get; set; }

		/// <summary>
		/// <para type="description">The item filter to be set to new storage class.</para>
		/// </summary>		
		[Parameter(Mandatory = false, Position = 0, HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "Filter")]
        public string Filter { get; set; }

		/// <summary>
		/// <para type="description">A new storage class which Item will be set to.</para>
		/// </summary>		
		[Parameter(Mandatory = true, HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "StorageClass")]
		[ValidateSet("rrs", "standard", "standard_ia")]
		public string StorageClass { get; set; }

        /// <summary>
        /// This key reads objects stored with a customer-provided key. It is also passed as the
        /// destination key.
        /// </summary>
        [Parameter(Mandatory = false, HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "SourceSseCustomerKey")]
        [Alias("SrcSseKey")]
        public byte[] SourceSseCustomerKey { get; set; }

		/// <summary>
		/// For each PipelineObject(Object piped from commands on the left side of current cmdlet in the piping command) we should call
		/// ProcessRecord method once.
		/// </summary>
		protected override void ProcessRecord()
		{			
			List<ICloudFileSystemEntry> items;
			// Without a filter, only Item itself is changed. With a filter, Item is treated as the
			// folder to search.
			if(string.IsNullOrEmpty(Filter))
			{
				items = new List<ICloudFileSystemEntry>();
                items.Add(Item.Item);
			}
			else
			{
				// If Item is not a CloudFolder, the as-cast yields null and GetItems returns an
				// empty list, so the operation gets no items.
				items = GetItems(Item as CloudFolder);
			}

		    // StorageClass is one of the ValidateSet names and is converted with
		    // CopyCloudItem.StringToStorageClass.
		    StorageClass storageClass = CopyCloudItem.StringToStorageClass(StorageClass);
		    
		    UpdateStorageClassCommandArgs commonArguments = new UpdateStorageClassCommandArgs(storageClass);
		    
		    CloudCommonArgs cloudArgs = new CloudCommonArgs();
		    // Each object is its own source and destination, so the one key is given for both
		    // reading and writing.
		    cloudArgs.DestinationSseCustomerKey = SseValidationHelper.ValidateSseKeyParameter(SourceSseCustomerKey);
		    cloudArgs.SourceSseCustomerKey = SseValidationHelper.ValidateSseKeyParameter(SourceSseCustomerKey);

            commonArguments.CommandCommonArgs = cloudArgs;
		    
			// All matched items go into a single operation rather than one operation per item.
			CommandArgs args = new CommandArgs(items, CommandType.CommandTypeSetObjectStorageClass, commonArguments);

			StartOperation(args);
		}

		protected override ICommandFactory GetCommandFactory()
		{
			return Factory.Instance();
		}

		/// <summary>
		/// Returns the entries of the folder that match Filter. A null folder gives an empty list
		/// rather than an error.
		/// </summary>
		protected List<ICloudFileSystemEntry> GetItems(CloudFolder folder)
		{
			List<ICloudFileSystemEntry> itemsList = new List<ICloudFileSystemEntry>();
			
			if(folder == null)
			{
				return itemsList;
			}

			itemsList.AddRange(folder.Folder.GetMatchingItems(Filter));
			return itemsList;
		}
	}
}
