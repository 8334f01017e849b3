/*
 * Changes global client options from PowerShell. Most parameters write straight into Settings,
 * GlobalOptions.Instance or GlacierOptions.Instance in their setters, so each takes effect while
 * PowerShell binds it, before ProcessRecord runs. Proxy values are the exception: their setters
 * only store them, and ProcessRecord turns them into proxy settings and calls Save on the proxy
 * options. Several setters map a string or bool parameter onto an enum, and the Glacier chunk size
 * is checked and converted from megabytes to bytes.
 */
using System;
using System.Management.Automation;

using TorbeRo.Base;
using TorbeRo.Base.Options;
using TorbeRo.Client;
using TorbeRo.Client.Chunks;
using TorbeRo.Explorer.PSSnapIn.Commands.Base;
using TorbeRo.Explorer.PSSnapIn.Properties;
using HttpUtil = TorbeRo.Base.HttpUtil;

namespace TorbeRo.Explorer.PSSnapIn.Commands
{
    [Cmdlet(VerbsCommon.Set, "CloudOption")]
    public class SetCloudOption : BaseCmdlet
    {
        /// <summary>
        /// An empty address means none was given, which leaves the manual proxy branch unused; 80
        /// is the port applied when an address is given without -ProxyPort.
        /// </summary>
        string proxyAddress = string.Empty;
        int proxyPort = 80;

