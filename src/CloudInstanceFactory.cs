/*
 * Maps a settings object to the matching cloud instance type by testing its runtime type in a
 * fixed order, and returns null when no branch matches.
 */
using TorbeRo.Base;
using TorbeRo.Client;
using TorbeRo.Client.Config;
using TorbeRo.Client.Options;

namespace TorbeRo.Explorer.PSSnapIn
{
	public class CloudInstanceFactory
	{
		public static CloudInstance Create(Client.Options.Settings settings)
		{
			if (settings is S3Settings)
			{
				return new CloudInstanceS3((S3Settings)settings);
			}
			else if (settings is AmazonGlacierSettings)
			{
				return new CloudInstanceGlacier((AmazonGlacierSettings)settings);
			}
			else if (settings is AmazonGlacierChineseSettings)
			{
				return new CloudInstanceGlacierChinese((AmazonGlacierChineseSettings)settings);
			}
			else if (settings is LeoNovusSettings)
            {
				return new CloudInstanceLeoRgw((LeoNovusSettings)settings, false);
			}
			else if (settings is PhysicalFileSettings)
            {
				return new CloudInstancePhysicalFile(settings);
			}
			else if (PlatformInfo.IsNet40OrLater())
            {
				if (settings is FtpSettings)
				{
					return new CloudInstanceFTP(settings);
				}
				else if (settings is SFTPSettings)
				{
					return new CloudInstanceSFTP((SFTPSettings)settings);
				}
			}

			// Callers receive null for any unrecognized settings type and must check for it.
			return null;
		}
	}
}
