/*
 * Fills a command factory's queue in the background for one set of event args and reports when
 * that is done. The constructor registers the generator with the args. Run starts the fill on a
 * task, records any exception in Error and raises Finished whether or not the fill failed, while
 * OnItemSkipped forwards skip notices to subscribers.
 */
using System;
using TorbeRo.Client.Command;
using TorbeRo.Client.Command.CommandQueue;
using TorbeRo.Client.Reporting.Events;

namespace TorbeRo.Explorer.PSSnapIn.Commands.Base
{
	internal class CommandGenerator : ICommandGeneratorCallback
	{
		private CommandFactory m_factory;
		private EventHandler m_finishedEvent;
		private EventHandler<ItemSkippedEventArgs> m_itemSkippedEventHandler;
		private SingleCommandEventArgs m_commandEventArgs;
		/// <summary>
		/// Volatile so that a reader on another thread sees the value written by the background
		/// task.
		/// </summary>
		private volatile Exception m_error;

		public CommandGenerator(CommandFactory factory, SingleCommandEventArgs ea)
		{
			m_factory = factory;
			m_commandEventArgs = ea;
			m_commandEventArgs.AssignGenerator(this);
		}

		public Exception Error
		{
			get { return m_error; }
			private set { m_error = value; }
		}

		private void OnFinished()
		{
			if (m_finishedEvent != null)
				m_finishedEvent(this, new EventArgs());
		}

		private void AsyncCallback(IAsyncResult ar)
		{
			GenerateCommandDelegate generate = (GenerateCommandDelegate)ar.AsyncState;
			try
			{
				generate.EndInvoke(ar);
			}
			catch (Exception ex)
			{
				Error = ex;
			}
			OnFinished();
		}

		public void Run()
		{
			GenerateCommandDelegate generate = delegate(BaseCommandEventArgs args)
			{
				m_factory.FillQueue(m_commandEventArgs);
			};
			System.Threading.Tasks.Task.Run(() =>
			{
				try
				{
					generate(m_commandEventArgs);
				}
				catch (Exception ex)
				{
					Error = ex;
				}
				// Finished is raised on the task's thread after Error has been set, so handlers
				// can inspect Error.
				OnFinished();
			});
		}

		public event EventHandler<ItemSkippedEventArgs> ItemSkipped
		{
			add { m_itemSkippedEventHandler += value; }
			remove { m_itemSkippedEventHandler -= value; }
		}

		public event EventHandler Finished
		{
			add { m_finishedEvent += value; }
			remove { m_finishedEvent -= value; }
		}

		public void OnItemSkipped(ItemSkippedEventArgs args)
		{
			if (m_itemSkippedEventHandler != null)
				m_itemSkippedEventHandler(this, args);
		}

		private delegate void GenerateCommandDelegate(BaseCommandEventArgs args);
	}
}