        protected override void ProcessRecord()
        {
            // -ProxyAuto takes priority: when it is set, any address, port or credentials passed
            // with it are ignored.
            if (ProxyAuto)
            {
                GlobalOptions.Instance.Proxy.IsAutoProxy = true;
                GlobalOptions.Instance.Proxy.UseAutoProxyScript = true;                
                GlobalOptions.Instance.Proxy.Save();
            }
            else if (!string.IsNullOrEmpty(proxyAddress))
            {                
                // IsAutoProxy is set to true here as well; the manual case differs from -ProxyAuto
                // by UseAutoProxyScript being false and by the address, port and credentials.
                GlobalOptions.Instance.Proxy.IsAutoProxy = true;
                GlobalOptions.Instance.Proxy.UseAutoProxyScript = false;
                GlobalOptions.Instance.Proxy.ProxyServerAddress = proxyAddress;
                GlobalOptions.Instance.Proxy.ProxyServerPort = proxyPort;
                // Credentials are applied only when ProxyUser is non-empty; otherwise the stored
                // username, password and authentication flag are left as they were.
                if (!string.IsNullOrEmpty(ProxyUser))
                {
                    GlobalOptions.Instance.Proxy.ProxyServerUsername = ProxyUser;
                    GlobalOptions.Instance.Proxy.ProxyServerPassword = ProxyPassword;
                    GlobalOptions.Instance.Proxy.UseProxyServerAuthentication = true;
                }
                // Save is called in each proxy branch; ProcessRecord makes no save call for the
                // other options set through this cmdlet.
                GlobalOptions.Instance.Proxy.Save();
            }
        }

        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "PathRequestStyle", Mandatory = false), ValidateSet("path", "vhost")]
        public string PathStyle
        {
            get
            {
                return Settings.PathRequestStyle.ToString();
            }
            set
            {
                // The ValidateSet value is compared case-insensitively with the name of
                // RequestStyle.Path, so "path" selects Path and "vhost", the only other allowed
                // value, falls through to VirtualHost. The getter returns the enum name, not the
                // short form that was set.
                if(String.Compare(value, HttpUtil.RequestStyle.Path.ToString(), true)==0)
                {
                    Settings.PathRequestStyle = HttpUtil.RequestStyle.Path;
                }
                else
                {
                    Settings.PathRequestStyle = HttpUtil.RequestStyle.VirtualHost;
                }
            }
        }

        /// <summary>
        /// If neither -ProxyAuto nor -ProxyAddress is given, ProcessRecord leaves the proxy
        /// settings untouched.
        /// </summary>
        [Parameter(Position=0, HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "ProxyAuto")]
        public SwitchParameter ProxyAuto { get; set; }

        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "ProxyAddress", Position = 1, Mandatory = false)]
        public string ProxyAddress
        {
            get
            {
                return proxyAddress;
            }
            set
            {
                proxyAddress = value;
            }
        }

        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "ProxyPort", Position = 2, Mandatory = false)]
        public int ProxyPort
        {
            get
            {
                return proxyPort;
            }
            set
            {
                proxyPort = value;
            }
        }

        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "ProxyUser", Position = 3, Mandatory = false)]
        public string ProxyUser { get; set; }

        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "ProxyPassword", Position = 4, Mandatory = false)]
        public string ProxyPassword { get; set; }        
        
        /// <summary>
        /// Maps to the UseMD5 general option.
        /// </summary>
        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "CheckFileConsistency", Mandatory = false)]
        public bool CheckFileConsistency
        {
            get
            {
                return GlobalOptions.Instance.GeneralOptions.UseMD5;
            }
            set
            {
                GlobalOptions.Instance.GeneralOptions.UseMD5 = value;
            }
        }

        /// <summary>
        /// UseSSL is written to Settings only, unlike UseChunks and UseCompression, which also
        /// update the advanced options.
        /// </summary>
        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "UseSSL", Mandatory = false)]
        public bool UseSSL
        {
            get
            {
                return Settings.UseSSL;
            }
            set
            {
                Settings.UseSSL = value;
            }
        }      
        
        /// <summary>
        /// ThreadCount, RetryAttempts and RetryInterval are passed through without range checks
        /// here, so zero or negative values reach the options as given.
        /// </summary>
        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "ThreadCount", Position = 5, Mandatory = false)]
        public int ThreadCount
        {
            get
            {
                return GlobalOptions.Instance.AdvancedOptions.ThreadCount;
            }
            set
            {
                GlobalOptions.Instance.AdvancedOptions.ThreadCount = value;
            }
        }       

        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "RetryAttempts", Position = 6, Mandatory = false)]
        public int RetryAttempts
        {
            get
            {
                return GlobalOptions.Instance.GeneralOptions.RetryAttempts;
            }
            set
            {
                GlobalOptions.Instance.GeneralOptions.RetryAttempts = value;
            }
        }

        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "RetryInterval", Position = 7, Mandatory = false)]
        public int RetryInterval
        {
            get
            {
                return GlobalOptions.Instance.GeneralOptions.TimeBetweenRetryAttempts;
            }
            set
            {
                GlobalOptions.Instance.GeneralOptions.TimeBetweenRetryAttempts = value;
            }
        }

        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "PermissionsInheritance", Mandatory = false), ValidateSet("donotinherit", "onlyforcloudfront", "inheritall")]
        public string PermissionsInheritance
        {
            get
            {
                return GlobalOptions.Instance.CopyMoveOptions.PermissionsInheritance.ToString();
            }
            set
            {
                // The value is compared case-insensitively with the enum names, so "donotinherit"
                // and "onlyforcloudfront" pick their members, and any other value, in practice
                // "inheritall", selects InheritAll.
                if (string.Compare(value, TorbeRo.Base.Options.PermissionsInheritance.DoNotInherit.ToString(), true) == 0)
                {
                    GlobalOptions.Instance.CopyMoveOptions.PermissionsInheritance = TorbeRo.Base.Options.PermissionsInheritance.DoNotInherit;
                }
                else if (string.Compare(value, TorbeRo.Base.Options.PermissionsInheritance.OnlyForCloudFront.ToString(), true) == 0)
                {
                    GlobalOptions.Instance.CopyMoveOptions.PermissionsInheritance = TorbeRo.Base.Options.PermissionsInheritance.OnlyForCloudFront;
                }
                else
                {
                    GlobalOptions.Instance.CopyMoveOptions.PermissionsInheritance = TorbeRo.Base.Options.PermissionsInheritance.InheritAll;
                }
            }
        }

        /// <summary>
        /// KeepExistingHeaders, DoNotChangePermissionsForExisting and
        /// KeepExistingPemissionsOnCloudCopy pass straight through to the same-named copy and move
        /// options.
        /// </summary>
        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "KeepExistingHeaders", Mandatory = false)]
        public bool KeepExistingHeaders
        {
            get
            {
                return GlobalOptions.Instance.CopyMoveOptions.KeepExistingHeaders;
            }
            set
            {
                GlobalOptions.Instance.CopyMoveOptions.KeepExistingHeaders = value;
            }
        }

        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "DoNotChangePermissionsForExisting",Mandatory = false)]
        public bool DoNotChangePermissionsForExisting
        {
            get
            {
                return GlobalOptions.Instance.CopyMoveOptions.DoNotChangePermissionsForExisting;
            }
            set
            {
                GlobalOptions.Instance.CopyMoveOptions.DoNotChangePermissionsForExisting = value;
            }
        }

        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "KeepExistingPemissionsOnCloudCopy", Mandatory = false)]
        public bool KeepExistingPemissionsOnCloudCopy
        {
            get
            {
                return GlobalOptions.Instance.CopyMoveOptions.KeepExistingPemissionsOnCloudCopy;
            }
            set
            {
                GlobalOptions.Instance.CopyMoveOptions.KeepExistingPemissionsOnCloudCopy = value;
            }
        }

        /// <summary>
        /// The getter reads Settings, while the setter writes both Settings and the advanced
        /// options, keeping the two values equal after a set.
        /// </summary>
        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "UseChunks", Mandatory = false)]
        public bool UseChunks
        {
            get
            {
                return Settings.UseChunks;
            }
            set
            {
                Settings.UseChunks = value;
                GlobalOptions.Instance.AdvancedOptions.UseChunks = value;
            }
        }       

        /// <summary>
        /// Same pairing as UseChunks: the getter reads Settings, and the setter writes both places.
        /// </summary>
        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "UseCompression", Mandatory = false)]
        public bool UseCompression
        {
            get
            {
                return Settings.UseCompression;
            }
            set
            {
                Settings.UseCompression = value;
                GlobalOptions.Instance.AdvancedOptions.UseCompression = value;
            }
        }

        /// <summary>
        /// The value is stored as given, with no check on size or sign.
        /// </summary>
        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "ChunkSizeKB", Mandatory = false)]
        public long ChunkSizeKB
        {
            get
            {
                return GlobalOptions.Instance.AdvancedOptions.ChunkSizeKB;
            }
            set
            {
                GlobalOptions.Instance.AdvancedOptions.ChunkSizeKB = value;
            }
        }        

        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "ChunkTransparency", Mandatory = false)]
        public bool ChunkTransparency
        {
            get
            {
                return GlobalOptions.Instance.AdvancedOptions.ChunkTransparency == TorbeRo.Client.Chunks.ChunkTransparency.Unhide;
            }
            set
            {
                // true maps to Unhide and false to Hidden; the getter reports true only while the
                // stored value is Unhide.
                GlobalOptions.Instance.AdvancedOptions.ChunkTransparency = value ? TorbeRo.Client.Chunks.ChunkTransparency.Unhide : TorbeRo.Client.Chunks.ChunkTransparency.Hidden;
            }
        }

        /// <summary>
        /// ValidateSet limits the input to the names No and Specified before PowerShell converts it
        /// to the enum, and the setter stores it in the Glacier options.
        /// </summary>
        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "GlacierRetrievalRateLimitType", Mandatory = false), ValidateSet("No", "Specified")]
        public S3Client.Options.GlacierRetrievalRateLimits GlacierRetrievalRateLimitType
        {
            get
            {
                return S3Client.Options.GlacierRetrievalRateLimits.No;
            }
            set
            {
                S3Client.Options.GlacierOptions.Instance.RetrievalRateLimitType = value;
            }
        }

        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "GlacierChunkSizeMB", Mandatory = false)]
        public long GlacierChunkSizeMB
        {
            get
            {                
                // The chunk size is stored in bytes. Integer division turns, for example, 8388608
                // back into 8, and it truncates any size that is not a whole number of megabytes.
                return S3Client.Options.GlacierOptions.Instance.ChunkSize / 1024 / 1024;
            }
            set
            {
                // Values below 1 are rejected first, which also keeps zero and negative numbers
                // away from the loop below.
                if (value < 1)
                {
                    throw new ArgumentException(Resources.strIncorrectChunkSize);
                }

                // Halving while the value is at least 2, and throwing on any odd step, accepts
                // only powers of two. For example, 8 goes 8, 4, 2, 1 and passes; 12 goes 12, 6, 3
                // and throws; 1 passes without looping.
                long v = value;
                while (v >= 2)
                {
                    if (v % 2 != 0)
                    {
                        throw new ArgumentException(Resources.strGlacierChunkSizeMustBe);
                    }
                    v /= 2;
                }

                // Converts megabytes to bytes: 4 becomes 4194304. From 2 to the 43rd upward, the
                // product exceeds the range of long.
                S3Client.Options.GlacierOptions.Instance.ChunkSize = value * 1024 * 1024;
            }
        }

        /// <summary>
        /// Glacier parallel upload and the peak retrieval rate limit are passed straight through to
        /// GlacierOptions.
        /// </summary>
        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "GlacierParallelUpload", Mandatory = false)]
        public bool GlacierParallelUpload
        {
            get
            {
                return S3Client.Options.GlacierOptions.Instance.UseParallelUpload;
            }
            set
            {
                S3Client.Options.GlacierOptions.Instance.UseParallelUpload = value;
            }
        }

        [Parameter(HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "GlacierPeakRetrievalRateLimit", Mandatory = false)]
        public double GlacierPeakRetrievalRateLimit
        {
            get
            {
                return S3Client.Options.GlacierOptions.Instance.PeakRetrievalRateLimit;
            }
            set
            {
                S3Client.Options.GlacierOptions.Instance.PeakRetrievalRateLimit = value;
            }
        }
    }
}
