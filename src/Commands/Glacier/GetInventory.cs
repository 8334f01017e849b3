using System;
using System.Collections.Generic;
using System.Management.Automation;
using TorbeRo.Client.Command;
using TorbeRo.Client.Commands;
using TorbeRo.Client.Operations;
using TorbeRo.Client.Queue;
using TorbeRo.Explorer.PSSnapIn.Commands.Base;
using TorbeRo.Explorer.PSSnapIn.Object.Glacier;

namespace TorbeRo.Explorer.PSSnapIn.Commands.Glacier
{
	/// <summary>
	/// <para type="synopsis">Gets an inventory of the given glacier vault.</para>
	/// <para type="description">The Get-Inventory cmdlet allows you to get an inventory of the given glacier vault.</para>
	/// <para type="notes">Inventory is a view of all vault items which is updated once a day by Amazon Glacier.</para>
	/// <para type="link">New-InventoryJob</para>
	/// </summary>
	/// <example>
	///   <para>Example: Obtain an inventory.</para>
	///   <para></para>
	/// <code>PS C:\&gt; $connection = New-Object PSObject -Property @{Key="Your Key";Secret="Your Secret"}</code>
	///   <para>This command represents connection information wrapped in custom PSObject. It can be used with any cmdlet that supports processing of piped
	///   data.</para>
	///   <para></para>
	/// 
	/// <code>PS C:\&gt; $connection | Get-CloudGlacierConnection | Get-CloudGlacierVaults | Where-Object {$_.Name -eq "MyVault"} | Get-Inventory</code>
	///   <para>This command uses connection information to get the Inventory for MyVault.</para>
	///   <para></para>
	/// 
    /// <code>PS C:\&gt; $session = New-CloudSession $connection
	/// PS C:\&gt; $inventory = Get-Inventory -Session $session
	/// PS C:\&gt; $inventory
	/// </code>
	///   <para>This command uses TordaFen session to create vault with name "MyVault", then searches for an inventory.</para>
	///   <para></para>
	/// 
	/// </example>	
	[Cmdlet(VerbsCommon.Get, "Inventory")]
	public class GetInventory : BaseQueueRunnerCmdlet
	{
		/// <summary>
		/// Written by the QueueItemCompleted handler and read by GetResult. Volatile keeps that
		/// write visible if the event is raised on another thread.
		/// </summary>
		volatile PSInventoryJob m_job;

		/// <summary>
		/// <para type="description">Vault.</para>
		/// </summary>
		[Parameter(Mandatory=true, ValueFromPipeline=true, HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "Vault")]
		[ValidateNotNullOrEmpty]
		public PSVault Vault { get; set; }

		/// <summary>
		/// Builds a single inventory command for the bound vault only.
		/// </summary>
		public override CommandArgs GetCommandArgs()
		{
		    List<ICloudFileSystemEntry> items = new List<ICloudFileSystemEntry>(); 
            items.Add(Vault.Vault);

		    return new CommandArgs(items, CommandType.CommandTypeInventory, null);
		}

		protected override ICommandFactory GetCommandFactory()
		{
			return Factory.Instance();
		}

        /// <summary>
        /// Called before queue operation execution
        /// </summary>
		protected override void OnBeforeRunning()
		{
			// Subscribes before the queue runs, so the completion cannot be missed. Each call adds
			// another subscription.
			m_queue.QueueItemCompleted += m_queue_QueueItemCompleted;
		}

        /// <summary>
        /// Returns the inventory job obtained by the completed queue item.
        /// </summary>
		protected override object GetResult()
		{
			// Null if no queue item completed.
			return m_job;
		}
		
		void m_queue_QueueItemCompleted(object sender, OperationEventArgs e)
		{
		    // The cast requires every completed item to be a CloudCommand, or InvalidCastException
		    // is thrown. If several items complete, the last one wins.
		    var command = (CloudCommand) e.Item;

			m_job = new PSInventoryJob(Vault.Connection, command.InventoryRetrievalJob);
		}
	}
}
