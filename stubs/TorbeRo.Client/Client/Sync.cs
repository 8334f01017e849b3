// Stand-in for the maker's client library folder synchronisation (see README.md): the sync settings and filter,
// the command that compares two folders, and the queue, engine and adapter names the sync cmdlet uses.
using System;
using System.Collections.Generic;
using System.Linq;
using TorbeRo.Base.HttpUtil;
using TorbeRo.Client.Command;
using TorbeRo.Client.Command.CommandQueue;
using TorbeRo.Client.Compare;
using TorbeRo.Client.IO;
using TorbeRo.Client.Reporting.Events;

namespace TorbeRo.Client.Compare
{
	public enum CompareDirection
	{
		Sync,
		Bidi
	}

	public enum FilterTypes
	{
		Include,
		Exclude
	}

	public class SyncFilter
	{
		public SyncFilter()
		{
			FilterType = FilterTypes.Exclude;
			Filters = new List<string>();
			ExcludeFolderList = new List<string>();
		}

		public FilterTypes FilterType { get; set; }
		public List<string> Filters { get; private set; }
		public List<string> ExcludeFolderList { get; private set; }

		internal bool TakesFile(string name)
		{
			if (Filters.Count == 0)
				return true;
			bool matches = Filters.Any(mask => CBMWCUtil.MaskCheckPath(name, mask, false));
			return FilterType == FilterTypes.Include ? matches : !matches;
		}

		internal bool TakesFolder(string name)
		{
			return !ExcludeFolderList.Any(mask => CBMWCUtil.MaskCheckPath(name, mask, false));
		}
	}

	public class SyncSettings
	{
		public CompareDirection Direction { get; set; }
		public ICloudClientFolder FolderLeft { get; set; }
		public ICloudClientFolder FolderRight { get; set; }
		public bool UseMD5 { get; set; }
		public bool IncludeSubfolders { get; set; }
		public bool DeleteOnTarget { get; set; }
		// Copy only what the other side is missing.
		public bool QuickSync { get; set; }
		public HttpFileHeaders Headers { get; set; }
		public SyncFilter Filter { get; set; }
	}
}

namespace TorbeRo.Client.Command
{
	// Compares one pair of folders and queues the copies and deletions that make them agree.
	internal class SyncCommand : BaseCommand
	{
		private readonly SyncSettings m_settings;
		private readonly CloudFolder m_left;
		private readonly CloudFolder m_right;

		public SyncCommand(SyncSettings settings, CloudFolder left, CloudFolder right)
			: base(CommandType.Sync, left)
		{
			m_settings = settings;
			m_left = left;
			m_right = right;
		}

		protected override void Run()
		{
			SyncFilter filter = m_settings.Filter ?? new SyncFilter();
			bool bidi = m_settings.Direction == CompareDirection.Bidi;
			CopyMoveOptions toRight = new CopyMoveOptions();
			toRight.SetHeaders(m_settings.Headers);
			List<BaseCommand> commands = new List<BaseCommand>();

			m_left.ClearItems();
			m_right.ClearItems();
			Dictionary<string, CloudFile> leftFiles = m_left.GetFiles(null).Where(f => filter.TakesFile(f.Name())).ToDictionary(f => f.Name());
			Dictionary<string, CloudFile> rightFiles = m_right.GetFiles(null).Where(f => filter.TakesFile(f.Name())).ToDictionary(f => f.Name());

			foreach (CloudFile left in leftFiles.Values)
			{
				CloudFile right;
				if (!rightFiles.TryGetValue(left.Name(), out right) || (!m_settings.QuickSync && IsNewer(left, right, !bidi)))
					commands.Add(new TransferCommand(CommandType.Copy, left, m_right, toRight));
			}
			foreach (CloudFile right in rightFiles.Values)
			{
				CloudFile left;
				if (!leftFiles.TryGetValue(right.Name(), out left))
				{
					if (bidi)
						commands.Add(new TransferCommand(CommandType.Copy, right, m_left, null));
					else if (m_settings.DeleteOnTarget)
						commands.Add(new DeleteCommand(right));
				}
				else if (bidi && !m_settings.QuickSync && IsNewer(right, left, false))
				{
					commands.Add(new TransferCommand(CommandType.Copy, right, m_left, null));
				}
			}

			if (m_settings.IncludeSubfolders)
			{
				Dictionary<string, CloudFolder> leftFolders = m_left.GetSubFolders(null).Where(f => filter.TakesFolder(f.Name())).ToDictionary(f => f.Name());
				Dictionary<string, CloudFolder> rightFolders = m_right.GetSubFolders(null).Where(f => filter.TakesFolder(f.Name())).ToDictionary(f => f.Name());
				foreach (CloudFolder left in leftFolders.Values)
					commands.Add(new SyncCommand(m_settings, left, m_right.GetOrCreateFolder(left.Name())));
				foreach (CloudFolder right in rightFolders.Values.Where(f => !leftFolders.ContainsKey(f.Name())))
				{
					if (bidi)
						commands.Add(new SyncCommand(m_settings, m_left.GetOrCreateFolder(right.Name()), right));
					else if (m_settings.DeleteOnTarget)
						commands.Add(new DeleteCommand(right));
				}
			}

			Queue.AddRange(commands);
		}

