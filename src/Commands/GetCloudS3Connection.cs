/*
 * Builds an S3 connection object from a key, a secret and optional endpoint, signature and SSL
 * settings, and writes it to the pipeline. A static constructor first copies chunking and
 * compression flags from Settings into the shared configurator. ProcessRecord then fills a new
 * S3Settings from the bound parameters and the fixed request style, applies the
 * certificate-validation switch through ConfigHelper, and wraps the settings in a
 * CloudS3Connection.
 */
using System.Management.Automation;
using TorbeRo.Client.Options;
using TorbeRo.Core.TransferManagement;
using TorbeRo.Explorer.PSSnapIn.Commands.Base;
using TorbeRo.Explorer.PSSnapIn.Debug;
using TorbeRo.Explorer.PSSnapIn.Object.Connection;

namespace TorbeRo.Explorer.PSSnapIn.Commands
{
    [Cmdlet(VerbsCommon.Get, "CloudS3Connection")]
    public class GetCloudS3Connection : BaseCmdlet
    {
        private string login, password;
        private string endpoint;
        /// <summary>
        /// Defaults used when the parameters are omitted: signature version 4 with SSL on.
        /// </summary>
        private int m_signatureVersion = 4;
        private bool m_useSSL = true;

        /// <summary>
        /// Runs once per application domain before the type is first used. These global options are
        /// copied a single time, not on each cmdlet call, so later changes to Settings are not
        /// picked up here.
        /// </summary>
        static GetCloudS3Connection()
        {
            TrialExplorerConfigurator.Instance.Config.AdvancedOptions.UseChunks = Settings.UseChunks;
            TrialExplorerConfigurator.Instance.Config.AdvancedOptions.UseCompression = Settings.UseCompression;
        }

        /// <summary>
        /// ProcessRecord
        /// </summary>
        protected override void ProcessRecord()
        {
            var settings = new S3Settings();
            settings.AWSKey = login;
            settings.AWSSecret = password;
            settings.UseSSL = UseSSL;
            settings.ServicePoint = endpoint;
            // The switch goes to ConfigHelper on every record and is not stored in the S3Settings.
            ConfigHelper.IgnoreSSLValidation(IgnoreSSLValidation);
            settings.RequestStyle = Settings.PathRequestStyle;
            settings.SignatureVersion = m_signatureVersion;
            WriteObject(new CloudS3Connection(settings));
        }

        #region Parameters

        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "Key",
                    Mandatory = true, Position = 0)]
        [ValidateNotNullOrEmpty]
        public string Key
        {
            set { login = value; }
            get { return login; }
        }

        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "Secret",
                   Mandatory = true, Position = 1)]
        public string Secret
        {
            set { password = value; }
            get { return password; }
        }

        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "Endpoint",
            Mandatory = false)]
        public string Endpoint
        {
            set { endpoint = value; }
            get { return endpoint; }
        }

        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "SignatureVersion",
            Mandatory = false)]
        [ValidateSet("2", "4")]
        public int SignatureVersion
        {
            set { m_signatureVersion = value; }
            get { return m_signatureVersion; }
        }

        /// <summary>
        /// UseSSL starts as true through its backing field, so turning SSL off needs
        /// -UseSSL:$false.
        /// </summary>
        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "UseSSL",
            Mandatory = false)]
        public SwitchParameter UseSSL
        {
            set { m_useSSL = value; }
            get { return m_useSSL; }
        }

        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "IgnoreSSLValidation",
            Mandatory = false)]
        public SwitchParameter IgnoreSSLValidation
        {
            get; set;
        }
        #endregion
    }
}
