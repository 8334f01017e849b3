using TorbeRo.Client;

namespace TorbeRo.Explorer.PSSnapIn.Debug
{
	public class TrialExplorerConfigurator
	{
		private static readonly TrialExplorerConfigurator instance = new TrialExplorerConfigurator();

		public static TrialExplorerConfigurator Instance
		{
			get { return instance; }
		}

		public GlobalOptions Config
		{
			get { return GlobalOptions.Instance; }
		}
	}
}