		// source is newer than target (or, one way, of another size with the same time).
		private static bool IsNewer(CloudFile source, CloudFile target, bool sizeCounts)
		{
			TimeSpan diff = source.LastModified().ToUniversalTime() - target.LastModified().ToUniversalTime();
			return diff > TimeSpan.FromSeconds(1) || (sizeCounts && diff >= TimeSpan.FromSeconds(-1) && source.Size() != target.Size());
		}
	}

	public class Engine
	{
		public static readonly Engine Instance = new Engine();

		public void AddCommands(CommandFactory factory, CommandAdapter adapter, bool start)
		{
			CommandExecutor.GetInstance().ExecuteCommand(factory, adapter, start);
		}
	}

	// The sync cmdlet's operation: the two folders and the sync settings.
	public class CommandAdapter : SingleCommandEventArgs
	{
		public CommandAdapter(CommandType type, object arg)
			: base(null, type, arg)
		{
		}

		public void AddSyncFolder(ICloudClientFolder folder)
		{
			AddSurceItem(folder);
		}

		public void AddOption(SyncSettings settings)
		{
			Argument = settings;
		}

		public Client.CommandQueue UpdateQueue()
		{
			return new Client.CommandQueue(Queue);
		}
	}
}

namespace TorbeRo.Client
{
	public class QueueRecord
	{
		public QueueRecord(BaseCommand command, CommandQueue.QueueItemStatus status)
		{
			Command = command;
			Status = status;
		}

		public BaseCommand Command { get; private set; }
		public CommandQueue.QueueItemStatus Status { get; private set; }
	}

	public class QueueStatusChangedEventArgs : EventArgs
	{
		public QueueStatusChangedEventArgs(QueueRecord rec)
		{
			Rec = rec;
		}

		public QueueRecord Rec { get; private set; }
	}

	public class QueueProgressChangedEventArgs : EventArgs
	{
	}

	// The sync cmdlet's view of an ExecutionQueue.
	public class CommandQueue
	{
		public enum QueueItemStatus
		{
			Waiting,
			Running,
			Error,
			Canceled,
			Completed
		}

		private readonly ExecutionQueue m_queue;

		public CommandQueue()
			: this(new ExecutionQueue())
		{
		}

		internal CommandQueue(ExecutionQueue queue)
		{
			m_queue = queue;
			// The sync cmdlet keeps no hold of the queue: its workers go once the sync is done.
			m_queue.QueueCompleted += (s, e) => m_queue.Dispose();
		}

		public int SuccessCount { get { return m_queue.SuccessCount; } }
		public int WarningCount { get { return m_queue.WarningCount; } }
		public int ErrorCount { get { return m_queue.FailCount; } }
		public int CanceledCount { get { return m_queue.SkippedCount; } }
		public int RemainCount { get { return m_queue.RemainCount; } }
		public int Progress { get { return m_queue.QueueProgress; } }

		public event EventHandler QueueCompleted
		{
			add { m_queue.QueueCompleted += value; }
			remove { m_queue.QueueCompleted -= value; }
		}

		public event EventHandler Cancelling
		{
			add { m_queue.Cancelling += value; }
			remove { m_queue.Cancelling -= value; }
		}

		public event EventHandler<QueueProgressChangedEventArgs> ProgressChanged
		{
			add { m_queue.QueueItemCompleted += (s, e) => value(this, new QueueProgressChangedEventArgs()); }
			remove { }
		}

		public event EventHandler<QueueStatusChangedEventArgs> StatusChanged
		{
			add { m_queue.StatusChanged += (s, e) => value(this, new QueueStatusChangedEventArgs(new QueueRecord(e.Args.Command, ToStatus(e.Args.NewStatus)))); }
			remove { }
		}

		private static QueueItemStatus ToStatus(Command.CommandQueue.QueueItemStatus status)
		{
			switch (status)
			{
				case Command.CommandQueue.QueueItemStatus.Completed: return QueueItemStatus.Completed;
				case Command.CommandQueue.QueueItemStatus.Error: return QueueItemStatus.Error;
				default: return QueueItemStatus.Running;
			}
		}
	}
}
