using System;
using System.Management.Automation;
using TorbeRo.Explorer.PSSnapIn.Commands.Base;
using TorbeRo.Explorer.PSSnapIn.Object.Glacier;

namespace TorbeRo.Explorer.PSSnapIn.Commands.Glacier
{
	/// <summary>
	/// <para type="synopsis">Get a collection of retrieval jobs in given vault.</para>
	/// <para type="description">The Get-RetrievalJobs cmdlet allows you to get a collection of retrieval jobs in given vault.</para>
	/// </summary>
	/// <example>
	///   <para>Example 1: Get a collection of Retrieval Jobs in given vault.</para>
	///   <para></para>
	///	<code>PS C:\&gt; $connection = New-Object PSObject -Property @{Key="Your Key";Secret="Your Secret"}</code>
	///   <para>This command represents connection information wrapped in custom PSObject. It can be used with any cmdlet that supports processing of piped
	///   data.</para>
	///   <para></para>
	///   <para></para>
	///   <para></para>
	///
	///	<code>PS C:\&gt; $connection | Get-CloudGlacierConnection | Get-CloudGlacierVaults</code>
	///   <para>This command uses connection information from piped  PSObject command to get a collection of amazon glacier endpoints (cloud glacier connections) 
	///   and then uses this collection to get a collection of vaults associated with given connection.</para>
	///   <para></para>
	///   <para></para>
	///   <para></para>
    ///	<code>PS C:\&gt; $vaults | Get-ChildItem "myVault" | Get-RetrievalJobs</code>
    ///   <para>This command uses Retrieval Jobs collection of vault "myVault" to get Retrieval Jobs collection.</para>
    ///   <para></para>
	///   <para></para>
	///   <para></para>
    /// <code>PS C:\&gt; $vaults | Get-GlacierVaults | Get-GlacierJobs | Get-RetrievalJobs </code>
    ///   <para>This command uses Retrieval Jobs collection of vault "myVault" to get Retrieval Jobs collection.</para>
    ///   <para></para>
    /// <para></para>
    /// <para></para>
    /// 
    /// <code>PS C:\&gt; $session = New-CloudSession $connection
	/// PS C:\&gt; $retrievalJobs = Get-RetrievalJobs $session
	/// PS C:\&gt; $retrievalJobs
	/// </code>
	///   <para>This command uses TordaFen session to get a collection of collections 
	///   of retrieval jobs for all the vaults associated with the authenticated user.</para>
	///   <para></para>
	/// </example>
	///
    /// <example>
    ///   <para>Example 2: Get a collection of Retrieval Jobs in selected vaults.</para>
    ///   <para></para>
    /// <code>PS C:\&gt; $retrievalJobs = $vaults | Get-RetrievalJobs
    /// PS C:\&gt; $retrievalJobs</code>
    ///   <para>This command get a collection of retrieval jobs in all the vaults in piped collection.</para> 
    ///   <para></para>
    /// </example>
	[Cmdlet(VerbsCommon.Get, "RetrievalJobs")]
	public class GetRetrievalJobs : BaseCmdlet
	{
	    /// <summary>
	    /// <para type="description">Vault.</para>
	    /// </summary>
	    [Parameter(Mandatory = true, ValueFromPipeline = true, HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "Vault")]
        [ValidateNotNullOrEmpty]
	    public PSVault Vault { get; set; }

        /// <summary>
        /// For each PipelineObject(Object piped from commands on the left side of current cmdlet in the piping command) we should call
        /// ProcessRecord method once.
        /// </summary>
	    protected override void ProcessRecord()
		{
			// Runs once per piped vault. A failure is reported as a non-terminating error, so the
			// following vaults are still processed and the pipeline continues.
			try
			{
			    // Only jobs of retrieval type are listed. Inventory jobs of the same vault are
			    // left to Get-InventoryJobs.
			    var list = Vault.Vault.GetJobs(S3Client.Glacier.Jobs.GlacierJobTypes.Retrieval);

			    // Jobs already written stay in the output if enumeration throws partway; the rest
			    // of the list is lost.
			    foreach (var job in list)
			    {
			        // Each job is wrapped with the vault's connection, so every output object
			        // carries the connection it came from.
			        WriteObject(new PSRetrievaJob(Vault.Connection, job));
			    }
			}
			catch(Exception ex)
			{
                // The exception message doubles as the error id, and no target object is recorded,
                // so the failing vault is not named in the record.
                WriteError(new ErrorRecord(ex, ex.Message, ErrorCategory.NotSpecified, null));
			}
		}
	}
}
