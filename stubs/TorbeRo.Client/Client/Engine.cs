// Stand-in for the maker's client library command engine (see README.md): a factory turns an operation into
// commands on an ExecutionQueue, whose worker threads run them and raise the events the cmdlets wait on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using log4net;
using TorbeRo.Base.HttpUtil;
using TorbeRo.Base.Options;
using TorbeRo.Client.Command.CommandQueue;
using TorbeRo.Client.Compare;
using TorbeRo.Client.IO;
using TorbeRo.Client.Queue;
using TorbeRo.Client.Reporting.Events;
using TorbeRo.S3Client.Glacier.Vaults;
using TorbeRo.S3Client.Options;
using TorbeRo.S3Client.S3;

namespace TorbeRo.Client.Command
{
	public enum CommandType
	{
		Copy,
		Move,
		Sync,
		Renaming,
		CreateFolder,
		Delete,
		Enumerate,
		SetHeaders,
		GrantPermission,
		CommandTypeSetObjectStorageClass,
		CommandTypeSetObjectServerSideEncryption,
		CommandTypeInventory
	}

	public static class CommandTypeHelper
	{
		// Commands that walk a folder and add more commands to their queue.
		public static bool IsPostpone(CommandType type)
		{
			return type == CommandType.Enumerate || type == CommandType.Sync;
		}
	}

	public abstract class BaseCommand
	{
		protected static readonly ILog Log = LogManager.GetLogger("TorbeRo.Client");

		protected BaseCommand(CommandType type, ICloudFileSystemEntry source)
		{
			CommandType = type;
			SourceItem = source;
		}

		public CommandType CommandType { get; private set; }
		public ICloudFileSystemEntry SourceItem { get; private set; }
		public Exception LastError { get; private set; }

		public ICloudFileSystemEntry CurrentItem
		{
			get { return SourceItem; }
		}

		// The queue the command runs on; postponed commands add their children to it.
		internal ExecutionQueue Queue { get; set; }
		// The folder walk this command is part of.
		internal FolderTransferCommand Parent { get; set; }

		public void Execute()
		{
			LastError = null;
			try
			{
				Log.DebugFormat("{0} {1}", CommandType, SourceItem == null ? string.Empty : SourceItem.FullPath);
				Run();
			}
			catch (Exception ex)
			{
				Log.Error(CommandType + " failed: " + ex.Message, ex);
				LastError = ex;
			}
		}

		protected abstract void Run();

		// Called by the queue once the command has run for the last time.
		internal virtual void OnExecuted()
		{
			if (Parent != null)
				Parent.ChildDone(LastError == null);
		}
	}

	// Copies or moves one file into a folder.
	internal class TransferCommand : BaseCommand
	{
		private readonly CloudFile m_source;
		private readonly CloudFolder m_destination;
		private readonly CopyMoveOptions m_options;

		public TransferCommand(CommandType type, CloudFile source, CloudFolder destination, CopyMoveOptions options)
			: base(type, source)
		{
			m_source = source;
			m_destination = destination;
			m_options = options;
		}

		protected override void Run()
		{
			m_destination.PutFile(m_source.Name(), m_source, m_options);
			if (CommandType == CommandType.Move)
				m_source.Delete();
			Log.InfoFormat("{0} {1} to {2}", CommandType, m_source.FullName(), m_destination.FullName());
		}
	}

	// Copies or moves a folder: makes it in the destination and queues its files and subfolders.
	internal class FolderTransferCommand : BaseCommand
	{
		private readonly CommandType m_type;
		private readonly CloudFolder m_source;
		private readonly CloudFolder m_destination;
		private readonly CopyMoveOptions m_options;
		private int m_remaining;
		private volatile bool m_failed;

		public FolderTransferCommand(CommandType type, CloudFolder source, CloudFolder destination, CopyMoveOptions options)
			: base(CommandType.Enumerate, source)
		{
			m_type = type;
			m_source = source;
			m_destination = destination;
			m_options = options;
		}

