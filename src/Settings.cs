/*
 * Process-wide snap-in options held in static properties; the path request style starts as virtual
 * style, while the three flags start false.
 */
using TorbeRo.Base.HttpUtil;

namespace TorbeRo.Explorer.PSSnapIn
{
	static class Settings
	{
		public const string ParameterHelpPath = "TorbeRo.Explorer.PSSnapIn.HelpMessages";
		static Settings()
		{
			PathRequestStyle = RequestStyle.VirtualStyle;
		}

		internal static RequestStyle PathRequestStyle { get; set; }

		internal static bool UseSSL { get; set; }
		internal static bool UseChunks { get; set; }
		internal static bool UseCompression { get; set; }
	}
}
