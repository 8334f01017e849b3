using System;
using System.Management.Automation;
using System.Threading;
using TorbeRo.Explorer.PSSnapIn.Properties;
using TorbeRo.Base;
using TorbeRo.Client;
using TorbeRo.Client.Command;
using TorbeRo.Client.Command.CommandQueue;
using TorbeRo.Client.Reporting.Events;
using TorbeRo.Client.Security;

namespace TorbeRo.Explorer.PSSnapIn.Commands.Base
{
	/// <summary>
	/// Base for cmdlets whose queue is filled by a background generator. Run waits on m_waitLock
	/// until the StateWatcher reports that work has stopped, and every queue and generator event
	/// pulses the lock so the wait re-checks.
	/// </summary>
	public abstract class BaseQueueRunnerCmdlet : BaseCmdlet
	{
		private StateWatcher m_stateWatcher = new StateWatcher();
		private object m_waitLock = new object();

		private volatile Exception m_fatalError;
		private CommandGenerator m_commandGenerator;
		protected ExecutionQueue m_queue;

		protected BaseQueueRunnerCmdlet()
		{
		}

		protected abstract object GetResult();

		/// <summary>
		/// This is sealed so every derived cmdlet reports failures as non-terminating errors. The
		/// result is written only when Run finishes without throwing.
		/// </summary>
		protected sealed override void ProcessRecord()
		{
			try
			{
				Run();
				WriteObject(GetResult());
			}
			catch (Exception ex)
			{
				Logger.Error(ex.Message, ex);
				WriteError(new ErrorRecord(ex, ex.Message, ErrorCategory.ReadError, null));
			}
		}

		public abstract SingleCommandEventArgs GetCommandArgs();

		protected virtual void OnBeforeRunning() { }

		protected override void StopProcessing()
		{
			try
			{
				// The watcher is told first, so the pulse below wakes Run with the interruption
				// already recorded.
				m_stateWatcher.Interrupted();

				lock (m_waitLock)
				{
					if (m_queue != null)
						m_queue.Cancel();

					Monitor.Pulse(m_waitLock);
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
			}
		}

		protected virtual void Run()
		{
			lock (m_waitLock)   // there is only a '.Wait' call below but may be added some code
			{
				m_stateWatcher = new StateWatcher();
				CommandFactory factory = GetCommandFactory();

				try
				{
					m_queue = null;
					SingleCommandEventArgs eventArgs = GetCommandArgs();

					m_queue = CommandExecutor.GetInstance().GetCommandQueue(true, true, factory);
					m_queue.StartImmediatly();
					m_queue.StateChanged_SleepingMode += m_queue_EnterSleepingMode;
					m_queue.QueueItemRangeAdded += m_queue_ItemRangeAdded;
					m_queue.QueueItemCompleted += queue_QueueItemCompleted;

					// The args must hold the queue before the generator is built, because the
					// generator registers itself on the same args and fills the queue through
					// them.
					eventArgs.AssignQueue(m_queue);

					m_commandGenerator = new CommandGenerator(factory, eventArgs);
					m_commandGenerator.ItemSkipped += m_commandGenerator_ItemSkipped;
					m_commandGenerator.Finished += m_generator_Finished;

					OnBeforeRunning();
					m_commandGenerator.Run();

					// Monitor.Wait releases m_waitLock, which lets the event handlers take it and
					// pulse. The loop re-checks the state after every wake-up.
					while (m_stateWatcher.Running)
					{
						Monitor.Wait(m_waitLock);
					}

					// Only a generator error ends up here. Item-level results stay in the queue.
					if (m_fatalError != null)
					{
						Logger.Error("Fatal error occurred");
						throw new Exception(m_fatalError.Message, m_fatalError);
					}
				}
				finally
				{
					// The queue is disposed and released on success, error and cancellation alike.
					if (m_queue != null)
					{
						m_queue.Dispose();
						CommandExecutor.GetInstance().ReleaseCommandQueue(factory);
					}
				}
			}
		}

		private void m_commandGenerator_ItemSkipped(object sender, ItemSkippedEventArgs e)
		{
			lock (m_waitLock)
			{
				Monitor.Pulse(m_waitLock);
			}
		}

		private void m_generator_Finished(object sender, EventArgs e)
		{
			try
			{
				m_stateWatcher.GeneratingCompleted();
				if (m_commandGenerator.Error != null)
				{
					Logger.Error("Command generator finished with error", m_commandGenerator.Error);
				}

				lock (m_waitLock)
				{
					m_fatalError = m_commandGenerator.Error;
					Monitor.Pulse(m_waitLock);
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
			}
		}

		private void m_queue_ItemRangeAdded(object sender, EventArgs e)
		{
			try
			{
				m_stateWatcher.QueueItemsAdded();
				lock (m_waitLock)
				{
					Monitor.Pulse(m_waitLock);
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
			}
		}

		private void m_queue_EnterSleepingMode(object sender, EventArgs e)
		{
			try
			{
				m_stateWatcher.QueueEnteredSleepingMode();
				lock (m_waitLock)
				{
					Monitor.Pulse(m_waitLock);
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
			}
		}

		private void queue_QueueItemCompleted(object sender, QueueItemCompletedEventArgs e)
		{
			lock (m_waitLock)
			{
				Monitor.Pulse(m_waitLock);
			}
		}
	}
}
