// Stand-in for the maker's client library operation arguments and events (see README.md).
using System;
using System.Collections.Generic;
using System.Linq;
using TorbeRo.Base.HttpUtil;
using TorbeRo.Client.Command;
using TorbeRo.Client.Command.CommandQueue;
using TorbeRo.Client.IO;
using TorbeRo.Client.Queue;
using TorbeRo.Client.Security;

namespace TorbeRo.Client.Reporting.Events
{
	public class BaseCommandEventArgs : EventArgs
	{
	}

	// One operation: its kind, the items it works on and its argument object.
	public class SingleCommandEventArgs : BaseCommandEventArgs
	{
		public SingleCommandEventArgs(IEnumerable<ICloudFileSystemEntry> items, CommandType type, object arg)
		{
			Items = items == null ? new List<ICloudFileSystemEntry>() : items.ToList();
			CommandType = type;
			Argument = arg;
		}

		public List<ICloudFileSystemEntry> Items { get; private set; }
		public CommandType CommandType { get; private set; }
		public object Argument { get; protected set; }
		public ExecutionQueue Queue { get; private set; }
		internal ICommandGeneratorCallback Generator { get; private set; }

		public void AddSurceItem(ICloudFileSystemEntry item)
		{
			Items.Add(item);
		}

		public void AssignQueue(ExecutionQueue queue)
		{
			Queue = queue;
		}

		public void AssignGenerator(ICommandGeneratorCallback generator)
		{
			Generator = generator;
		}
	}

	public class MultipleCommandEventArgs : BaseCommandEventArgs
	{
		public SseCustomerKeyOptions SseOptions { get; private set; }

		public void SetSseOptions(SseCustomerKeyOptions options)
		{
			SseOptions = options;
		}
	}

	public class ItemSkippedEventArgs : EventArgs
	{
	}

	public class QueueItemStatusChangedEventArgs : EventArgs
	{
		public QueueItemStatusChangedEventArgs(QueueItemStatusChange args)
		{
			Args = args;
		}

		public QueueItemStatusChange Args { get; private set; }
	}

	public class QueueItemCompletedEventArgs : EventArgs
	{
	}
}

namespace TorbeRo.Client.Reporting.Headers
{
	public class MfuSetHeaders : Events.MultipleCommandEventArgs
	{
		public MfuSetHeaders(HttpFileHeaders headers)
		{
			Headers = headers;
		}

		public HttpFileHeaders Headers { get; private set; }
	}
}

namespace TorbeRo.Client.Queue
{
	public class OperationEventArgs : Reporting.Events.QueueItemCompletedEventArgs
	{
		public OperationEventArgs(BaseCommand item)
		{
			Item = item;
		}

		public BaseCommand Item { get; private set; }
	}
}

namespace TorbeRo.Client.Reporting
{
	public class LoggerConfigurator
	{
		private static readonly LoggerConfigurator s_instance = new LoggerConfigurator();

		public static LoggerConfigurator GetInstance()
		{
			return s_instance;
		}

		// Logging starts at the info level with no output until Set-Logging names a file; false turns it off.
		public void Configure(bool enabled)
		{
			Base.Log.SetLoggingLevel(enabled ? Base.LoggingLevel.info : Base.LoggingLevel.nolog);
			Base.Log.Repository.Configured = true;
		}
	}
}
