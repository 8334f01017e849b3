using System;
using System.Management.Automation;
using TorbeRo.Explorer.PSSnapIn.Commands.Base;
using TorbeRo.Explorer.PSSnapIn.Object.Glacier;

namespace TorbeRo.Explorer.PSSnapIn.Commands.Glacier
{
	/// <summary>
	/// <para type="synopsis">Update information about given job.</para>
	/// <para type="description">The Update-Job cmdlet allows you to update information about given job.</para>
	/// </summary>
	/// <example>
	///   <para>Example 1: Update given jobs.</para>
	///   <para></para>
	/// 
	/// <code>PS C:\&gt; $connection = New-Object PSObject –Property @{Key="Your Key";Secret="Your Secret"}</code>
	///   <para>This command represents connection information wrapped in custom PSObject. It can be used with any cmdlet that supports processing of piped
	///   data.</para>
	///   <para></para>
	/// 
	///	<code>PS C:\&gt; $connection | Get-CloudGlacierConnection | Get-CloudGlacierVaults | Get-MyVault | (myVault | Get-InventoryJobs) | Update-Job</code>
	///   <para>This command uses connection information to get all the inventory jobs for every vault in CloudGlacierVaults and then to update them.</para>
	///   <para></para>
	/// 
    /// <code>PS C:\&gt; $session = New-CloudSession $connection
	/// PS C:\&gt; $jobs = Get-MyJobs $session
	/// PS C:\&gt; Update-Job $job
	/// </code>
	///   <para>This command uses TordaFen session to create vault with name "MyVault", then searches jobs for this vault and then updates the inventoryJob.</para>
	///   <para></para>
	/// 
	/// </example>	
	[Cmdlet(VerbsData.Update, "Job")]
	public class UpdateJob : BaseCmdlet
	{
	    /// <summary>
		/// <para type="description">Job which needs to be updated.</para>
		/// </summary>
		[Parameter(Mandatory=true, ValueFromPipeline=true, HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "Job")]
        [ValidateNotNullOrEmpty]
		public PSJobBase Job { get; set; }

        /// <summary>
        /// For each PipelineObject(Object piped from commands on the left side of current cmdlet in the piping command) we should call
        /// ProcessRecord method once.
        /// </summary>
		protected override void ProcessRecord()
		{
			try
            {
                // The current job is kept to supply both the Id and the source for
                // NewFromExisting.
                var job = Job.Job;

				// The piped wrapper is changed in place, so every reference to it sees the
				// refreshed job. If anything throws, Job.Job keeps its old value.
				Job.Job = job.NewFromExisting().GetJob(job.Id);

			    // The same wrapper object is written back, not a copy.
			    WriteObject(Job);
			} 
			catch(Exception ex)
			{
                WriteError(new ErrorRecord(ex, ex.Message, ErrorCategory.NotSpecified, null));
			}
		}
	}
}
