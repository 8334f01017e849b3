using TorbeRo.Client.Command;

namespace TorbeRo.Explorer.PSSnapIn.Object.Glacier
{
	/// <summary>
	/// Command factory for a vault destination: copying or moving files into a vault uploads them as archives.
	/// A vault holds no folders: in flat mode the files under each source folder are uploaded into the vault itself.
	/// </summary>
	internal class PSCommandFactory : RegularCommandFactory
	{
	}
}
