// Stand-in for the maker's client library options (see README.md): the connection settings, the global
// options object and the options the stand-in's work has a knob for.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using TorbeRo.Base.HttpUtil;
using TorbeRo.Client.Chunks;
using TorbeRo.Client.Command;

namespace TorbeRo.Client.Options
{
	public abstract class Settings
	{
		public bool UseSSL { get; set; }
	}

	public class S3Settings : Settings
	{
		public S3Settings()
		{
			UseSSL = true;
			SignatureVersion = 4;
		}

		public string AWSKey { get; set; }
		public string AWSSecret { get; set; }
		// host[:port] of the S3 service; empty for Amazon's own.
		public string ServicePoint { get; set; }
		public RequestStyle RequestStyle { get; set; }
		public int SignatureVersion { get; set; }
	}

	public class LeoNovusSettings : S3Settings
	{
	}

	public abstract class GlacierSettings : Settings
	{
		protected GlacierSettings()
		{
			UseSSL = true;
		}

		public string AWSKey { get; set; }
		public string AWSSecret { get; set; }
	}

	public class AmazonGlacierSettings : GlacierSettings
	{
	}

	public class AmazonGlacierChineseSettings : GlacierSettings
	{
	}

	public class FtpSettings : Settings
	{
	}

	public class SFTPSettings : Settings
	{
	}

	public class PhysicalFileSettings : Settings
	{
		public static PhysicalFileSettings Default
		{
			get { return new PhysicalFileSettings(); }
		}
	}

	public class PolicySettings
	{
		public PolicySettings(bool isCanned)
		{
			IsCanned = isCanned;
		}

		public bool IsCanned { get; private set; }
		public string PrivateKey { get; set; }
		public string KeyPairId { get; set; }
		public string IpRange { get; set; }
		public string Resource { get; set; }
	}
}

namespace TorbeRo.Client.Chunks
{
	public enum ChunkTransparency
	{
		Hidden,
		Unhide
	}
}

namespace TorbeRo.Client
{
	public class ProxyOptions
	{
		private static string FilePath
		{
			get { return Path.Combine(ApplicationInfo.DataFolder, "proxy.json"); }
		}

		// Use a proxy at all.
		public bool IsAutoProxy { get; set; }
		// Use the system's proxy rather than the address below.
		public bool UseAutoProxyScript { get; set; }
		public string ProxyServerAddress { get; set; }
		public int ProxyServerPort { get; set; }
		public bool UseProxyServerAuthentication { get; set; }
		public string ProxyServerUsername { get; set; }
		public string ProxyServerPassword { get; set; }

		public void Save()
		{
			File.WriteAllText(FilePath, JsonSerializer.Serialize(this));
		}

		internal static ProxyOptions Load()
		{
			return File.Exists(FilePath) ? JsonSerializer.Deserialize<ProxyOptions>(File.ReadAllText(FilePath)) : new ProxyOptions();
		}
	}

	public class GeneralOptions
	{
		public bool UseMD5 { get; set; }
		public int RetryAttempts { get; set; }
		// Seconds.
		public int TimeBetweenRetryAttempts { get; set; } = 1;
	}

	public class AdvancedOptions
	{
		public int ThreadCount { get; set; } = 2;
		public bool UseChunks { get; set; }
		public bool UseCompression { get; set; }
		public long ChunkSizeKB { get; set; } = 5 * 1024;
		public ChunkTransparency ChunkTransparency { get; set; }
	}

	public class GlobalOptions
	{
		private static readonly Lazy<GlobalOptions> s_instance = new Lazy<GlobalOptions>(() => new GlobalOptions());

		private GlobalOptions()
		{
			Proxy = ProxyOptions.Load();
			GeneralOptions = new GeneralOptions();
			AdvancedOptions = new AdvancedOptions();
			CopyMoveOptions = new CopyMoveOptions();
		}

		public static GlobalOptions Instance
		{
			get { return s_instance.Value; }
		}

		public ProxyOptions Proxy { get; private set; }
		public GeneralOptions GeneralOptions { get; private set; }
		public AdvancedOptions AdvancedOptions { get; private set; }
		public CopyMoveOptions CopyMoveOptions { get; private set; }
	}

	public static class ClientEnvironment
	{
		public static GlobalOptions ApplicationSettings()
		{
			return GlobalOptions.Instance;
		}
	}
}

namespace TorbeRo.S3Client.Options
{
	public enum GlacierRetrievalRateLimits
	{
		No,
		Specified
	}

	public class GlacierOptions
	{
		public static readonly GlacierOptions Instance = new GlacierOptions();

		public bool FlatMode { get; set; }
		public GlacierRetrievalRateLimits RetrievalRateLimitType { get; set; }
		public long ChunkSize { get; set; } = 1024 * 1024;
		public bool UseParallelUpload { get; set; }
		public double PeakRetrievalRateLimit { get; set; }
	}
}

namespace TorbeRo.Core.TransferManagement
{
	public static class ConfigHelper
	{
		internal static bool IgnoreSSL { get; private set; }

		public static void IgnoreSSLValidation(bool ignore)
		{
			IgnoreSSL = ignore;
		}

		// The HTTP handler with the saved proxy (IsAutoProxy: use one; UseAutoProxyScript: the system's, else the given
		// address) and, when IgnoreSSLValidation is on, any server certificate accepted.
		internal static HttpClientHandler CreateHandler()
		{
			Client.ProxyOptions proxy = Client.GlobalOptions.Instance.Proxy;
			HttpClientHandler handler = new HttpClientHandler { UseProxy = proxy.IsAutoProxy };
			if (proxy.IsAutoProxy && !proxy.UseAutoProxyScript)
			{
				handler.Proxy = new WebProxy(proxy.ProxyServerAddress, proxy.ProxyServerPort)
				{
					Credentials = proxy.UseProxyServerAuthentication ? new NetworkCredential(proxy.ProxyServerUsername, proxy.ProxyServerPassword) : null
				};
			}
			if (IgnoreSSL)
				handler.ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator;
			return handler;
		}
	}
}
