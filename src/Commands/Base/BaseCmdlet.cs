/*
 * Shared base for the snap-in's cmdlets: a static constructor sets application info and configures
 * logging once, before any cmdlet instance is created, and helpers give subclasses the command
 * factory and a confirmation prompt that can be bypassed.
 */
using System;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Reflection;
using TorbeRo.Explorer.PSSnapIn.Properties;
using TorbeRo.Explorer.PSSnapIn.Object;
using TorbeRo.Client;
using TorbeRo.Client.Command;
using TorbeRo.Client.Config;
using TorbeRo.Client.Options;
using TorbeRo.Client.Reporting;
using TorbeRo.Client.Security;

namespace TorbeRo.Explorer.PSSnapIn.Commands.Base
{
	public class BaseCmdlet : PSCmdlet
	{
		protected BaseCmdlet()
		{
		}

		static BaseCmdlet()
		{
			ApplicationInfo.AppName = "Explorer";
			ApplicationInfo.SourceVersion = Assembly.GetExecutingAssembly().GetName().Version;
			LoggerConfigurator.GetInstance().Configure(true);
		}

		protected virtual CommandFactory GetCommandFactory()
		{
			return RegularCommandFactory.GetFactory();
		}

		protected bool CanContinue(string query)
		{
			// When forceinternal is set, the prompt is skipped and the answer is always yes.
			return forceinternal ? true : ShouldContinue(query, Resources.questionCaption);
		}

		protected internal bool forceinternal { get; set; }
	}
}