		protected override void Run()
		{
			// A vault holds no folders: in flat mode the files under a folder go into the vault itself.
			CloudFolder target = m_destination is Vault && GlacierOptions.Instance.FlatMode ? m_destination : m_destination.GetOrCreateFolder(m_source.Name());
			m_source.ClearItems();
			List<BaseCommand> children = new List<BaseCommand>();
			children.AddRange(m_source.GetSubFolders(null).Select(f => new FolderTransferCommand(m_type, f, target, m_options)));
			children.AddRange(m_source.GetFiles(null).Select(f => new TransferCommand(m_type, f, target, m_options)));
			children.ForEach(c => c.Parent = this);
			// The folder itself is unfinished until the queue is done with it, so that Finish runs once.
			m_remaining = children.Count + 1;
			Queue.AddRange(children);
		}

		internal override void OnExecuted()
		{
			if (LastError == null)
				ChildDone(true);
			else if (Parent != null)
				Parent.ChildDone(false);
		}

		internal void ChildDone(bool ok)
		{
			if (!ok)
				m_failed = true;
			if (Interlocked.Decrement(ref m_remaining) == 0)
				Finish();
		}

		// All under the folder is done: a move takes the source folder away.
		private void Finish()
		{
			if (m_type == CommandType.Move && !m_failed)
			{
				try
				{
					m_source.Delete();
				}
				catch (Exception ex)
				{
					Log.Error("Cannot remove " + m_source.FullName(), ex);
					m_failed = true;
				}
			}
			if (Parent != null)
				Parent.ChildDone(!m_failed);
		}
	}

	internal class CreateFolderCommand : BaseCommand
	{
		private readonly ICloudClientFolder m_folder;
		private readonly string m_name;

		public CreateFolderCommand(ICloudClientFolder folder, string name)
			: base(CommandType.CreateFolder, folder)
		{
			m_folder = folder;
			m_name = name;
		}

		protected override void Run()
		{
			m_folder.CreateFolder(m_name);
		}
	}

	internal class RenameCommand : BaseCommand
	{
		private readonly CloudClientItem m_item;
		private readonly string m_newName;
		private readonly SseCustomerKey m_sourceKey;

		public RenameCommand(CloudClientItem item, string newName, SseCustomerKey sourceKey)
			: base(CommandType.Renaming, item)
		{
			m_item = item;
			m_newName = newName;
			m_sourceKey = sourceKey;
		}

		protected override void Run()
		{
			m_item.Rename(m_newName, m_sourceKey);
		}
	}

	internal class DeleteCommand : BaseCommand
	{
		public DeleteCommand(CloudClientItem item)
			: base(CommandType.Delete, item)
		{
		}

		protected override void Run()
		{
			((CloudClientItem)SourceItem).Delete();
		}
	}

	public interface ICommandGeneratorCallback
	{
		void OnItemSkipped(ItemSkippedEventArgs args);
	}

	public interface CommandFactory
	{
		void FillQueue(SingleCommandEventArgs args);
	}

	public interface ICommandFactory : CommandFactory
	{
	}

	public interface ICloudCommandFactory : CommandFactory
	{
	}

	// Turns each operation into its commands.
	public class RegularCommandFactory : ICloudCommandFactory, ICommandFactory
	{
		private static readonly RegularCommandFactory s_factory = new RegularCommandFactory();

		public static CommandFactory GetFactory()
		{
			return s_factory;
		}

		public void FillQueue(SingleCommandEventArgs args)
		{
			args.Queue.AddRange(GenerateCommands(args));
		}

		public virtual IEnumerable<BaseCommand> GenerateCommands(SingleCommandEventArgs args)
		{
			List<BaseCommand> commands = new List<BaseCommand>();
			foreach (ICloudFileSystemEntry item in args.Items)
			{
				BaseCommand command = CreateCommand(args, item);
				if (command != null)
					commands.Add(command);
				else if (args.Generator != null)
					args.Generator.OnItemSkipped(new ItemSkippedEventArgs());
			}
			return commands;
		}

