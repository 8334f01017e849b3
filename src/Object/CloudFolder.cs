/*
 * Wraps a client folder for pipeline output. It supplies virtual factories for child file and
 * folder objects and for the command factory that operations use.
 */
using TorbeRo.Client.Command;
using TorbeRo.Client.IO;

namespace TorbeRo.Explorer.PSSnapIn.Object
{
    public class CloudFolder : CloudItem
    {
        /// <summary>
        /// Ctor
        /// </summary>
        internal CloudFolder(ICloudClientFolder folder) : base(folder)
        {
        }

        /// <summary>
        /// The cast holds because the only constructor takes an ICloudClientFolder.
        /// </summary>
        internal ICloudClientFolder Folder { get { return (ICloudClientFolder)Item; } }

        internal virtual CloudFolder CreateCloudFolderObject(Client.IO.CloudFolder folder)
        {
            return new CloudFolder(folder);
        }

        internal virtual CloudFile CreateCloudFileObject(Client.IO.CloudFile file)
        {
            return new CloudFile(file);
        }

        /// <summary>
        /// Defaults to a filesystem factory; copy and move take the destination's factory.
        /// </summary>
        internal virtual ICloudCommandFactory GetCommandFactory()
        {
            return new FilesystemCommandFactory();
        }
    }
}
