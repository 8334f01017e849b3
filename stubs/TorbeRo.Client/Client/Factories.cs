// Stand-in for the maker's client library command factories that the cmdlets name (see README.md): each is the
// regular factory under the name its caller uses (Factory also makes Get-Inventory's command).
using System.Collections.Generic;
using TorbeRo.Client.Command;
using TorbeRo.Client.Reporting.Events;
using TorbeRo.S3Client.ClientCommand;
using TorbeRo.S3Client.Glacier.Jobs;
using TorbeRo.S3Client.S3;

namespace TorbeRo.Client.Commands
{
	public class CommandArgs : SingleCommandEventArgs
	{
		public CommandArgs(IEnumerable<ICloudFileSystemEntry> items, CommandType type, object arg)
			: base(items, type, arg)
		{
		}
	}

	// A command whose result is a Glacier job.
	public abstract class CloudCommand : BaseCommand
	{
		protected CloudCommand(CommandType type, ICloudFileSystemEntry source)
			: base(type, source)
		{
		}

		public GlacierJob InventoryRetrievalJob { get; protected set; }
	}

	public class Factory : RegularCommandFactory
	{
		private static readonly Factory s_instance = new Factory();

		public static ICommandFactory Instance()
		{
			return s_instance;
		}

		protected override BaseCommand CreateCommand(SingleCommandEventArgs args, ICloudFileSystemEntry item)
		{
			if (args.CommandType == CommandType.CommandTypeInventory)
				return new S3Client.Glacier.InventoryCommand((S3Client.Glacier.Vaults.Vault)item);
			return base.CreateCommand(args, item);
		}
	}
}

namespace TorbeRo.S3Client.ClientCommand
{
	public interface IClientCommandFactory : CommandFactory
	{
	}

	public class ClientCommandFactory : RegularCommandFactory, IClientCommandFactory
	{
		public static readonly ClientCommandFactory Instance = new ClientCommandFactory();
	}

	public class ClientCommandRename
	{
		public ClientCommandRename(string newName, ICloudFileSystemInfo info)
		{
		}

		public CommandCopy.CommandRenameObject Data { get; set; }
	}
}

namespace TorbeRo.S3Client.CommandCopy
{
	public class CommandRenameObject
	{
		// The key the source object is encrypted with; the renamed object is written with the same key.
		public SseCustomerKey SourceSseCustomerKeyEncryption { get; set; }
		public SseCustomerKey SourceSseCustomerKey { get; set; }
	}

	public class CommandMove : SingleCommandEventArgs
	{
		public CommandMove(IEnumerable<ICloudFileSystemEntry> items, CommandType type, object arg)
			: base(items, type, arg)
		{
		}

		public Client.IO.ICloudClientFolder SourceCloudFolder { get; set; }
		public Client.IO.ICloudClientFolder DestinationCloudFolder { get; set; }
		public string NewName { get; set; }
	}
}
