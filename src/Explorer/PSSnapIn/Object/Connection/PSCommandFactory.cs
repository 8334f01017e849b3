using TorbeRo.Client.Command;

namespace TorbeRo.Explorer.PSSnapIn.Object.Glacier
{
	/// <summary>
	/// Command factory for a vault destination: copying or moving files into a vault uploads them as archives.
	/// </summary>
	internal class PSCommandFactory : RegularCommandFactory
	{
	}
}
