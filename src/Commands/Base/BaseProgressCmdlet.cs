/*
 * Runs a queued command operation while the cmdlet's thread waits and reports progress.
 * StartOperation hands the event args to the command executor, subscribes to the resulting queue's
 * events, and polls every 100 ms, writing a progress record, until completion, cancellation or the
 * first item error clears waitForComplete. It then disposes and releases the queue and rethrows
 * any captured error.
 */
using System;
using System.Threading;
using System.Management.Automation;
using TorbeRo.Explorer.PSSnapIn.Properties;
using TorbeRo.Client.Command;
using TorbeRo.Client.Command.CommandQueue;
using TorbeRo.Client.Config;
using TorbeRo.Client.Reporting.Events;
using TorbeRo.Base;

namespace TorbeRo.Explorer.PSSnapIn.Commands.Base
{
	public class BaseProgressCmdlet : BaseCmdlet
	{
		private ExecutionQueue queue;

		protected override void StopProcessing()
		{
			// Stopping the pipeline cancels the queue, and the queue's Cancelling event ends the
			// polling loop.
			if (queue != null)
				queue.Cancel();
		}

		protected int TotalObjects
		{
			get { return queue.SuccessCount + queue.WarningCount + queue.FailCount + queue.SkippedCount; }
		}

		protected int SuccessCount
		{
			get { return queue.SuccessCount; }
		}

		protected int WarningCount
		{
			get { return queue.WarningCount; }
		}

		protected int Progress
		{
			get { return queue.QueueProgress; }
		}

		protected void StartOperation(SingleCommandEventArgs arg)
		{
			// An empty item list starts nothing and returns at once.
			if (arg.Items.Count == 0)
				return;

			waitForComplete = true;
			lasterror = null;

			CommandFactory factory = GetCommandFactory();
			try
			{
				CommandExecutor.GetInstance().ExecuteCommand(factory, arg, true);

				queue = arg.Queue;
				queue.StatusChanged += queue_StatusChanged;
				queue.QueueCompleted += queue_QueueCompleted;
				queue.Cancelling += queue_Cancelling;
				while (waitForComplete)
				{
					WriteProgress();
					Thread.Sleep(100);
				}
			}
			finally
			{
				// queue is assigned only after ExecuteCommand returns.
				if (queue != null)
				{
					queue.Dispose();
					CommandExecutor.GetInstance().ReleaseCommandQueue(factory);
					CommandExecutor.GetInstance().DecreaseProgressCount(factory);
				}
			}

			if (lasterror != null)
				throw new Exception(lasterror.Message, lasterror);
		}

		void queue_Cancelling(object sender, EventArgs e)
		{
			waitForComplete = false;
		}

		void queue_QueueCompleted(object sender, EventArgs e)
		{
			waitForComplete = false;
		}

		void queue_StatusChanged(object sender, QueueItemStatusChangedEventArgs ea)
		{
			if (ea != null)
			{
				if (ea.Args.NewStatus == QueueItemStatus.Sending || ea.Args.NewStatus == QueueItemStatus.Receiving)
				{
					CurrentObject = GetCurrentObjectName(ea.Args.Command);
					CurrentType = ea.Args.Command.CommandType;

				}
				else if (QueueItemStatus.Error == ea.Args.NewStatus)
				{
					// The first failing item stops the whole run: its error is kept, the remaining
					// queue is cancelled, and StartOperation rethrows the error after cleanup.
					lasterror = ea.Args.Command.LastError;
					queue.Cancel();
					waitForComplete = false;
				}
			}
		}

		protected virtual void WriteProgress()
		{
			// Nothing is shown until some item has started sending or receiving.
			if (string.IsNullOrEmpty(CurrentObject))
				return;

			if (CommandTypeHelper.IsPostpone(CurrentType))
			{
				WriteProgress(new ProgressRecord(0, string.Format(Resources.strEnumerateFolder, CurrentObject), string.Format(Resources.percentDone, 0)));
			}
			else
			{
				int total = TotalObjects;
				// The percentage is successes over all finished items, whether they succeeded,
				// warned, failed or were skipped: 3 successes out of 4 gives 75; with nothing
				// finished it is 0, and it is capped at 100.
				int progress = total > 0 ? (int)((double)SuccessCount * 100 / total) : 0;

				if (progress > 100)
				{
					progress = 100;
				}
				WriteProgress(new ProgressRecord(0, string.Format(GetProgressMessage(), SuccessCount, TotalObjects, CurrentObject), string.Format(Resources.percentDone, progress)));
			}
		}

		protected virtual string GetCurrentObjectName(BaseCommand command)
		{
			if (command == null || command.CurrentItem == null)
				return String.Empty;

			return command.CurrentItem.RelativePath;
		}

		protected virtual string GetProgressMessage()
		{
			return Resources.strProgress;
		}

		/// <summary>
		/// Volatile so that the polling loop sees the change when an event handler clears it.
		/// </summary>
		private volatile bool waitForComplete = true;
		private Exception lasterror = null;
		protected string CurrentObject;
		protected CommandType CurrentType;
	}
}
