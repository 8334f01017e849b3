using System;
using System.Management.Automation;
using TorbeRo.Explorer.PSSnapIn.Commands.Base;
using TorbeRo.Explorer.PSSnapIn.Object.Glacier;

namespace TorbeRo.Explorer.PSSnapIn.Commands.Glacier
{
	/// <summary>
	/// <para type="synopsis">Create and start new inventory job.</para>
	/// <para type="description">The New-InventoryJob cmdlet allows you to create and start new inventory job.</para>
	/// </summary>
	/// <example>
	///   <para>Example 1: New-InventoryJob.</para>
	///   <para></para>
	/// 
	/// <code>PS C:\&gt; $connection = New-Object PSObject –Property @{Key="Your Key";Secret="Your Secret"}</code>
	///   <para>This command represents connection information wrapped in custom PSObject. It can be used with any cmdlet that supports processing of piped
	///   data.</para>
	///   <para></para>
	/// 
	///	<code>PS C:\&gt; $connection | Get-CloudGlacierConnection | Get-CloudGlacierVaults | Get-MyVault | New-InventoryJob</code>
	///   <para>This command uses connection information to get the collection of New Inventory Jobs for every vault in CloudGlacierVaults.</para>
	///   <para></para>
	///   
    /// <code>PS C:\&gt; $session = New-CloudSession $connection
	/// PS C:\&gt; $newJob = New-InventoryJob $session
	/// PS C:\&gt; $newJob
	/// </code>
	///   <para>This command uses TordaFen session to create vault with name "MyVault", then searches inventory job for this vault.</para>
	///   <para></para>
    ///   
	/// </example>	
	[Cmdlet(VerbsCommon.New, "InventoryJob")]
	public class NewInventoryJob : BaseCmdlet
	{
		/// <summary>
		/// <para type="description">Vault.</para>
		/// </summary>
		[Parameter(Mandatory=true, ValueFromPipeline=true, HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "Vault")]
        [ValidateNotNullOrEmpty]
		public PSVault Vault { get; set; }

        /// <summary>
        /// For each PipelineObject(Object piped from commands on the left side of current cmdlet in the piping command) we should call
        /// ProcessRecord method once.
        /// </summary>
		protected override void ProcessRecord()
		{
			try
			{
			    // Every call starts a new retrieval job, so piping the same vault twice starts two
			    // jobs.
			    var job = Vault.Vault.StartInventoryRetrievalJob();
                
			    // The job is paired with the vault's connection so the output object can reach the
			    // service without another connection argument.
			    WriteObject(new PSInventoryJob(Vault.Connection, job));
			}
			catch(Exception ex)
			{
                // The failure is reported as a non-terminating error with the exception message as
                // its id, so the remaining piped vaults are still processed.
                WriteError(new ErrorRecord(ex, ex.Message, ErrorCategory.NotSpecified, null));
			}
		}
	}
}