		protected virtual BaseCommand CreateCommand(SingleCommandEventArgs args, ICloudFileSystemEntry item)
		{
			switch (args.CommandType)
			{
				case CommandType.Copy:
				case CommandType.Move:
					CloudOperation operation = (CloudOperation)args;
					CopyMoveOptions options = operation.Parameters as CopyMoveOptions;
					if (item is CloudFile)
						return new TransferCommand(args.CommandType, (CloudFile)item, (CloudFolder)operation.Destination, options);
					return new FolderTransferCommand(args.CommandType, (CloudFolder)item, (CloudFolder)operation.Destination, options);
				case CommandType.CreateFolder:
					return new CreateFolderCommand((ICloudClientFolder)item, (string)args.Argument);
				case CommandType.Renaming:
					return new RenameCommand((CloudClientItem)item, ((S3Client.CommandCopy.CommandMove)args).NewName, ((S3Client.ClientCommand.ClientCommandRename)args.Argument).Data.SourceSseCustomerKey);
				case CommandType.Sync:
					SyncSettings settings = (SyncSettings)args.Argument;
					return item == args.Items[0] ? new SyncCommand(settings, settings.FolderLeft as CloudFolder, settings.FolderRight as CloudFolder) : null;
				default:
					return S3Client.S3.S3Commands.Create(args, item);
			}
		}
	}

	// The factory for a file-system or S3 destination.
	public class FilesystemCommandFactory : RegularCommandFactory
	{
	}

	public class CommandExecutor
	{
		private static readonly CommandExecutor s_instance = new CommandExecutor();

		public static CommandExecutor GetInstance()
		{
			return s_instance;
		}

		// Fills a new queue with the operation's commands and, when start is set, runs it.
		public void ExecuteCommand(CommandFactory factory, SingleCommandEventArgs args, bool start)
		{
			ExecutionQueue queue = GetCommandQueue(false, true, factory);
			args.AssignQueue(queue);
			factory.FillQueue(args);
			if (start)
				queue.StartImmediatly();
		}

		public ExecutionQueue GetCommandQueue(bool start, bool ownThreads, CommandFactory factory)
		{
			return new ExecutionQueue();
		}

		// Each operation has a queue of its own, ended by its Dispose: nothing is held for the factory.
		public void ReleaseCommandQueue(CommandFactory factory)
		{
		}

		public void DecreaseProgressCount(CommandFactory factory)
		{
		}
	}

	// Copy-CloudItem / Move-CloudItem: the items of the source folder go into the destination folder.
	public class CloudOperation : SingleCommandEventArgs
	{
		public CloudOperation(IEnumerable<ICloudFileSystemEntry> items, CommandType type, ICloudClientFolder source, ICloudClientFolder destination, object parameters)
			: base(items, type, parameters)
		{
			Source = source;
			Destination = destination;
		}

		public ICloudClientFolder Source { get; private set; }
		public ICloudClientFolder Destination { get; private set; }

		public object Parameters
		{
			get { return Argument; }
		}
	}

	public class CopyMoveOptions
	{
		public PermissionsInheritance PermissionsInheritance { get; set; }
		public bool KeepExistingHeaders { get; set; }
		public bool DoNotChangePermissionsForExisting { get; set; }
		public bool KeepExistingPemissionsOnCloudCopy { get; set; }

		public HttpFileHeaders Headers { get; private set; }
		public SpecificArguments SpecificArguments { get; private set; }

		public void SetHeaders(HttpFileHeaders headers)
		{
			Headers = headers;
		}

		public void SetSpecificParameters(SpecificArguments arguments)
		{
			SpecificArguments = arguments;
		}

