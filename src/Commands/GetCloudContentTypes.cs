using System.Collections.Generic;
using System.Management.Automation;
using TorbeRo.Client.Settings;
using TorbeRo.Explorer.PSSnapIn.Object;
using TorbeRo.Explorer.PSSnapIn.Commands.Base;

namespace TorbeRo.Explorer.PSSnapIn.Commands
{
    /// <summary>
    /// <para type="synopsis">Get content types.</para>
    /// <para type="description">The Get-CloudContentTypes cmdlet allows you to get list of available content types.</para>
    /// <para type="link">Get-CloudItemHeaders</para>
    /// <para type="link">Copy-CloudItem</para>
    /// </summary>
    /// <example>
    ///   <para>Example 1: Get content types.</para>
    ///   <para></para>
    ///   
    ///	 <code>PS C:\&gt; Get-CloudContentTypes</code>
    ///	 
    ///   <para>Get content types collection.</para>
    /// </example>
    /// <example>
    ///   <para>Example 2: Get content type.</para>
    ///   <para></para>
    ///	 <code>PS C:\&gt; Get-CloudContentTypes | Where-Object { $_.Name -eq ".jpg" -or ".jpeg" }</code>
    ///   <para>Get a content type for .jpg and .jpeg extenstion.</para>
	/// </example>
    [Cmdlet(VerbsCommon.Get, "CloudContentTypes")]	
    public class GetCloudContentTypes : BaseCmdlet
    {
        /// <summary>
        /// For each PipelineObject(Object piped from commands on the left side of current cmdlet in the piping command) we should call
        /// ProcessRecord method once.
        /// </summary>
        protected override void ProcessRecord()
        {
            // A new provider is built on every ProcessRecord call, so each record writes a full
            // fresh list.
            IContentTypeProvider provider = new MimeContentTypeProvider();
            // Create is called before Types is enumerated below, and the loop relies on that
            // order.
            provider.Create();

            CloudContentTypes contentTypes = new CloudContentTypes();
            foreach (KeyValuePair<string, string> kvp in provider.Types)
            {
                contentTypes.Add(new CloudContentType(kvp.Key, kvp.Value));
            }
            
            // The flag enumerates the collection, so each CloudContentType reaches the pipeline on
            // its own and Where-Object in the help example can filter single entries.
            WriteObject(contentTypes, true);
        }
    }
}
