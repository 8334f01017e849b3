/*
 * Appends one name/value header to a header collection taken from the pipeline and writes the same
 * collection back out, so calls can be chained to build up several headers before passing them on.
 */
using System;
using System.Management.Automation;
using TorbeRo.Explorer.PSSnapIn.Commands.Base;
using TorbeRo.Client.Reporting;
using TorbeRo.Explorer.PSSnapIn.Object;

namespace TorbeRo.Explorer.PSSnapIn.Commands
{
	[Cmdlet(VerbsCommon.Add, "CloudHeader")]
	public class AddCloudHeader : BaseCmdlet
	{
		[Parameter(Position = 0, Mandatory = true, HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "Name"),
			ValidateNotNullOrEmpty]
		public String Name { get; set; }

		[Parameter(Position = 1, Mandatory = true, HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "Value"),
			ValidateNotNullOrEmpty]
		public String Value { get; set; }

		[Parameter(ValueFromPipeline = true, Mandatory = true, HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "Headers"),
			ValidateNotNullOrEmpty]
		public CloudHeaders Headers { get; set; }

		protected override void ProcessRecord()
		{
			Headers.Add(new CloudHeader(Name, Value));
			// The collection object itself is emitted, so the added header is visible to anything
			// else holding it.
			WriteObject(Headers);
		}
	}
}