		internal SseCustomerKey SourceSseCustomerKey
		{
			get
			{
				S3SpecificArguments s3 = SpecificArguments as S3SpecificArguments;
				return s3 == null ? null : s3.SourceSseCustomerKey;
			}
		}
	}

	public class MoveOptions : CopyMoveOptions
	{
	}

	// What a destination of one kind takes beside the headers.
	public abstract class SpecificArguments
	{
	}

	public class FilesOptions : SpecificArguments
	{
	}
}

namespace TorbeRo.Client.Command.CommandQueue
{
	public enum QueueItemStatus
	{
		Waiting,
		Sending,
		Receiving,
		Completed,
		Error,
		Canceled
	}

	public class QueueItemStatusChange
	{
		public QueueItemStatusChange(BaseCommand command, QueueItemStatus status)
		{
			Command = command;
			NewStatus = status;
		}

		public BaseCommand Command { get; private set; }
		public QueueItemStatus NewStatus { get; private set; }
	}

	// Runs its commands on GlobalOptions' ThreadCount worker threads, retrying a failed one RetryAttempts times.
	public class ExecutionQueue : IDisposable
	{
		private readonly object m_lock = new object();
		private readonly object m_eventLock = new object();
		private readonly Queue<BaseCommand> m_waiting = new Queue<BaseCommand>();
		private readonly List<QueueItemStatusChange> m_errors = new List<QueueItemStatusChange>();
		private readonly HashSet<BaseCommand> m_running = new HashSet<BaseCommand>();
		private readonly List<Thread> m_workers = new List<Thread>();
		private EventHandler<QueueItemStatusChangedEventArgs> m_statusChanged;
		private EventHandler m_queueCompleted;
		private EventHandler m_cancelling;
		private int m_pending;
		private int m_total;
		private bool m_completed;
		private bool m_cancelled;
		private bool m_disposed;

		public int SuccessCount { get; private set; }
		public int WarningCount { get; private set; }
		public int FailCount { get; private set; }
		public int SkippedCount { get; private set; }

		public int RemainCount
		{
			get { return m_pending; }
		}

		public int QueueProgress
		{
			get
			{
				int total = m_total;
				return total == 0 ? 100 : (SuccessCount + WarningCount + FailCount + SkippedCount) * 100 / total;
			}
		}

		public event EventHandler StateChanged_SleepingMode;
		public event EventHandler QueueItemRangeAdded;
		public event EventHandler<OperationEventArgs> QueueItemCompleted;

		// A handler added late is told at once of the commands running and of those that failed.
		public event EventHandler<QueueItemStatusChangedEventArgs> StatusChanged
		{
			add
			{
				QueueItemStatusChange[] changes;
				lock (m_lock)
				{
					m_statusChanged += value;
					changes = m_running.Select(c => new QueueItemStatusChange(c, QueueItemStatus.Sending)).Concat(m_errors).ToArray();
				}
				foreach (QueueItemStatusChange change in changes)
					value(this, new QueueItemStatusChangedEventArgs(change));
			}
			remove { lock (m_lock) m_statusChanged -= value; }
		}

		// A handler added after the queue has finished is called at once.
		public event EventHandler QueueCompleted
		{
			add { AddLate(ref m_queueCompleted, value, () => m_completed); }
			remove { lock (m_lock) m_queueCompleted -= value; }
		}

		// A handler added after the queue was cancelled is called at once.
		public event EventHandler Cancelling
		{
			add { AddLate(ref m_cancelling, value, () => m_cancelled); }
			remove { lock (m_lock) m_cancelling -= value; }
		}

		private void AddLate(ref EventHandler handlers, EventHandler value, Func<bool> happened)
		{
			bool now;
			lock (m_lock)
			{
				handlers += value;
				now = happened();
			}
			if (now)
				value(this, EventArgs.Empty);
		}

