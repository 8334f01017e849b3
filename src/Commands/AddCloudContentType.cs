/*
 * Adds or replaces a file extension to content type mapping in the stored list: for each pipeline
 * record the list is loaded, the pair is written, and the whole list is saved back.
 */
using System;
using System.Management.Automation;
using TorbeRo.Explorer.PSSnapIn.Commands.Base;
using TorbeRo.Client.Config;
using TorbeRo.Explorer.PSSnapIn.Object;

namespace TorbeRo.Explorer.PSSnapIn.Commands
{
	[Cmdlet(VerbsCommon.Add, "CloudContentType")]
	public class AddCloudContentType : BaseCmdlet
	{
		private readonly IContentTypeListStorage m_store = new ContentTypeListStorage();

		[Parameter(Position = 0, Mandatory = true, HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "Extension"),
			ValidateNotNullOrEmpty]
		public string Extension { get; set; }

		[Parameter(Position = 1, Mandatory = true, HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "Type"),
			ValidateNotNullOrEmpty]
		public string Type { get; set; }

		protected override void ProcessRecord()
		{
			// Loading first means each record works on the current saved mapping, so Save keeps
			// earlier entries alongside this one.
			m_store.Load();
			if (m_store.Mapping.ContainsKey(Extension.ToLowerInvariant()))
			{
				m_store.Mapping[Extension] = Type;
			}
			else
			{
				m_store.Mapping.Add(Extension, Type);
			}
			m_store.Save();
		}
	}
}
