using System;
using System.Management.Automation;
using TorbeRo.Client;
using TorbeRo.Client.Options;
using TorbeRo.Client.Settings;
using TorbeRo.Explorer.PSSnapIn.Commands.Base;
using TorbeRo.Explorer.PSSnapIn.Object;
using TorbeRo.Explorer.PSSnapIn.Object.Glacier;
using TorbeRo.S3Client.Options;

namespace TorbeRo.Explorer.PSSnapIn.Commands.Glacier
{
    /// <summary>
    /// <para type="synopsis">Establish connection to Amazon Glacier.</para>
    /// <para type="description">The Get-CloudGlacierConnection cmdlet allows you to instantiate connection to Amazon Glacier 
    /// using Amazon Key and Secret.</para>
    /// <para type="link">New-CloudGlacierConnection</para>
    /// </summary>
    /// <example>
    ///   <para>Example: Create connection to Amazon Glacier.
    ///      This cmdlet is a part of tordafengcliprov.ps1 file, which is distributed with TordaFen Explorer PowerShell Extension.
    ///   </para>
    ///   <para></para>
    /// 
    /// <code>PS C:\&gt; $connection = Get-CloudGlacierConnection "key" "secret"</code>
    ///   <para>Creates connection to Amazon Glacier using Amazon given Key and Secret.</para>
    ///   <para></para>
    /// </example>
    [Cmdlet(VerbsCommon.Get, "CloudGlacierConnection")]
    public class GetCloudGlacierConnection : BaseCmdlet
    {
        /// <summary>
        /// <para type="description">Amazon user Key.</para>
        /// </summary>
        [Parameter(Position = 0,Mandatory = true, HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "Key")]
        [ValidateNotNullOrEmpty]
        public string Key
        {
            get { return m_Key; }
            set { m_Key = value; }
        }
        string m_Key;

        /// <summary>
        /// <para type="description">Amazon user Secret.</para>
        /// </summary>
        [Parameter(Position = 1, Mandatory = true, HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "Secret")]
        public string Secret
        {
            get { return m_Secret; }
            set { m_Secret = value; }
        }
        string m_Secret;

        /// <summary>
        /// <para type="description">Specifies whether to use secure channel.</para>
        /// </summary>
        [Parameter(Mandatory = false, HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "UseSSL")]
        public SwitchParameter UseSSL { get; set; }

        /// <summary>
        /// Runs once per AppDomain before the first use of this cmdlet. The compression flag is
        /// copied into the global application settings a single time, so later changes to
        /// Settings.UseCompression are not seen here.
        /// </summary>
        static GetCloudGlacierConnection()
        {
            ClientEnvironment.ApplicationSettings().AdvancedOptions.UseCompression = Settings.UseCompression;
        }

        /// <summary>
        /// For each PipelineObject(Object piped from commands on the left side of current cmdlet in the piping command) we should call
        /// ProcessRecord method once.
        /// </summary>
        protected override void ProcessRecord()
        {
            // This sets the shared GlacierOptions instance on every record, so it affects every
            // Glacier connection in the process, not only this one.
            GlacierOptions.Instance.FlatMode = true;

            // A new settings object is made per record, so each piped input gives an independent
            // connection.
            GlacierSettings settings = new AmazonGlacierSettings();          
            settings.AWSKey = m_Key;
            settings.AWSSecret = m_Secret;
            // An absent switch converts to false.
            settings.UseSSL = UseSSL;

            WriteObject(new CloudGlacierConnection(settings));
        }
    }
}