		public void StartImmediatly()
		{
			int count = Math.Max(1, GlobalOptions.Instance.AdvancedOptions.ThreadCount);
			lock (m_lock)
			{
				if (m_workers.Count > 0)
					return;
				for (int i = 0; i < count; i++)
				{
					Thread worker = new Thread(Work) { IsBackground = true, Name = "TorbeRo queue worker " + i };
					m_workers.Add(worker);
					worker.Start();
				}
			}
			CheckIdle();
		}

		public void AddRange(IEnumerable<BaseCommand> commands)
		{
			List<BaseCommand> list = commands.ToList();
			if (list.Count == 0)
				return;

			lock (m_eventLock)
			{
				if (QueueItemRangeAdded != null)
					QueueItemRangeAdded(this, EventArgs.Empty);
				lock (m_lock)
				{
					foreach (BaseCommand command in list)
					{
						command.Queue = this;
						m_waiting.Enqueue(command);
					}
					m_pending += list.Count;
					m_total += list.Count;
					m_completed = false;
					Monitor.PulseAll(m_lock);
				}
			}
		}

		public void Cancel()
		{
			EventHandler handlers;
			lock (m_lock)
			{
				if (m_cancelled)
					return;
				m_cancelled = true;
				m_pending -= m_waiting.Count;
				SkippedCount += m_waiting.Count;
				m_waiting.Clear();
				handlers = m_cancelling;
				Monitor.PulseAll(m_lock);
			}
			if (handlers != null)
				handlers(this, EventArgs.Empty);
			CheckIdle();
		}

		public void Dispose()
		{
			lock (m_lock)
			{
				m_disposed = true;
				Monitor.PulseAll(m_lock);
			}
		}

		private void Work()
		{
			while (true)
			{
				BaseCommand command;
				lock (m_lock)
				{
					while (m_waiting.Count == 0 && !m_disposed)
						Monitor.Wait(m_lock);
					if (m_disposed)
						return;
					command = m_waiting.Dequeue();
				}

				Run(command);
				command.OnExecuted();
				lock (m_lock)
				{
					m_pending--;
				}
				if (QueueItemCompleted != null)
					QueueItemCompleted(this, new OperationEventArgs(command));
				CheckIdle();
			}
		}

		private void Run(BaseCommand command)
		{
			lock (m_lock)
				m_running.Add(command);
			RaiseStatus(new QueueItemStatusChange(command, QueueItemStatus.Sending));
			GeneralOptions options = GlobalOptions.Instance.GeneralOptions;
			command.Execute();
			for (int attempt = 0; command.LastError != null && attempt < options.RetryAttempts && !m_cancelled; attempt++)
			{
				Thread.Sleep(TimeSpan.FromSeconds(options.TimeBetweenRetryAttempts));
				command.Execute();
			}

			QueueItemStatusChange change = new QueueItemStatusChange(command, command.LastError == null ? QueueItemStatus.Completed : QueueItemStatus.Error);
			lock (m_lock)
			{
				m_running.Remove(command);
				if (command.LastError == null)
					SuccessCount++;
				else
				{
					FailCount++;
					m_errors.Add(change);
				}
			}
			RaiseStatus(change);
		}

		private void RaiseStatus(QueueItemStatusChange change)
		{
			EventHandler<QueueItemStatusChangedEventArgs> handlers = m_statusChanged;
			if (handlers != null)
				handlers(this, new QueueItemStatusChangedEventArgs(change));
		}

		// When nothing is left to run: the queue sleeps, and is complete.
		private void CheckIdle()
		{
			lock (m_eventLock)
			{
				EventHandler completed;
				lock (m_lock)
				{
					if (m_pending != 0 || m_workers.Count == 0 || m_completed)
						return;
					m_completed = true;
					completed = m_queueCompleted;
				}
				if (StateChanged_SleepingMode != null)
					StateChanged_SleepingMode(this, EventArgs.Empty);
				if (completed != null)
					completed(this, EventArgs.Empty);
			}
		}
	}
}
