using System;
using System.Management.Automation;
using TorbeRo.Explorer.PSSnapIn.Commands.Base;
using TorbeRo.Explorer.PSSnapIn.Object.Glacier;

namespace TorbeRo.Explorer.PSSnapIn.Commands.Glacier
{
	/// <summary>
	/// <para type="synopsis">Get a collection of inventory jobs in given vault.</para>
	/// <para type="description">The Get-InventoryJobs cmdlet allows you to get a collection of inventory jobs in given vault.</para>
	/// </summary>
	/// <example>
	///   <para>Example 1: Get a collection of inventory jobs in given vault.</para>
	///   <para></para>
	/// <code>PS C:\&gt; $connection = New-Object PSObject -Property @{Key="Your Key";Secret="Your Secret"}</code>
	///   <para>This command represents connection information wrapped in custom PSObject. It can be used with any cmdlet that supports processing of piped
	///   data.</para>
	///   <para></para>
	/// 
	///	<code>PS C:\&gt; $connection | Get-CloudGlacierConnection | Get-CloudGlacierVaults | Get-MyVault | Get-InventoryJobs</code>
    ///   <para>This command uses connection information to get the collection of inventory jobs for the vault.</para>
    ///   <para></para>
    ///   
    /// <code>PS C:\&gt; $session = New-CloudSession $connection
	/// PS C:\&gt; $jobs = Get-MyJobs $session
	/// PS C:\&gt; $jobs
	/// </code>
	///   <para>This command uses TordaFen session to create vault with name "MyVault", then searches retrieval jobs for this vault.</para>
	///   <para></para>
    ///   
	/// </example>	
	[Cmdlet(VerbsCommon.Get, "InventoryJobs")]
	public class GetInventoryJobs : BaseCmdlet
	{
		/// <summary>
		/// <para type="description">Vault.</para>
		/// </summary>
		[Parameter(Mandatory=true, ValueFromPipeline = true,HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "Vault")]
        [ValidateNotNullOrEmpty]
		public PSVault Vault { get; set; }

        /// <summary>
        /// For each PipelineObject(Object piped from commands on the left side of current cmdlet in the piping command) we should call
        /// ProcessRecord method once.
        /// </summary>
		protected override void ProcessRecord()
		{
			// Failures become non-terminating errors, so one bad vault does not stop the remaining
			// piped vaults from being processed.
			try
			{
			    // Only jobs of inventory type are listed. Each one is paired with the vault's
			    // connection.
			    var list = Vault.Vault.GetJobs(S3Client.Glacier.Jobs.GlacierJobTypes.Inventory);

			    // Jobs written before an exception stay in the output; the rest of the list is
			    // lost.
			    foreach (var job in list)
			    {
			        WriteObject(new PSInventoryJob(Vault.Connection, job));
			    }
			}
            catch (Exception ex)
            {
                // The exception message doubles as the error id, and no target object is recorded.
                WriteError(new ErrorRecord(ex, ex.Message, ErrorCategory.NotSpecified, null));
            }
		}
	}
}
