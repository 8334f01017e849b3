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

			var commands = new List<BaseCommand>();
			foreach (var item in operation.Items)
			{
				var files = new List<ICloudFileSystemEntry>();
				AddFiles(item, files);
				var fileCommands = base.GenerateCommands(new CloudOperation(files, operation.CommandType, operation.Source, operation.Destination, operation.Parameters));
				if (item is ICloudClientFolder && operation.CommandType == CommandType.Move)
					commands.Add(new FolderMoveCommand((ICloudClientFolder)item, fileCommands));
				else
					commands.AddRange(fileCommands);
			}
			return commands;
		}

		/// <summary>
		/// Moves the files under a folder into the vault one after another, then removes the emptied folder.
		/// </summary>
		private class FolderMoveCommand : BaseCommand
		{
			private readonly ICloudClientFolder m_folder;
			private readonly IEnumerable<BaseCommand> m_files;

			public FolderMoveCommand(ICloudClientFolder folder, IEnumerable<BaseCommand> files)
				: base(CommandType.Move, folder)
			{
				m_folder = folder;
				m_files = files;
			}

			protected override void Run()
			{
				foreach (var command in m_files)
				{
					command.Execute();
					if (command.LastError != null)
						throw command.LastError;
				}
				m_folder.Delete();
			}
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
