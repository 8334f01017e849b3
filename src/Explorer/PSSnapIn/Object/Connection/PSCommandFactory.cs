using System.Collections.Generic;
using TorbeRo.Client.Command;
using TorbeRo.Client.IO;
using TorbeRo.Client.Reporting.Events;
using TorbeRo.S3Client.Options;

namespace TorbeRo.Explorer.PSSnapIn.Object.Glacier
{
	/// <summary>
	/// Command factory for a vault destination: copying or moving files into a vault uploads them as archives.
	/// A vault holds no folders: in flat mode the files under each source folder are uploaded into the vault itself.
	/// </summary>
	internal class PSCommandFactory : RegularCommandFactory
	{
		public override IEnumerable<BaseCommand> GenerateCommands(SingleCommandEventArgs args)
		{
			var operation = args as CloudOperation;
			if (operation == null || !GlacierOptions.Instance.FlatMode)
				return base.GenerateCommands(args);

			var files = new List<ICloudFileSystemEntry>();
			foreach (var item in operation.Items)
				AddFiles(item, files);

			return base.GenerateCommands(new CloudOperation(files, operation.CommandType, operation.Source, operation.Destination, operation.Parameters));
		}

		private static void AddFiles(ICloudFileSystemEntry item, List<ICloudFileSystemEntry> files)
		{
			var folder = item as ICloudClientFolder;
			if (folder == null)
			{
				files.Add(item);
				return;
			}

			folder.ClearItems();
			files.AddRange(folder.GetFiles(null));
			foreach (var subFolder in folder.GetSubFolders(null))
				AddFiles(subFolder, files);
		}
	}
}
